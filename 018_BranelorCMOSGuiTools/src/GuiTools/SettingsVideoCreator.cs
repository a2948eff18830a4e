using System;
using System.Collections.Generic;
using System.Drawing;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Settings of a <see cref="VideoCreator"/>: the rate at which frames arrive, the slow-motion
    /// factor the callers derive that rate from, and the size, rate and time stamp of the video.
    /// </summary>
    public class SettingsVideoCreator : SettingsBase
    {
        private static readonly Size[] frameSizes = { new Size(640, 480), new Size(800, 600), new Size(1024, 768), new Size(1280, 720), new Size(1920, 1080) };
        private static readonly int[] frameRates = { 10, 15, 25, 30, 50, 60 };

        /// <summary>
        /// Type name of the settings in files.
        /// </summary>
        public static string Type = "SettingsVideoCreator";

        /// <summary>
        /// Type ID of the settings in files.
        /// </summary>
        public static Guid TypeID = Guid.Parse("C3F1A2D4-6B7E-4F19-8A5C-0D2E4B6F8A13");

        /// <summary>
        /// Initializes the settings: 800 x 600 at 25 frames/s, ten times slower than recorded, with
        /// time stamp.
        /// </summary>
        /// <param name="name">The instance name.</param>
        public SettingsVideoCreator(string name)
        {
            Version = 1;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            FrameSize = new Size(800, 600);
            OutputFrameRate = 25;
            InputFrameRate = 25;
            PlaybackSpeedFactor = 10;
            ShowTimestamp = true;
        }

        /// <summary>
        /// Gets or sets how many of the added frames make one second of video.
        /// </summary>
        public int InputFrameRate { get; set; }

        /// <summary>
        /// Gets or sets the frame rate of the video file.
        /// </summary>
        public int OutputFrameRate { get; set; }

        /// <summary>
        /// Gets or sets how many times slower than recorded the video runs; the callers set
        /// InputFrameRate = 1e6 / PlaybackSpeedFactor / tick (µs).
        /// </summary>
        public int PlaybackSpeedFactor { get; set; }

        /// <summary>
        /// Gets or sets the frame size of the video.
        /// </summary>
        public Size FrameSize { get; set; }

        /// <summary>
        /// Gets or sets whether each frame shows its time stamp.
        /// </summary>
        public bool ShowTimestamp { get; set; }

        /// <summary>
        /// Gets the selectable frame sizes by their text.
        /// </summary>
        public Dictionary<string, Size> SelectableFrameSizes
        {
            get
            {
                var sizes = new Dictionary<string, Size>();
                foreach (Size size in frameSizes)
                {
                    sizes.Add(MakeFrameSizeString(size), size);
                }
                return sizes;
            }
        }

        /// <summary>
        /// Gets the selectable frame rates by their text.
        /// </summary>
        public Dictionary<string, int> SelectableFrameRates
        {
            get
            {
                var rates = new Dictionary<string, int>();
                foreach (int rate in frameRates)
                {
                    rates.Add(MakeFrameRateString(rate), rate);
                }
                return rates;
            }
        }

        /// <summary>
        /// Gets the text of a frame size, e.g. "800 x 600".
        /// </summary>
        public string MakeFrameSizeString(Size size)
        {
            return size.Width + " x " + size.Height;
        }

        /// <summary>
        /// Gets the text of a frame rate, e.g. "25 fps".
        /// </summary>
        public string MakeFrameRateString(int rate)
        {
            return rate + " fps";
        }

        /// <summary>
        /// Copies all values from another SettingsVideoCreator; other types are ignored.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            var s = copyFrom as SettingsVideoCreator;
            if (s != null && copyFrom.GetType() == typeof(SettingsVideoCreator))
            {
                InputFrameRate = s.InputFrameRate;
                OutputFrameRate = s.OutputFrameRate;
                PlaybackSpeedFactor = s.PlaybackSpeedFactor;
                FrameSize = s.FrameSize;
                ShowTimestamp = s.ShowTimestamp;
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
                new Tuple<string, enRawDataType>("OutputFrameRate", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("PlaybackSpeedFactor", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("FrameWidth", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("FrameHeight", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("ShowTimestamp", enRawDataType.Int32),
            };
        }

        /// <summary>
        /// Writes the settings as one packed record (InputFrameRate is derived, not stored).
        /// </summary>
        public override byte[] ToArray()
        {
            var buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(OutputFrameRate));
            buffer.AddRange(BitConverter.GetBytes(PlaybackSpeedFactor));
            buffer.AddRange(BitConverter.GetBytes(FrameSize.Width));
            buffer.AddRange(BitConverter.GetBytes(FrameSize.Height));
            buffer.AddRange(BitConverter.GetBytes(ShowTimestamp ? 1 : 0));
            return buffer.ToArray();
        }

        /// <summary>
        /// Reads the settings back from a record written by <see cref="ToArray"/>.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            OutputFrameRate = BitConverter.ToInt32(buffer, 0);
            PlaybackSpeedFactor = BitConverter.ToInt32(buffer, 4);
            FrameSize = new Size(BitConverter.ToInt32(buffer, 8), BitConverter.ToInt32(buffer, 12));
            ShowTimestamp = BitConverter.ToInt32(buffer, 16) != 0;
        }

        /// <summary>
        /// Value equality over the stored values (exact type only).
        /// </summary>
        public override bool Equals(object obj)
        {
            var s = obj as SettingsVideoCreator;
            return s != null && s.GetType() == GetType() && OutputFrameRate == s.OutputFrameRate &&
                   PlaybackSpeedFactor == s.PlaybackSpeedFactor && FrameSize == s.FrameSize && ShowTimestamp == s.ShowTimestamp;
        }

        /// <summary>
        /// Hash over the same values as <see cref="Equals"/>.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = OutputFrameRate;
                hashCode = (hashCode * 397) ^ PlaybackSpeedFactor;
                hashCode = (hashCode * 397) ^ FrameSize.GetHashCode();
                hashCode = (hashCode * 397) ^ ShowTimestamp.GetHashCode();
                return hashCode;
            }
        }
    }
}
