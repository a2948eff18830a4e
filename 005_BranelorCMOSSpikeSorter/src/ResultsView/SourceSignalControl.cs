/*
 * Plots one unit's source signal, its spike raster and a 100-bin spike-count histogram on one
 * TeeChart, stacked in three bands that share the millisecond bottom axis. The signal uses the
 * left axis and the other two use custom vertical axes. A horizontal cursor on the signal band
 * raises EvtCursorMoved only when the user drags it, not when CursorPosition sets it.
 * PaintRemoveMutex is taken in BeforeDraw and released in AfterDraw, and the CursorPosition setter
 * takes it too, so a cursor update cannot overlap a paint. SetDuration should run before
 * UpdateRaster, because the histogram bin width comes from the stored duration.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.TChart.FastLine;
using CursorTool = Steema.TeeChart.Tools.CursorTool;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    /// <summary>
    /// Shows the source signal of a unit together with its spike raster and an activity histogram.
    /// </summary>
    public class SourceSignalControl : UserControl, IThresholdCursor
    {
        private Histogram activityHistSeries;
        private TChartWithMutex sourcePlot;
        private Steema.TeeChart.Styles.FastLine sourceLine;
        private Line rasterLine;
        private CursorTool sourceCursor;
        /// <summary>
        /// Set to false while CursorPosition writes the cursor, so OnSourceCursorChange raises no
        /// event for programmatic moves.
        /// </summary>
        private volatile bool userChangeCursor;
        /// <summary>
        /// Uses the same time units as the spike timestamps (divided by 1000 for the millisecond
        /// axis). It stays 0 until SetDuration is called and sets the histogram bin width.
        /// </summary>
        private long duration;
        private bool drawSourceSignal;
        /// <summary>
        /// Incremented by each DrawSourceAsync call. A load that finishes after a newer one has
        /// started sees a different value and drops its data.
        /// </summary>
        private int sourceLoadId;
        private System.ComponentModel.IContainer components;

        public event EventHandler<CursorMovedEventArgs> EvtCursorMoved;

        public double CursorPosition
        {
            get { return sourceCursor.YValue; }
            set
            {
                // The order matters. The flag goes off, the value is written under the paint
                // mutex, then the flag comes back on, so the resulting Change event is ignored.
                userChangeCursor = false;
                sourcePlot.PaintRemoveMutex.WaitOne();
                sourceCursor.YValue = value;
                sourcePlot.PaintRemoveMutex.ReleaseMutex();
                userChangeCursor = true;
            }
        }

        public bool DrawSourceSignal
        {
            get { return drawSourceSignal; }
            set
            {
                drawSourceSignal = value;
                // The draggable cursor needs both a visible signal band and cursorMovable.
                sourceCursor.Active = drawSourceSignal && cursorMovable;
                // Positions are percentages of chart height. With the signal shown, the bands are
                // signal 0–60, raster 65–75 and histogram 80–100. Without it, the signal band
                // collapses to 0–0, the raster moves to 0–10 and the histogram to 20–100.
                sourcePlot.Axes.Left.EndPosition = drawSourceSignal ? 60 : 0;
                sourcePlot.Axes.Left.Title.Caption = drawSourceSignal ? "Arbitrary Units" : "";
                sourcePlot.Axes.Left.Labels.Style = drawSourceSignal ? AxisLabelStyle.Auto : AxisLabelStyle.None;
                rasterLine.CustomVertAxis.StartPosition = drawSourceSignal ? 65 : 0;
                rasterLine.CustomVertAxis.EndPosition = drawSourceSignal ? 75 : 10;
                activityHistSeries.CustomVertAxis.StartPosition = drawSourceSignal ? 80 : 20;
            }
        }

        public bool EnableThresholdChange { get; set; }

        /// <summary>
        /// When false, the cursor tool is inactive and OnAfterDrawSourcePlot paints a fixed dashed
        /// line at the cursor value instead.
        /// </summary>
        private bool cursorMovable = true;

        public SourceSignalControl()
        {
            InitializeComponent();
            InitializeSourcePlot();
            userChangeCursor = true;
            EnableThresholdChange = true;
        }

        private void InitializeSourcePlot()
        {
            sourcePlot = new TChartWithMutex();
            sourcePlot.CurrentTheme = (ThemeType)4;
            sourcePlot.BeforeDraw += OnBeforeDrawSourcePlot;
            sourcePlot.AfterDraw += OnAfterDrawSourcePlot;
            sourceLine = new Steema.TeeChart.Styles.FastLine();
            rasterLine = new Line();
            sourceCursor = new CursorTool();
            sourceCursor.Style = CursorToolStyles.Vertical;
            sourceCursor.Change += OnSourceCursorChange;
            activityHistSeries = new Histogram();
            activityHistSeries.Color = Color.Black;
            // Must exist before the first paint, because both draw handlers use it.
            sourcePlot.PaintRemoveMutex = new Mutex();
            sourcePlot.AutoRepaint = true;
            sourcePlot.Dock = DockStyle.Fill;
            sourcePlot.Panel.Gradient.Visible = false;
            sourcePlot.Aspect.View3D = false;
            sourcePlot.Walls.Visible = false;
            sourcePlot.Panel.Pen.Visible = false;
            sourcePlot.Panel.Bevel.Inner = Steema.TeeChart.Drawing.BevelStyles.None;
            sourcePlot.Panel.Bevel.Outer = Steema.TeeChart.Drawing.BevelStyles.None;
            sourcePlot.Panel.Bevel.Width = 0;
            sourcePlot.Header.Text = "";
            sourcePlot.Legend.Visible = false;
            sourcePlot.Zoom.Direction = ZoomDirections.Both;

            sourcePlot.Axes.Bottom.Grid.Visible = false;
            sourcePlot.Axes.Bottom.Title.Caption = "Time [ms]";
            sourcePlot.Axes.Bottom.Automatic = false;
            sourcePlot.Axes.Bottom.AxisPen.UseStyling = false;
            sourcePlot.Axes.Bottom.Grid.UseStyling = false;
            // Placeholder range of 0–1000 ms until SetDuration supplies the real length.
            sourcePlot.Axes.Bottom.SetMinMax(0d, 1000d);
            sourcePlot.Axes.Bottom.MinimumOffset = 0;
            sourcePlot.Axes.Bottom.MaximumOffset = 0;

            sourcePlot.Axes.Left.StartPosition = 0d;
            sourcePlot.Axes.Left.EndPosition = 60d;
            sourcePlot.Axes.Left.Automatic = true;
            sourcePlot.Axes.Left.Grid.Visible = false;
            sourcePlot.Axes.Left.Title.Caption = "Arbitrary Units";

            sourcePlot.Zoomed += OnZoom;
            sourcePlot.UndoneZoom += OnUndoZoom;

            sourceLine.VertAxis = VerticalAxis.Left;
            sourceLine.Color = Color.Black;
            sourcePlot.Series.Add(sourceLine);

            // axis of the spike raster
            var rasterAxis = new Axis(false, false, sourcePlot.Chart);
            sourcePlot.Axes.Custom.Add(rasterAxis);
            rasterAxis.StartPosition = 65d;
            rasterAxis.EndPosition = 75d;
            rasterAxis.Visible = false;
            // Fixed at 0–1, so each spike stroke from 0 to 1 fills the whole raster band.
            rasterAxis.Minimum = 0d;
            rasterAxis.Maximum = 1d;
            rasterLine.VertAxis = VerticalAxis.Custom;
            rasterLine.CustomVertAxis = rasterAxis;
            rasterLine.Color = Color.Black;
            sourcePlot.Series.Add(rasterLine);

            // axis of the activity histogram
            var histogramAxis = new Axis(false, false, sourcePlot.Chart);
            sourcePlot.Axes.Custom.Add(histogramAxis);
            histogramAxis.StartPosition = 80d;
            histogramAxis.EndPosition = 100d;
            histogramAxis.Title.Caption = "Count";
            histogramAxis.Title.Angle = 90;
            // The count axis starts at zero and scales its top to the tallest bin.
            histogramAxis.Minimum = 0d;
            histogramAxis.AutomaticMaximum = true;
            histogramAxis.Grid.Visible = false;
            activityHistSeries.VertAxis = VerticalAxis.Custom;
            activityHistSeries.CustomVertAxis = histogramAxis;
            sourcePlot.Series.Add(activityHistSeries);

            sourceCursor.Active = true;
            sourceCursor.Style = CursorToolStyles.Horizontal;
            sourceCursor.Pen.Color = Color.DeepSkyBlue;
            sourceCursor.Pen.Style = DashStyle.Dash;
            sourceCursor.Pen.Width = 2;
            sourceCursor.UseChartRect = false;
            sourceCursor.Series = sourceLine;
            sourcePlot.Tools.Add(sourceCursor);

            this.Controls.Add(sourcePlot);
            // Applies the band layout. It must come last, because it touches the cursor, the
            // raster axis and the histogram axis created above.
            DrawSourceSignal = true;
        }

        private void OnUndoZoom(object sender, EventArgs e)
        {
            // Custom[0] is the raster axis and Custom[1] is the histogram axis, by the order they
            // were added. A zoom or an undo-zoom would otherwise rescale them, so both handlers
            // restore their fixed ranges.
            sourcePlot.Axes.Custom[0].Minimum = 0d;
            sourcePlot.Axes.Custom[0].Maximum = 1d;
            sourcePlot.Axes.Custom[1].Minimum = 0d;
            sourcePlot.Axes.Custom[1].AutomaticMaximum = true;
        }

        private void OnZoom(object sender, EventArgs e)
        {
            sourcePlot.Axes.Custom[0].Minimum = 0d;
            sourcePlot.Axes.Custom[0].Maximum = 1d;
            sourcePlot.Axes.Custom[1].Minimum = 0d;
            sourcePlot.Axes.Custom[1].AutomaticMaximum = true;
        }

        private void OnAfterDrawSourcePlot(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            // draw a fixed threshold line when the cursor may not be moved
            if (!cursorMovable)
            {
                g.Pen.Color = sourceCursor.Pen.Color;
                g.Pen.Style = sourceCursor.Pen.Style;
                g.Pen.Width = sourceCursor.Pen.Width;
                // Converts the cursor value to a pixel row on the left axis. The line spans the
                // bottom axis's pixel extent.
                int y = sourcePlot.Axes.Left.CalcYPosValue(sourceCursor.YValue);
                g.Line(sourcePlot.Axes.Bottom.IStartPos, y, sourcePlot.Axes.Bottom.IEndPos, y);
            }
            // Releases the mutex acquired in OnBeforeDrawSourcePlot. Every draw must pass through
            // both handlers to keep the pair balanced.
            sourcePlot.PaintRemoveMutex.ReleaseMutex();
        }

        private void OnBeforeDrawSourcePlot(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            sourcePlot.PaintRemoveMutex.WaitOne();
        }

        private void OnSourceCursorChange(object sender, CursorChangeEventArgs e)
        {
            // Drops changes while the cursor is inactive or while CursorPosition is setting it.
            if (!sourceCursor.Active || !userChangeCursor)
            {
                return;
            }
            EvtCursorMoved?.Invoke(this, new CursorMovedEventArgs(e.YValue));
        }

        public void SetDuration(long duration)
        {
            this.duration = duration;
            // Converts to milliseconds for the axis. For example, a duration of 2,000,000 gives an
            // axis of 0–2000 ms.
            sourcePlot.Axes.Bottom.SetMinMax(0d, duration / 1000d);
        }

        public async Task DrawSourceAsync(NeuronUnit unit)
        {
            ClearSourceSignal();
            // The old signal is cleared at once. The id taken here detects whether another call
            // started during the await.
            int loadId = ++sourceLoadId;
            double[] signal = await unit.SourceSignal.GetAsync();
            if (loadId != sourceLoadId)
            {
                return;
            }
            // Sample i is placed at i·Tick/1000 ms. For example, with Tick 50, sample 20 lands at
            // 1.0 ms.
            var times = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create(signal.Length, i => i * unit.SourceSignal.Tick / 1000d).Values;
            sourceLine.Add(times, signal);
            UpdateRaster(unit);
            sourcePlot.Refresh();
        }

        public void ClearSourceSignal()
        {
            sourceLine.Clear();
        }

        public void UpdateRaster(NeuronUnit unit)
        {
            rasterLine.Clear();
            activityHistSeries.Clear();
            // With no spike times, both series stay empty and no histogram is built, even if peaks
            // exist.
            if (unit.Time.Count == 0)
            {
                rasterLine.Invalidate();
                activityHistSeries.Invalidate();
                return;
            }

            // one vertical stroke per spike, separated by transparent segments
            foreach (long time in unit.Time)
            {
                double timeMs = time / 1000d;
                // This transparent point at nearly the same x hides the connector from the
                // previous stroke's top. The visible 0→1 segment is then the only thing drawn for
                // this spike.
                rasterLine.Add(timeMs - 1e-12, 0.5, Color.Transparent);
                rasterLine.Add(timeMs, 0d);
                rasterLine.Add(timeMs, 1d);
            }

            // activity histogram with 100 bins over the whole duration
            double binWidth = duration / 100d;
            List<long> peakTimes = unit.Peaks.GetWithoutCutout().Where(x => x.IncludePeak).Select(x => x.TimeStamp).ToList();
            peakTimes.Sort();
            double binCenter = binWidth / 2d;
            int count = 0;
            // Example with duration 1000 (bin width 10, first center 5) and peaks 3, 12, 14, 40.
            // The bins emitted are 5→1, 15→2, 25→0 and 35→1. Bins after the last peak's bin are
            // never added.
            foreach (long peakTime in peakTimes)
            {
                while (peakTime > binCenter + binWidth / 2d)
                {
                    activityHistSeries.Add(binCenter / 1000d, count);
                    binCenter += binWidth;
                    count = 0;
                }
                count++;
            }
            // Flushes the bin holding the last peak. With no included peaks, this adds a single
            // zero-count bin at binWidth/2.
            activityHistSeries.Add(binCenter / 1000d, count);

            rasterLine.Invalidate();
            activityHistSeries.Invalidate();
        }

        public void SetCursorActive(bool active)
        {
            // The cursor tool is active only if the caller asks, the cursor is movable and the
            // signal band is shown.
            sourceCursor.Active = active && cursorMovable && DrawSourceSignal;
        }

        public void SetCursorMovable(bool movable)
        {
            cursorMovable = movable;
            SetCursorActive(movable);
            // Repaints so the fixed threshold line from OnAfterDrawSourcePlot appears or
            // disappears.
            this.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "SourceSignalControl";
            this.ResumeLayout(false);
        }
    }
}
