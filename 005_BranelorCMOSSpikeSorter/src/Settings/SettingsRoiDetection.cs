using System;
using System.Collections.Generic;
using Branelor.CMOS.Base;
using Branelor.Hdf5.FileIO;

// ReSharper disable once InconsistentNaming
namespace Branelor.CMOS.SpikeSorter.Settings
{
    public class SettingsRoiDetection : SettingsBase
    {
        public static string Type = "SettingsRoiDetection";
        public static Guid TypeID = Guid.Parse("C7D23018-9006-45FE-942F-C5D0F9CDE284");

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsRoiDetection" /> class.
        /// </summary>
        /// <param name="name">The name. Unique identification of a Tool in file system.</param>
        public SettingsRoiDetection(string name)
        {
            // Version 2 added the three TCE dimensions; ToObject reads them only when the stored
            // version is above 1.
            Version = 2;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            EventsPerSec = 2;
            OverlapThreshold = 0.1M;
            // Expressed as an area: 13*13 gives 169.
            MaxRoiSize = 13*13;
            RejectThreshold = 0.7M;
            TCEDetectionTimeDim = 1;
            TCEDetectionXDim = 1;
            TCEDetectionYDim = 1;
        }

        /// <summary>
        /// Gets or sets the overlap threshold.
        /// </summary>
        /// <value>The overlap threshold.</value>
        public decimal OverlapThreshold { get; set; }

        /// <summary>
        /// Gets or sets the events per second.
        /// </summary>
        /// <value>The events per second.</value>
        public decimal EventsPerSec { get; set; }

        /// <summary>
        /// Gets or sets the maximum roi size.
        /// </summary>
        /// <value>The maximum roi size.</value>
        public int MaxRoiSize { get; set; }

        public decimal RejectThreshold { get; set; }

        /// <summary>
        /// Copies all parameters from SettingsRoiDetection.
        /// </summary>
        /// <param name="copyFrom">The SettingsBase object to copy from.</param>
        public override void Copy(SettingsBase copyFrom)
        {
            var copySettings = copyFrom as SettingsRoiDetection;
            if (copySettings != null)
            {
                EventsPerSec = copySettings.EventsPerSec;
                OverlapThreshold = copySettings.OverlapThreshold;
                MaxRoiSize = copySettings.MaxRoiSize;
                RejectThreshold = copySettings.RejectThreshold;
                TCEDetectionTimeDim = copySettings.TCEDetectionTimeDim;
                TCEDetectionXDim = copySettings.TCEDetectionXDim;
                TCEDetectionYDim = copySettings.TCEDetectionYDim;

                NotifyReset();
            }
        }

        public int TCEDetectionTimeDim { get; set; }
        public int TCEDetectionXDim { get; set; }
        public int TCEDetectionYDim { get; set; }

        /// <summary>
        /// This function creates a byte array from the data in the class.
        /// </summary>
        /// <returns>byte[] with the settings in the class></returns>
        public override byte[] ToArray()
        {
            var buffer = new List<byte>();
            // Decimals are stored as doubles, so values like 0.1 can come back slightly different
            // after a round trip and then fail the exact decimal comparison in Equals.
            buffer.AddRange(BitConverter.GetBytes((double)EventsPerSec));
            buffer.AddRange(BitConverter.GetBytes((double)OverlapThreshold));
            // Layout is double, double, int, double, then three ints: 8+8+4+8+4+4+4 = 40 bytes.
            buffer.AddRange(BitConverter.GetBytes(MaxRoiSize));
            buffer.AddRange(BitConverter.GetBytes((double) RejectThreshold));
            buffer.AddRange(BitConverter.GetBytes(TCEDetectionTimeDim));
            buffer.AddRange(BitConverter.GetBytes(TCEDetectionXDim));
            buffer.AddRange(BitConverter.GetBytes(TCEDetectionYDim));
            return buffer.ToArray();
        }

        /// <summary>
        /// This function expands the data in buffer to the class parameters.
        /// </summary>
        /// <param name="buffer">byte[] got from H5 with file.</param>
        /// <param name="version">byte[] got from H5 with file.</param>
        public override void ToObject(byte[] buffer, int version)
        {
            var offset = 0;
            ToObject(buffer, version, ref offset);
        }

        public void ToObject(byte[] buffer, int version, ref int offset)
        {
            EventsPerSec = (decimal)BitConverter.ToDouble(buffer, offset);
            offset += 8;

            OverlapThreshold = (decimal)BitConverter.ToDouble(buffer, offset);
            offset += 8;

            MaxRoiSize = BitConverter.ToInt32(buffer, offset);
            offset += 4;

            RejectThreshold = (decimal)BitConverter.ToDouble(buffer, offset);
            offset += 8;

            // Version 1 buffers end after RejectThreshold (28 bytes); the TCE dimensions then keep
            // whatever values the object already had, the constructor's 1 on a fresh instance.
            if (version > 1)
            {
                TCEDetectionTimeDim = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                TCEDetectionXDim = BitConverter.ToInt32(buffer, offset);
                offset += 4;

                TCEDetectionYDim = BitConverter.ToInt32(buffer, offset);
                offset += 4;
            }
        }

        /// <summary>
        /// This function returns the dataset types and names for the H5 file. Function will later be extended when
        /// the dataset will expand.
        /// </summary>
        public override List<Tuple<string, DataStream.enRawDataType>> GetH5DataType()
        {
            // Order and types must match ToArray field for field.
            return new List<Tuple<string, DataStream.enRawDataType>>()
            {
                new Tuple<string, DataStream.enRawDataType>("EventsPerSec", DataStream.enRawDataType.Double),
                new Tuple<string, DataStream.enRawDataType>("OverlapThreshold", DataStream.enRawDataType.Double),
                new Tuple<string, DataStream.enRawDataType>("MaxRoiSize", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("RejectThreshold", DataStream.enRawDataType.Double),
                new Tuple<string, DataStream.enRawDataType>("TCEDetectionTimeDim", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("TCEDetectionXDim", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("TCEDetectionYDim", DataStream.enRawDataType.Int32)
            };
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(SettingsRoiDetection)) return false;
            return Equals((SettingsRoiDetection)obj);
        }

        private bool Equals(SettingsRoiDetection other)
        {
            return EventsPerSec == other.EventsPerSec
                   && OverlapThreshold == other.OverlapThreshold
                   && MaxRoiSize == other.MaxRoiSize
                   && RejectThreshold == other.RejectThreshold
                   && TCEDetectionTimeDim == other.TCEDetectionTimeDim
                   && TCEDetectionXDim == other.TCEDetectionXDim
                   && TCEDetectionYDim == other.TCEDetectionYDim;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = EventsPerSec.GetHashCode();
                hashCode = (hashCode * 397) ^ OverlapThreshold.GetHashCode();
                hashCode = (hashCode * 397) ^ MaxRoiSize;
                hashCode = (hashCode * 397) ^ RejectThreshold.GetHashCode();
                hashCode = (hashCode * 397) ^ TCEDetectionTimeDim;
                hashCode = (hashCode * 397) ^ TCEDetectionXDim;
                hashCode = (hashCode * 397) ^ TCEDetectionYDim;
                return hashCode;
            }
        }
    }
}
