/*
 * Serializes analog segments, each a timestamp plus one sample array per channel ID, into a
 * dataset and rebuilds them on read. The dataset must already be assigned before Write or any
 * read, since the sample width is looked up from its compound type by member name. Read appends
 * the segments of every chunk in order. Each record is decoded with a per-channel byte length
 * derived from the pre and post intervals and the source frame's tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HDF.PInvoke;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    public class DataIOSegment : DataIOBase
    {
        private InfoSegment infoEntity;
        private int sizeT;

        public DataIOSegment(InfoSegment infoSegment)
        {
            Version = 1;
            infoEntity = infoSegment;
        }

        internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
        }

        internal void Write<T>(DataSegment<T> segment) where T : struct
        {
            // Recomputed on every write from the dataset type, so no earlier call is needed to set
            // it.
            sizeT = GetSegmentDataTypeSize();
            dataset.WriteToBuffer(ToArray(segment, sizeT), 1);
        }

        internal List<DataSegment<T>> Read<T>() where T : struct
        {
            var result = new List<DataSegment<T>>();
            SetFilePosToFirstChunk();
            while (true)
            {
                var block = ReadNextChunk<T>();
                if (block == null)
                {
                    break;
                }                

                result.AddRange(block);                
            }
            return result;
        }

        internal List<DataSegment<T>> ReadNextChunk<T>() where T : struct
        {
            var datasets = dataset.ReadNextChunk();
            if (datasets == null)
            {
                return null;
            }


            var datatype = dataset.DataType;

            var size = datatype.Size;
            byte[] datasBase = new byte[size];
            int start = 0;

            var result = new List<DataSegment<T>>();
            var segmenttypesize = GetSegmentDataTypeSize();
            // Bytes per channel = (int)((PreInterval + PostInterval) / Tick) * sample size,
            // truncated before multiplying; a quotient of 50.7 with 4-byte samples gives 200. The
            // cast throws if the source frame is not an InfoBaseAnalog.
            var segmentsize = (int)((infoEntity.PreInterval + infoEntity.PostInterval) / ((InfoBaseAnalog)infoEntity.SourceFrame).Tick) * segmenttypesize;

            for (ulong index = 0; index < datasets.Dims[0]; index++)
            {
                Buffer.BlockCopy(datasets.Data, start, datasBase, 0, size);
                DataSegment<T> data = ToSegment<T>(datasBase, segmentsize, segmenttypesize);

                result.Add(data);
                start += size;
            }

            return result;
        }

        private byte[] ToArray<T>(DataSegment<T> segment, int sizeT) where T : struct
        {            
            List<byte> result = new List<byte>();
            result.AddRange(BitConverter.GetBytes(segment.TimeStamp));
                        
            // Each channel becomes its 4-byte ID followed by its raw samples; a null or empty
            // array writes only the ID.
            foreach (var key in segment.Segments.Keys)
            {
                result.AddRange(BitConverter.GetBytes(key));

                if (segment.Segments[key] != null)
                {
                    int size = segment.Segments[key].Length * sizeT;
                    if (size > 0)
                    {
                        byte[] bytes = new byte[size];
                        Buffer.BlockCopy(segment.Segments[key], 0, bytes, 0, size);
                        result.AddRange(bytes);
                    }
                }
            }
            
            return result.ToArray();
        }

        private DataSegment<T> ToSegment<T>(byte[] array, int segmentSize, int sizeT) where T : struct
        {
            int start = 0;

            // Decoding mirrors ToArray: 8-byte timestamp, then repeated 4-byte ID plus segmentSize
            // bytes, so one 200-byte channel fills a 212-byte record.
            long timestamp = BitConverter.ToInt64(array, start);
            start += 8;

            var analogs = new Dictionary<int, T[]>();
            // The loop stops once the offset reaches the end of the record.
            while (start < array.Length)
            {
                int analogId = BitConverter.ToInt32(array, start);
                start += 4;

                // Every channel gets segmentSize / sizeT elements, such as 200 / 4 = 50, whatever
                // length was written.
                var samples = new T[segmentSize / sizeT];
                Buffer.BlockCopy(array, start, samples, 0, segmentSize);
                start += segmentSize;

                // Add throws if a channel ID repeats within one record.
                analogs.Add(analogId, samples);
            }

            return new DataSegment<T>(infoEntity.ID, timestamp, false, analogs, -1);            
        }

        /// <summary>
        /// Returns the size of the first compound member whose name contains "Sample" and throws
        /// ArgumentOutOfRangeException when none does.
        /// </summary>
        private int GetSegmentDataTypeSize()
        {
            for (int i = 0; i < dataset.DataType.CompoundTypes.Count; i++)
            {
                if (dataset.DataType.CompoundTypes[i].CompoundMemberName.Contains("Sample"))
                {
                    return dataset.DataType.CompoundTypes[i].Size;
                }
            }
            throw new ArgumentOutOfRangeException("_datatype", "Unknown type");
        }
    }
}
