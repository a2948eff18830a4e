using System;
using System.IO;

namespace Branelor.CMOS.BitSorter
{
    /// <summary>
    /// Writes encoded matrix elements (see <see cref="Formatter.FormatMatrix"/>) into an existing
    /// uncompressed MAT-file.
    /// </summary>
    public static class MatFileWriter
    {
        /// <summary>
        /// Appends an element at the end of the file.
        /// </summary>
        /// <param name="fileName">The MAT-file.</param>
        /// <param name="data">The encoded element.</param>
        /// <returns>The offset of the element in the file.</returns>
        public static long AppendToFile(string fileName, byte[] data)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                long position = stream.Seek(0, SeekOrigin.End);
                stream.Write(data, 0, data.Length);
                return position;
            }
        }

        /// <summary>
        /// Replaces the element at the given offset by an element of the same size.
        /// </summary>
        /// <param name="fileName">The MAT-file.</param>
        /// <param name="filePointer">The offset of the element to replace.</param>
        /// <param name="data">The encoded element.</param>
        public static void OverwriteInFile(string fileName, long filePointer, byte[] data)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            {
                if (filePointer < 0 || filePointer + data.Length > stream.Length)
                {
                    throw new ArgumentOutOfRangeException(nameof(filePointer), "The element does not fit at this position of " + fileName + ".");
                }
                var tag = new byte[8];
                stream.Position = filePointer;
                if (stream.Read(tag, 0, tag.Length) != tag.Length || BitConverter.ToInt32(tag, 4) + 8 != data.Length)
                {
                    throw new ArgumentException("The stored element at " + filePointer + " differs in size from the new one.", nameof(data));
                }
                stream.Position = filePointer;
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
