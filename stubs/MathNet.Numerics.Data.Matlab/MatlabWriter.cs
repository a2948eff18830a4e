// Stand-in for the MathNet.Numerics.Data.Matlab package (no registry here serves it): writes level-5
// (MATLAB v5/v6/v7) MAT-files of uncompressed dense real double matrices, with only the members the callers use.
using System;
using System.Collections.Generic;
using System.IO;
using MathNet.Numerics.LinearAlgebra;

namespace MathNet.Numerics.Data.Matlab
{
    /// <summary>
    /// Packs matrices into MAT-file elements and stores them in MAT-files.
    /// </summary>
    public static class MatlabWriter
    {
        /// <summary>
        /// Packs a dense real matrix into a named MATLAB array (stored column-major, uncompressed).
        /// </summary>
        /// <typeparam name="T">The element type; only double is supported.</typeparam>
        /// <param name="matrix">The matrix to pack.</param>
        /// <param name="matrixName">The MATLAB variable name.</param>
        /// <returns>The packed matrix.</returns>
        public static MatlabMatrix Pack<T>(Matrix<T> matrix, string matrixName)
            where T : struct, IEquatable<T>, IFormattable
        {
            if (matrix == null)
            {
                throw new ArgumentNullException(nameof(matrix));
            }
            if (string.IsNullOrEmpty(matrixName))
            {
                throw new ArgumentException("A MATLAB matrix needs a name.", nameof(matrixName));
            }
            if (!(matrix is Matrix<double> doubles))
            {
                throw new NotSupportedException("Only double matrices can be packed, not " + typeof(T).Name + ".");
            }
            return new MatlabMatrix(matrixName, MatFile.EncodeDouble(matrixName, doubles.RowCount, doubles.ColumnCount, doubles.ToColumnMajorArray()));
        }

        /// <summary>
        /// Writes the matrices to a new MAT-file, replacing any file of that name.
        /// </summary>
        /// <param name="filePath">The path of the MAT-file.</param>
        /// <param name="matrices">The packed matrices, written in this order.</param>
        public static void Store(string filePath, IEnumerable<MatlabMatrix> matrices)
        {
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                Store(stream, matrices);
            }
        }

        /// <summary>
        /// Writes the 128-byte MAT-file header and then the matrices at the stream's position; the stream
        /// stays open and is not truncated.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        /// <param name="matrices">The packed matrices, written in this order.</param>
        public static void Store(Stream stream, IEnumerable<MatlabMatrix> matrices)
        {
            MatFile.WriteHeader(stream);
            foreach (var matrix in matrices)
            {
                stream.Write(matrix.Data, 0, matrix.Data.Length);
            }
            stream.Flush();
        }
    }
}
