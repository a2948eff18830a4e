/*
 * Turns a DataBlockMeta into a flat byte array and back, so the metadata can pass through the
 * process-communication layer. The wrapper holds the meta and exposes, through its attributed
 * static property, the converter that does the work. Encode writes the fields in a fixed order,
 * and Decode must read them back in exactly that order while moving the caller's offset forward.
 * Each two-dimensional array is preceded by its two dimensions, and Decode checks those against
 * the remaining bytes before it allocates anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Branelor.ProcessCommunication.Utils;
using Branelor.DataStream;

namespace Branelor.CMOS.SpikeSorter.Distributed
{
    [BranelorConvertableType]
    public class DataBlockMetaWrapper
    {
        public DataBlockMeta Meta { get; }

        [BranelorConverter]
        public static ITypeConverter Converter => GetConverter();

        public DataBlockMetaWrapper(DataBlockMeta meta) => Meta = meta;

        static ITypeConverter GetConverter()
        {
            return new DataBlockMetaConverter();
        }
    }

    class DataBlockMetaConverter : BaseTypeConverter
    {
        /// <summary>
        /// Layout: three values that Decode reads as Int64 (Tick, From, To), then four Int32 region
        /// bounds, then SensorID's two dimensions and its elements, then ConversionFactor's two
        /// dimensions and its elements. BitConverter and Buffer.BlockCopy use the machine's native
        /// byte order, so both ends must share it.
        /// </summary>
        public override byte[] Encode(object parameter)
        {
            DataBlockMeta meta = ((DataBlockMetaWrapper)parameter).Meta;
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(meta.Tick));
            data.AddRange(BitConverter.GetBytes(meta.From));
            data.AddRange(BitConverter.GetBytes(meta.To));

            data.AddRange(BitConverter.GetBytes(meta.Region.Left));
            data.AddRange(BitConverter.GetBytes(meta.Region.Top));
            data.AddRange(BitConverter.GetBytes(meta.Region.Right));
            data.AddRange(BitConverter.GetBytes(meta.Region.Bottom));

            data.AddRange(BitConverter.GetBytes(meta.SensorID.GetLength(0)));
            data.AddRange(BitConverter.GetBytes(meta.SensorID.GetLength(1)));

            // Buffer.BlockCopy copies the rectangular array's raw memory in row-major order. A 3×2
            // SensorID gives 6 × 4 = 24 bytes, and element [0,1] lands at bytes 4–7.
            byte[] sensorIDs = new byte[meta.SensorID.GetLength(0) * meta.SensorID.GetLength(1) * sizeof(Int32)];
            Buffer.BlockCopy(meta.SensorID, 0, sensorIDs, 0, sensorIDs.Length);

            data.AddRange(sensorIDs);

            data.AddRange(BitConverter.GetBytes(meta.ConversionFactor.GetLength(0)));
            data.AddRange(BitConverter.GetBytes(meta.ConversionFactor.GetLength(1)));

            // Same pattern with 8-byte elements: a 2×4 ConversionFactor yields 8 × 8 = 64 bytes.
            byte[] convFacts = new byte[meta.ConversionFactor.GetLength(0) * meta.ConversionFactor.GetLength(1) * sizeof(Int64)];
            Buffer.BlockCopy(meta.ConversionFactor, 0, convFacts, 0, convFacts.Length);

            data.AddRange(convFacts);

            return data.ToArray();
        }

        /// <summary>
        /// Starts reading at offset and leaves offset just past the last byte it used, so a caller
        /// such as RoiDataConverter can keep reading a larger message after this block.
        /// </summary>
        public override object Decode(byte[] array, ref int offset)
        {
            var meta = new Branelor.DataStream.DataBlockMeta();
            meta.Tick = BitConverter.ToInt64(array, offset);
            offset += sizeof(Int64);
            meta.From = BitConverter.ToInt64(array, offset);
            offset += sizeof(Int64);
            meta.To = BitConverter.ToInt64(array, offset);
            offset += sizeof(Int64);

            meta.Region.Left = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);
            meta.Region.Top = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);
            meta.Region.Right = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);
            meta.Region.Bottom = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);

            int dim1 = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);
            int dim2 = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);

            // Checking before the allocation means a corrupt dimension pair throws instead of
            // allocating a huge array or copying past the end of the input.
            var sensorIdBytes = GetBlockLength(array, offset, dim1, dim2, sizeof(Int32));
            meta.SensorID = new int[dim1, dim2];
            Buffer.BlockCopy(array, offset, meta.SensorID, 0, sensorIdBytes);
            offset += sensorIdBytes;

            dim1 = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);
            dim2 = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);

            var convFactBytes = GetBlockLength(array, offset, dim1, dim2, sizeof(Int64));
            meta.ConversionFactor = new long[dim1, dim2];
            Buffer.BlockCopy(array, offset, meta.ConversionFactor, 0, convFactBytes);
            offset += convFactBytes;

            return new DataBlockMetaWrapper(meta);
        }

        /// <summary>
        /// Multiplies in long so large dimensions cannot wrap around int. For example, 50000 ×
        /// 50000 × 4 is 10,000,000,000 bytes, and the comparison with the bytes left after offset
        /// rejects it. Negative dimensions are rejected too. Any length that passes is no larger
        /// than the array length, so the cast back to int cannot overflow.
        /// </summary>
        private static int GetBlockLength(byte[] array, int offset, int dim1, int dim2, int elementSize)
        {
            long length = (long)dim1 * dim2 * elementSize;
            if (dim1 < 0 || dim2 < 0 || length > (long)array.Length - offset)
                throw new ArgumentOutOfRangeException(nameof(array), "Encoded block length exceeds the available data.");
            return (int)length;
        }
    }
}
