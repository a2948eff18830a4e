using System;
using System.Collections.Generic;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// Settings of the footprint analyzer: the spike detection on the STAs (threshold as a multiple of the
    /// unit's standard deviation, polarity, cutout window), a spatial Gaussian on the STAs, the minimum
    /// number of sensors of an axon path and the Savitzky-Golay smoothing of the path.
    /// </summary>
    public class SettingsFootprintAnalyzer : SettingsBase
    {
        /// <summary>
        /// Type name of the settings in files.
        /// </summary>
        public static string Type = "SettingsFootprintAnalyzer";

        /// <summary>
        /// Type ID of the settings in files.
        /// </summary>
        public static Guid TypeID = Guid.Parse("50D813CD-45EC-4B7C-AB97-6E68A482EE9A");

        private const string SpikeDetectorPrefix = "SpikeDetector.";

        /// <summary>
        /// Initializes the settings: threshold 5, no Gaussian, axons of at least 7 sensors, smoothing
        /// frame 7 and order 3.
        /// </summary>
        /// <param name="name">The instance name.</param>
        public SettingsFootprintAnalyzer(string name)
        {
            Version = 1;
            Notify = true;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            SpikeDetector = new SettingsSpikeDetector(name + "SpikeDetector");
            ApplyGaussianFilter = false;
            MinAxonLength = 7;
            SmoothingFilterFrameLength = 7;
            SmoothingFilterOrder = 3;
        }

        /// <summary>
        /// Gets or sets the spike detection on the STAs.
        /// </summary>
        public SettingsSpikeDetector SpikeDetector { get; set; }

        /// <summary>
        /// Gets or sets whether the STAs are smoothed with a spatial Gaussian (sigma 1 sensor) before the
        /// spikes are searched.
        /// </summary>
        public bool ApplyGaussianFilter { get; set; }

        /// <summary>
        /// Gets or sets the minimum number of sensors on an axon path.
        /// </summary>
        public int MinAxonLength { get; set; }

        /// <summary>
        /// Gets or sets the frame length (odd, in path points) of the path smoothing.
        /// </summary>
        public int SmoothingFilterFrameLength { get; set; }

        /// <summary>
        /// Gets or sets the polynomial order of the path smoothing.
        /// </summary>
        public int SmoothingFilterOrder { get; set; }

        /// <summary>
        /// Copies all parameters from another SettingsFootprintAnalyzer; other types are ignored.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom != null && copyFrom.GetType() == typeof(SettingsFootprintAnalyzer))
            {
                var s = (SettingsFootprintAnalyzer)copyFrom;
                SpikeDetector.Copy(s.SpikeDetector);
                ApplyGaussianFilter = s.ApplyGaussianFilter;
                MinAxonLength = s.MinAxonLength;
                SmoothingFilterFrameLength = s.SmoothingFilterFrameLength;
                SmoothingFilterOrder = s.SmoothingFilterOrder;
                NotifyReset();
            }
        }

        /// <summary>
        /// Gets the compound member names and types of the record, in <see cref="ToArray"/> order; the
        /// spike detection members follow with the prefix "SpikeDetector.".
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            var result = new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("ApplyGaussianFilter", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("MinAxonLength", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("SmoothingFilterFrameLength", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("SmoothingFilterOrder", enRawDataType.Int32),
            };
            result.AddRange(SpikeDetector.GetH5DataType(SpikeDetectorPrefix));
            return result;
        }

        /// <summary>
        /// Writes the settings as one packed record.
        /// </summary>
        public override byte[] ToArray()
        {
            var buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(ApplyGaussianFilter ? 1 : 0));
            buffer.AddRange(BitConverter.GetBytes(MinAxonLength));
            buffer.AddRange(BitConverter.GetBytes(SmoothingFilterFrameLength));
            buffer.AddRange(BitConverter.GetBytes(SmoothingFilterOrder));
            buffer.AddRange(SpikeDetector.ToArray());
            return buffer.ToArray();
        }

        /// <summary>
        /// Reads the settings back from a record written by <see cref="ToArray"/>.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            ApplyGaussianFilter = BitConverter.ToInt32(buffer, 0) != 0;
            MinAxonLength = BitConverter.ToInt32(buffer, 4);
            SmoothingFilterFrameLength = BitConverter.ToInt32(buffer, 8);
            SmoothingFilterOrder = BitConverter.ToInt32(buffer, 12);
            int offset = 16;
            SpikeDetector.ToObject(buffer, version, ref offset);
        }

        /// <summary>
        /// Value equality over all parameters (exact type only).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(SettingsFootprintAnalyzer))
            {
                return false;
            }
            var s = (SettingsFootprintAnalyzer)obj;
            return Equals(SpikeDetector, s.SpikeDetector) && ApplyGaussianFilter == s.ApplyGaussianFilter &&
                   MinAxonLength == s.MinAxonLength && SmoothingFilterFrameLength == s.SmoothingFilterFrameLength &&
                   SmoothingFilterOrder == s.SmoothingFilterOrder;
        }

        /// <summary>
        /// Hash over the same parameters as <see cref="Equals"/>.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = SpikeDetector != null ? SpikeDetector.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ ApplyGaussianFilter.GetHashCode();
                hashCode = (hashCode * 397) ^ MinAxonLength;
                hashCode = (hashCode * 397) ^ SmoothingFilterFrameLength;
                hashCode = (hashCode * 397) ^ SmoothingFilterOrder;
                return hashCode;
            }
        }
    }
}
