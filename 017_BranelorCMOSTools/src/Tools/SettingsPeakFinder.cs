using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// How the activity of a sensor is taken from its neighbourhood before the peaks are searched.
    /// </summary>
    public enum enExtractMethod
    {
        /// <summary>The Gaussian-weighted sum of the spike counts around the sensor.</summary>
        Sum
    }

    /// <summary>
    /// Settings of the <see cref="PeakFinder"/>: the activity extraction, the spatial smoothing (sigma in
    /// sensors) and the minimum number of spikes of a selected sensor.
    /// </summary>
    public class SettingsPeakFinder : SettingsBase
    {
        private int minimumSpikes;
        private decimal spatialFilterSmoothing;

        /// <summary>
        /// Type name of the settings in files.
        /// </summary>
        public static string Type = "SettingsPeakFinder";

        /// <summary>
        /// Type ID of the settings in files.
        /// </summary>
        public static Guid TypeID = Guid.Parse("1959A0E4-29F4-4AC6-B4C3-8844F64C01E2");

        /// <summary>
        /// Raised when <see cref="MinimumSpikes"/> changes.
        /// </summary>
        public event Action EvtMinimumSpikes;

        /// <summary>
        /// Raised when <see cref="SpatialFilterSmoothing"/> changes.
        /// </summary>
        public event Action EvtSpatialFilterSmoothing;

        /// <summary>
        /// Initializes the settings: Sum, smoothing 1 sensor, at least 10 spikes.
        /// </summary>
        /// <param name="name">The instance name.</param>
        public SettingsPeakFinder(string name)
        {
            Version = 1;
            Notify = true;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            ExtractMethod = enExtractMethod.Sum;
            spatialFilterSmoothing = 1.0m;
            minimumSpikes = 10;
        }

        /// <summary>
        /// Gets or sets the activity extraction.
        /// </summary>
        public enExtractMethod ExtractMethod { get; set; }

        /// <summary>
        /// Gets or sets the sigma of the spatial Gaussian smoothing in sensors (0: none).
        /// </summary>
        public decimal SpatialFilterSmoothing
        {
            get { return spatialFilterSmoothing; }
            set
            {
                if (spatialFilterSmoothing != value)
                {
                    spatialFilterSmoothing = value;
                    EvtSpatialFilterSmoothing?.Invoke();
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum spike count of a selected sensor.
        /// </summary>
        public int MinimumSpikes
        {
            get { return minimumSpikes; }
            set
            {
                if (minimumSpikes != value)
                {
                    minimumSpikes = value;
                    EvtMinimumSpikes?.Invoke();
                }
            }
        }

        /// <summary>
        /// Gets the names of the selectable extraction methods.
        /// </summary>
        public List<string> SelectableExtractMethod => new List<string>(Enum.GetNames(typeof(enExtractMethod)));

        /// <summary>
        /// Copies all parameters from another SettingsPeakFinder; other types are ignored.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom != null && copyFrom.GetType() == typeof(SettingsPeakFinder))
            {
                var s = (SettingsPeakFinder)copyFrom;
                ExtractMethod = s.ExtractMethod;
                SpatialFilterSmoothing = s.SpatialFilterSmoothing;
                MinimumSpikes = s.MinimumSpikes;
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
                new Tuple<string, enRawDataType>("ExtractMethod", enRawDataType.String),
                new Tuple<string, enRawDataType>("SpatialFilterSmoothing", enRawDataType.Double),
                new Tuple<string, enRawDataType>("MinimumSpikes", enRawDataType.Int32),
            };
        }

        /// <summary>
        /// Writes the settings as one packed record; the enum is an 8-byte pointer to an ANSI string.
        /// </summary>
        public override byte[] ToArray()
        {
            var buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(ExtractMethod.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes((double)SpatialFilterSmoothing));
            buffer.AddRange(BitConverter.GetBytes(MinimumSpikes));
            return buffer.ToArray();
        }

        /// <summary>
        /// Reads the settings back from a record written by <see cref="ToArray"/>.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            int offset = 0;
            ExtractMethod = (enExtractMethod)Enum.Parse(typeof(enExtractMethod), SettingsSpikeDetector.ReadString(buffer, ref offset));
            SpatialFilterSmoothing = (decimal)BitConverter.ToDouble(buffer, offset);
            offset += 8;
            MinimumSpikes = BitConverter.ToInt32(buffer, offset);
        }

        /// <summary>
        /// Value equality over all parameters (exact type only).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(SettingsPeakFinder))
            {
                return false;
            }
            var s = (SettingsPeakFinder)obj;
            return ExtractMethod == s.ExtractMethod && SpatialFilterSmoothing == s.SpatialFilterSmoothing && MinimumSpikes == s.MinimumSpikes;
        }

        /// <summary>
        /// Hash over the same parameters as <see cref="Equals"/>.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int)ExtractMethod;
                hashCode = (hashCode * 397) ^ SpatialFilterSmoothing.GetHashCode();
                hashCode = (hashCode * 397) ^ MinimumSpikes;
                return hashCode;
            }
        }
    }
}
