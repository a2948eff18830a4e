/*
 * Holds the description of one recording: its sensor frame, tick, duration, chip type and
 * recording ID. A per-sample count is derived from tick and duration. DataSourceConverter,
 * returned by the Converter property, writes these fields to bytes and reads them back in the same
 * fixed order.
 */
using System;
using System.Collections.Generic;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
    /// <summary>
    /// Stream DC message templates
    /// </summary>
    [BranelorConvertableType]
    public class DataSourceInfo
    {
        #region properties

        /// <summary>
        /// Frame.
        /// </summary>
        public Frame SensorFrame { get; set; }

        /// <summary>
        /// Start tick.
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Duration in ticks.
        /// </summary>
        public long Duration { get; set; }
        
        /// <summary>
        /// Chip type;
        /// </summary>
        public enChipType Type { get; set; }
        /// <summary>
        /// Written as the UTF-8 bytes of its string form and parsed back with Guid.Parse.
        /// </summary>
        public Guid RecordingID { get; set; }

        /// <summary>
        /// Number of samples.
        /// </summary>
        public int NSamp => Tick <= 0L ? 0 : (int)(Duration / Tick);

        #endregion


        #region ctor

        /// <summary>
        /// Stream info template ctor.
        /// </summary>
        /// <param name="sensorFrame">Frame on the sensor.</param>
        /// <param name="tick">Sampling rate.</param>
        public DataSourceInfo(Frame sensorFrame, long tick, long duration,enChipType type, Guid id)
        {
            this.SensorFrame = sensorFrame;
            this.Duration = duration;
            this.Tick = tick;
            this.Type = type;
            RecordingID = id;
        }
        #endregion

        #region Converter

        /// <summary>
        /// Return converter for data
        /// </summary>
        [BranelorConverter] public static ITypeConverter Converter => GetConverter();

        /// <summary>
        /// A new converter is made each time Converter is read.
        /// </summary>
        private static ITypeConverter GetConverter()
        {
            return new DataSourceConverter();
        }

        #endregion
    }

    /// <summary>
    /// Layout: four frame edges, then Tick and Duration, then the chip type as Int32, then an Int32
    /// length and the UTF-8 ID string. The default Guid string has 36 characters, so a record spans
    /// 76 bytes if each frame edge takes 4 bytes. BitConverter uses the machine's byte order, so
    /// both sides must share it.
    /// </summary>
    internal class DataSourceConverter : BaseTypeConverter
    {
        public override byte[] Encode(object parameter)
        {
            var dataSource = (DataSourceInfo)parameter;
            var enc = System.Text.Encoding.UTF8;
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(dataSource.SensorFrame.Left));
            data.AddRange(BitConverter.GetBytes(dataSource.SensorFrame.Top));
            data.AddRange(BitConverter.GetBytes(dataSource.SensorFrame.Right));
            data.AddRange(BitConverter.GetBytes(dataSource.SensorFrame.Bottom));
            data.AddRange(BitConverter.GetBytes(dataSource.Tick));
            data.AddRange(BitConverter.GetBytes(dataSource.Duration));
            data.AddRange(BitConverter.GetBytes((int)dataSource.Type));
            // The ID is length-prefixed so that Decode knows how many bytes to read.
            var anArray = enc.GetBytes((string)dataSource.RecordingID.ToString());
            data.AddRange(BitConverter.GetBytes(anArray.Length));
            data.AddRange(anArray);
            return data.ToArray();
        }


        /// <summary>
        /// Reads the fields in the order Encode wrote them and moves offset past the record, so the
        /// caller can go on decoding after it.
        /// </summary>
        public override object Decode(byte[] array, ref int offset)
        {
            var enc = System.Text.Encoding.UTF8;
            var left = BitConverter.ToInt32(array, offset);
            offset += 4;
            var top = BitConverter.ToInt32(array, offset);
            offset += 4;
            var right = BitConverter.ToInt32(array, offset);
            offset += 4;
            var bottom = BitConverter.ToInt32(array, offset);
            offset += 4;
            var tick = BitConverter.ToInt64(array, offset);
            offset += 8;
            var duration = BitConverter.ToInt64(array, offset);
            offset += 8;
            
            var frame = new Frame(left, top, right, bottom);

            var type = BitConverter.ToInt32(array, offset);
            offset += 4;

            var chipType = (enChipType)type;

            var count = BitConverter.ToInt32(array, offset);
            offset += 4;
            var id = enc.GetString(array, offset, count);
            offset += count;
            // Guid.Parse throws if the bytes do not form a valid GUID string.
            DataSourceInfo source = new DataSourceInfo(frame, tick, duration, chipType, Guid.Parse(id));
            return source;
        }
    }

}
