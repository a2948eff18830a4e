using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using IxvoVex;
using static Branelor.MathTools.Interpolate;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Makes colour maps of a sensor chip from data packets. Each packet holds the frames of one
    /// sensor region (<see cref="SensorRois"/>); its value per sensor follows
    /// <see cref="SettingsMapCreator.ActivityType"/>. IxvoVex's MapCreator colours the values (range,
    /// palette, inversion); the map has one pixel per sensor of <see cref="ChipRegion"/>, for the
    /// views to scale, and sensors outside every region stay transparent. Each map goes out
    /// through <see cref="EvtData"/>.
    /// </summary>
    public class MapCreator
    {
        /// <summary>
        /// Arguments of <see cref="EvtData"/>: one map.
        /// </summary>
        public class DataEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the map, one pixel per chip sensor, the chip's first column at the left and its
            /// first row at the top.
            /// </summary>
            public Bitmap Map { get; private set; }

            /// <summary>
            /// Gets whether the range or the colours differ from the previous map (the legend needs
            /// an update).
            /// </summary>
            public bool UpdateColors { get; private set; }

            /// <summary>
            /// Gets the value shown with the first colour.
            /// </summary>
            public long MapMin { get; private set; }

            /// <summary>
            /// Gets the value shown with the last colour.
            /// </summary>
            public long MapMax { get; private set; }

            /// <summary>
            /// Gets the colours from MapMin to MapMax.
            /// </summary>
            public List<Color> Colors { get; private set; }

            /// <summary>
            /// Gets the time stamp of the data (µs; From of the first packet).
            /// </summary>
            public long TimeStamp { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public DataEventArgs(Bitmap map, bool updateColors, long mapMin, long mapMax, List<Color> colors, long timeStamp)
            {
                Map = map;
                UpdateColors = updateColors;
                MapMin = mapMin;
                MapMax = mapMax;
                Colors = colors;
                TimeStamp = timeStamp;
            }
        }

        /// <summary>
        /// Pixels per sensor of IxvoVex's rendering, which the sensor colours are read from; its
        /// nearest-neighbour field is exact at the sensor centres from 3 up.
        /// </summary>
        private const int renderScale = 4;

        private readonly object sync = new object();
        private readonly SynchronizationContext viewContext = SynchronizationContext.Current;
        private readonly Thread viewThread = Thread.CurrentThread;
        private readonly IxvoVex.MapCreator map;
        private readonly MapCreatorProperty property;
        private Frame chipRegion;
        private Frame layoutRegion;
        private Dictionary<int, InfoFrame> sensorRois = new Dictionary<int, InfoFrame>();
        private List<int> channelIDs = new List<int>();
        private Bitmap lastBitmap;
        private List<Color> lastColors;
        private string lastColorKey;

        /// <summary>
        /// Raised with every map that <see cref="Work"/> makes: through the context of the thread that
        /// made this creator when it had one (the views' UI thread), else on the calling thread.
        /// </summary>
        public event Action<DataEventArgs> EvtData;

        /// <summary>
        /// Initializes a map creator with default settings.
        /// </summary>
        /// <param name="name">The instance name of its settings.</param>
        public MapCreator(string name)
        {
            Settings = new SettingsMapCreator(name);
            property = new MapCreatorProperty(enMapParameter.Count);
            property.ShowElectrodes = false;
            property.ShowElectrodeLabels = false;
            property.ShowElectrodeValues = false;
            property.ShowMinMaxMarkers = false;
            property.ShowTimeStamp = enShowTimeStamp.Hide;
            property.MapInterpolation = en2DResample.Nearest;
            property.BackColor = Color.Transparent;
            property.MaskMissingData = true;
            property.MinAuto = false;
            property.MaxAuto = false;
            map = new IxvoVex.MapCreator(property);
            map.EvtNewMap += (sender, e) =>
            {
                lastBitmap = e.Map;
                lastColors = e.Colors;
            };
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        public SettingsMapCreator Settings { get; private set; }

        /// <summary>
        /// Gets or sets the sensors of the whole chip (grid coordinates); the map covers them.
        /// </summary>
        public Frame ChipRegion
        {
            get { return chipRegion; }
            set
            {
                lock (sync)
                {
                    chipRegion = value == null ? null : new Frame(value);
                }
            }
        }

        /// <summary>
        /// Sets the sensor regions by ID; the packet with the same key in <see cref="Work"/> holds the
        /// data of that region, laid out column by column (index (x - Left) * Height + y - Top).
        /// </summary>
        public Dictionary<int, InfoFrame> SensorRois
        {
            set
            {
                lock (sync)
                {
                    sensorRois = value ?? new Dictionary<int, InfoFrame>();
                }
            }
        }

        /// <summary>
        /// Makes one map from the packets (key: region ID) and raises <see cref="EvtData"/>. Does
        /// nothing without a chip region or without packets.
        /// </summary>
        public void Work(Dictionary<int, RawDataPacket<int>> packets)
        {
            // libgdiplus does not stand two threads drawing at once, so a worker thread's map is
            // drawn through the context of the thread that made this creator (the views' UI thread).
            if (viewContext != null && Thread.CurrentThread != viewThread)
            {
                viewContext.Send(state => MakeMap(packets), null);
                return;
            }
            MakeMap(packets);
        }

        private void MakeMap(Dictionary<int, RawDataPacket<int>> packets)
        {
            DataEventArgs args;
            lock (sync)
            {
                if (chipRegion == null || packets == null || packets.Count == 0)
                {
                    return;
                }

                Dictionary<int, long> values = ExtractValues(packets);
                if (Settings.AutoMinMax && values.Count > 0)
                {
                    Settings.Min = values.Values.Min();
                    Settings.Max = values.Values.Max();
                }
                long min = Settings.Min;
                long max = Math.Max(Settings.Max, min + 1);

                ApplyLayout();
                ApplyColors(Settings.ColorMap, Settings.InvertMap);
                property.Min = min;
                property.Max = max;

                lastBitmap = null;
                map.Create(packets.Values.First().From, channelIDs, values, new Dictionary<int, long>());
                if (lastBitmap == null)
                {
                    return;
                }
                Bitmap sensorMap = ReadSensorColors(lastBitmap, values);
                lastBitmap.Dispose();
                sensorMap.Tag = new MapGeometry(chipRegion, CreateMask(values, false), CreateMask(values, true));

                string colorKey = min + "|" + max + "|" + Settings.ColorMap + "|" + Settings.InvertMap;
                bool updateColors = colorKey != lastColorKey;
                lastColorKey = colorKey;
                args = new DataEventArgs(sensorMap, updateColors, min, max, lastColors, packets.Values.First().From);
            }
            EvtData?.Invoke(args);
        }

        /// <summary>
        /// Gets IxvoVex's colour map for a GuiTools colour map; the ones IxvoVex lacks come back as
        /// Custom, with their palette in <paramref name="custom"/>.
        /// </summary>
        internal static enMapColor ToMapColor(enColorMap colorMap, CustomColorMap custom)
        {
            custom.ClearColorDefinition();
            switch (colorMap)
            {
                case enColorMap.luminance:
                    return enMapColor.Gray;
                case enColorMap.jetClear:
                    // The Jet palette itself, its first colour replaced by transparency.
                    List<Color> jet = ColorMaps.ColorPalette(enMapColor.Jet, false);
                    custom.AddColorDefinition(new CustomColorConstant(Color.Transparent, 1));
                    foreach (Color color in jet.Skip(1))
                    {
                        custom.AddColorDefinition(new CustomColorConstant(color, 1));
                    }
                    return enMapColor.Custom;
                case enColorMap.BlackYellow:
                    custom.AddColorDefinition(new CustomColorGradient(Color.Black, Color.Yellow, 64));
                    return enMapColor.Custom;
                case enColorMap.HotBlue:
                    custom.AddColorDefinition(new CustomColorGradient(Color.Black, Color.Blue, 22));
                    custom.AddColorDefinition(new CustomColorGradient(Color.Blue, Color.Cyan, 21));
                    custom.AddColorDefinition(new CustomColorGradient(Color.Cyan, Color.White, 21));
                    return enMapColor.Custom;
                default:
                    custom.AddColorDefinition(new CustomColorGradient(Color.Blue, Color.White, 32));
                    custom.AddColorDefinition(new CustomColorGradient(Color.White, Color.Red, 32));
                    return enMapColor.Custom;
            }
        }

        private void ApplyColors(enColorMap colorMap, bool inverted)
        {
            var custom = new CustomColorMap();
            enMapColor mapColor = ToMapColor(colorMap, custom);
            property.Notify = false;
            property.CustomMapColors = custom;
            property.ColorMap = mapColor;
            property.ColorMapInvert = inverted;
            property.Notify = true;
        }

        /// <summary>
        /// Lays out one channel per chip sensor (ID = column-major index in the chip) when the chip
        /// changed.
        /// </summary>
        private void ApplyLayout()
        {
            if (layoutRegion != null && layoutRegion.Left == chipRegion.Left && layoutRegion.Top == chipRegion.Top &&
                layoutRegion.Right == chipRegion.Right && layoutRegion.Bottom == chipRegion.Bottom)
            {
                return;
            }
            var channels = new List<IxvoVex.MapCreator.Channel>();
            for (int x = 0; x < chipRegion.Width; x++)
            {
                for (int y = 0; y < chipRegion.Height; y++)
                {
                    channels.Add(new IxvoVex.MapCreator.Channel { ID = x * chipRegion.Height + y, GridColumn = x, GridRow = y });
                }
            }
            channelIDs = channels.Select(c => c.ID).ToList();
            property.Notify = false;
            property.ScaleFactor = renderScale;
            property.Notify = true;
            map.SetChannelLayout(chipRegion.Width, chipRegion.Height, channels, false);
            layoutRegion = new Frame(chipRegion);
        }

        /// <summary>
        /// The value of each chip sensor that lies in a region with a packet, keyed by channel ID.
        /// </summary>
        private Dictionary<int, long> ExtractValues(Dictionary<int, RawDataPacket<int>> packets)
        {
            var values = new Dictionary<int, long>();
            foreach (KeyValuePair<int, RawDataPacket<int>> packet in packets)
            {
                InfoFrame info;
                Frame frame = sensorRois.TryGetValue(packet.Key, out info) ? info.Frame : chipRegion;
                List<int[]> frames = packet.Value.Chunks.OrderBy(c => c.Key).Select(c => c.Value.Data).Where(d => d != null).ToList();
                if (frames.Count == 0)
                {
                    continue;
                }
                double seconds = (packet.Value.To - packet.Value.From) * 1e-6;
                for (int x = Math.Max(frame.Left, chipRegion.Left); x <= Math.Min(frame.Right, chipRegion.Right); x++)
                {
                    for (int y = Math.Max(frame.Top, chipRegion.Top); y <= Math.Min(frame.Bottom, chipRegion.Bottom); y++)
                    {
                        int index = (x - frame.Left) * frame.Height + y - frame.Top;
                        List<long> samples = frames.Where(d => index < d.Length).Select(d => (long)d[index]).ToList();
                        if (samples.Count > 0)
                        {
                            values[(x - chipRegion.Left) * chipRegion.Height + y - chipRegion.Top] = Aggregate(samples, seconds);
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// One sensor's value from its samples (one per frame, oldest first): Raw the last sample,
        /// Absolute its magnitude, Average the mean, Firing the sum (event counts), SpikeRate the sum
        /// per second of the packet (the sum when the packet has no duration).
        /// </summary>
        private long Aggregate(List<long> samples, double seconds)
        {
            switch (Settings.ActivityType)
            {
                case enActivityType.Absolute:
                    return Math.Abs(samples[samples.Count - 1]);
                case enActivityType.Average:
                    return (long)Math.Round(samples.Average());
                case enActivityType.Firing:
                    return samples.Sum();
                case enActivityType.SpikeRate:
                    return seconds > 0 ? (long)Math.Round(samples.Sum() / seconds) : samples.Sum();
                default:
                    return samples[samples.Count - 1];
            }
        }

        /// <summary>
        /// Makes the one-pixel-per-sensor map: each sensor with a value gets the colour of IxvoVex's
        /// rendering at the sensor's centre. The field between the centres of the first and last
        /// sensor starts half a cell in, so the last sensor is read at the field's last pixel.
        /// </summary>
        private Bitmap ReadSensorColors(Bitmap rendering, Dictionary<int, long> values)
        {
            int width = chipRegion.Width;
            int height = chipRegion.Height;
            var sensorMap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            foreach (int id in values.Keys)
            {
                int x = id / height;
                int y = id % height;
                int px = renderScale / 2 + Math.Min(x * renderScale, Math.Max(0, (width - 1) * renderScale - 1));
                int py = renderScale / 2 + Math.Min(y * renderScale, Math.Max(0, (height - 1) * renderScale - 1));
                sensorMap.SetPixel(x, y, rendering.GetPixel(Math.Min(px, rendering.Width - 1), Math.Min(py, rendering.Height - 1)));
            }
            return sensorMap;
        }

        /// <summary>
        /// Per chip sensor (channel ID order): has a value, or (active) has a non-zero value.
        /// </summary>
        private bool[] CreateMask(Dictionary<int, long> values, bool active)
        {
            var mask = new bool[chipRegion.Width * chipRegion.Height];
            foreach (KeyValuePair<int, long> value in values)
            {
                mask[value.Key] = !active || value.Value != 0;
            }
            return mask;
        }
    }

    /// <summary>
    /// What a map bitmap covers, kept in its Tag so that the sensor array can place cursors: the chip
    /// and, per sensor (column-major), whether it has data and whether its value is non-zero.
    /// </summary>
    internal class MapGeometry
    {
        internal MapGeometry(Frame chip, bool[] withData, bool[] active)
        {
            Chip = new Frame(chip);
            WithData = withData;
            Active = active;
        }

        internal Frame Chip { get; }

        internal bool[] WithData { get; }

        internal bool[] Active { get; }

        /// <summary>
        /// Index of a sensor in the masks, -1 outside the chip.
        /// </summary>
        internal int Index(int x, int y)
        {
            return Chip.Containes(x, y) ? (x - Chip.Left) * Chip.Height + y - Chip.Top : -1;
        }
    }
}
