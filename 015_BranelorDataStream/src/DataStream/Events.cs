using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Sub types of event streams.
    /// </summary>
    public enum enEventSubType
    {
        /// <summary>Events of unknown origin.</summary>
        Unknown,
        /// <summary>Level changes of digital inputs.</summary>
        DigitalInput,
        /// <summary>Stimulation events.</summary>
        Stimulation,
        /// <summary>Events entered by the user.</summary>
        User,
    }

    /// <summary>
    /// Describes an event entity. One stored event record is an int32 event ID, an int64 time stamp,
    /// an int64 duration and <see cref="InfoSamples"/> info values of <see cref="RawDataType"/>.
    /// </summary>
    public class InfoEvent : InfoBase
    {
        /// <summary>
        /// Gets or sets the event ID the entity's events carry.
        /// </summary>
        public int EventID { get; set; }

        /// <summary>
        /// Gets or sets the type of the info values.
        /// </summary>
        public enRawDataType RawDataType { get; set; } = enRawDataType.UInt32;

        /// <summary>
        /// Gets or sets the size of one info value in bytes.
        /// </summary>
        public int RawDataBytes { get; set; } = 4;

        /// <summary>
        /// Gets or sets the number of info values of one event.
        /// </summary>
        public int InfoSamples { get; set; } = 1;

        /// <summary>
        /// Gets the compound record type of one stored event: EventID, TimeStamp, Duration, then the
        /// info values "Info1".."InfoN".
        /// </summary>
        public List<Tuple<string, enRawDataType>> GetEventDataType()
        {
            var result = new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("EventID", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("TimeStamp", enRawDataType.TimeStamp),
                new Tuple<string, enRawDataType>("Duration", enRawDataType.Int64),
            };
            for (int i = 1; i <= InfoSamples; i++)
            {
                result.Add(new Tuple<string, enRawDataType>("Info" + i, RawDataType));
            }
            return result;
        }
    }

    /// <summary>
    /// One event: its ID, time stamp and duration (µs) and optional info values.
    /// </summary>
    /// <typeparam name="T">The type of the info values.</typeparam>
    public class DataEvent<T>
    {
        /// <summary>
        /// Gets or sets the event ID.
        /// </summary>
        public int EventID { get; set; }

        /// <summary>
        /// Gets or sets the time stamp in µs.
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the duration in µs.
        /// </summary>
        public long Duration { get; set; }

        /// <summary>
        /// Gets or sets the info values (may be null).
        /// </summary>
        public T[] Info { get; set; }

        /// <summary>
        /// Initializes an event.
        /// </summary>
        public DataEvent(int eventID, long timeStamp, long duration = 0, T[] info = null)
        {
            EventID = eventID;
            TimeStamp = timeStamp;
            Duration = duration;
            Info = info;
        }

        /// <summary>
        /// Gets the stored record: a 4-byte event ID, an 8-byte time stamp, an 8-byte duration, then
        /// sizeT bytes per info value.
        /// </summary>
        /// <param name="sizeT">The size of one info value in bytes.</param>
        public byte[] ToArray(int sizeT)
        {
            int infoBytes = Info == null ? 0 : Info.Length * sizeT;
            var result = new byte[20 + infoBytes];
            Buffer.BlockCopy(BitConverter.GetBytes(EventID), 0, result, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(TimeStamp), 0, result, 4, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(Duration), 0, result, 12, 8);
            if (infoBytes > 0)
            {
                Buffer.BlockCopy(Info, 0, result, 20, infoBytes);
            }
            return result;
        }
    }
}
