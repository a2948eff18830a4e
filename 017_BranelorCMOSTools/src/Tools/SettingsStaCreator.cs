using System;
using System.Collections.Generic;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// Settings of the <see cref="StaCreator"/>: the averaging window around each time stamp (µs) and the
    /// number of events a unit needs to get an STA.
    /// </summary>
    public class SettingsStaCreator : SettingsBase
    {
        private long preSpikeInterval;
        private long postSpikeInterval;

        /// <summary>
        /// Type name of the settings in files.
        /// </summary>
        public static string Type = "SettingsStaCreator";

        /// <summary>
        /// Type ID of the settings in files.
        /// </summary>
        public static Guid TypeID = Guid.Parse("8F07AFD3-C1DE-48A6-B9F2-12E219E49DFD");

        /// <summary>
        /// Raised when <see cref="PreSpikeInterval"/> changes.
        /// </summary>
        public event Action EvtPreSpikeInterval;

        /// <summary>
        /// Raised when <see cref="PostSpikeInterval"/> changes.
        /// </summary>
        public event Action EvtPostSpikeInterval;

        /// <summary>
        /// Initializes the settings: 1 ms before and 4 ms after each event, at least 10 events.
        /// </summary>
        /// <param name="name">The instance name.</param>
        public SettingsStaCreator(string name)
        {
            Version = 1;
            Notify = true;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            preSpikeInterval = 1000;
            postSpikeInterval = 4000;
            MinimumEventCount = 10;
        }

        /// <summary>
        /// Gets or sets the window before each event (µs).
        /// </summary>
        public long PreSpikeInterval
        {
            get { return preSpikeInterval; }
            set
            {
                if (preSpikeInterval != value)
                {
                    preSpikeInterval = value;
                    EvtPreSpikeInterval?.Invoke();
                }
            }
        }

        /// <summary>
        /// Gets or sets the window after each event (µs).
        /// </summary>
        public long PostSpikeInterval
        {
            get { return postSpikeInterval; }
            set
            {
                if (postSpikeInterval != value)
                {
                    postSpikeInterval = value;
                    EvtPostSpikeInterval?.Invoke();
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of averaged events (sweeps) a unit needs to get an STA.
        /// </summary>
        public int MinimumEventCount { get; set; }

        /// <summary>
        /// Copies all parameters from another SettingsStaCreator; other types are ignored.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom != null && copyFrom.GetType() == typeof(SettingsStaCreator))
            {
                var s = (SettingsStaCreator)copyFrom;
                PreSpikeInterval = s.PreSpikeInterval;
                PostSpikeInterval = s.PostSpikeInterval;
                MinimumEventCount = s.MinimumEventCount;
                NotifyReset();
            }
        }

        /// <summary>
        /// Gets the compound member names and types of the record, in <see cref="ToArray"/> order.
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("PreSpikeInterval", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("PostSpikeInterval", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("MinimumEventCount", enRawDataType.Int32),
            };
        }

        /// <summary>
        /// Writes the settings as one packed record.
        /// </summary>
        public override byte[] ToArray()
        {
            var buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(PreSpikeInterval));
            buffer.AddRange(BitConverter.GetBytes(PostSpikeInterval));
            buffer.AddRange(BitConverter.GetBytes(MinimumEventCount));
            return buffer.ToArray();
        }

        /// <summary>
        /// Reads the settings back from a record written by <see cref="ToArray"/>.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            PreSpikeInterval = BitConverter.ToInt64(buffer, 0);
            PostSpikeInterval = BitConverter.ToInt64(buffer, 8);
            MinimumEventCount = BitConverter.ToInt32(buffer, 16);
        }

        /// <summary>
        /// Value equality over all parameters (exact type only).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(SettingsStaCreator))
            {
                return false;
            }
            var s = (SettingsStaCreator)obj;
            return PreSpikeInterval == s.PreSpikeInterval && PostSpikeInterval == s.PostSpikeInterval && MinimumEventCount == s.MinimumEventCount;
        }

        /// <summary>
        /// Hash over the same parameters as <see cref="Equals"/>.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = PreSpikeInterval.GetHashCode();
                hashCode = (hashCode * 397) ^ PostSpikeInterval.GetHashCode();
                hashCode = (hashCode * 397) ^ MinimumEventCount;
                return hashCode;
            }
        }
    }
}
