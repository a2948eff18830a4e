/*
 * Writes event records into an HDF5 dataset and reads them back grouped by event ID. The
 * constructor takes the sample width and type from the first meta entry. CreateDataset must run
 * before any Write or read, since they all use the dataset it assigns. Read loops over
 * ReadNextChunk until it returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HDF.PInvoke;
using Branelor.DataStream;

namespace Branelor.Hdf5.FileIO
{
    public class DataIOEvent : DataIOBase
    {
        /// <summary>
        /// Represents the Meta inforamation.
        /// </summary>
        public Dictionary<int, InfoEvent> Meta { get; private set; }

        private ulong chunkItems = 100;
        private int infoSamples = 1;

        private int sizeT;

        private enRawDataType rawDataType;
        

        /// <summary>
        /// Initializes a new instance of <see cref="DataIOEvent"/>.
        /// </summary>
        /// <param name="meta">The Meta data.</param>
        public DataIOEvent(Dictionary<int, InfoEvent> meta)
        {
            Version = 1;
            Meta = meta;

            // Only the first meta entry is consulted, so an empty dictionary throws here, and that
            // entry's sample width stands for every event ID.
            var keysl = new List<int>(Meta.Keys);
            sizeT = Meta[keysl[0]].RawDataBytes;
            rawDataType = Meta[keysl[0]].RawDataType;            
        }

        internal override void CreateDataset(Hdf5Group group, string name, Dictionary<Filter.TypeId, Filter> filterPipeline)
        {
            ulong[] chunk = new ulong[] { chunkItems };
            ulong[] maxChunk = new ulong[] { ulong.MaxValue };
            ulong[] maxDims = new ulong[] { chunkItems };

            identifier = new Identifier { Instance = name, InstanceID = Guid.NewGuid(), Type = BaseH5IO.TypeEventEntityData, TypeID = BaseH5IO.TypeIDEventEntityData };
            var keysl = new List<int>(Meta.Keys);
            dataset = group.Datasets.Add(identifier.Instance);
            dataset.Initialize(filterPipeline, Meta[keysl[0]].GetEventDataType(), chunk, maxChunk, maxDims);
            identifier.Write(dataset);
            dataset.Attributes.Add("Version", Version);
        }

        internal void Write<T>(DataEvent<T> evt) where T : struct
        {            
            dataset.WriteToBuffer(evt.ToArray(sizeT), 1);
        }

        internal void Write<T>(int eventID, long timeStamp, long duration, T[] info = null) where T : struct
        {
            dataset.WriteToBuffer(ToArray(eventID, timeStamp, duration, info), 1);
        }

        internal Dictionary<int, List<DataEvent<T>>> Read<T>() where T: struct
        {
            var result = new Dictionary<int, List<DataEvent<T>>>();
            SetFilePosToFirstChunk();
            while (true)
            {
                var block = ReadNextChunk<T>();
                if(block == null)
                {
                    break;
                }

                foreach(var evt in block)
                {
                    // A list is created the first time an ID appears, and events keep their file
                    // order within it.
                    if(!result.ContainsKey(evt.EventID))
                    {
                        result.Add(evt.EventID, new List<DataEvent<T>>());
                    }   
                    result[evt.EventID].Add(evt);
                }
            }
            return result;
        }

        internal List<DataEvent<T>> ReadNextChunk<T>() where T: struct
        {
            var datas = dataset.ReadNextChunk();
            if (datas == null)
            {
                return null;
            }

            // Records are sliced at the dataset type's fixed size: with a 26-byte type, record i
            // is copied from byte 26*i, for Dims[0] records.
            var size = dataset.DataType.Size;


            byte[] datasBase = new byte[size];
            int start = 0;

            var result = new List<DataEvent<T>>();
            for (ulong index = 0; index < datas.Dims[0]; index++)
            {
                Buffer.BlockCopy(datas.Data, start, datasBase, 0, size);
                DataEvent<T> data = datasBase.ToEvent<T>(sizeT);

                result.Add(data);
                start += size;
            }
            
            return result;
        }

        private byte[] ToArray<T>(int eventID, long timeStamp, long duration, T[] info = null) where T: struct
        {
            List<byte> result = new List<byte>();
            // Layout is a 4-byte event ID, an 8-byte timestamp and an 8-byte duration in machine
            // byte order, then the info samples; three 2-byte samples give 4+8+8+6 = 26 bytes.
            result.AddRange(BitConverter.GetBytes(eventID));
            result.AddRange(BitConverter.GetBytes(timeStamp));
            result.AddRange(BitConverter.GetBytes(duration));

            if (info != null)
            {
                // The width comes from this event's own meta entry, so an ID absent from Meta
                // throws KeyNotFoundException; a null info writes only the 20-byte header.
                byte[] bytes = new byte[info.Length * Meta[eventID].RawDataBytes];
                Buffer.BlockCopy(info, 0, bytes, 0, bytes.Length);
                result.AddRange(bytes);
            }            

            return result.ToArray();
        }
    }
}
