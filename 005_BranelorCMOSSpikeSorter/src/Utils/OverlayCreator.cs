/*
 * Builds bitmaps to lay over the sensor plane, either for the whole sensor or cropped to one
 * unit's ROI. Initialize must run first: it stores the MEA settings and the channel list every
 * Generate call reads. ROI overlays are painted here, one pixel per sensor, then scaled and raised
 * through EvtNewMap; STA overlays are reduced to one value per channel and passed to MapCreator,
 * whose new-map event the constructor forwards as EvtNewMap. The shared MapCreator's layout and
 * scale factor are reset on each call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Branelor.InstrumentBase;
using IxvoVex;

namespace Branelor.CMOS.SpikeSorter.Utils
{
    /// <summary>
    /// Can be used to generate different bitmaps, which can be overlaid on top of the sensory-plane.
    /// Register for a new Bitmap using the EvtNewMap event and create a new overlay using the GenerateSensorOverlay or
    /// GenerateUnitOverlay method.
    /// </summary>
    public class OverlayCreator
    {
        /// <summary>
        /// Carries a finished overlay and the MapCreator scale factor in effect when the event was
        /// raised.
        /// </summary>
        public class OverlayEventArgs : EventArgs
        {
            public OverlayEventArgs(Bitmap bitmap, int scaleFactor)
            {
                Bitmap = bitmap;
                ScaleFactor = scaleFactor;
            }

            public Bitmap Bitmap { get; set; }
            public int ScaleFactor { get; set; }
        }

        /// <summary>
        /// SpikeCount is accepted only by GenerateUnitOverlay, where it yields the same transparent
        /// bitmap as None; GenerateSensorOverlay throws for it.
        /// </summary>
        public enum enOverlay
        {
            None,
            Roi,
            UnitSta,
            SpikeCount,
        }

        /// <summary>
        /// One MapCreator is shared by every overlay call; each call overwrites its channel layout
        /// and ScaleFactor before drawing.
        /// </summary>
        private MapCreator mapCreator;
        /// <summary>
        /// Every site from the MEA settings, in ascending key order; null until Initialize runs.
        /// </summary>
        private List<MapCreator.Channel> sensorChannels;

        private SettingsCMOSMea meaSettings;

        public event EventHandler<OverlayEventArgs> EvtNewMap;

        public enOverlay CurrentOverlay { get; set; }

        public OverlayCreator()
        {
            // The map shows only colours: electrode markers, labels, values and the time stamp are
            // switched off, and grayscale is the starting colour map.
            MapCreatorProperty udProperty = new MapCreatorProperty(default(enMapParameter));
            udProperty.ShowElectrodeLabels = false;
            udProperty.ShowElectrodeValues = false;
            udProperty.ShowElectrodes = false;
            udProperty.ShowTimeStamp = enShowTimeStamp.Hide;
            udProperty.ColorMap = enMapColor.Grayscale;

            CurrentOverlay = enOverlay.None;
            mapCreator = new MapCreator(udProperty);
            // Relays MapCreator's maps as OverlayEventArgs; ScaleFactor is read when the event
            // fires, not when the handler is attached.
            mapCreator.EvtNewMap += (sender, e) => { EvtNewMap?.Invoke(sender, new OverlayEventArgs(e.Map, mapCreator.Property.ScaleFactor)); };
        }

        public void Initialize(SettingsCMOSMea meaSettings)
        {
            this.meaSettings = meaSettings;
            sensorChannels = new List<MapCreator.Channel>();

            List<int> keys = new List<int>(meaSettings.SensorSiteInfos.Keys);
            keys.Sort();
            foreach (int key in keys)
            {
                MapCreator.Channel sensor = new MapCreator.Channel();
                InfoSite electrode = meaSettings.SensorSiteInfos[key];
                sensor.ID = electrode.ID;
                // Shifts GridX and GridY down by one for the grid, e.g. GridX 1 becomes column 0.
                sensor.GridColumn = electrode.GridX - 1;
                sensor.GridRow = electrode.GridY - 1;
                sensorChannels.Add(sensor);
            }
        }

        public void SetColormap(enMapColor colorMap)
        {
            mapCreator.Property.ColorMap = colorMap;
        }

        public void SetColormapInverted(bool inverted)
        {
            mapCreator.Property.ColorMapInvert = inverted;
        }

        public void GenerateSensorOverlay(enOverlay overlay, List<NeuronUnit> units, int width, int height)
        {
            // The layout spans the full sensor frame, and the scale is fitted to the requested
            // pixel size.
            mapCreator.SetChannelLayout(meaSettings.SensorFrame.Width, meaSettings.SensorFrame.Height, sensorChannels, false);
            mapCreator.Property.ScaleFactor = mapCreator.GetOptimalScaleSize(width, height);

            CurrentOverlay = overlay;

            switch (overlay)
            {
                case enOverlay.Roi:
                    DrawRois(units, width, height, meaSettings.SensorFrame, false);
                    break;
                case enOverlay.UnitSta:
                    // STA values go to MapCreator; an empty result produces no new map.
                    Dictionary<int, long> values = DrawSTAMaxOverlay(units);
                    GenerateSensorOverlayInternal(values, width, height);
                    break;
                case enOverlay.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(overlay), overlay, null);
            }
        }

        /// <summary>
        /// Paints every distinct ROI of the units into a bitmap of one pixel per sensor of
        /// referenceFrame, blends overlapping ROIs, stretches the result to width by height and
        /// raises EvtNewMap with it.
        /// </summary>
        private void DrawRois(List<NeuronUnit> units, int width, int height, Frame referenceFrame, bool markPosition)
        {
            // Counts how many ROIs have already coloured each sensor pixel, which drives the blend
            // below.
            int[,] drawCount = new int[referenceFrame.Width, referenceFrame.Height];
            // Subtracting Left-1 and Top-1 moves sensor coordinates into the small map, e.g. Left
            // 5 and sensor X 7 give x 3.
            int refXOffset = referenceFrame.Left - 1;
            int refYOffset = referenceFrame.Top - 1;

            Bitmap bitmap = new Bitmap(width, height);

            using (Bitmap smallMap = new Bitmap(referenceFrame.Width, referenceFrame.Height))
            {
                // Units that share a RoiIndex share one ROI; the first unit with each index
                // supplies it, and colours follow the order of first appearance.
                List<SpatialRoi> rois = units.Select(x => x.RoiIndex).Distinct().Select(x => units.First(y => y.RoiIndex == x))
                                                 .Select(x => x.Roi).ToList();
                for (int r = 0; r < rois.Count; r++)
                {
                    SpatialRoi currentRoi = rois[r];
                    // Each ROI gets a fixed colour from its position: r 0 gives (123,123,123), r 1
                    // gives (202,154,134).
                    int R = (r * 79 + 123) % 255;
                    int G = (r * 31 + 123) % 255;
                    int B = (r * 11 + 123) % 255;

                    foreach (Point2 sensor in currentRoi.GetSensors())
                    {
                        int x = sensor.X - refXOffset;
                        int y = sensor.Y - refYOffset;

                        Color color = smallMap.GetPixel(x, y);
                        if (drawCount[x, y] == 0)
                        {
                            smallMap.SetPixel(x, y, Color.FromArgb(R, G, B));
                        }
                        else
                        {
                            // Keeps a running average of all ROI colours on the pixel: the second
                            // ROI gets fraction 0.5, the third mixes 2/3 old with 1/3 new.
                            double fraction = drawCount[x, y] / (drawCount[x, y] + 1.0);
                            smallMap.SetPixel(x, y, Color.FromArgb((int)(color.R * fraction + R * (1 - fraction)),
                                                                   (int)(color.G * fraction + G * (1 - fraction)),
                                                                   (int)(color.B * fraction + B * (1 - fraction))));
                        }
                        drawCount[x, y]++;
                    }
                }

                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    graphics.DrawImage(smallMap, new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                       new Rectangle(0, 0, referenceFrame.Width, referenceFrame.Height), GraphicsUnit.Pixel);

                    if (markPosition)
                    {
                        ChannelNumberConverter converter = new ChannelNumberConverter(referenceFrame);
                        using (SolidBrush brush = new SolidBrush(Color.Black))
                        {
                            foreach (NeuronUnit unit in units)
                            {
                                // The unit's SensorID becomes a row and column through a converter
                                // built on referenceFrame, is shifted by the frame's Left and Top,
                                // then scaled to bitmap pixels for the X marker.
                                ChannelNumberConverter.ChannelNumber id = converter.GetRowColOnSensor(unit.SensorID);
                                int column = id.Column - referenceFrame.Left + 1;
                                int row = id.Row - referenceFrame.Top + 1;

                                float x = column * (float)bitmap.Width / referenceFrame.Width;
                                float y = row * (float)bitmap.Height / referenceFrame.Height;

                                graphics.DrawString("X", SystemFonts.DefaultFont, brush, x, y);
                            }
                        }
                    }
                }
            }

            EvtNewMap?.Invoke(this, new OverlayEventArgs(bitmap, mapCreator.Property.ScaleFactor));
        }

        /// <summary>
        /// Gives each key one value: a unit's STA absolute maxima divided by that unit's largest
        /// one, so its peak is 1, and across units the larger normalised value wins.
        /// </summary>
        private Dictionary<int, long> DrawSTAMaxOverlay(List<NeuronUnit> units)
        {
            Dictionary<int, double> values = new Dictionary<int, double>();
            foreach (NeuronUnit unit in units)
            {
                Dictionary<int, double> rowValues = unit.STA.GetAbsoluteMaximum();
                // Max throws for a unit whose STA maximum dictionary is empty.
                double max = rowValues.Values.Max();
                foreach (KeyValuePair<int, double> pair in rowValues)
                {
                    if (!values.ContainsKey(pair.Key)) values[pair.Key] = 0;
                    values[pair.Key] = Math.Max(values[pair.Key], pair.Value / max);
                }
            }

            // Scaled by 1000 and truncated, e.g. 0.4567 becomes 456.
            return values.ToDictionary(x => x.Key, x => (long)(x.Value * 1000));
        }

        /// <summary>
        /// Renders per-channel values over the full sensor layout, setting the layout and scale
        /// just as GenerateSensorOverlay does.
        /// </summary>
        private void GenerateSensorOverlayInternal(Dictionary<int, long> values, int width, int height)
        {
            mapCreator.SetChannelLayout(meaSettings.SensorFrame.Width, meaSettings.SensorFrame.Height, sensorChannels, false);
            mapCreator.Property.ScaleFactor = mapCreator.GetOptimalScaleSize(width, height);

            if (values.Count > 0)
            {
                mapCreator.Create(0, new List<int>(meaSettings.SensorSiteInfos.Keys), values, new Dictionary<int, long>());
            }
        }

        /// <summary>
        /// Crops the overlay to the bounding box of one unit's ROI, lays its sensors out relative
        /// to that box and draws the requested overlay for that unit alone.
        /// </summary>
        public void GenerateUnitOverlay(enOverlay overlay, NeuronUnit unit, int width, int height)
        {
            // A null unit produces no map and no event.
            if (unit == null) return;

            HashSet<Point2> sensors = unit.Roi.GetSensors1Based();
            List<int> xValues = sensors.Select(x => x.X).ToList();
            List<int> yValues = sensors.Select(x => x.Y).ToList();

            int minX = xValues.Min();
            int minY = yValues.Min();
            int maxX = xValues.Max();
            int maxY = yValues.Max();
            // Widths are spans, not counts: sensors at X 10 to 14 give 4, so the layout below adds
            // 1 for 5 columns; an empty ROI makes Min throw.
            int unitSensorWidth = maxX - minX;
            int unitSensorHeight = maxY - minY;

            List<MapCreator.Channel> rectifiedSensors = new List<MapCreator.Channel>();
            foreach (Point2 point in sensors)
            {
                int id = meaSettings.GetSensorInfo(point.X, point.Y).ID;

                MapCreator.Channel sensor = new MapCreator.Channel();
                sensor.ID = id;
                // Offsets from the box's minimum put its top-left sensor at grid 0,0.
                sensor.GridColumn = point.X - minX;
                sensor.GridRow = point.Y - minY;
                rectifiedSensors.Add(sensor);
            }

            mapCreator.SetChannelLayout(unitSensorWidth + 1, unitSensorHeight + 1, rectifiedSensors, false);
            mapCreator.Property.ScaleFactor = mapCreator.GetOptimalScaleSize(width, height);

            List<NeuronUnit> units = new List<NeuronUnit> {unit};
            switch (overlay)
            {
                case enOverlay.Roi:
                    // DrawRois gets a frame built from the box's corners and marks the unit's
                    // position with an X.
                    Frame unitFrame = new Frame(minX, minY, minX + unitSensorWidth, minY + unitSensorHeight);
                    DrawRois(units, width, height, unitFrame, true);
                    break;
                case enOverlay.UnitSta:
                    Dictionary<int, long> values = DrawSTAMaxOverlay(units);
                    // The ROI's channel IDs limit which STA values are drawn, as
                    // GenerateRoiOverlayInternal decides.
                    GenerateRoiOverlayInternal(values, rectifiedSensors.Select(x => x.ID).ToList());
                    break;
                case enOverlay.None:
                case enOverlay.SpikeCount:
                    // Makes a transparent bitmap one pixel per sensor of the ROI's extent.
                    Bitmap bitmap = new Bitmap(unitSensorWidth + 1, unitSensorHeight + 1);
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.FillRectangle(Brushes.Transparent, 0, 0, unitSensorWidth, unitSensorHeight);
                    }
                    EvtNewMap?.Invoke(this, new OverlayEventArgs(bitmap, mapCreator.Property.ScaleFactor));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(overlay), overlay, null);
            }
        }

        /// <summary>
        /// Sends values to MapCreator for the unit's channels; empty values produce nothing.
        /// </summary>
        private void GenerateRoiOverlayInternal(Dictionary<int, long> values, List<int> rectChannels)
        {
            if (values.Count > 0)
            {
                // When the counts differ, only channels present in both the ROI and the values are
                // drawn, in ascending order, e.g. 9 ROI channels and 6 value keys inside the ROI
                // draw those 6.
                if (values.Count != rectChannels.Count)
                {
                    List<int> channels = rectChannels.Intersect(values.Keys).OrderBy(x => x).ToList();
                    Dictionary<int, long> valueSort = channels.ToDictionary(x => x, x => values[x]);

                    mapCreator.Create(0, channels, valueSort, new Dictionary<int, long>());
                }
                else
                {
                    mapCreator.Create(0, rectChannels, values, new Dictionary<int, long>());
                }
            }
        }
    }
}
