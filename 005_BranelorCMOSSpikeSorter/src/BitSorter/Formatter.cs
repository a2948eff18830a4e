using System.Collections.Generic;
using System.IO;
using MathNet.Numerics.Data.Matlab;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.CMOS.BitSorter
{
    /// <summary>
    /// Lays out level-5 MAT-files whose matrices are stored uncompressed, so that a matrix can be
    /// appended or overwritten in place (see <see cref="MatFileWriter"/>). The encoding itself is
    /// MathNet.Numerics.Data.Matlab's.
    /// </summary>
    public static class Formatter
    {
        /// <summary>
        /// Writes a MAT-file holding the given matrices at the stream's position and cuts the
        /// stream off after them, so any older, longer content is gone.
        /// </summary>
        /// <param name="stream">The (file) stream to write to.</param>
        /// <param name="matrices">The packed matrices, in file order.</param>
        public static void FormatFileUncompressed(Stream stream, List<MatlabMatrix> matrices)
        {
            MatlabWriter.Store(stream, matrices);
            stream.SetLength(stream.Position);
        }

        /// <summary>
        /// Encodes a matrix as an uncompressed MAT-file element (tag included); its length is a
        /// multiple of 8 bytes and depends only on the name and the dimensions.
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <param name="name">The MATLAB variable name.</param>
        public static byte[] FormatMatrix(DenseMatrix matrix, string name)
        {
            return MatlabWriter.Pack(matrix, name).Data;
        }
    }
}
