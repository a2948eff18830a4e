using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Branelor.DataStream;
using ViewMode = Branelor.CMOS.GuiTools.NeuronLayout.enViewMode;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Draws a sensor chip: the map (scaled so that every sensor gets a square cell), the colour
    /// legend below it, the network overlay and the ROI cursors, which the mouse adds (left click on
    /// a free sensor), moves (drag), resizes (drag of the lower right corner) and removes (right
    /// click). It is the drawing area of the <see cref="SensorArrayView"/>.
    /// </summary>
    public class MeaField : Control
    {
        /// <summary>
        /// Which sensors an ROI cursor may be put on.
        /// </summary>
        public enum enSensorSelection
        {
            /// <summary>None: the cursors cannot be changed with the mouse.</summary>
            Off,
            /// <summary>Any sensor of the chip.</summary>
            Electrodes,
            /// <summary>Sensors whose value in the current map is not zero.</summary>
            OnlyActive,
            /// <summary>Sensors inside the regions that the current map has data for.</summary>
            SensorRoisOnly
        }

        /// <summary>
        /// How many ROI cursors the mouse may place.
        /// </summary>
        public enum enSiteSelection
        {
            /// <summary>None: the cursors cannot be changed with the mouse.</summary>
            Off,
            /// <summary>Any number.</summary>
            AllSites,
            /// <summary>Any number, each on a sensor whose value in the current map is not zero.</summary>
            OnlyActive,
            /// <summary>One; a click elsewhere moves it there.</summary>
            SingleSite
        }

        /// <summary>
        /// Whether a click on a soma of the network overlay selects that neuron.
        /// </summary>
        public enum enNeuronSelection
        {
            /// <summary>Clicks select nothing.</summary>
            Off,
            /// <summary>A click on a soma raises the neuron selection event.</summary>
            Neuron
        }

        /// <summary>
        /// Arguments of the ROI cursor events: the ROI and the sensors it covers.
        /// </summary>
        public class RoiCursorEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the ID of the ROI.
            /// </summary>
            public int ID { get; private set; }

            /// <summary>
            /// Gets the covered sensors.
            /// </summary>
            public Roi SensorRegion { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public RoiCursorEventArgs(int id, Roi sensorRegion)
            {
                ID = id;
                SensorRegion = sensorRegion;
            }
        }

        /// <summary>
        /// Arguments of the neuron selection event.
        /// </summary>
        public class NeuronSelectionEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the ID of the selected neuron (the source of its spikes).
            /// </summary>
            public int SourcID { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public NeuronSelectionEventArgs(int sourceID)
            {
                SourcID = sourceID;
            }
        }

        private const int legendHeight = 34;
        private const int margin = 4;
        private const int handleSize = 7;

        private Bitmap map;
        private MapGeometry geometry;
        private string legendMin = "";
        private string legendMax = "";
        private List<Color> legendColors;
        private Dictionary<int, Base.NeuronLayout> network = new Dictionary<int, Base.NeuronLayout>();
        private ViewMode networkView = ViewMode.Network;

        // Mouse drag of a cursor: its ID, its region when the drag began, move (true) or resize,
        // and the sensor under the mouse when it began.
        private int dragID = -1;
        private Roi dragStart;
        private bool dragMove;
        private Point dragSensor;

        /// <summary>
        /// Raised when a click selects a neuron of the network overlay.
        /// </summary>
        internal event Action<NeuronSelectionEventArgs> EvtNeuronSelection;

        /// <summary>
        /// Initializes an empty field.
        /// </summary>
        public MeaField()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.FromArgb(32, 32, 32);
            ForeColor = Color.White;
            SettingsRois = new SettingsRois();
            SettingsRois.EvtChanged += e => InvalidateSafe();
        }

        /// <summary>
        /// Gets the ROI cursors.
        /// </summary>
        public SettingsRois SettingsRois { get; private set; }

        /// <summary>
        /// Gets or sets which sensors an ROI cursor may be put on.
        /// </summary>
        public enSensorSelection SensorSelection { get; set; }

        /// <summary>
        /// Gets or sets how many ROI cursors the mouse may place.
        /// </summary>
        public enSiteSelection SiteSelection { get; set; }

        /// <summary>
        /// Gets or sets whether clicks on somata select neurons.
        /// </summary>
        public enNeuronSelection NeuronSelection { get; set; }

        /// <summary>
        /// Gets or sets how the map is scaled to the screen.
        /// </summary>
        public InterpolationMode BitMapInterpolationMode { get; set; } = InterpolationMode.NearestNeighbor;

        /// <summary>
        /// Gets or sets whether ROI cursors can be resized with the mouse.
        /// </summary>
        public bool EnableRoiResize { get; set; }

        /// <summary>
        /// Gets or sets whether the mouse acts on the field.
        /// </summary>
        public bool Interactive { get; set; } = true;

        /// <summary>
        /// Gets or sets whether the legend is drawn.
        /// </summary>
        public bool LegendVisible { get; set; } = true;

        /// <summary>
        /// Gets the chip that the current map covers, or null before the first map.
        /// </summary>
        internal Frame Chip => geometry?.Chip;

        /// <summary>
        /// Shows a map of one pixel per sensor (a copy of it is kept). A map from
        /// <see cref="MapCreator"/> tells which chip it covers; any other bitmap is taken as a chip
        /// from sensor (1, 1).
        /// </summary>
        internal void SetMap(Bitmap bitmap)
        {
            Bitmap old = map;
            map = new Bitmap(bitmap);
            geometry = bitmap.Tag as MapGeometry ?? geometry ?? new MapGeometry(new Frame(1, 1, bitmap.Width, bitmap.Height), null, null);
            old?.Dispose();
        }

        /// <summary>
        /// Removes the map; the chip and the cursors stay.
        /// </summary>
        internal void ClearMap()
        {
            map?.Dispose();
            map = null;
        }

        /// <summary>
        /// Sets the legend: the texts at its ends and its colours from low to high.
        /// </summary>
        internal void SetLegend(string min, string max, List<Color> colors)
        {
            legendMin = min ?? "";
            legendMax = max ?? "";
            legendColors = colors == null ? null : new List<Color>(colors);
        }

        /// <summary>
        /// Sets the neurons of the network overlay (keyed by neuron ID).
        /// </summary>
        internal void SetNetwork(Dictionary<int, Base.NeuronLayout> layouts)
        {
            network = layouts == null ? new Dictionary<int, Base.NeuronLayout>() : new Dictionary<int, Base.NeuronLayout>(layouts);
            ApplyNetworkView();
        }

        /// <summary>
        /// Marks one neuron of the network overlay as selected (any other ID selects none).
        /// </summary>
        internal void SetNeuronSelected(int id)
        {
            foreach (KeyValuePair<int, Base.NeuronLayout> neuron in network)
            {
                neuron.Value.Selected = neuron.Key == id;
            }
        }

        /// <summary>
        /// Sets what the network overlay shows.
        /// </summary>
        internal void SetNetworkView(ViewMode mode)
        {
            networkView = mode;
            ApplyNetworkView();
        }

        /// <summary>
        /// Draws the field into a new bitmap of its size.
        /// </summary>
        internal Bitmap Render()
        {
            var bitmap = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height));
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                Draw(g);
            }
            return bitmap;
        }

        /// <summary>
        /// The screen rectangle of the map: whole pixels per sensor, centred, above the legend.
        /// </summary>
        internal Rectangle MapRectangle
        {
            get
            {
                if (Chip == null)
                {
                    return Rectangle.Empty;
                }
                int width = ClientSize.Width - 2 * margin;
                int height = ClientSize.Height - 2 * margin - (LegendVisible ? legendHeight : 0);
                int cell = Math.Max(1, Math.Min(width / Chip.Width, height / Chip.Height));
                int w = cell * Chip.Width;
                int h = cell * Chip.Height;
                return new Rectangle(margin + Math.Max(0, (width - w) / 2), margin + Math.Max(0, (height - h) / 2), w, h);
            }
        }

        /// <summary>
        /// The screen rectangle of an ROI cursor.
        /// </summary>
        internal Rectangle RoiRectangle(Roi roi)
        {
            Rectangle r = MapRectangle;
            int cell = r.Width / Chip.Width;
            return new Rectangle(r.X + (roi.Left - Chip.Left) * cell, r.Y + (roi.Top - Chip.Top) * cell, roi.Width * cell, roi.Height * cell);
        }

        /// <summary>
        /// The sensor under a screen point (it may lie outside the chip).
        /// </summary>
        internal Point SensorAt(Point p)
        {
            Rectangle r = MapRectangle;
            int cell = r.Width / Chip.Width;
            return new Point(Chip.Left + (int)Math.Floor((p.X - r.X) / (double)cell), Chip.Top + (int)Math.Floor((p.Y - r.Y) / (double)cell));
        }

        /// <inheritdoc />
        protected override void OnPaint(PaintEventArgs e)
        {
            Draw(e.Graphics);
        }

        /// <inheritdoc />
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (!Interactive || Chip == null || !MapRectangle.Contains(e.Location))
            {
                return;
            }
            Point sensor = SensorAt(e.Location);
            if (e.Button == MouseButtons.Left && NeuronSelection == enNeuronSelection.Neuron && networkView != ViewMode.None)
            {
                Rectangle r = MapRectangle;
                foreach (KeyValuePair<int, Base.NeuronLayout> neuron in network)
                {
                    if (neuron.Value.Inside(e.X - r.X, e.Y - r.Y))
                    {
                        EvtNeuronSelection?.Invoke(new NeuronSelectionEventArgs(neuron.Key));
                        return;
                    }
                }
            }
            if (SensorSelection == enSensorSelection.Off || SiteSelection == enSiteSelection.Off)
            {
                return;
            }
            Dictionary<int, SettingsRoi> rois = SettingsRois.Rois;
            SettingsRoi hit = rois.Values.LastOrDefault(s => RoiRectangle(s.SensorRegion).Contains(e.Location));
            if (e.Button == MouseButtons.Right)
            {
                if (hit != null)
                {
                    SettingsRois.RemoveRoi(hit.RoiID, true);
                }
                return;
            }
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (hit != null)
            {
                Rectangle rect = RoiRectangle(hit.SensorRegion);
                dragID = hit.RoiID;
                dragStart = hit.SensorRegion.Copy();
                dragSensor = sensor;
                dragMove = !(EnableRoiResize && e.X >= rect.Right - handleSize && e.Y >= rect.Bottom - handleSize);
                Capture = true;
            }
            else if (IsSelectable(sensor.X, sensor.Y))
            {
                Roi size = SettingsRois.DefaultRoiCursor.SensorRegion;
                var roi = Clamp(new Roi(sensor.X, sensor.Y, Math.Max(1, size.Width), Math.Max(1, size.Height)));
                if (SiteSelection == enSiteSelection.SingleSite && rois.Count > 0)
                {
                    SettingsRoi single = rois.Values.First();
                    roi.Width = single.SensorRegion.Width;
                    roi.Height = single.SensorRegion.Height;
                    SettingsRois.SetRoiRegion(single.RoiID, Clamp(roi), true);
                }
                else
                {
                    SettingsRois.AddRoi(roi, true);
                }
            }
        }

        /// <inheritdoc />
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragID < 0 || Chip == null)
            {
                return;
            }
            SettingsRoi settings;
            if (!SettingsRois.Rois.TryGetValue(dragID, out settings))
            {
                dragID = -1;
                return;
            }
            Point sensor = SensorAt(e.Location);
            Roi region = dragStart.Copy();
            if (dragMove)
            {
                region.Left += sensor.X - dragSensor.X;
                region.Top += sensor.Y - dragSensor.Y;
            }
            else
            {
                region.Width = Math.Max(1, sensor.X - region.Left + 1);
                region.Height = Math.Max(1, sensor.Y - region.Top + 1);
            }
            // The cursor follows the mouse without events; the tools hear of it when it is dropped.
            settings.SensorRegion = Clamp(region);
            Invalidate();
        }

        /// <inheritdoc />
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (dragID < 0)
            {
                return;
            }
            int id = dragID;
            dragID = -1;
            Capture = false;
            SettingsRoi settings;
            if (SettingsRois.Rois.TryGetValue(id, out settings))
            {
                Roi region = settings.SensorRegion;
                if (dragMove && !IsSelectable(region.Left, region.Top))
                {
                    region = dragStart;
                }
                SettingsRois.SetRoiRegion(id, region, dragStart, true);
            }
        }

        /// <summary>
        /// Tells whether a new cursor may be put on a sensor.
        /// </summary>
        private bool IsSelectable(int x, int y)
        {
            int index = geometry.Index(x, y);
            if (index < 0)
            {
                return false;
            }
            bool active = geometry.Active == null || geometry.Active[index];
            bool withData = geometry.WithData == null || geometry.WithData[index];
            switch (SensorSelection)
            {
                case enSensorSelection.OnlyActive:
                    return active;
                case enSensorSelection.SensorRoisOnly:
                    return withData;
            }
            return SiteSelection != enSiteSelection.OnlyActive || active;
        }

        /// <summary>
        /// Shifts (and if need be shrinks) a region so that it lies on the chip.
        /// </summary>
        private Roi Clamp(Roi roi)
        {
            roi.Width = Math.Min(roi.Width, Chip.Width);
            roi.Height = Math.Min(roi.Height, Chip.Height);
            roi.Left = Math.Max(Chip.Left, Math.Min(roi.Left, Chip.Right - roi.Width + 1));
            roi.Top = Math.Max(Chip.Top, Math.Min(roi.Top, Chip.Bottom - roi.Height + 1));
            return roi;
        }

        private void ApplyNetworkView()
        {
            Base.NeuronLayout.enViewMode mode;
            switch (networkView)
            {
                case ViewMode.None:
                    mode = Base.NeuronLayout.enViewMode.None;
                    break;
                case ViewMode.Soma:
                    mode = Base.NeuronLayout.enViewMode.Somas;
                    break;
                case ViewMode.Axon:
                    mode = Base.NeuronLayout.enViewMode.Axons;
                    break;
                default:
                    mode = Base.NeuronLayout.enViewMode.Network;
                    break;
            }
            foreach (Base.NeuronLayout neuron in network.Values)
            {
                neuron.ViewMode = mode;
            }
        }

        private void Draw(Graphics g)
        {
            g.Clear(BackColor);
            if (Chip == null)
            {
                return;
            }
            Rectangle r = MapRectangle;
            if (map != null)
            {
                DrawScaled(g, map, r, BitMapInterpolationMode);
            }
            using (var pen = new Pen(Color.Gray))
            {
                g.DrawRectangle(pen, r.X - 1, r.Y - 1, r.Width + 1, r.Height + 1);
            }

            if (networkView != ViewMode.None && network.Count > 0)
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                GraphicsState state = g.Save();
                g.TranslateTransform(r.X, r.Y);
                foreach (Base.NeuronLayout neuron in network.Values.OrderBy(n => n.Selected))
                {
                    neuron.PaintAxon(g, r.Size);
                }
                foreach (Base.NeuronLayout neuron in network.Values.OrderBy(n => n.Selected))
                {
                    neuron.PaintSoma(g, r.Size);
                }
                g.Restore(state);
                g.SmoothingMode = SmoothingMode.Default;
            }

            foreach (SettingsRoi roi in SettingsRois.Rois.Values)
            {
                DrawRoi(g, r, roi);
            }

            if (LegendVisible && legendColors != null && legendColors.Count > 0)
            {
                DrawLegend(g, new Rectangle(r.X, r.Bottom + margin + 2, r.Width, legendHeight - margin - 2));
            }
        }

        /// <summary>
        /// Scales a map into a rectangle; the edges are mirrored outwards so that smooth modes do not
        /// fade them.
        /// </summary>
        internal static void DrawScaled(Graphics g, Image image, Rectangle target, InterpolationMode mode)
        {
            using (var attributes = new ImageAttributes())
            {
                attributes.SetWrapMode(WrapMode.TileFlipXY);
                g.InterpolationMode = mode;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.DrawImage(image, target, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                g.PixelOffsetMode = PixelOffsetMode.Default;
            }
        }

        private void DrawRoi(Graphics g, Rectangle map, SettingsRoi roi)
        {
            Rectangle rect = RoiRectangle(roi.SensorRegion);
            using (var pen = new Pen(roi.Color, 2))
            using (var brush = new SolidBrush(roi.Color))
            {
                if (roi.ShowCrossHairLines)
                {
                    using (var dashed = new Pen(roi.Color) { DashStyle = DashStyle.Dash })
                    {
                        int cx = rect.X + rect.Width / 2;
                        int cy = rect.Y + rect.Height / 2;
                        g.DrawLine(dashed, map.X, cy, map.Right, cy);
                        g.DrawLine(dashed, cx, map.Y, cx, map.Bottom);
                    }
                }
                g.DrawRectangle(pen, rect);
                if (EnableRoiResize)
                {
                    g.FillRectangle(brush, rect.Right - handleSize + 1, rect.Bottom - handleSize + 1, handleSize, handleSize);
                }
                g.DrawString(roi.RoiID.ToString(), Font, brush, rect.Right + 1, rect.Y - 2);
            }
        }

        private void DrawLegend(Graphics g, Rectangle area)
        {
            var bar = new Rectangle(area.X, area.Y, area.Width, Math.Max(4, area.Height / 2));
            for (int i = 0; i < legendColors.Count; i++)
            {
                int x0 = bar.X + bar.Width * i / legendColors.Count;
                int x1 = bar.X + bar.Width * (i + 1) / legendColors.Count;
                using (var brush = new SolidBrush(legendColors[i]))
                {
                    g.FillRectangle(brush, x0, bar.Y, Math.Max(1, x1 - x0), bar.Height);
                }
            }
            using (var pen = new Pen(Color.Gray))
            using (var brush = new SolidBrush(ForeColor))
            {
                g.DrawRectangle(pen, bar);
                g.DrawString(legendMin, Font, brush, bar.X, bar.Bottom + 1);
                SizeF size = g.MeasureString(legendMax, Font);
                g.DrawString(legendMax, Font, brush, bar.Right - size.Width, bar.Bottom + 1);
            }
        }

        private void InvalidateSafe()
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(Invalidate));
            }
            else
            {
                Invalidate();
            }
        }
    }
}
