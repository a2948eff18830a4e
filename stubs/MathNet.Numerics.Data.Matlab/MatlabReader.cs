// Stand-in for the MathNet.Numerics.Data.Matlab package (no registry here serves it): reads the dense real
// matrices of level-5 MAT-files (uncompressed or zlib-compressed elements), with only the members the callers use.
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace MathNet.Numerics.Data.Matlab
{
    /// <summary>
    /// Reads matrices from MAT-files.
    /// </summary>
    public static class MatlabReader
    {
        /// <summary>
        /// Lists every MATLAB array in a MAT-file, in file order.
        /// </summary>
        /// <param name="filePath">The path of the MAT-file.</param>
        /// <returns>The named arrays, each uncompressed.</returns>
        public static List<MatlabMatrix> List(string filePath)
        {
            return MatFile.ReadMatrices(filePath, null);
        }

        /// <summary>
        /// Reads the first matrix of the given name from a MAT-file.
        /// </summary>
        /// <typeparam name="T">The element type; only double is supported.</typeparam>
        /// <param name="filePath">The path of the MAT-file.</param>
        /// <param name="matrixName">The MATLAB variable name.</param>
        /// <returns>The matrix.</returns>
        /// <exception cref="KeyNotFoundException">The file holds no matrix of that name.</exception>
        public static Matrix<T> Read<T>(string filePath, string matrixName)
            where T : struct, IEquatable<T>, IFormattable
        {
            var found = MatFile.ReadMatrices(filePath, matrixName);
            if (found.Count == 0)
            {
                throw new KeyNotFoundException("Matrix '" + matrixName + "' not found in " + filePath + ".");
            }
            return Unpack<T>(found[0]);
        }

        /// <summary>
        /// Converts a packed MATLAB numeric array into a dense matrix (rows from the first dimension,
        /// all further dimensions as columns).
        /// </summary>
        /// <typeparam name="T">The element type; only double is supported.</typeparam>
        /// <param name="matrix">The packed array.</param>
        /// <returns>The dense matrix.</returns>
        public static Matrix<T> Unpack<T>(MatlabMatrix matrix)
            where T : struct, IEquatable<T>, IFormattable
        {
            if (matrix == null)
            {
                throw new ArgumentNullException(nameof(matrix));
            }
            if (typeof(T) != typeof(double))
            {
                throw new NotSupportedException("Only double matrices can be unpacked, not " + typeof(T).Name + ".");
            }
            var data = MatFile.DecodeDouble(matrix.Data, out int rows, out int columns);
            return (Matrix<T>)(object)Matrix<double>.Build.Dense(rows, columns, data);
        }
    }
}
