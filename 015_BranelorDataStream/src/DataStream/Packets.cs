using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Data covering a time span in µs.
    /// </summary>
    public class DataPacket
    {
        /// <summary>
        /// Gets or sets the start in µs.
        /// </summary>
        public long From { get; set; }

        /// <summary>
        /// Gets or sets the end in µs.
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// Initializes a packet.
        /// </summary>
        public DataPacket(long from, long to)
        {
            From = from;
            To = to;
        }
    }

    /// <summary>
    /// The samples of one entity (e.g. one region) from one time stamp on.
    /// </summary>
    /// <typeparam name="T">The sample type.</typeparam>
    public class DataChunk<T>
    {
        /// <summary>
        /// Gets or sets the entity ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the time stamp of the first sample in µs.
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets whether samples before this chunk were lost.
        /// </summary>
        public bool DataLost { get; set; }

        /// <summary>
        /// Gets or sets the samples.
        /// </summary>
        public T[] Data { get; set; }

        /// <summary>
        /// Initializes a chunk.
        /// </summary>
        public DataChunk(int id, long timeStamp, bool dataLost, T[] data)
        {
            ID = id;
            TimeStamp = timeStamp;
            DataLost = dataLost;
            Data = data;
        }
    }

    /// <summary>
    /// A time span of raw data: one chunk per entity ID.
    /// </summary>
    /// <typeparam name="T">The sample type.</typeparam>
    public class RawDataPacket<T> : DataPacket
    {
        /// <summary>
        /// Gets the chunks per entity ID.
        /// </summary>
        public Dictionary<int, DataChunk<T>> Chunks { get; }

        /// <summary>
        /// Initializes a packet.
        /// </summary>
        public RawDataPacket(long from, long to, Dictionary<int, DataChunk<T>> chunks) : base(from, to)
        {
            Chunks = chunks;
        }
    }
}
