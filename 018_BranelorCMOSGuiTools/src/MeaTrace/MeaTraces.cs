using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// A grid of trace cells, one per channel (e.g. the sensors of a region of the array), all on one value range.
    /// Each cell shows the channel's continuous trace or its overlaid waveforms. A click on a cell raises
    /// <see cref="EvtChannelClicked"/>. Update it on the thread that created it.
    /// </summary>
    public class MeaTraces : UserControl
    {
        /// <summary>
        /// The mouse button of a click on a channel.
        /// </summary>
        public enum enState
        {
            /// <summary>Left button.</summary>
            Left,
            /// <summary>Right button.</summary>
            Right
        }

        /// <summary>
        /// A click on a channel cell.
        /// </summary>
        public class ChannelClickedEventArgs : EventArgs
        {
            /// <summary>
            /// Creates the arguments.
            /// </summary>
            /// <param name="channelID">ID of the clicked channel, -1 for a click beside every channel.</param>
            /// <param name="state">The mouse button.</param>
            public ChannelClickedEventArgs(int channelID, enState state)
            {
                ChannelID = channelID;
                State = state;
            }

            /// <summary>
            /// ID of the clicked channel, -1 for a click beside every channel.
            /// </summary>
            public int ChannelID { get; }

            /// <summary>
            /// The mouse button.
            /// </summary>
            public enState State { get; }
        }

        private class Channel
        {
            public int ID;
            public string Label;
            public int X = -1;
            public int Y = -1;
            public long Tick;
            public readonly List<Tuple<long, double[]>> Overlays = new List<Tuple<long, double[]>>();
            public double[] Continuous = new double[0];
            public long ContinuousOffset;
            public bool Selected;
        }

        private const int CellGap = 2;
        private readonly List<Channel> channels = new List<Channel>();
        private readonly ToolStrip toolStrip;
        private readonly ToolStripItem[] yAxisItems;
        private readonly ToolStripItem[] xSpanItems;
        private readonly ToolStripButton excludeButton;
        private readonly ToolStripButton clearOverlaysButton;
        private readonly ToolStripButton clearSelectionButton;
        private readonly ToolStripComboBox displayModeBox;
        private readonly Canvas canvas;
        private enDisplayMode displayMode = enDisplayMode.Continuous;
        private MeaTraceSettings.AxisRange yRange;
        private long tick = 1;
        private double xZoom = 1d;
        private int gridColumns;
        private int gridRows;

        /// <summary>
        /// Creates an empty grid.
        /// </summary>
        public MeaTraces()
        {
            yAxisItems = new ToolStripItem[]
            {
                new ToolStripButton("Y+", null, (s, e) => ScaleY(0.5)) { ToolTipText = "Zoom in on the values" },
                new ToolStripButton("Y-", null, (s, e) => ScaleY(2)) { ToolTipText = "Zoom out of the values" },
                new ToolStripButton("Fit Y", null, (s, e) => YAdjustAxes())
            };
            xSpanItems = new ToolStripItem[]
            {
                new ToolStripButton("X+", null, (s, e) => ScaleX(0.5)) { ToolTipText = "Show a shorter time span" },
                new ToolStripButton("X-", null, (s, e) => ScaleX(2)) { ToolTipText = "Show a longer time span" }
            };
            excludeButton = new ToolStripButton("Exclude", null, (s, e) => canvas.Invalidate())
            {
                CheckOnClick = true,
                ToolTipText = "Hide the selected channels"
            };
            clearOverlaysButton = new ToolStripButton("Clear", null, (s, e) => ClearData()) { ToolTipText = "Remove the overlaid waveforms" };
            clearSelectionButton = new ToolStripButton("Deselect", null, (s, e) => SetSelection(false));
            displayModeBox = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            displayModeBox.Items.AddRange(Enum.GetNames(typeof(enDisplayMode)));
            displayModeBox.SelectedItem = displayMode.ToString();
            displayModeBox.SelectedIndexChanged += (s, e) => SetDisplayMode((enDisplayMode)Enum.Parse(typeof(enDisplayMode), (string)displayModeBox.SelectedItem));
            toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(yAxisItems);
            toolStrip.Items.AddRange(xSpanItems);
            toolStrip.Items.AddRange(new ToolStripItem[] { excludeButton, clearOverlaysButton, clearSelectionButton, displayModeBox });
            canvas = new Canvas { Dock = DockStyle.Fill, BackColor = Color.White };
            canvas.Paint += OnCanvasPaint;
            canvas.MouseClick += OnCanvasMouseClick;
            Controls.Add(canvas);
            Controls.Add(toolStrip);
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Raised when a channel cell (or the space beside the cells) was clicked.
        /// </summary>
        public event EventHandler<ChannelClickedEventArgs> EvtChannelClicked;

        /// <summary>
        /// The axis ranges.
        /// </summary>
        public MeaTraceSettings Settings { get; } = new MeaTraceSettings();

        /// <summary>
        /// The value range shown, in signal units; until set (or fitted by <see cref="YAdjustAxes"/>) it is
        /// <see cref="MeaTraceSettings.YAxisRange"/>.
        /// </summary>
        public MeaTraceSettings.AxisRange YRange
        {
            get { return yRange ?? Settings.YAxisRange; }
            set { yRange = value; canvas.Invalidate(); }
        }

        /// <summary>
        /// Time span of the overlay cells, in signal time units.
        /// </summary>
        public long OverlayInterval { get; set; } = 1000;

        /// <summary>
        /// Whether overlay cells write how many waveforms they hold.
        /// </summary>
        public bool DisplayOverlaySampleCount { get; set; }

        /// <summary>
        /// Whether a left click selects or deselects a channel (selected cells are shaded).
        /// </summary>
        public bool SelectOnClick { get; set; } = true;

        /// <summary>
        /// Whether the tool strip is shown.
        /// </summary>
        public bool ToolStripVisible
        {
            get { return toolStrip.Visible; }
            set { toolStrip.Visible = value; }
        }

        /// <summary>
        /// Whether the value zoom and fit buttons are shown.
        /// </summary>
        public bool ToolStripYAxisControlsVisible
        {
            get { return yAxisItems[0].Visible; }
            set { SetVisible(yAxisItems, value); }
        }

        /// <summary>
        /// Whether the time span buttons are shown.
        /// </summary>
        public bool ToolStripXSpanControlVisible
        {
            get { return xSpanItems[0].Visible; }
            set { SetVisible(xSpanItems, value); }
        }

        /// <summary>
        /// Whether the button hiding the selected channels is shown.
        /// </summary>
        public bool ToolStripExcludeControlVisible
        {
            get { return excludeButton.Visible; }
            set { excludeButton.Visible = value; }
        }

        /// <summary>
        /// Whether the button removing the overlaid waveforms is shown.
        /// </summary>
        public bool ToolStripOverlayControlsVisible
        {
            get { return clearOverlaysButton.Visible; }
            set { clearOverlaysButton.Visible = value; }
        }

        /// <summary>
        /// Whether the button clearing the selection is shown.
        /// </summary>
        public bool ToolStripSelectControlVisible
        {
            get { return clearSelectionButton.Visible; }
            set { clearSelectionButton.Visible = value; }
        }

        /// <summary>
        /// Whether the display mode box is shown.
        /// </summary>
        public bool ToolStripSelectDisplayModeVisible
        {
            get { return displayModeBox.Visible; }
            set { displayModeBox.Visible = value; }
        }

        /// <summary>
        /// Shows continuous traces or overlaid waveforms.
        /// </summary>
        public void SetDisplayMode(enDisplayMode mode)
        {
            displayMode = mode;
            if ((string)displayModeBox.SelectedItem != mode.ToString())
            {
                displayModeBox.SelectedItem = mode.ToString();
            }
            canvas.Invalidate();
        }

        /// <summary>
        /// Adds a channel in the next cell of an automatic grid; an existing channel gets the new label.
        /// </summary>
        public void AddChannel(int id, string label)
        {
            AddChannel(id, label, -1, -1);
        }

        /// <summary>
        /// Adds a channel in cell (x, y) of the grid set by <see cref="SetGridLayout"/>; an existing channel gets
        /// the new label and cell.
        /// </summary>
        public void AddChannel(int id, string label, int x, int y)
        {
            Channel channel = Find(id);
            if (channel == null)
            {
                channel = new Channel { ID = id, Tick = tick };
                channels.Add(channel);
            }
            channel.Label = label;
            channel.X = x;
            channel.Y = y;
            canvas.Invalidate();
        }

        /// <summary>
        /// Removes a channel.
        /// </summary>
        public void RemoveChannel(int id)
        {
            channels.RemoveAll(c => c.ID == id);
            canvas.Invalidate();
        }

        /// <summary>
        /// Removes all channels.
        /// </summary>
        public void RemoveChannels()
        {
            channels.Clear();
            canvas.Invalidate();
        }

        /// <summary>
        /// Starts a grid of columns × rows cells, shown up to cell (lastColumn, lastRow); the channels of the former
        /// grid are removed.
        /// </summary>
        public void SetGridLayout(int columns, int rows, int lastColumn, int lastRow)
        {
            gridColumns = Math.Max(0, Math.Min(columns, lastColumn + 1));
            gridRows = Math.Max(0, Math.Min(rows, lastRow + 1));
            RemoveChannels();
        }

        /// <summary>
        /// Removes the data of all channels.
        /// </summary>
        public void ClearData()
        {
            foreach (Channel channel in channels)
            {
                Clear(channel);
            }
            canvas.Invalidate();
        }

        /// <summary>
        /// Removes the data of one channel.
        /// </summary>
        public void ClearData(int id)
        {
            Channel channel = Find(id);
            if (channel != null)
            {
                Clear(channel);
                canvas.Invalidate();
            }
        }

        /// <summary>
        /// Sets the time between samples, in signal time units, of all channels and of those added later.
        /// </summary>
        public void SetTick(long tick)
        {
            this.tick = tick;
            foreach (Channel channel in channels)
            {
                channel.Tick = tick;
            }
            canvas.Invalidate();
        }

        /// <summary>
        /// Sets the time between samples of one channel.
        /// </summary>
        public void SetTick(int id, long tick)
        {
            Channel channel = Find(id);
            if (channel != null)
            {
                channel.Tick = tick;
                canvas.Invalidate();
            }
        }

        /// <summary>
        /// Adds a waveform, in signal units, to a channel's overlay; its first sample is offset (signal time
        /// units) after the start of the overlay span.
        /// </summary>
        public void AddConvertedOverlayData<T>(int id, T[] data, long offset) where T : struct, IConvertible
        {
            Channel channel = Find(id);
            if (channel != null)
            {
                channel.Overlays.Add(Tuple.Create(offset, ToDouble(data)));
                canvas.Invalidate();
            }
        }

        /// <summary>
        /// Sets a channel's continuous trace, in signal units; its first sample is offset (signal time units) after
        /// the start of <see cref="MeaTraceSettings.XAxisRange"/>.
        /// </summary>
        public void AddConvertedContinuousData<T>(int id, T[] data, long offset) where T : struct, IConvertible
        {
            Channel channel = Find(id);
            if (channel != null)
            {
                channel.Continuous = ToDouble(data);
                channel.ContinuousOffset = offset;
                canvas.Invalidate();
            }
        }

        /// <summary>
        /// Fits the value range to the data shown in the current mode (with 5 % room).
        /// </summary>
        public void YAdjustAxes()
        {
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;
            foreach (Channel channel in channels)
            {
                IEnumerable<double[]> data = displayMode == enDisplayMode.Overlay
                    ? channel.Overlays.Select(o => o.Item2)
                    : new[] { channel.Continuous };
                foreach (double value in data.SelectMany(d => d))
                {
                    min = Math.Min(min, value);
                    max = Math.Max(max, value);
                }
            }
            if (min > max)
            {
                yRange = null;
            }
            else
            {
                double room = Math.Max(1, (max - min) * 0.05);
                yRange = new MeaTraceSettings.AxisRange((long)Math.Floor(min - room), (long)Math.Ceiling(max + room));
            }
            canvas.Invalidate();
        }

        private static double[] ToDouble<T>(T[] data) where T : struct, IConvertible
        {
            var values = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                values[i] = data[i].ToDouble(null);
            }
            return values;
        }

        private static void Clear(Channel channel)
        {
            channel.Overlays.Clear();
            channel.Continuous = new double[0];
        }

        private static void SetVisible(ToolStripItem[] items, bool visible)
        {
            foreach (ToolStripItem item in items)
            {
                item.Visible = visible;
            }
        }

        private Channel Find(int id)
        {
            return channels.Find(c => c.ID == id);
        }

        private void ScaleY(double factor)
        {
            MeaTraceSettings.AxisRange range = YRange;
            double center = (range.Min + range.Max) / 2d;
            double half = Math.Max(1, (range.Max - range.Min) * factor / 2d);
            YRange = new MeaTraceSettings.AxisRange((long)(center - half), (long)(center + half));
        }

        private void ScaleX(double factor)
        {
            xZoom = Math.Max(1d / 1024, Math.Min(1d, xZoom * factor));
            canvas.Invalidate();
        }

        private void SetSelection(bool selected)
        {
            channels.ForEach(c => c.Selected = selected);
            canvas.Invalidate();
        }

        /// <summary>
        /// The cell of every channel shown: a grid set by <see cref="SetGridLayout"/> places channels at their
        /// position; otherwise the channels fill a near-square grid in the order they were added.
        /// </summary>
        private List<Tuple<Channel, Rectangle>> Cells()
        {
            var cells = new List<Tuple<Channel, Rectangle>>();
            Rectangle area = canvas.ClientRectangle;
            int columns = gridColumns;
            int rows = gridRows;
            if (columns == 0 || rows == 0)
            {
                columns = (int)Math.Ceiling(Math.Sqrt(channels.Count));
                rows = columns == 0 ? 0 : (channels.Count + columns - 1) / columns;
            }
            if (columns == 0 || rows == 0 || area.Width <= 0 || area.Height <= 0)
            {
                return cells;
            }
            double width = (double)area.Width / columns;
            double height = (double)area.Height / rows;
            for (int i = 0; i < channels.Count; i++)
            {
                Channel channel = channels[i];
                bool placed = gridColumns > 0 && gridRows > 0;
                int x = placed ? channel.X : i % columns;
                int y = placed ? channel.Y : i / columns;
                if (x < 0 || y < 0 || x >= columns || y >= rows || (excludeButton.Checked && channel.Selected))
                {
                    continue;
                }
                var rect = Rectangle.FromLTRB((int)(x * width) + CellGap, (int)(y * height) + CellGap,
                    (int)((x + 1) * width) - CellGap, (int)((y + 1) * height) - CellGap);
                cells.Add(Tuple.Create(channel, rect));
            }
            return cells;
        }

        private void OnCanvasPaint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            MeaTraceSettings.AxisRange y = YRange;
            double ySpan = y.Max - y.Min;
            bool overlay = displayMode == enDisplayMode.Overlay;
            double xMin = overlay ? 0 : Settings.XAxisRange.Min;
            double xSpan = (overlay ? OverlayInterval : Settings.XAxisRange.Max - Settings.XAxisRange.Min) * xZoom;
            Font font = SystemFonts.DefaultFont;
            using (var frame = new Pen(Color.LightGray))
            using (var selectedBack = new SolidBrush(Color.FromArgb(255, 240, 200)))
            using (var overlayPen = new Pen(Color.FromArgb(120, 0, 60, 140)))
            using (var continuousPen = new Pen(Color.Black))
            using (var zeroPen = new Pen(Color.Gainsboro) { DashStyle = DashStyle.Dot })
            {
                foreach (Tuple<Channel, Rectangle> cell in Cells())
                {
                    Channel channel = cell.Item1;
                    Rectangle rect = cell.Item2;
                    if (channel.Selected)
                    {
                        g.FillRectangle(selectedBack, rect);
                    }
                    g.DrawRectangle(frame, rect);
                    if (ySpan > 0 && y.Min < 0 && y.Max > 0)
                    {
                        int zero = rect.Bottom - (int)(-y.Min / ySpan * rect.Height);
                        g.DrawLine(zeroPen, rect.Left, zero, rect.Right, zero);
                    }
                    g.SetClip(rect);
                    if (overlay)
                    {
                        foreach (Tuple<long, double[]> waveform in channel.Overlays)
                        {
                            TracePainter.Draw(g, overlayPen, rect, waveform.Item2, waveform.Item1, channel.Tick, xMin, xSpan, y.Min, ySpan);
                        }
                    }
                    else
                    {
                        TracePainter.Draw(g, continuousPen, rect, channel.Continuous, channel.ContinuousOffset, channel.Tick, xMin, xSpan, y.Min, ySpan);
                    }
                    g.DrawString(channel.Label, font, Brushes.DimGray, rect.Left + 2, rect.Top + 2);
                    if (overlay && DisplayOverlaySampleCount)
                    {
                        string count = "n = " + channel.Overlays.Count;
                        SizeF size = g.MeasureString(count, font);
                        g.DrawString(count, font, Brushes.DimGray, rect.Right - size.Width - 2, rect.Bottom - size.Height - 2);
                    }
                    g.ResetClip();
                }
            }
        }

        private void OnCanvasMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right)
            {
                return;
            }
            Tuple<Channel, Rectangle> hit = Cells().Find(c => c.Item2.Contains(e.Location));
            if (hit != null && SelectOnClick && e.Button == MouseButtons.Left)
            {
                hit.Item1.Selected = !hit.Item1.Selected;
                canvas.Invalidate();
            }
            EvtChannelClicked?.Invoke(this, new ChannelClickedEventArgs(hit?.Item1.ID ?? -1, e.Button == MouseButtons.Left ? enState.Left : enState.Right));
        }

        /// <summary>
        /// The drawing surface, double-buffered.
        /// </summary>
        private class Canvas : Control
        {
            public Canvas()
            {
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer
                    | ControlStyles.ResizeRedraw, true);
            }
        }
    }
}
