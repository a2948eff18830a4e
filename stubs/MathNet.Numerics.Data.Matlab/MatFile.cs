// Stand-in for the MathNet.Numerics.Data.Matlab package (no registry here serves it): the level-5 MAT-file
// layout (little-endian) behind MatlabReader and MatlabWriter.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace MathNet.Numerics.Data.Matlab
{
    /// <summary>
    /// Encodes and decodes level-5 MAT-file headers and miMATRIX elements.
    /// </summary>
    internal static class MatFile
    {
        private const int HeaderLength = 128;
        private const int MiInt8 = 1, MiUInt8 = 2, MiInt16 = 3, MiUInt16 = 4, MiInt32 = 5, MiUInt32 = 6, MiSingle = 7,
            MiDouble = 9, MiInt64 = 12, MiUInt64 = 13, MiMatrix = 14, MiCompressed = 15;
        private const int MxDoubleClass = 6, MxUInt64Class = 15;
        private const int ComplexFlag = 0x08;
        /// <summary>Bytes read ahead of an uncompressed element to find its name without reading it whole.</summary>
        private const int NamePeekLength = 512;

        /// <summary>
        /// Writes the 128-byte header: descriptive text, no subsystem data, version 0x0100 and the "IM" endian mark.
        /// </summary>
        /// <param name="stream">The stream to write to.</param>
        public static void WriteHeader(Stream stream)
        {
            var header = new byte[HeaderLength];
            var text = "MATLAB 5.0 MAT-file, Platform: .NET, Created on: " + DateTime.Now.ToString("ddd MMM dd HH:mm:ss yyyy",
                System.Globalization.CultureInfo.InvariantCulture) + " (MathNet.Numerics.Data.Matlab stand-in)";
            for (int i = 0; i < 116; i++)
            {
                header[i] = i < text.Length ? (byte)text[i] : (byte)' ';
            }
            header[124] = 0x00;
            header[125] = 0x01;
            header[126] = (byte)'I';
            header[127] = (byte)'M';
            stream.Write(header, 0, header.Length);
        }

        /// <summary>
        /// Encodes a real double matrix as an uncompressed miMATRIX element.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="rows">Number of rows.</param>
        /// <param name="columns">Number of columns.</param>
        /// <param name="columnMajor">The values, column by column.</param>
        /// <returns>The element, tag included.</returns>
        public static byte[] EncodeDouble(string name, int rows, int columns, double[] columnMajor)
        {
            var nameBytes = Encoding.ASCII.GetBytes(name);
            int size = 16 + 16 + 8 + Pad8(nameBytes.Length) + 8 + Pad8(8 * columnMajor.Length);
            var stream = new MemoryStream(8 + size);
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(MiMatrix);
                writer.Write(size);
                // array flags: the class in the low byte, no complex/global/logical flags
                writer.Write(MiUInt32);
                writer.Write(8);
                writer.Write(MxDoubleClass);
                writer.Write(0);
                writer.Write(MiInt32);
                writer.Write(8);
                writer.Write(rows);
                writer.Write(columns);
                writer.Write(MiInt8);
                writer.Write(nameBytes.Length);
                writer.Write(nameBytes);
                writer.Write(new byte[Pad8(nameBytes.Length) - nameBytes.Length]);
                writer.Write(MiDouble);
                writer.Write(8 * columnMajor.Length);
                foreach (var value in columnMajor)
                {
                    writer.Write(value);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Decodes a real numeric miMATRIX element into double values, column-major.
        /// </summary>
        /// <param name="element">The uncompressed element, tag included.</param>
        /// <param name="rows">The first dimension.</param>
        /// <param name="columns">The product of the further dimensions.</param>
        /// <returns>The values, column by column.</returns>
        public static double[] DecodeDouble(byte[] element, out int rows, out int columns)
        {
            if (element.Length < 8 || BitConverter.ToInt32(element, 0) != MiMatrix)
            {
                throw new InvalidDataException("Not a MATLAB array element.");
            }
            int end = Math.Min(element.Length, 8 + BitConverter.ToInt32(element, 4));
            int pos = 8;
            if (!NextSub(element, ref pos, end, out int flagsType, out int flagsOffset, out int flagsLength) || flagsLength < 4
                || !NextSub(element, ref pos, end, out int dimsType, out int dimsOffset, out int dimsLength) || dimsType != MiInt32 || dimsLength < 8
                || !NextSub(element, ref pos, end, out _, out _, out _))
            {
                throw new InvalidDataException("Truncated MATLAB array element.");
            }
            int arrayClass = element[flagsOffset];
            if (arrayClass < MxDoubleClass || arrayClass > MxUInt64Class)
            {
                throw new NotSupportedException("Only numeric MATLAB arrays are supported, not class " + arrayClass + ".");
            }
            if ((element[flagsOffset + 1] & ComplexFlag) != 0)
            {
                throw new NotSupportedException("Complex MATLAB arrays are not supported.");
            }
            rows = BitConverter.ToInt32(element, dimsOffset);
            columns = 1;
            for (int d = 4; d + 4 <= dimsLength; d += 4)
            {
                columns *= BitConverter.ToInt32(element, dimsOffset + d);
            }
            var values = new double[rows * columns];
            if (values.Length == 0)
            {
                return values;
            }
            if (!NextSub(element, ref pos, end, out int type, out int offset, out int length))
            {
                throw new InvalidDataException("MATLAB array element without data.");
            }
            int width = TypeWidth(type);
            if (length / width != values.Length)
            {
                throw new InvalidDataException("MATLAB array data does not match its dimensions.");
            }
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ReadValue(element, offset + i * width, type);
            }
            return values;
        }

        /// <summary>
        /// Reads the MATLAB arrays of a MAT-file, in file order, inflating compressed ones.
        /// </summary>
        /// <param name="filePath">The path of the MAT-file.</param>
        /// <param name="onlyName">When not null, only arrays of this name are read.</param>
        /// <returns>The arrays read.</returns>
        public static List<MatlabMatrix> ReadMatrices(string filePath, string onlyName)
        {
            var result = new List<MatlabMatrix>();
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var header = ReadBytes(stream, HeaderLength);
                if (header[126] == 'M' && header[127] == 'I')
                {
                    throw new NotSupportedException("Big-endian MAT-files are not supported.");
                }
                if (header[126] != 'I' || header[127] != 'M' || BitConverter.ToInt16(header, 124) != 0x0100)
                {
                    throw new InvalidDataException(filePath + " is not a level-5 MAT-file.");
                }
                while (stream.Length - stream.Position >= 8)
                {
                    long start = stream.Position;
                    var tag = ReadBytes(stream, 8);
                    int type = BitConverter.ToInt32(tag, 0);
                    int length = BitConverter.ToInt32(tag, 4);
                    if (type == MiCompressed)
                    {
                        var element = Inflate(ReadBytes(stream, length));
                        var name = ReadName(element);
                        if (name != null && (onlyName == null || name == onlyName))
                        {
                            result.Add(new MatlabMatrix(name, element));
                        }
                        continue;
                    }
                    long next = start + 8 + Pad8(length);
                    if (type == MiMatrix)
                    {
                        stream.Position = start;
                        // Only the start is read to find the name; the whole element is read when it is wanted
                        // (or when its name lies beyond the start).
                        var element = ReadBytes(stream, (int)Math.Min(8 + length, NamePeekLength));
                        var name = ReadName(element);
                        if (element.Length < 8 + length && (name == null || onlyName == null || name == onlyName))
                        {
                            stream.Position = start;
                            element = ReadBytes(stream, 8 + length);
                            name = ReadName(element);
                        }
                        if (name != null && (onlyName == null || name == onlyName))
                        {
                            result.Add(new MatlabMatrix(name, element));
                        }
                    }
                    stream.Position = next;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the name of a miMATRIX element (array flags, dimensions, then the name).
        /// </summary>
        /// <param name="element">The element, or at least its start, tag included.</param>
        /// <returns>The name, or null when the bytes hold no complete name.</returns>
        private static string ReadName(byte[] element)
        {
            if (element.Length < 8 || BitConverter.ToInt32(element, 0) != MiMatrix)
            {
                return null;
            }
            int end = Math.Min(element.Length, 8 + BitConverter.ToInt32(element, 4));
            int pos = 8;
            if (!NextSub(element, ref pos, end, out _, out _, out _) || !NextSub(element, ref pos, end, out _, out _, out _)
                || !NextSub(element, ref pos, end, out _, out int offset, out int length))
            {
                return null;
            }
            return Encoding.ASCII.GetString(element, offset, length);
        }

        /// <summary>
        /// Steps over one sub-element in the normal or the small (4-byte tag) format.
        /// </summary>
        /// <param name="buffer">The bytes holding the sub-element.</param>
        /// <param name="pos">Its tag position; on return, the position of the next sub-element.</param>
        /// <param name="end">The end of the enclosing element within the buffer.</param>
        /// <param name="type">The data type of the sub-element.</param>
        /// <param name="offset">The position of its data.</param>
        /// <param name="length">The length of its data in bytes.</param>
        /// <returns>False when the sub-element does not fit before end.</returns>
        private static bool NextSub(byte[] buffer, ref int pos, int end, out int type, out int offset, out int length)
        {
            type = offset = length = 0;
            if (pos + 8 > end)
            {
                return false;
            }
            uint first = BitConverter.ToUInt32(buffer, pos);
            if ((first >> 16) != 0)
            {
                type = (int)(first & 0xFFFF);
                length = (int)(first >> 16);
                offset = pos + 4;
                pos += 8;
            }
            else
            {
                type = (int)first;
                length = BitConverter.ToInt32(buffer, pos + 4);
                offset = pos + 8;
                pos = offset + Pad8(length);
            }
            return length >= 0 && offset + length <= end;
        }

        /// <summary>
        /// Gives the byte width of a numeric data type.
        /// </summary>
        private static int TypeWidth(int type)
        {
            switch (type)
            {
                case MiInt8:
                case MiUInt8:
                    return 1;
                case MiInt16:
                case MiUInt16:
                    return 2;
                case MiInt32:
                case MiUInt32:
                case MiSingle:
                    return 4;
                case MiDouble:
                case MiInt64:
                case MiUInt64:
                    return 8;
                default:
                    throw new NotSupportedException("MAT-file data type " + type + " is not numeric.");
            }
        }

        /// <summary>
        /// Reads one value of a numeric data type as double.
        /// </summary>
        private static double ReadValue(byte[] buffer, int offset, int type)
        {
            switch (type)
            {
                case MiInt8: return (sbyte)buffer[offset];
                case MiUInt8: return buffer[offset];
                case MiInt16: return BitConverter.ToInt16(buffer, offset);
                case MiUInt16: return BitConverter.ToUInt16(buffer, offset);
                case MiInt32: return BitConverter.ToInt32(buffer, offset);
                case MiUInt32: return BitConverter.ToUInt32(buffer, offset);
                case MiSingle: return BitConverter.ToSingle(buffer, offset);
                case MiInt64: return BitConverter.ToInt64(buffer, offset);
                case MiUInt64: return BitConverter.ToUInt64(buffer, offset);
                default: return BitConverter.ToDouble(buffer, offset);
            }
        }

        /// <summary>
        /// Inflates zlib data: the 2-byte zlib header is skipped, the deflate stream follows.
        /// </summary>
        private static byte[] Inflate(byte[] zlib)
        {
            using (var input = new MemoryStream(zlib, 2, zlib.Length - 2))
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                deflate.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Reads exactly count bytes.
        /// </summary>
        private static byte[] ReadBytes(Stream stream, int count)
        {
            var buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(buffer, done, count - done);
                if (read == 0)
                {
                    throw new EndOfStreamException("The MAT-file ends inside an element.");
                }
                done += read;
            }
            return buffer;
        }

        /// <summary>
        /// Rounds a length up to the next multiple of 8.
        /// </summary>
        private static int Pad8(int length)
        {
            return (length + 7) & ~7;
        }
    }
}
