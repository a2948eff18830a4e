// Stand-in for TeeChart (commercial chart, no registry serves it): chart axes. An axis maps values to pixels
// within its band of the plot area (StartPosition..EndPosition in percent), fits its range to its series when
// automatic, and draws its line, ticks, value labels, grid and title with GDI+.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart
{
    /// <summary>
    /// What an axis writes at its ticks.
    /// </summary>
    public enum AxisLabelStyle
    {
        /// <summary>Values at the ticks.</summary>
        Auto,
        /// <summary>No labels.</summary>
        None,
        /// <summary>Values at the ticks.</summary>
        Value
    }

    /// <summary>
    /// Caption written beside an axis.
    /// </summary>
    public class AxisTitle
    {
        /// <summary>
        /// The text; empty draws nothing.
        /// </summary>
        public string Caption { get; set; } = string.Empty;

        /// <summary>
        /// Rotation in degrees, counter-clockwise; 90 writes bottom to top.
        /// </summary>
        public int Angle { get; set; }

        /// <summary>
        /// Whether the caption is drawn.
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// Font of the caption.
        /// </summary>
        public Font Font { get; set; } = SystemFonts.DefaultFont;

        /// <summary>
        /// Colour of the caption.
        /// </summary>
        public Color Color { get; set; } = Color.Black;

        internal bool Shown => Visible && !string.IsNullOrEmpty(Caption);
    }

    /// <summary>
    /// Value labels at the ticks of an axis.
    /// </summary>
    public class AxisLabels
    {
        /// <summary>
        /// Whether and what is written.
        /// </summary>
        public AxisLabelStyle Style { get; set; } = AxisLabelStyle.Auto;

        /// <summary>
        /// Number format of the values; empty chooses the decimals from the tick step.
        /// </summary>
        public string ValueFormat { get; set; } = string.Empty;

        /// <summary>
        /// Font of the labels.
        /// </summary>
        public Font Font { get; set; } = SystemFonts.DefaultFont;

        /// <summary>
        /// Colour of the labels.
        /// </summary>
        public Color Color { get; set; } = Color.Black;

        internal bool Shown => Style != AxisLabelStyle.None;
    }

    /// <summary>
    /// One chart axis, horizontal or vertical.
    /// </summary>
    public class Axis
    {
        private const int TickLength = 4;
        private double minimum;
        private double maximum = 1d;
        private double startPosition;
        private double endPosition = 100d;
        private bool visible = true;

        /// <summary>
        /// Creates an axis of chart; a custom axis must also be added to <see cref="Axes.Custom"/>.
        /// </summary>
        /// <param name="horizontal">True for an x axis.</param>
        /// <param name="otherSide">True for the right (vertical) or top (horizontal) side.</param>
        /// <param name="chart">The owning chart.</param>
        public Axis(bool horizontal, bool otherSide, Chart chart)
        {
            Horizontal = horizontal;
            OtherSide = otherSide;
            Chart = chart;
            Title = new AxisTitle { Angle = horizontal ? 0 : 90 };
            Labels = new AxisLabels();
            Grid = new ChartPen(Color.LightGray) { Style = DashStyle.Dot };
            AxisPen = new ChartPen(Color.Black);
            AutomaticMinimum = true;
            AutomaticMaximum = true;
        }

        /// <summary>The owning chart.</summary>
        public Chart Chart { get; }

        /// <summary>True for an x axis.</summary>
        public bool Horizontal { get; }

        /// <summary>True for the right or top side.</summary>
        public bool OtherSide { get; }

        /// <summary>Caption beside the axis.</summary>
        public AxisTitle Title { get; }

        /// <summary>Value labels at the ticks.</summary>
        public AxisLabels Labels { get; }

        /// <summary>Grid lines across the plot at the ticks.</summary>
        public ChartPen Grid { get; }

        /// <summary>The axis line.</summary>
        public ChartPen AxisPen { get; }

        /// <summary>
        /// Whether the axis line, labels and title are drawn. Series on a hidden axis are still drawn.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; Changed(); }
        }

        /// <summary>
        /// Lowest value shown. Setting it fixes the minimum (<see cref="AutomaticMinimum"/> becomes false).
        /// </summary>
        public double Minimum
        {
            get { return minimum; }
            set { minimum = value; AutomaticMinimum = false; Changed(); }
        }

        /// <summary>
        /// Highest value shown. Setting it fixes the maximum (<see cref="AutomaticMaximum"/> becomes false).
        /// </summary>
        public double Maximum
        {
            get { return maximum; }
            set { maximum = value; AutomaticMaximum = false; Changed(); }
        }

        /// <summary>
        /// Whether the minimum follows the series on this axis when the chart draws.
        /// </summary>
        public bool AutomaticMinimum { get; set; }

        /// <summary>
        /// Whether the maximum follows the series on this axis when the chart draws.
        /// </summary>
        public bool AutomaticMaximum { get; set; }

        /// <summary>
        /// Both ends automatic; setting it sets <see cref="AutomaticMinimum"/> and <see cref="AutomaticMaximum"/>.
        /// </summary>
        public bool Automatic
        {
            get { return AutomaticMinimum && AutomaticMaximum; }
            set { AutomaticMinimum = value; AutomaticMaximum = value; Changed(); }
        }

        /// <summary>
        /// Step between ticks; 0 chooses a round step from the axis length.
        /// </summary>
        public double Increment { get; set; }

        /// <summary>
        /// Pixels left free before the minimum.
        /// </summary>
        public int MinimumOffset { get; set; }

        /// <summary>
        /// Pixels left free after the maximum.
        /// </summary>
        public int MaximumOffset { get; set; }

        /// <summary>
        /// Start of the axis band, in percent of the plot width (horizontal) or height from the top (vertical).
        /// </summary>
        public double StartPosition
        {
            get { return startPosition; }
            set { startPosition = value; Changed(); }
        }

        /// <summary>
        /// End of the axis band, in percent of the plot width or height.
        /// </summary>
        public double EndPosition
        {
            get { return endPosition; }
            set { endPosition = value; Changed(); }
        }

        /// <summary>
        /// First pixel of the band (left or top), from the last layout.
        /// </summary>
        public int IStartPos { get; private set; }

        /// <summary>
        /// Last pixel of the band (right or bottom), from the last layout.
        /// </summary>
        public int IEndPos { get; private set; }

        /// <summary>
        /// Length of the band in pixels.
        /// </summary>
        public int IAxisSize => IEndPos - IStartPos;

        /// <summary>
        /// Pixel of the axis line: its y for a horizontal axis, its x for a vertical one.
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// Fixes both ends of the range.
        /// </summary>
        public void SetMinMax(double min, double max)
        {
            if (min > max)
            {
                double t = min;
                min = max;
                max = t;
            }
            minimum = min;
            maximum = max;
            AutomaticMinimum = false;
            AutomaticMaximum = false;
            Changed();
        }

        /// <summary>
        /// Pixel of value along this axis (x for horizontal, y for vertical axes).
        /// </summary>
        public int CalcPosValue(double value)
        {
            Chart?.EnsureLayout();
            double pixel = ValueToPixel(value);
            if (double.IsNaN(pixel))
            {
                return IStartPos;
            }
            return (int)Math.Round(Math.Max(-1e6, Math.Min(1e6, pixel)));
        }

        /// <summary>
        /// Pixel x of value on a horizontal axis.
        /// </summary>
        public int CalcXPosValue(double value)
        {
            return CalcPosValue(value);
        }

        /// <summary>
        /// Pixel y of value on a vertical axis.
        /// </summary>
        public int CalcYPosValue(double value)
        {
            return CalcPosValue(value);
        }

        /// <summary>
        /// Value at a pixel along this axis; the inverse of <see cref="CalcPosValue"/>.
        /// </summary>
        public double CalcPosPoint(int pixel)
        {
            Chart?.EnsureLayout();
            GetPixelRange(out double p0, out double p1);
            if (p1 == p0)
            {
                return minimum;
            }
            return minimum + (pixel - p0) / (p1 - p0) * (maximum - minimum);
        }

        /// <summary>
        /// Pixel of value as a double, for drawing series.
        /// </summary>
        internal double ValueToPixel(double value)
        {
            GetPixelRange(out double p0, out double p1);
            double range = maximum - minimum;
            if (range == 0)
            {
                return (p0 + p1) / 2;
            }
            return p0 + (value - minimum) / range * (p1 - p0);
        }

        /// <summary>
        /// Pixels of the minimum (p0) and the maximum (p1).
        /// </summary>
        private void GetPixelRange(out double p0, out double p1)
        {
            if (Horizontal)
            {
                p0 = IStartPos + MinimumOffset;
                p1 = IEndPos - MaximumOffset;
            }
            else
            {
                p0 = IEndPos - MinimumOffset;
                p1 = IStartPos + MaximumOffset;
            }
        }

        private void Changed()
        {
            Chart?.Changed();
        }

        /// <summary>
        /// The range and automatic flags of an axis, kept while zoomed.
        /// </summary>
        internal struct Range
        {
            public double Minimum;
            public double Maximum;
            public bool AutomaticMinimum;
            public bool AutomaticMaximum;
        }

        internal Range SaveRange()
        {
            return new Range { Minimum = minimum, Maximum = maximum, AutomaticMinimum = AutomaticMinimum, AutomaticMaximum = AutomaticMaximum };
        }

        internal void RestoreRange(Range range)
        {
            minimum = range.Minimum;
            maximum = range.Maximum;
            AutomaticMinimum = range.AutomaticMinimum;
            AutomaticMaximum = range.AutomaticMaximum;
            Changed();
        }

        /// <summary>
        /// Fits the automatic ends to the visible series drawn on this axis.
        /// </summary>
        internal void AdjustRange(IEnumerable<Series> series)
        {
            if (!AutomaticMinimum && !AutomaticMaximum)
            {
                return;
            }
            double lo = double.PositiveInfinity;
            double hi = double.NegativeInfinity;
            foreach (Series s in series)
            {
                if (!s.Visible || (Horizontal ? s.GetHorizAxis : s.GetVertAxis) != this)
                {
                    continue;
                }
                if (Horizontal ? s.GetXRange(out double a, out double b) : s.GetYRange(out a, out b))
                {
                    lo = Math.Min(lo, a);
                    hi = Math.Max(hi, b);
                }
            }
            if (double.IsInfinity(lo) || double.IsInfinity(hi))
            {
                return;
            }
            if (AutomaticMinimum)
            {
                minimum = lo;
            }
            if (AutomaticMaximum)
            {
                maximum = hi;
            }
            if (maximum <= minimum)
            {
                if (AutomaticMaximum)
                {
                    maximum = minimum + 1d;
                }
                else if (AutomaticMinimum)
                {
                    minimum = maximum - 1d;
                }
            }
        }

        /// <summary>
        /// Places the band in the plot rectangle.
        /// </summary>
        internal void SetLayout(Rectangle plot)
        {
            if (Horizontal)
            {
                IStartPos = plot.Left + (int)Math.Round(plot.Width * startPosition / 100d);
                IEndPos = plot.Left + (int)Math.Round(plot.Width * endPosition / 100d);
                Position = OtherSide ? plot.Top : plot.Bottom;
            }
            else
            {
                IStartPos = plot.Top + (int)Math.Round(plot.Height * startPosition / 100d);
                IEndPos = plot.Top + (int)Math.Round(plot.Height * endPosition / 100d);
                Position = OtherSide ? plot.Right : plot.Left;
            }
        }

        /// <summary>
        /// Tick values for an axis of the given pixel length.
        /// </summary>
        internal List<double> Ticks(int pixelLength, out double step)
        {
            var ticks = new List<double>();
            step = 0;
            double range = maximum - minimum;
            if (pixelLength <= 0 || range <= 0 || double.IsNaN(range) || double.IsInfinity(range))
            {
                return ticks;
            }
            int maxCount = Math.Max(2, pixelLength / (Horizontal ? 50 : 25));
            double raw = range / maxCount;
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double nice = magnitude;
            foreach (double f in new[] { 1d, 2d, 5d, 10d })
            {
                nice = f * magnitude;
                if (nice >= raw)
                {
                    break;
                }
            }
            step = Increment > 0 && Increment >= raw ? Increment : nice;
            double first = Math.Ceiling(minimum / step) * step;
            for (double v = first; v <= maximum + step * 1e-9 && ticks.Count < 1000; v += step)
            {
                ticks.Add(Math.Abs(v) < step * 1e-9 ? 0d : v);
            }
            return ticks;
        }

        /// <summary>
        /// Text of a tick value.
        /// </summary>
        internal string FormatLabel(double value, double step)
        {
            if (!string.IsNullOrEmpty(Labels.ValueFormat))
            {
                return value.ToString(Labels.ValueFormat, CultureInfo.CurrentCulture);
            }
            int decimals = step > 0 ? Math.Max(0, Math.Min(10, (int)Math.Ceiling(-Math.Log10(step) - 1e-9))) : 0;
            return value.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Pixels the labels, ticks and title need beside the axis line.
        /// </summary>
        internal int MeasureSpace(Graphics g, int pixelLength)
        {
            if (!Visible)
            {
                return 0;
            }
            int space = TickLength + 2;
            if (Labels.Shown)
            {
                space += LabelExtent(g, pixelLength) + 2;
            }
            if (Title.Shown)
            {
                space += (int)Math.Ceiling(g.MeasureString(Title.Caption, Title.Font).Height) + 2;
            }
            return space;
        }

        private int LabelExtent(Graphics g, int pixelLength)
        {
            int extent = 0;
            List<double> ticks = Ticks(pixelLength, out double step);
            foreach (double v in ticks)
            {
                SizeF size = g.MeasureString(FormatLabel(v, step), Labels.Font);
                extent = Math.Max(extent, (int)Math.Ceiling(Horizontal ? size.Height : size.Width));
            }
            if (ticks.Count == 0)
            {
                extent = (int)Math.Ceiling(g.MeasureString("0", Labels.Font).Height);
            }
            return extent;
        }

        /// <summary>
        /// Draws the grid lines across plot.
        /// </summary>
        internal void DrawGrid(Graphics g, Rectangle plot)
        {
            if (!Grid.Visible || IAxisSize <= 0)
            {
                return;
            }
            using (Pen pen = Grid.CreatePen())
            {
                foreach (double v in Ticks(IAxisSize, out double step))
                {
                    int p = (int)Math.Round(ValueToPixel(v));
                    if (Horizontal)
                    {
                        g.DrawLine(pen, p, plot.Top, p, plot.Bottom);
                    }
                    else
                    {
                        g.DrawLine(pen, plot.Left, p, plot.Right, p);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the axis line, ticks, labels and title.
        /// </summary>
        internal void Draw(Graphics g)
        {
            if (!Visible || IAxisSize <= 0)
            {
                return;
            }
            // dir points away from the plot: down for the bottom axis, left for the left axis.
            int dir = Horizontal ? (OtherSide ? -1 : 1) : (OtherSide ? 1 : -1);
            if (AxisPen.Visible)
            {
                using (Pen pen = AxisPen.CreatePen())
                {
                    if (Horizontal)
                    {
                        g.DrawLine(pen, IStartPos, Position, IEndPos, Position);
                    }
                    else
                    {
                        g.DrawLine(pen, Position, IStartPos, Position, IEndPos);
                    }
                }
            }
            int labelExtent = 0;
            List<double> ticks = Ticks(IAxisSize, out double step);
            using (var tickPen = new Pen(AxisPen.Color))
            using (var labelBrush = new SolidBrush(Labels.Color))
            {
                foreach (double v in ticks)
                {
                    int p = (int)Math.Round(ValueToPixel(v));
                    if (Horizontal)
                    {
                        g.DrawLine(tickPen, p, Position, p, Position + dir * TickLength);
                    }
                    else
                    {
                        g.DrawLine(tickPen, Position, p, Position + dir * TickLength, p);
                    }
                    if (!Labels.Shown)
                    {
                        continue;
                    }
                    string text = FormatLabel(v, step);
                    SizeF size = g.MeasureString(text, Labels.Font);
                    float x, y;
                    if (Horizontal)
                    {
                        x = p - size.Width / 2;
                        y = dir > 0 ? Position + TickLength + 2 : Position - TickLength - 2 - size.Height;
                        labelExtent = Math.Max(labelExtent, (int)Math.Ceiling(size.Height));
                    }
                    else
                    {
                        x = dir < 0 ? Position - TickLength - 2 - size.Width : Position + TickLength + 2;
                        y = p - size.Height / 2;
                        labelExtent = Math.Max(labelExtent, (int)Math.Ceiling(size.Width));
                    }
                    g.DrawString(text, Labels.Font, labelBrush, x, y);
                }
            }
            if (Title.Shown)
            {
                DrawTitle(g, dir, TickLength + 2 + (Labels.Shown ? labelExtent + 2 : 0));
            }
        }

        private void DrawTitle(Graphics g, int dir, int offset)
        {
            SizeF size = g.MeasureString(Title.Caption, Title.Font);
            float center = (IStartPos + IEndPos) / 2f;
            GraphicsState state = g.Save();
            using (var brush = new SolidBrush(Title.Color))
            {
                float across = dir > 0 ? Position + offset + size.Height / 2 : Position - offset - size.Height / 2;
                if (Horizontal)
                {
                    g.TranslateTransform(center, across);
                }
                else
                {
                    g.TranslateTransform(across, center);
                }
                g.RotateTransform(-Title.Angle);
                g.DrawString(Title.Caption, Title.Font, brush, -size.Width / 2, -size.Height / 2);
            }
            g.Restore(state);
        }
    }

    /// <summary>
    /// The extra axes added by the caller.
    /// </summary>
    public class CustomAxes : IEnumerable<Axis>
    {
        private readonly List<Axis> items = new List<Axis>();
        private readonly Chart chart;

        internal CustomAxes(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>Number of custom axes.</summary>
        public int Count => items.Count;

        /// <summary>The custom axis at index.</summary>
        public Axis this[int index] => items[index];

        /// <summary>Adds an axis and returns its index.</summary>
        public int Add(Axis axis)
        {
            items.Add(axis);
            chart.Changed();
            return items.Count - 1;
        }

        /// <summary>Removes an axis.</summary>
        public void Remove(Axis axis)
        {
            items.Remove(axis);
            chart.Changed();
        }

        /// <summary>Removes all custom axes.</summary>
        public void Clear()
        {
            items.Clear();
            chart.Changed();
        }

        /// <inheritdoc/>
        public IEnumerator<Axis> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The axes of a chart: the four standard ones and the custom ones.
    /// </summary>
    public class Axes
    {
        private readonly Chart chart;
        private bool visible = true;

        internal Axes(Chart chart)
        {
            this.chart = chart;
            Left = new Axis(false, false, chart);
            Right = new Axis(false, true, chart);
            Top = new Axis(true, true, chart);
            Bottom = new Axis(true, false, chart);
            Custom = new CustomAxes(chart);
        }

        /// <summary>The left y axis.</summary>
        public Axis Left { get; }

        /// <summary>The right y axis, drawn when a series uses it.</summary>
        public Axis Right { get; }

        /// <summary>The top x axis, drawn when a series uses it.</summary>
        public Axis Top { get; }

        /// <summary>The bottom x axis.</summary>
        public Axis Bottom { get; }

        /// <summary>The custom axes.</summary>
        public CustomAxes Custom { get; }

        /// <summary>
        /// Whether any axis is drawn.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; chart.Changed(); }
        }

        /// <summary>
        /// Sets every axis automatic or fixed; reads true when all are automatic.
        /// </summary>
        public bool Automatic
        {
            get
            {
                foreach (Axis a in All)
                {
                    if (!a.Automatic)
                    {
                        return false;
                    }
                }
                return true;
            }
            set
            {
                foreach (Axis a in All)
                {
                    a.Automatic = value;
                }
            }
        }

        /// <summary>
        /// The standard axes followed by the custom ones.
        /// </summary>
        internal IEnumerable<Axis> All
        {
            get
            {
                yield return Left;
                yield return Right;
                yield return Top;
                yield return Bottom;
                foreach (Axis a in Custom)
                {
                    yield return a;
                }
            }
        }
    }
}
