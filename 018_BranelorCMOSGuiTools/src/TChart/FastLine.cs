using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Branelor.FormsTools;
using Steema.TeeChart;
using Steema.TeeChart.Drawing;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// A time chart on a TeeChart: traces of samples or time stamps against time, with a tool strip, cursors,
    /// markers, annotations, draggable intervals, zoom and image export. Times come in signal time units
    /// (<see cref="SettingsLineTrace.SignalTimeUnit"/>) and are shown in <see cref="SettingsLineTrace.XAxesUnit"/>.
    /// Update it on the thread that created it.
    /// </summary>
    public class FastLine : UserControl
    {
        /// <summary>
        /// How the traces are drawn.
        /// </summary>
        public enum enStyle
        {
            /// <summary>Sample lines over a shared value axis.</summary>
            Line,
            /// <summary>One row per trace, a tick per time stamp.</summary>
            RasterLine,
            /// <summary>Sample lines without axis titles, for small charts.</summary>
            Compact,
            /// <summary>One row per trace, a tick per time stamp.</summary>
            Bar,
            /// <summary>One row per trace, a tick per time stamp; rows can be selected by their labels.</summary>
            Raster,
            /// <summary>Filled bins from zero, e.g. counts per time bin.</summary>
            Envelope
        }

        /// <summary>
        /// Image formats of the export.
        /// </summary>
        public enum enImageFormat
        {
            /// <summary>PNG.</summary>
            Png,
            /// <summary>Windows bitmap.</summary>
            Bmp,
            /// <summary>JPEG.</summary>
            Jpeg,
            /// <summary>A one-page PDF holding the image.</summary>
            Pdf
        }

        private readonly Steema.TeeChart.TChart chart;
        private readonly ToolStrip toolStrip;
        private readonly ToolStripButton buttonStart;
        private readonly ToolStripButton buttonStop;
        private readonly ToolStripNumericUpDown spanControl;
        private long xMinimum;
        private long xSpan;
        private int suspendCount;
        private bool stopped;
        private bool autoAdjustYAxes = true;
        private bool updatingSpanControl;

        /// <summary>
        /// Creates the chart.
        /// </summary>
        /// <param name="id">Identifies the chart to its owner.</param>
        /// <param name="style">How the traces are drawn.</param>
        public FastLine(int id, enStyle style)
        {
            ID = id;
            Style = style;
            chart = new Steema.TeeChart.TChart { Dock = DockStyle.Fill };
            chart.Aspect.View3D = false;
            chart.Header.Visible = false;
            chart.Panel.Bevel.Outer = BevelStyles.None;
            chart.Panel.Pen.Visible = false;
            chart.Walls.Back.Gradient.Visible = false;
            chart.Zoom.Direction = ZoomDirections.Both;
            chart.AfterDraw += OnChartAfterDraw;

            Settings = IsRaster ? new SettingsRasterTrace(this) : new SettingsLineTrace(this);
            Traces = IsRaster ? new RasterTrace(this) : new LineTrace(this);
            Cursors = new CursorTool(this);
            Markers = new MarkerTool(this);
            Annotations = new AnnotationTool(this);
            Intervals = new Interval(this);
            Zoom = new ZoomTool(this);
            xSpan = Settings.XAxesSpan;

            buttonStart = new ToolStripButton("Start", null, (s, e) => SetStopped(false)) { Enabled = false };
            buttonStop = new ToolStripButton("Stop", null, (s, e) => SetStopped(true));
            spanControl = new ToolStripNumericUpDown { ToolTipText = "Visible time span", DecimalPlaces = 3, Maximum = decimal.MaxValue / 2 };
            spanControl.ValueChanged += OnSpanControlValueChanged;
            toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            toolStrip.Items.AddRange(new ToolStripItem[]
            {
                buttonStart, buttonStop, new ToolStripSeparator(), new ToolStripLabel("Span"), spanControl,
                new ToolStripButton("Fit Y", null, (s, e) => Zoom.YAdjustSignal()),
                new ToolStripButton("Save Image...", null, (s, e) => SaveImage())
            });
            Controls.Add(chart);
            Controls.Add(toolStrip);
            ApplyTitles();
            ApplyXAxis();
            ApplyYAxis();
        }

        /// <summary>
        /// The ID given at construction.
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// How the traces are drawn.
        /// </summary>
        public enStyle Style { get; }

        /// <summary>
        /// The display settings; a <see cref="SettingsRasterTrace"/> for the row styles (RasterLine, Bar, Raster).
        /// </summary>
        public SettingsLineTrace Settings { get; }

        /// <summary>
        /// The traces; a <see cref="RasterTrace"/> for the row styles (RasterLine, Bar, Raster).
        /// </summary>
        public LineTrace Traces { get; }

        /// <summary>
        /// The vertical cursors.
        /// </summary>
        public CursorTool Cursors { get; }

        /// <summary>
        /// The event markers.
        /// </summary>
        public MarkerTool Markers { get; }

        /// <summary>
        /// The text boxes in the plot corners.
        /// </summary>
        public AnnotationTool Annotations { get; }

        /// <summary>
        /// The draggable time intervals.
        /// </summary>
        public Interval Intervals { get; }

        /// <summary>
        /// Zoom of the axes.
        /// </summary>
        public ZoomTool Zoom { get; }

        /// <summary>
        /// Whether the trace legend is shown.
        /// </summary>
        public bool LegendVisible
        {
            get { return chart.Legend.Visible; }
            set { chart.Legend.Visible = value; chart.Invalidate(); }
        }

        /// <summary>
        /// Whether the tool strip (start/stop, span, fit, save image) is shown.
        /// </summary>
        public bool ToolStripVisible
        {
            get { return toolStrip.Visible; }
            set { toolStrip.Visible = value; }
        }

        /// <summary>
        /// Whether the start and stop buttons are shown on the tool strip.
        /// </summary>
        public bool ToolStripStartStopControlsVisible
        {
            get { return buttonStart.Visible; }
            set { buttonStart.Visible = value; buttonStop.Visible = value; }
        }

        /// <summary>
        /// Largest span, in signal time units, the span box of the tool strip accepts.
        /// </summary>
        public long ToolStripXSpanMaximum
        {
            get { return (long)Math.Round((double)spanControl.Maximum / Settings.XAxisUnitFactor); }
            set
            {
                updatingSpanControl = true;
                spanControl.Maximum = (decimal)(value * Settings.XAxisUnitFactor);
                updatingSpanControl = false;
            }
        }

        /// <summary>
        /// Whether the time axis is drawn.
        /// </summary>
        public bool XAxisVisible
        {
            get { return chart.Axes.Bottom.Visible; }
            set { chart.Axes.Bottom.Visible = value; }
        }

        /// <summary>
        /// Whether the value axis is drawn.
        /// </summary>
        public bool YAxisVisible
        {
            get { return chart.Axes.Left.Visible; }
            set { chart.Axes.Left.Visible = value; }
        }

        /// <summary>
        /// Whether the value axis follows the data at every drawing; otherwise it shows
        /// <see cref="SettingsLineTrace.YAxesMin"/> to <see cref="SettingsLineTrace.YAxesMax"/>.
        /// </summary>
        public bool AutoAdjustYAxes
        {
            get { return autoAdjustYAxes; }
            set { autoAdjustYAxes = value; ApplyYAxis(); }
        }

        /// <summary>
        /// Whether dragging a rectangle with the mouse zooms.
        /// </summary>
        public bool ZoomAllowed
        {
            get { return chart.Zoom.Allow; }
            set { chart.Zoom.Allow = value; }
        }

        /// <summary>
        /// Whether lines are drawn anti-aliased.
        /// </summary>
        public bool AntiAliasing
        {
            get { return chart.Aspect.SmoothingMode == SmoothingMode.AntiAlias; }
            set { chart.Aspect.SmoothingMode = value ? SmoothingMode.AntiAlias : SmoothingMode.HighSpeed; chart.Invalidate(); }
        }

        /// <summary>
        /// The chart control drawing the traces.
        /// </summary>
        internal Steema.TeeChart.TChart Chart => chart;

        /// <summary>
        /// Whether the style draws one row per trace.
        /// </summary>
        internal bool IsRaster => Style == enStyle.RasterLine || Style == enStyle.Bar || Style == enStyle.Raster;

        /// <summary>
        /// Sets the first time shown, in signal time units; the time axis then shows the current span from there.
        /// </summary>
        public void SetXAxisMinimum(long minimum)
        {
            xMinimum = minimum;
            ApplyXAxis();
        }

        /// <summary>
        /// Sets the time span shown, in signal time units.
        /// </summary>
        public void XSpan(long span)
        {
            xSpan = span;
            ApplyXAxis();
        }

        /// <summary>
        /// Fixes the value axis to min..max (value axis units) and turns automatic adjusting off.
        /// </summary>
        public void SetYAxisMinMax(int min, int max)
        {
            autoAdjustYAxes = false;
            Settings.SetYRange(min, max);
        }

        /// <summary>
        /// Writes samples that are already in signal units into a trace, the first at time from and the next ones
        /// a <see cref="SettingsLineTrace.Tick"/> apart. Earlier samples of the trace at or after from are replaced.
        /// </summary>
        /// <param name="trace">ID of the trace.</param>
        /// <param name="from">Time of the first sample, in signal time units.</param>
        /// <param name="data">The samples.</param>
        public void AddDataConverted<T>(int trace, long from, T[] data) where T : struct, IConvertible
        {
            var values = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                values[i] = data[i].ToDouble(null);
            }
            Traces.SetSamples(trace, from, values, 1d);
        }

        /// <summary>
        /// Adds raw samples to a trace, scaled by the trace's conversion factor, from time timeStamp on. For the row
        /// styles it adds one tick at timeStamp (data may be empty).
        /// </summary>
        /// <param name="trace">ID of the trace.</param>
        /// <param name="timeStamp">Time of the first sample, in signal time units.</param>
        /// <param name="data">The raw samples.</param>
        public void AddData(int trace, long timeStamp, int[] data)
        {
            if (IsRaster)
            {
                Traces.AddTimeStamps(trace, new[] { timeStamp });
                return;
            }
            var values = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                values[i] = data[i];
            }
            Traces.SetSamples(trace, timeStamp, values, Traces.ConversionFactor(trace));
        }

        /// <summary>
        /// Stops repainting until <see cref="ResumePaint"/>; calls nest.
        /// </summary>
        public void SuspendPaint()
        {
            suspendCount++;
            chart.AutoRepaint = false;
        }

        /// <summary>
        /// Ends one <see cref="SuspendPaint"/> and repaints after the last.
        /// </summary>
        public void ResumePaint()
        {
            suspendCount = Math.Max(0, suspendCount - 1);
            UpdateRepaint();
        }

        /// <summary>
        /// Removes all traces, markers and annotations.
        /// </summary>
        public void RemoveAll()
        {
            Traces.RemoveTraces();
            Markers.RemoveMarkerEntities();
            Annotations.RemoveAnnotations();
        }

        /// <summary>
        /// Draws the chart into an image of the given size and writes it to stream.
        /// </summary>
        public void ExportImage(Stream stream, enImageFormat format, int width, int height)
        {
            ImageExportFormat export;
            switch (format)
            {
                case enImageFormat.Bmp:
                    export = chart.Export.Image.Bitmap;
                    break;
                case enImageFormat.Jpeg:
                    export = chart.Export.Image.JPEG;
                    break;
                case enImageFormat.Pdf:
                    export = chart.Export.Image.PDF;
                    break;
                default:
                    export = chart.Export.Image.PNG;
                    break;
            }
            export.Width = width;
            export.Height = height;
            export.Save(stream);
        }

        /// <summary>
        /// Applies a settings change: titles, axes and the converted points.
        /// </summary>
        internal void OnSettingsChanged(bool pointsChanged)
        {
            if (pointsChanged)
            {
                Traces.RebuildAll();
                Cursors.Refresh();
            }
            ApplyTitles();
            ApplyXAxis();
            ApplyYAxis();
        }

        /// <summary>
        /// Shows xMinimum..xMinimum+span on the time axis.
        /// </summary>
        internal void ApplyXAxis()
        {
            double factor = Settings.XAxisUnitFactor;
            chart.Axes.Bottom.SetMinMax(xMinimum * factor, (xMinimum + xSpan) * factor);
            updatingSpanControl = true;
            spanControl.Value = Math.Max(spanControl.Minimum, Math.Min(spanControl.Maximum, (decimal)(xSpan * factor)));
            updatingSpanControl = false;
        }

        /// <summary>
        /// Sets the value axis: the rows for the row styles, else automatic or YAxesMin..YAxesMax.
        /// </summary>
        internal void ApplyYAxis()
        {
            Axis left = chart.Axes.Left;
            if (IsRaster)
            {
                left.Labels.Style = AxisLabelStyle.None;
                left.Grid.Visible = false;
                left.SetMinMax(0, Math.Max(1, Traces.Count) * Math.Max(1, Settings.TraceDistance));
            }
            else if (autoAdjustYAxes)
            {
                left.Automatic = true;
            }
            else
            {
                left.SetMinMax(Settings.YAxesMin, Settings.YAxesMax);
            }
        }

        private void ApplyTitles()
        {
            bool titles = Style != enStyle.Compact;
            chart.Axes.Bottom.Title.Caption = titles ? "Time [" + UnitText(Settings.XAxesUnit) + "]" : string.Empty;
            string yLabel = string.IsNullOrEmpty(Settings.EnforceYAxesLabel) ? UnitText(Settings.YAxesUnit) : Settings.EnforceYAxesLabel;
            if (string.IsNullOrEmpty(Settings.EnforceYAxesLabel) && yLabel.Length > 0)
            {
                yLabel = "[" + yLabel + "]";
            }
            chart.Axes.Left.Title.Caption = titles && !IsRaster ? yLabel : string.Empty;
        }

        /// <summary>
        /// The symbol of a unit with its decimal prefix, e.g. "µV" for (V, -6).
        /// </summary>
        internal static string UnitText(DataStream.Unit unit)
        {
            if (unit == null)
            {
                return string.Empty;
            }
            string symbol = unit.Symbol;
            if (symbol.Length == 0 || unit.Exponent == 0)
            {
                return symbol;
            }
            switch (unit.Exponent)
            {
                case -3:
                    return "m" + symbol;
                case -6:
                    return "µ" + symbol;
                case -9:
                    return "n" + symbol;
                case -12:
                    return "p" + symbol;
                case 3:
                    return "k" + symbol;
                case 6:
                    return "M" + symbol;
                default:
                    return "1e" + unit.Exponent + " " + symbol;
            }
        }

        private void UpdateRepaint()
        {
            chart.AutoRepaint = suspendCount == 0 && !stopped;
            if (chart.AutoRepaint)
            {
                chart.Invalidate();
            }
        }

        private void SetStopped(bool stop)
        {
            stopped = stop;
            buttonStart.Enabled = stop;
            buttonStop.Enabled = !stop;
            UpdateRepaint();
        }

        private void OnSpanControlValueChanged(object sender, EventArgs e)
        {
            if (!updatingSpanControl && spanControl.Value > 0)
            {
                XSpan((long)Math.Round((double)spanControl.Value / Settings.XAxisUnitFactor));
            }
        }

        private void SaveImage()
        {
            using (var dialog = new SaveFileDialog { Filter = "PNG|*.png|Bitmap|*.bmp|JPEG|*.jpg|PDF|*.pdf" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                var format = new[] { enImageFormat.Png, enImageFormat.Bmp, enImageFormat.Jpeg, enImageFormat.Pdf }[dialog.FilterIndex - 1];
                using (var stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                {
                    ExportImage(stream, format, chart.Width, chart.Height);
                }
            }
        }

        private void OnChartAfterDraw(object sender, Graphics3D g)
        {
            Rectangle plot = chart.Chart.ChartRect;
            g.Graphics.SetClip(plot);
            Intervals.Draw(g.Graphics, plot);
            Traces.DrawRows(g.Graphics, plot);
            Markers.Draw(g.Graphics, plot);
            g.Graphics.ResetClip();
        }
    }
}
