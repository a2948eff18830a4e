using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// Which deflections of the signal count as spikes.
    /// </summary>
    public enum enSpikePolarity
    {
        /// <summary>Deflections below minus the threshold.</summary>
        Negative,
        /// <summary>Deflections above the threshold.</summary>
        Positive,
        /// <summary>Deflections beyond the threshold in either direction.</summary>
        Both
    }

    /// <summary>
    /// How the noise level of a sensor is estimated; the threshold is a multiple of it.
    /// </summary>
    public enum enNoiseMeasure
    {
        /// <summary>Median absolute deviation / 0.6745 (robust against the spikes themselves).</summary>
        MAD,
        /// <summary>Standard deviation of the signal.</summary>
        StdDev
    }

    /// <summary>
    /// Which sample of a detected spike gives its time stamp and the centre of its cutout.
    /// </summary>
    public enum enSpikeAlignment
    {
        /// <summary>The first sample beyond the threshold.</summary>
        Threshold,
        /// <summary>The extreme sample within the dead time after the crossing.</summary>
        Peak
    }

    /// <summary>
    /// Settings of the <see cref="SpikeDetector"/>: a threshold of <see cref="Threshold"/> times a noise
    /// estimate per sensor, the polarity, the dead time after a detection and the cutout around each spike
    /// (all times in µs).
    /// </summary>
    public class SettingsSpikeDetector : SettingsBase
    {
        /// <summary>
        /// Type name of the settings in files.
        /// </summary>
        public static string Type = "SettingsSpikeDetector";

        /// <summary>
        /// Type ID of the settings in files.
        /// </summary>
        public static Guid TypeID = Guid.Parse("1BC2F71B-66BF-4D3F-9892-FCD858980250");

        /// <summary>
        /// Initializes the settings with their defaults: negative spikes beyond 5 MADs, 1 ms dead time,
        /// a cutout of 1 ms before and 2 ms after the spike, with waveforms.
        /// </summary>
        /// <param name="name">The instance name.</param>
        public SettingsSpikeDetector(string name)
        {
            Version = 1;
            Notify = true;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Polarity = enSpikePolarity.Negative;
            NoiseMeasure = enNoiseMeasure.MAD;
            SpikeAlignment = enSpikeAlignment.Peak;
            Threshold = 5;
            DeadTime = 1000;
            PreDetectionInterval = 1000;
            PostDetectionInterval = 2000;
            ExtractWaveform = true;
        }

        /// <summary>
        /// Gets or sets the spike polarity.
        /// </summary>
        public enSpikePolarity Polarity { get; set; }

        /// <summary>
        /// Gets or sets the noise estimate the threshold is scaled by.
        /// </summary>
        public enNoiseMeasure NoiseMeasure { get; set; }

        /// <summary>
        /// Gets or sets the sample the spike is aligned to.
        /// </summary>
        public enSpikeAlignment SpikeAlignment { get; set; }

        /// <summary>
        /// Gets or sets the threshold as a multiple of the noise estimate.
        /// </summary>
        public double Threshold { get; set; }

        /// <summary>
        /// Gets or sets the time after a detection in which no other spike is detected (µs).
        /// </summary>
        public long DeadTime { get; set; }

        /// <summary>
        /// Gets or sets the cutout before the spike time stamp (µs).
        /// </summary>
        public long PreDetectionInterval { get; set; }

        /// <summary>
        /// Gets or sets the cutout after the spike time stamp (µs).
        /// </summary>
        public long PostDetectionInterval { get; set; }

        /// <summary>
        /// Gets or sets whether the spikes get their waveform cutouts (otherwise only time stamps).
        /// </summary>
        public bool ExtractWaveform { get; set; }

        /// <summary>
        /// Gets the names of the selectable polarities.
        /// </summary>
        public List<string> SelectableSpikePolarities => new List<string>(Enum.GetNames(typeof(enSpikePolarity)));

        /// <summary>
        /// Gets the names of the selectable noise measures.
        /// </summary>
        public List<string> SelectableNoiseMeasures => new List<string>(Enum.GetNames(typeof(enNoiseMeasure)));

        /// <summary>
        /// Gets the names of the selectable alignments.
        /// </summary>
        public List<string> SelectableSpikeAlignments => new List<string>(Enum.GetNames(typeof(enSpikeAlignment)));

        /// <summary>
        /// Copies all parameters from another SettingsSpikeDetector; other types are ignored.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom != null && copyFrom.GetType() == typeof(SettingsSpikeDetector))
            {
                var s = (SettingsSpikeDetector)copyFrom;
                Polarity = s.Polarity;
                NoiseMeasure = s.NoiseMeasure;
                SpikeAlignment = s.SpikeAlignment;
                Threshold = s.Threshold;
                DeadTime = s.DeadTime;
                PreDetectionInterval = s.PreDetectionInterval;
                PostDetectionInterval = s.PostDetectionInterval;
                ExtractWaveform = s.ExtractWaveform;
                NotifyReset();
            }
        }

        /// <summary>
        /// Gets the compound member names and types of the record, in <see cref="ToArray"/> order.
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return GetH5DataType(string.Empty);
        }

        /// <summary>
        /// Gets the record members with every name prefixed (for settings that embed these).
        /// </summary>
        internal List<Tuple<string, enRawDataType>> GetH5DataType(string prefix)
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>(prefix + "Polarity", enRawDataType.String),
                new Tuple<string, enRawDataType>(prefix + "NoiseMeasure", enRawDataType.String),
                new Tuple<string, enRawDataType>(prefix + "SpikeAlignment", enRawDataType.String),
                new Tuple<string, enRawDataType>(prefix + "Threshold", enRawDataType.Double),
                new Tuple<string, enRawDataType>(prefix + "DeadTime", enRawDataType.Int64),
                new Tuple<string, enRawDataType>(prefix + "PreDetectionInterval", enRawDataType.Int64),
                new Tuple<string, enRawDataType>(prefix + "PostDetectionInterval", enRawDataType.Int64),
                new Tuple<string, enRawDataType>(prefix + "ExtractWaveform", enRawDataType.Int32),
            };
        }

        /// <summary>
        /// Writes the settings as one packed record; the enums are 8-byte pointers to ANSI strings.
        /// </summary>
        public override byte[] ToArray()
        {
            var buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(Polarity.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(NoiseMeasure.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(SpikeAlignment.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(Threshold));
            buffer.AddRange(BitConverter.GetBytes(DeadTime));
            buffer.AddRange(BitConverter.GetBytes(PreDetectionInterval));
            buffer.AddRange(BitConverter.GetBytes(PostDetectionInterval));
            buffer.AddRange(BitConverter.GetBytes(ExtractWaveform ? 1 : 0));
            return buffer.ToArray();
        }

        /// <summary>
        /// Reads the settings back from a record written by <see cref="ToArray"/>.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            int offset = 0;
            ToObject(buffer, version, ref offset);
        }

        /// <summary>
        /// Reads the record at offset and advances offset past it.
        /// </summary>
        internal void ToObject(byte[] buffer, int version, ref int offset)
        {
            Polarity = (enSpikePolarity)Enum.Parse(typeof(enSpikePolarity), ReadString(buffer, ref offset));
            NoiseMeasure = (enNoiseMeasure)Enum.Parse(typeof(enNoiseMeasure), ReadString(buffer, ref offset));
            SpikeAlignment = (enSpikeAlignment)Enum.Parse(typeof(enSpikeAlignment), ReadString(buffer, ref offset));
            Threshold = BitConverter.ToDouble(buffer, offset);
            offset += 8;
            DeadTime = BitConverter.ToInt64(buffer, offset);
            offset += 8;
            PreDetectionInterval = BitConverter.ToInt64(buffer, offset);
            offset += 8;
            PostDetectionInterval = BitConverter.ToInt64(buffer, offset);
            offset += 8;
            ExtractWaveform = BitConverter.ToInt32(buffer, offset) != 0;
            offset += 4;
        }

        /// <summary>
        /// Reads an 8-byte char* member and advances offset.
        /// </summary>
        internal static string ReadString(byte[] buffer, ref int offset)
        {
            string text = Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset)));
            offset += 8;
            return text;
        }

        /// <summary>
        /// Value equality over all parameters (exact type only).
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(SettingsSpikeDetector))
            {
                return false;
            }
            var s = (SettingsSpikeDetector)obj;
            return Polarity == s.Polarity && NoiseMeasure == s.NoiseMeasure && SpikeAlignment == s.SpikeAlignment &&
                   Threshold == s.Threshold && DeadTime == s.DeadTime && PreDetectionInterval == s.PreDetectionInterval &&
                   PostDetectionInterval == s.PostDetectionInterval && ExtractWaveform == s.ExtractWaveform;
        }

        /// <summary>
        /// Hash over the same parameters as <see cref="Equals"/>.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int)Polarity;
                hashCode = (hashCode * 397) ^ (int)NoiseMeasure;
                hashCode = (hashCode * 397) ^ (int)SpikeAlignment;
                hashCode = (hashCode * 397) ^ Threshold.GetHashCode();
                hashCode = (hashCode * 397) ^ DeadTime.GetHashCode();
                hashCode = (hashCode * 397) ^ PreDetectionInterval.GetHashCode();
                hashCode = (hashCode * 397) ^ PostDetectionInterval.GetHashCode();
                hashCode = (hashCode * 397) ^ ExtractWaveform.GetHashCode();
                return hashCode;
            }
        }
    }
}
