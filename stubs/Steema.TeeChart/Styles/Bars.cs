// Stand-in for TeeChart (commercial chart, no registry serves it): bar, histogram and colour-grid series. Bars
// and histogram bins are filled GDI+ rectangles standing on the origin; a colour grid fills one cell per point,
// coloured by its z value.
using System;
using System.Drawing;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    /// <summary>
    /// A series of filled rectangles from the origin to each y value, as wide as a share of the smallest x step.
    /// </summary>
    public abstract class BarBase : Series
    {
        /// <summary>Creates a series not yet on a chart.</summary>
        protected BarBase()
        {
        }

        /// <summary>Creates a series on chart.</summary>
        protected BarBase(Chart chart) : base(chart)
        {
        }

        /// <summary>Whether bars stand on <see cref="Origin"/> and automatic axes include it.</summary>
        public bool UseOrigin { get; set; } = true;

        /// <summary>The y value the bars stand on.</summary>
        public double Origin { get; set; }

        /// <summary>Width of a bar in percent of the smallest x step.</summary>
        protected abstract int WidthPercent { get; }

        /// <summary>Outline of the bars.</summary>
        protected abstract ChartPen Outline { get; }

        /// <summary>Smallest x step, 1 when there is only one x.</summary>
        private double Step()
        {
            double step = MinStep(XValues.Items);
            return step > 0 ? step : 1d;
        }

        /// <inheritdoc/>
        internal override bool GetXRange(out double min, out double max)
        {
            lock (SyncRoot)
            {
                if (!Range(XValues.Items, out min, out max))
                {
                    return false;
                }
                double half = Step() * WidthPercent / 200d;
                min -= half;
                max += half;
                return true;
            }
        }

        /// <inheritdoc/>
        internal override bool GetYRange(out double min, out double max)
        {
            if (!base.GetYRange(out min, out max))
            {
                return false;
            }
            if (UseOrigin)
            {
                min = Math.Min(min, Origin);
                max = Math.Max(max, Origin);
            }
            return true;
        }

        /// <inheritdoc/>
        protected override void Draw(Graphics g, Axis horiz, Axis vert)
        {
            double half = Step() * WidthPercent / 200d;
            float baseY = LineBase.Pixel(vert, UseOrigin ? Origin : vert.Minimum);
            Pen outline = Outline.Visible ? Outline.CreatePen() : null;
            try
            {
                for (int i = 0; i < Count; i++)
                {
                    double x = XValues.Items[i];
                    double y = YValues.Items[i];
                    Color c = ColorOfPoint(i);
                    if (double.IsNaN(x) || double.IsNaN(y) || c.A == 0)
                    {
                        continue;
                    }
                    float left = LineBase.Pixel(horiz, x - half);
                    float right = LineBase.Pixel(horiz, x + half);
                    float top = LineBase.Pixel(vert, y);
                    var rect = RectangleF.FromLTRB(Math.Min(left, right), Math.Min(top, baseY), Math.Max(left, right), Math.Max(top, baseY));
                    if (rect.Width < 1)
                    {
                        rect.Width = 1;
                    }
                    using (var brush = new SolidBrush(c))
                    {
                        g.FillRectangle(brush, rect);
                    }
                    if (outline != null && rect.Width > 2)
                    {
                        g.DrawRectangle(outline, rect.X, rect.Y, rect.Width, rect.Height);
                    }
                }
            }
            finally
            {
                outline?.Dispose();
            }
        }
    }

    /// <summary>
    /// Separate bars centred on their x values.
    /// </summary>
    public class Bar : BarBase
    {
        /// <summary>Creates a bar series not yet on a chart.</summary>
        public Bar()
        {
        }

        /// <summary>Creates a bar series on chart.</summary>
        public Bar(Chart chart) : base(chart)
        {
        }

        /// <summary>Bar width in percent of the smallest x step; default 70.</summary>
        public int BarWidthPercent { get; set; } = 70;

        /// <summary>Outline of the bars.</summary>
        public ChartPen Pen { get; } = new ChartPen(Color.Black);

        /// <inheritdoc/>
        protected override int WidthPercent => BarWidthPercent;

        /// <inheritdoc/>
        protected override ChartPen Outline => Pen;
    }

    /// <summary>
    /// Adjacent bins, each centred on its x value and as wide as the bin step.
    /// </summary>
    public class Histogram : BarBase
    {
        /// <summary>Creates a histogram not yet on a chart.</summary>
        public Histogram()
        {
        }

        /// <summary>Creates a histogram on chart.</summary>
        public Histogram(Chart chart) : base(chart)
        {
        }

        /// <summary>Outline of the bins.</summary>
        public ChartPen LinePen { get; } = new ChartPen(Color.Black);

        /// <inheritdoc/>
        protected override int WidthPercent => 100;

        /// <inheritdoc/>
        protected override ChartPen Outline => LinePen;
    }

    /// <summary>
    /// One filled cell per point on an x-y grid, coloured by the point's own colour or by its z value between
    /// <see cref="StartColor"/> (lowest z), <see cref="MidColor"/> and <see cref="EndColor"/> (highest z).
    /// </summary>
    public class ColorGrid : Series
    {
        private double nextZ;

        /// <summary>Creates a grid not yet on a chart.</summary>
        public ColorGrid()
        {
        }

        /// <summary>Creates a grid on chart.</summary>
        public ColorGrid(Chart chart) : base(chart)
        {
        }

        /// <summary>The z values that choose the cell colours.</summary>
        public ValueList ZValues { get; } = new ValueList();

        /// <summary>Colour of the lowest z.</summary>
        public Color StartColor { get; set; } = Color.Blue;

        /// <summary>Colour of the middle z; <see cref="Color.Empty"/> blends start to end directly.</summary>
        public Color MidColor { get; set; } = Color.Empty;

        /// <summary>Colour of the highest z.</summary>
        public Color EndColor { get; set; } = Color.Red;

        /// <summary>
        /// Adds a cell at (x, y) with value z and returns its index.
        /// </summary>
        public int Add(double x, double y, double z)
        {
            return Add(x, y, z, Color.Empty);
        }

        /// <summary>
        /// Adds a cell at (x, y) with value z and its own colour (<see cref="Color.Empty"/>: from z).
        /// </summary>
        public int Add(double x, double y, double z, Color color)
        {
            lock (SyncRoot)
            {
                nextZ = z;
                return Add(x, y, color);
            }
        }

        /// <inheritdoc/>
        protected override void AddPoint(double x, double y, Color pointColor)
        {
            base.AddPoint(x, y, pointColor);
            ZValues.Items.Add(nextZ);
            nextZ = 0;
        }

        /// <inheritdoc/>
        protected override void ClearExtra()
        {
            ZValues.Items.Clear();
        }

        /// <inheritdoc/>
        protected override void DeleteExtra(int index)
        {
            ZValues.Items.RemoveAt(index);
        }

        private static double StepOf(ValueList values)
        {
            double step = MinStep(values.Items);
            return step > 0 ? step : 1d;
        }

        /// <inheritdoc/>
        internal override bool GetXRange(out double min, out double max)
        {
            lock (SyncRoot)
            {
                bool any = Range(XValues.Items, out min, out max);
                double half = StepOf(XValues) / 2;
                min -= half;
                max += half;
                return any;
            }
        }

        /// <inheritdoc/>
        internal override bool GetYRange(out double min, out double max)
        {
            lock (SyncRoot)
            {
                bool any = Range(YValues.Items, out min, out max);
                double half = StepOf(YValues) / 2;
                min -= half;
                max += half;
                return any;
            }
        }

        /// <summary>
        /// Colour of z within the z range lo..hi.
        /// </summary>
        private Color Blend(double z, double lo, double hi)
        {
            double t = hi > lo ? (z - lo) / (hi - lo) : 0d;
            t = Math.Max(0, Math.Min(1, t));
            if (MidColor.IsEmpty)
            {
                return Lerp(StartColor, EndColor, t);
            }
            return t < 0.5 ? Lerp(StartColor, MidColor, t * 2) : Lerp(MidColor, EndColor, (t - 0.5) * 2);
        }

        private static Color Lerp(Color a, Color b, double t)
        {
            return Color.FromArgb(
                (int)Math.Round(a.A + (b.A - a.A) * t),
                (int)Math.Round(a.R + (b.R - a.R) * t),
                (int)Math.Round(a.G + (b.G - a.G) * t),
                (int)Math.Round(a.B + (b.B - a.B) * t));
        }

        /// <inheritdoc/>
        protected override void Draw(Graphics g, Axis horiz, Axis vert)
        {
            double halfX = StepOf(XValues) / 2;
            double halfY = StepOf(YValues) / 2;
            Range(ZValues.Items, out double zLo, out double zHi);
            for (int i = 0; i < Count; i++)
            {
                double x = XValues.Items[i];
                double y = YValues.Items[i];
                double z = ZValues.Items[i];
                Color own = ColorOfPoint(i);
                if (double.IsNaN(x) || double.IsNaN(y) || own.A == 0)
                {
                    continue;
                }
                Color c = HasOwnColor(i) ? own : (double.IsNaN(z) ? Color.Transparent : Blend(z, zLo, zHi));
                if (c.A == 0)
                {
                    continue;
                }
                float left = LineBase.Pixel(horiz, x - halfX);
                float right = LineBase.Pixel(horiz, x + halfX);
                float top = LineBase.Pixel(vert, y + halfY);
                float bottom = LineBase.Pixel(vert, y - halfY);
                var rect = RectangleF.FromLTRB(Math.Min(left, right), Math.Min(top, bottom), Math.Max(left, right), Math.Max(top, bottom));
                using (var brush = new SolidBrush(c))
                {
                    g.FillRectangle(brush, rect);
                }
            }
        }
    }
}
