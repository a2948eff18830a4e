using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Branelor.CMOS.BitSorter
{
    /// <summary>
    /// Indexes the uncompressed matrices of a level-5 MAT-file: where each starts, its size and
    /// its name.
    /// </summary>
    public static class MatFileParser
    {
        private const int HeaderLength = 128;
        private const int MiMatrix = 14;

        /// <summary>
        /// Where a matrix lies in the file and its size.
        /// </summary>
        public class MatFileMatrixInfo
        {
            /// <summary>
            /// Offset of the matrix element (its tag) in the file.
            /// </summary>
            public long FilePointer { get; set; }

            /// <summary>
            /// Number of rows.
            /// </summary>
            public int Rows { get; set; }

            /// <summary>
            /// Number of columns (the product of all further dimensions).
            /// </summary>
            public int Columns { get; set; }

            /// <summary>
            /// The MATLAB variable name.
            /// </summary>
            public string Name { get; set; }
        }

        /// <summary>
        /// Reads the index of the matrices from the start of a MAT-file stream. Elements other than
        /// uncompressed matrices (e.g. compressed ones) are skipped; for repeated names the first
        /// one counts, as for a MAT-file reader.
        /// </summary>
        /// <param name="stream">The MAT-file, positioned anywhere.</param>
        public static Dictionary<string, MatFileMatrixInfo> ParseFile(Stream stream)
        {
            var result = new Dictionary<string, MatFileMatrixInfo>();
            stream.Position = 0;
            var header = ReadBytes(stream, HeaderLength);
            if (header == null || header[126] != 'I' || header[127] != 'M')
            {
                throw new InvalidDataException("Not a little-endian level-5 MAT-file.");
            }

            while (true)
            {
                long start = stream.Position;
                var tag = ReadBytes(stream, 8);
                if (tag == null)
                {
                    break;
                }
                int type = BitConverter.ToInt32(tag, 0);
                int length = BitConverter.ToInt32(tag, 4);
                long next = start + 8 + ((length + 7) & ~7);
                if (type == MiMatrix)
                {
                    // Array flags, dimensions and name come first; 512 bytes hold them for any
                    // name MATLAB allows.
                    var head = ReadBytes(stream, Math.Min(length, 512)) ?? new byte[0];
                    var info = ReadMatrixInfo(head);
                    if (info != null && !result.ContainsKey(info.Name))
                    {
                        info.FilePointer = start;
                        result.Add(info.Name, info);
                    }
                }
                if (next > stream.Length)
                {
                    break;
                }
                stream.Position = next;
            }
            return result;
        }

        private static MatFileMatrixInfo ReadMatrixInfo(byte[] body)
        {
            int pos = 0;
            if (!NextSubElement(body, ref pos, out _, out _)
                || !NextSubElement(body, ref pos, out int dimsOffset, out int dimsLength) || dimsLength < 8
                || !NextSubElement(body, ref pos, out int nameOffset, out int nameLength))
            {
                return null;
            }
            int columns = 1;
            for (int d = 4; d + 4 <= dimsLength; d += 4)
            {
                columns *= BitConverter.ToInt32(body, dimsOffset + d);
            }
            return new MatFileMatrixInfo
            {
                Rows = BitConverter.ToInt32(body, dimsOffset),
                Columns = columns,
                Name = Encoding.ASCII.GetString(body, nameOffset, nameLength)
            };
        }

        /// <summary>
        /// Steps over one sub-element, in the normal or the small (data in the tag) format.
        /// </summary>
        private static bool NextSubElement(byte[] body, ref int pos, out int offset, out int length)
        {
            offset = length = 0;
            if (pos + 8 > body.Length)
            {
                return false;
            }
            uint first = BitConverter.ToUInt32(body, pos);
            if ((first >> 16) != 0)
            {
                length = (int)(first >> 16);
                offset = pos + 4;
                pos += 8;
            }
            else
            {
                length = BitConverter.ToInt32(body, pos + 4);
                offset = pos + 8;
                pos = offset + ((length + 7) & ~7);
            }
            return length >= 0 && offset + length <= body.Length;
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0)
                {
                    return null;
                }
                done += read;
            }
            return buffer;
        }
    }
}
