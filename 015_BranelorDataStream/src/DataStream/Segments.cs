using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Describes a segment entity: cutouts of an analog source around a time stamp.
    /// </summary>
    public class InfoSegment : InfoBase
    {
        /// <summary>
        /// Gets or sets the time before the time stamp in µs.
        /// </summary>
        public long PreInterval { get; set; }

        /// <summary>
        /// Gets or sets the time after the time stamp in µs.
        /// </summary>
        public long PostInterval { get; set; }

        /// <summary>
        /// Gets or sets the description of the source the segments are cut from (an <see cref="InfoBaseAnalog"/>).
        /// </summary>
        public InfoBase SourceFrame { get; set; }
    }

    /// <summary>
    /// One segment: a time stamp and per channel its samples.
    /// </summary>
    /// <typeparam name="T">The sample type.</typeparam>
    public class DataSegment<T>
    {
        /// <summary>
        /// Gets or sets the segment entity ID.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets or sets the time stamp in µs.
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets whether samples of the segment were lost.
        /// </summary>
        public bool DataLost { get; set; }

        /// <summary>
        /// Gets or sets the samples per channel ID.
        /// </summary>
        public Dictionary<int, T[]> Segments { get; set; }

        /// <summary>
        /// Gets or sets the unit the segment was assigned to (-1: none).
        /// </summary>
        public int UnitID { get; set; }

        /// <summary>
        /// Initializes a segment.
        /// </summary>
        public DataSegment(int id, long timeStamp, bool dataLost, Dictionary<int, T[]> segments, int unitID)
        {
            ID = id;
            TimeStamp = timeStamp;
            DataLost = dataLost;
            Segments = segments;
            UnitID = unitID;
        }
    }
}
