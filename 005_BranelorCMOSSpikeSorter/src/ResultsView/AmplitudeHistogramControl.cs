/*
 * Shows a histogram of a unit's peak amplitudes in a TeeChart chart, with a vertical cursor that
 * marks an amplitude threshold and reports user moves through EvtCursorMoved. DrawHistogram bins
 * the amplitudes, picks a starting cursor position and passes it to the CursorTool. After that,
 * clicks on the chart and drags of the tool move the cursor. The cursorPosition field, the tool's
 * XValue and the userChangeCursor flag work together: code that sets XValue itself clears the flag
 * first, so OnHistogramCursorChange stays silent. When the cursor is not movable, the tool is
 * switched off and OnAmplitudeHistogramAfterDraw paints a fixed line at the same value instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;

using MathNet.Numerics.Statistics;

using Branelor.CMOS.Base;
using Branelor.TChart.FastLine;
using CursorTool = Steema.TeeChart.Tools.CursorTool;
using Histogram = Steema.TeeChart.Styles.Histogram;
using Branelor.CMOS.Tools;
using Branelor.Hdf5.FileIO;


namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    public partial class AmplitudeHistogramControl : UserControl, IThresholdCursor
    {
        /// <summary>
        /// Raised from OnHistogramCursorChange with the tool's new X value, but only while the tool
        /// is active and userChangeCursor is true.
        /// </summary>
        public event EventHandler<CursorMovedEventArgs> EvtCursorMoved;

        private Histogram amplitudeHistSeries;
        private TChartWithMutex amplitudeHist;
        private CursorTool histogramCursor;

        /// <summary>
        /// Default: true
        /// </summary>
        private bool cursorMovable = true;

        /// <summary>
        /// False only while this class assigns histogramCursor.XValue itself, so a change event
        /// raised by that assignment is not reported as a user move.
        /// </summary>
        private volatile bool userChangeCursor;
        /// <summary>
        /// Last cursor amplitude known to the control; SetCursorActive restores the tool to this
        /// value when the tool is switched back on.
        /// </summary>
        private double cursorPosition;

        public double CursorPosition
        {
            get { return cursorPosition; }
            // Moves the tool without raising EvtCursorMoved; afterwards the flag is set to true,
            // whatever its value was before.
            set
            {
                userChangeCursor = false;
                cursorPosition = value;
                histogramCursor.XValue = value;
                userChangeCursor = true;
            }
        }

        public AmplitudeHistogramControl()
        {
            InitializeComponent();
            InitializeAmplitudeHistogram();
            // Enabled only after setup, so cursor changes made while the chart is being built are
            // not reported.
            userChangeCursor = true;
        }

        /// <summary>
        /// Builds the chart, its single Histogram series and the vertical CursorTool, wires the
        /// click, after-draw and cursor-change handlers, and docks the chart to fill this control.
        /// </summary>
        private void InitializeAmplitudeHistogram()
        {
            amplitudeHist = new TChartWithMutex();
            amplitudeHist.CurrentTheme = Steema.TeeChart.ThemeType.Pastel;

            amplitudeHistSeries = new Histogram();
            amplitudeHistSeries.Color = Color.Black;
            amplitudeHist.Series.Add(amplitudeHistSeries);
            amplitudeHist.MouseClick += new MouseEventHandler(OnAmplitudeHistogramClick);
            amplitudeHist.AfterDraw += new Steema.TeeChart.PaintChartEventHandler(OnAmplitudeHistogramAfterDraw);

            histogramCursor = new CursorTool();
            histogramCursor.Change += new CursorChangeEventHandler(OnHistogramCursorChange);
            amplitudeHist.Tools.Add(histogramCursor);

            amplitudeHist.Dock = DockStyle.Fill;
            amplitudeHist.Panel.Gradient.Visible = false;

            // Aspect of the plane
            amplitudeHist.Aspect.View3D = false;
            amplitudeHist.Walls.Visible = false;
            amplitudeHist.Panel.Pen.Visible = false;
            amplitudeHist.Panel.Bevel.Inner = BevelStyles.None;
            amplitudeHist.Panel.Bevel.Outer = BevelStyles.None;
            amplitudeHist.Panel.Bevel.Width = 0;

            // Prepare complete plot
            amplitudeHist.Header.Text = string.Empty;
            amplitudeHist.Legend.Visible = false;
            amplitudeHist.Zoom.Direction = Steema.TeeChart.ZoomDirections.Both;

            amplitudeHist.Axes.Bottom.Title.Caption = "Amplitude";
            amplitudeHist.Axes.Left.Title.Caption = "Count";
            amplitudeHist.Axes.Left.Automatic = true;
            amplitudeHist.Axes.Bottom.Automatic = true;

            // The AfterDraw handler copies this pen's colour, style and width, so the fixed line
            // looks the same as the movable cursor.
            histogramCursor.Active = true;
            histogramCursor.Style = CursorToolStyles.Vertical;
            histogramCursor.Pen.Color = Color.DeepSkyBlue;
            histogramCursor.Pen.Style = System.Drawing.Drawing2D.DashStyle.Dash;
            histogramCursor.Pen.Width = 2;

            Controls.Add(amplitudeHist);
        }

        private void OnAmplitudeHistogramAfterDraw(object sender, Steema.TeeChart.Drawing.Graphics3D g)
        {
            // When the cursor is not movable the tool is inactive, so the line is drawn here by
            // hand: XValue is converted to a pixel column on the bottom axis and drawn across the
            // pixel span of the left axis.
            if (!cursorMovable)
            {
                g.Pen.Color = histogramCursor.Pen.Color;
                g.Pen.Style = histogramCursor.Pen.Style;
                g.Pen.Width = histogramCursor.Pen.Width;

                int positionX = amplitudeHist.Axes.Bottom.CalcXPosValue(histogramCursor.XValue);
                g.Line(positionX, amplitudeHist.Axes.Left.IStartPos, positionX, amplitudeHist.Axes.Left.IEndPos);
            }
        }

        private void OnAmplitudeHistogramClick(object sender, MouseEventArgs e)
        {
            if (cursorMovable)
            {
                // Converts the click's pixel X into an amplitude on the bottom axis;
                // userChangeCursor stays true here, so if the assignment fires the tool's change
                // event, EvtCursorMoved carries the new value.
                cursorPosition = amplitudeHist.Axes.Bottom.CalcPosPoint(e.X);
                histogramCursor.XValue = cursorPosition;
            }
        }

        private void OnHistogramCursorChange(object sender, CursorChangeEventArgs e)
        {
            // Ignores changes while the tool is switched off and changes made by this class
            // itself.
            if (!histogramCursor.Active || !userChangeCursor)
            {
                return;
            }

            EvtCursorMoved?.Invoke(this, new CursorMovedEventArgs(e.XValue));
        }

        /// <summary>
        /// Replaces the series with the binned amplitudes of the unit's peaks (taken without
        /// cutout) and places the cursor; the peak list must be non-empty, because both the binning
        /// and the Min fallback need at least one amplitude.
        /// </summary>
        public void DrawHistogram(NeuronUnit unit)
        {
            amplitudeHistSeries.Clear();
            double binWidth = 0.3;
            List<SourcePeak> peaks = unit.Peaks.GetWithoutCutout();
            List<double> amps = peaks.Select(x => x.Amplitude).ToList();
            // ComputeBins needs ascending order so that it opens bins from left to right.
            amps.Sort();

            foreach (KeyValuePair<double, int> point in ComputeBins(amps, binWidth))
            {
                amplitudeHistSeries.Add(point.Key, (double)point.Value);
            }

            // If the unit has no amplitudes, the cursor falls back to the smallest peak amplitude.
            if (unit.Amplitude != null && unit.Amplitude.Count > 0)
            {
                double maximum = unit.Amplitude.Maximum();
                // If some peaks are excluded, the cursor goes halfway between the unit's maximum
                // amplitude and the smallest excluded amplitude; for example, a maximum of 10 and
                // an excluded minimum of 4 give 10 - (10 - 4) / 2 = 7.
                if (peaks.Any(x => !x.IncludePeak))
                {
                    double filteredMinimum = peaks.Where(x => !x.IncludePeak).Min(x => x.Amplitude);
                    double historgamMinPosition = maximum - (maximum - filteredMinimum) / 2;
                    cursorPosition = historgamMinPosition;
                }
                else
                {
                    cursorPosition = maximum;
                }
            }
            else
            {
                cursorPosition = peaks.Min(x => x.Amplitude);
            }

            // Assigned while userChangeCursor is true, so a change event from this assignment can
            // reach EvtCursorMoved.
            histogramCursor.XValue = cursorPosition;
            amplitudeHist.Invalidate();
        }

        /// <summary>
        /// Counts sorted amplitudes into bins of width binWidth, keyed by bin centre; amps must be
        /// non-empty and ascending. Trace with width 0.3 and amps 1.0, 1.1, 1.5: a zero bin at 0.85
        /// is added first, 1.0 opens the bin centred at 1.15, 1.1 also falls there, and 1.5 opens
        /// the bin at 1.45. The result is 0.85:0, 1.15:2, 1.45:1.
        /// </summary>
        private static Dictionary<double, int> ComputeBins(List<double> amps, double binWidth)
        {
            double currentBinSmallest = amps[0];
            Dictionary<double, int> resultBins = new Dictionary<double, int>();
            resultBins[currentBinSmallest - binWidth / 2] = 0;
            foreach (double amp in amps)
            {
                // If there is a gap in the amplitude histogram, create the required empty bins
                while (amp >= currentBinSmallest)
                {
                    // Each step moves the exclusive upper edge up by one width; the loop stops
                    // once amp lies below that edge, so amp is counted in the bin whose centre is
                    // half a width below it.
                    currentBinSmallest += binWidth;
                    resultBins[currentBinSmallest - binWidth / 2] = 0;
                }

                resultBins[currentBinSmallest - binWidth / 2] = resultBins[currentBinSmallest - binWidth / 2] + 1;
            }

            return resultBins;
        }

        /// <summary>
        /// The tool is activated only if the cursor is movable. turnOn is computed before Active
        /// changes, so it is true only when activation is requested and the tool was off; in that
        /// case the stored cursorPosition is passed back to the tool without raising
        /// EvtCursorMoved.
        /// </summary>
        public void SetCursorActive(bool active)
        {
            bool turnOn = active && !histogramCursor.Active;
            histogramCursor.Active = active && cursorMovable;

            if (turnOn)
            {
                userChangeCursor = false;
                histogramCursor.XValue = cursorPosition;
                userChangeCursor = true;
            }
        }

        /// <summary>
        /// Turning movability off also deactivates the tool, which leaves the cursor line to
        /// OnAmplitudeHistogramAfterDraw.
        /// </summary>
        public void SetCursorMovable(bool movable)
        {
            cursorMovable = movable;
            SetCursorActive(movable);
            this.Invalidate();
        }
    }

    /// <summary>
    /// Carries the cursor's X value, in amplitude units, when EvtCursorMoved fires.
    /// </summary>
    public class CursorMovedEventArgs : EventArgs
    {
        public CursorMovedEventArgs(double cursorPosition)
        {
            CursorPosition = cursorPosition;
        }

        /// <summary>
        /// Default: 0.0.
        /// </summary>
        public double CursorPosition { get; set; }
    }
}
