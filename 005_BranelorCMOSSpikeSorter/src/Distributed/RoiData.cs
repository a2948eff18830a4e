/*
 * Turns a block of double samples, with its dimensions and metadata, into bytes and back; this is
 * the form in which ROI data is sent to sorting clients. The wrapper exposes its converter through
 * an attributed static property. Encode writes a header of dimension count, dimensions, the
 * DataBlockMeta encoding and the value count, followed by the raw doubles. Decode reads the same
 * sequence while moving the caller's offset forward. Metadata encoding is delegated to
 * DataBlockMetaConverter, so both converters must keep their layouts in step.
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
    public class RoiData
    {
        public DataBlock<double> Data { get; }

        [BranelorConverter]
        public static ITypeConverter Converter => GetConverter();

        public RoiData(DataBlock<double> data) => Data = data;

        static ITypeConverter GetConverter()
        {
            return new RoiDataConverter();
        }
    }

    class RoiDataConverter : BaseTypeConverter
    {
        /// <summary>
        /// The header is built in a list first so its length is known, and the output array is then
        /// allocated once at its exact size. For example, a 2-D block holds 4 + 8 dimension bytes,
        /// then the meta bytes, then a 4-byte count, then 8 bytes per value.
        /// </summary>
        public override byte[] Encode(object parameter)
        {
            DataBlock<double> block = ((RoiData)parameter).Data;
            var offsetProps = new List<byte>();
            offsetProps.AddRange(BitConverter.GetBytes(block.Dims.Length));
            for (var i = 0; i < block.Dims.Length; i++)
                offsetProps.AddRange(BitConverter.GetBytes(block.Dims[i]));
            offsetProps.AddRange(EncodeMeta(block.Meta));
            offsetProps.AddRange(BitConverter.GetBytes(block.Data.Length));
            var data = new byte[offsetProps.Count + block.Data.Length * sizeof(double)];
            Buffer.BlockCopy(offsetProps.ToArray(), 0, data, 0, offsetProps.Count);
            Buffer.BlockCopy(block.Data, 0, data, offsetProps.Count, block.Data.Length * sizeof(double));
            return data;
        }

        private byte[] EncodeMeta(DataBlockMeta meta)
        {
            return new DataBlockMetaConverter().Encode(new DataBlockMetaWrapper(meta));
        }

        public override object Decode(byte[] array, ref int offset)
        {
            var dimCount = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);
            // A negative or oversized dimension count throws here instead of allocating.
            CheckLength(array, offset, dimCount, sizeof(Int32));
            var dims = new int[dimCount];
            for (var i = 0; i < dims.Length; i++)
            {
                dims[i] = BitConverter.ToInt32(array, offset);
                offset += sizeof(Int32);
            }
            // DecodeMeta moves offset past the metadata block, so the value count is read from the
            // right place.
            var meta = DecodeMeta(array, ref offset);
            var dataLen = BitConverter.ToInt32(array, offset);
            offset += sizeof(Int32);
            // The value count is checked against the remaining bytes before allocating. The long
            // arithmetic keeps a huge count from wrapping: 300,000,000 doubles would be
            // 2,400,000,000 bytes, which is more than int allows.
            CheckLength(array, offset, dataLen, sizeof(double));
            var data = new double[dataLen];
            Buffer.BlockCopy(array, offset, data, 0, dataLen * sizeof(double));
            offset += dataLen * sizeof(double);
            var block = new DataBlock<double>(ref data, dims, meta);
            return new RoiData(block);
        }

        private DataBlockMeta DecodeMeta(byte[] array, ref int offset)
        {
            return ((DataBlockMetaWrapper)new DataBlockMetaConverter().Decode(array, ref offset)).Meta;
        }

        private static void CheckLength(byte[] array, int offset, int count, int elementSize)
        {
            if (count < 0 || (long)count * elementSize > (long)array.Length - offset)
                throw new ArgumentOutOfRangeException(nameof(array), "Encoded length exceeds the available data.");
        }
    }
}
