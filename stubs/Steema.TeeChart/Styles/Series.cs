// Stand-in for TeeChart (commercial chart, no registry serves it): the base of all series. A series holds its
// points (x, y and an optional colour each), is bound to a horizontal and a vertical axis, reports its value
// range for automatic axes and draws itself with GDI+ inside the plot area.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace Steema.TeeChart.Styles
{
    /// <summary>
    /// Which vertical axis a series uses.
    /// </summary>
    public enum VerticalAxis
    {
        Left,
        Right,
        Both,
        Custom
    }

    /// <summary>
    /// Which horizontal axis a series uses.
    /// </summary>
    public enum HorizontalAxis
    {
        Bottom,
        Top,
        Both,
        Custom
    }

    /// <summary>
    /// The values of one coordinate of a series' points.
    /// </summary>
    public class ValueList : IEnumerable<double>
    {
        internal readonly List<double> Items = new List<double>();

        /// <summary>Number of values.</summary>
        public int Count => Items.Count;

        /// <summary>The value at index.</summary>
        public double this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        /// <summary>Largest value, 0 when empty; NaN values are ignored.</summary>
        public double Maximum
        {
            get
            {
                double m = double.NegativeInfinity;
                foreach (double v in Items)
                {
                    if (v > m)
                    {
                        m = v;
                    }
                }
                return double.IsNegativeInfinity(m) ? 0d : m;
            }
        }

        /// <summary>Smallest value, 0 when empty; NaN values are ignored.</summary>
        public double Minimum
        {
            get
            {
                double m = double.PositiveInfinity;
                foreach (double v in Items)
                {
                    if (v < m)
                    {
                        m = v;
                    }
                }
                return double.IsPositiveInfinity(m) ? 0d : m;
            }
        }

        /// <inheritdoc/>
        public IEnumerator<double> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A list of points drawn on the chart. Points whose colour is <see cref="Color.Transparent"/> are not drawn
    /// (for lines: the segment ending at such a point is left out).
    /// </summary>
    public abstract class Series
    {
        private readonly List<Color> colors = new List<Color>();
        private Color color = Color.Empty;
        private bool visible = true;
        private Axis customVertAxis;
        private Axis customHorizAxis;

        /// <summary>
        /// True while every x is at least the x before it, which lets drawing skip points outside the axis range.
        /// </summary>
        private bool xOrdered = true;

        /// <summary>Guards the point lists against adding on one thread while drawing on another.</summary>
        protected readonly object SyncRoot = new object();

        /// <summary>
        /// Creates a series that is not yet on a chart.
        /// </summary>
        protected Series()
        {
            XValues = new ValueList();
            YValues = new ValueList();
        }

        /// <summary>
        /// Creates a series and adds it to chart.
        /// </summary>
        protected Series(Chart chart) : this()
        {
            chart?.Series.Add(this);
        }

        /// <summary>The chart the series is on.</summary>
        public Chart Chart { get; internal set; }

        /// <summary>Name shown in the legend.</summary>
        public string Title { get; set; } = string.Empty;

        /// <summary>Colour of the points that have none of their own.</summary>
        public Color Color
        {
            get { return color; }
            set { color = value; Changed(); }
        }

        /// <summary>Whether the series is drawn and counted by automatic axes.</summary>
        public bool Visible
        {
            get { return visible; }
            set { visible = value; Changed(); }
        }

        /// <summary>Whether the legend lists the series.</summary>
        public bool ShowInLegend { get; set; } = true;

        /// <summary>The vertical axis used.</summary>
        public VerticalAxis VertAxis { get; set; } = VerticalAxis.Left;

        /// <summary>The horizontal axis used.</summary>
        public HorizontalAxis HorizAxis { get; set; } = HorizontalAxis.Bottom;

        /// <summary>
        /// The custom vertical axis; setting one also sets <see cref="VertAxis"/> to Custom.
        /// </summary>
        public Axis CustomVertAxis
        {
            get { return customVertAxis; }
            set
            {
                customVertAxis = value;
                if (value != null)
                {
                    VertAxis = VerticalAxis.Custom;
                }
            }
        }

        /// <summary>
        /// The custom horizontal axis; setting one also sets <see cref="HorizAxis"/> to Custom.
        /// </summary>
        public Axis CustomHorizAxis
        {
            get { return customHorizAxis; }
            set
            {
                customHorizAxis = value;
                if (value != null)
                {
                    HorizAxis = HorizontalAxis.Custom;
                }
            }
        }

        /// <summary>The vertical axis the points are drawn against.</summary>
        public Axis GetVertAxis
        {
            get
            {
                if (Chart == null)
                {
                    return null;
                }
                if (VertAxis == VerticalAxis.Custom && customVertAxis != null)
                {
                    return customVertAxis;
                }
                return VertAxis == VerticalAxis.Right ? Chart.Axes.Right : Chart.Axes.Left;
            }
        }

        /// <summary>The horizontal axis the points are drawn against.</summary>
        public Axis GetHorizAxis
        {
            get
            {
                if (Chart == null)
                {
                    return null;
                }
                if (HorizAxis == HorizontalAxis.Custom && customHorizAxis != null)
                {
                    return customHorizAxis;
                }
                return HorizAxis == HorizontalAxis.Top ? Chart.Axes.Top : Chart.Axes.Bottom;
            }
        }

        /// <summary>The x values.</summary>
        public ValueList XValues { get; }

        /// <summary>The y values.</summary>
        public ValueList YValues { get; }

        /// <summary>Number of points.</summary>
        public int Count => XValues.Count;

        /// <summary>
        /// Adds a point at x = its index.
        /// </summary>
        public int Add(double y)
        {
            return Add(Count, y);
        }

        /// <summary>
        /// Adds a point in the series colour and returns its index.
        /// </summary>
        public int Add(double x, double y)
        {
            return Add(x, y, Color.Empty);
        }

        /// <summary>
        /// Adds a point with its own colour (<see cref="Color.Empty"/>: the series colour) and returns its index.
        /// </summary>
        public int Add(double x, double y, Color pointColor)
        {
            int index;
            lock (SyncRoot)
            {
                AddPoint(x, y, pointColor);
                index = Count - 1;
            }
            Changed();
            return index;
        }

        /// <summary>
        /// Adds the points (x[i], y[i]) for every index both arrays have.
        /// </summary>
        public void Add(double[] x, double[] y)
        {
            int n = Math.Min(x.Length, y.Length);
            lock (SyncRoot)
            {
                XValues.Items.Capacity = Math.Max(XValues.Items.Capacity, Count + n);
                YValues.Items.Capacity = Math.Max(YValues.Items.Capacity, Count + n);
                for (int i = 0; i < n; i++)
                {
                    AddPoint(x[i], y[i], Color.Empty);
                }
            }
            Changed();
        }

        /// <summary>
        /// Appends one point; callers hold <see cref="SyncRoot"/>.
        /// </summary>
        protected virtual void AddPoint(double x, double y, Color pointColor)
        {
            if (Count > 0 && x < XValues.Items[Count - 1])
            {
                xOrdered = false;
            }
            XValues.Items.Add(x);
            YValues.Items.Add(y);
            colors.Add(pointColor);
        }

        /// <summary>
        /// Removes all points.
        /// </summary>
        public virtual void Clear()
        {
            lock (SyncRoot)
            {
                XValues.Items.Clear();
                YValues.Items.Clear();
                colors.Clear();
                xOrdered = true;
                ClearExtra();
            }
            Changed();
        }

        /// <summary>
        /// Removes the point at index.
        /// </summary>
        public void Delete(int index)
        {
            lock (SyncRoot)
            {
                XValues.Items.RemoveAt(index);
                YValues.Items.RemoveAt(index);
                colors.RemoveAt(index);
                DeleteExtra(index);
            }
            Changed();
        }

        /// <summary>Clears values a derived series keeps besides x, y and colour.</summary>
        protected virtual void ClearExtra()
        {
        }

        /// <summary>Removes the extra values of one point.</summary>
        protected virtual void DeleteExtra(int index)
        {
        }

        /// <summary>
        /// Repaints the chart.
        /// </summary>
        public void Invalidate()
        {
            Chart?.Invalidate();
        }

        /// <summary>
        /// Colour the point at index is drawn in.
        /// </summary>
        protected Color PointColor(int index)
        {
            Color c = colors[index];
            return c.IsEmpty ? (color.IsEmpty ? Color.Black : color) : c;
        }

        internal bool HasOwnColor(int index)
        {
            return !colors[index].IsEmpty;
        }

        internal Color ColorOfPoint(int index)
        {
            return PointColor(index);
        }

        /// <summary>
        /// Colour shown for the series in the legend.
        /// </summary>
        internal Color LegendColor => color.IsEmpty ? Color.Black : color;

        private void Changed()
        {
            Chart?.Changed();
        }

        /// <summary>
        /// Range of x values, false when there are no finite ones.
        /// </summary>
        internal virtual bool GetXRange(out double min, out double max)
        {
            lock (SyncRoot)
            {
                return Range(XValues.Items, out min, out max);
            }
        }

        /// <summary>
        /// Range of y values, false when there are no finite ones.
        /// </summary>
        internal virtual bool GetYRange(out double min, out double max)
        {
            lock (SyncRoot)
            {
                return Range(YValues.Items, out min, out max);
            }
        }

        /// <summary>
        /// Finite range of values.
        /// </summary>
        protected static bool Range(List<double> values, out double min, out double max)
        {
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            foreach (double v in values)
            {
                if (double.IsNaN(v) || double.IsInfinity(v))
                {
                    continue;
                }
                if (v < min)
                {
                    min = v;
                }
                if (v > max)
                {
                    max = v;
                }
            }
            return min <= max;
        }

        /// <summary>
        /// Smallest positive gap between distinct values, 0 when there is none.
        /// </summary>
        protected static double MinStep(List<double> values)
        {
            var xs = new List<double>(values);
            xs.Sort();
            double step = 0;
            for (int i = 1; i < xs.Count; i++)
            {
                double d = xs[i] - xs[i - 1];
                if (d > 0 && (step == 0 || d < step))
                {
                    step = d;
                }
            }
            return step;
        }

        /// <summary>
        /// First and last index that can fall inside the horizontal axis range, one point beyond on each side so
        /// that lines leave the plot edge correctly.
        /// </summary>
        protected void VisibleRange(Axis horiz, out int first, out int last)
        {
            first = 0;
            last = Count - 1;
            if (!xOrdered || Count == 0)
            {
                return;
            }
            first = Math.Max(0, Bound(XValues.Items, horiz.Minimum, false) - 1);
            last = Math.Min(Count - 1, Bound(XValues.Items, horiz.Maximum, true));
        }

        /// <summary>
        /// In sorted values, the first index whose value is at least x (or, with after, greater than x).
        /// </summary>
        private static int Bound(List<double> values, double x, bool after)
        {
            int lo = 0;
            int hi = values.Count;
            while (lo < hi)
            {
                int mid = (lo + hi) / 2;
                if (values[mid] < x || (after && values[mid] == x))
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }
            return lo;
        }

        /// <summary>
        /// Draws the series with its axes; the chart has clipped g to the plot band.
        /// </summary>
        internal void DrawSeries(Graphics g)
        {
            Axis horiz = GetHorizAxis;
            Axis vert = GetVertAxis;
            if (horiz == null || vert == null || horiz.IAxisSize <= 0 || vert.IAxisSize <= 0)
            {
                return;
            }
            lock (SyncRoot)
            {
                if (Count > 0)
                {
                    Draw(g, horiz, vert);
                }
            }
        }

        /// <summary>
        /// Draws the points; called with <see cref="SyncRoot"/> held and at least one point.
        /// </summary>
        protected abstract void Draw(Graphics g, Axis horiz, Axis vert);
    }

    /// <summary>
    /// The series of a chart.
    /// </summary>
    public class SeriesCollection : IEnumerable<Series>
    {
        private static readonly Color[] Palette =
        {
            Color.FromArgb(68, 102, 163), Color.FromArgb(243, 156, 53), Color.FromArgb(241, 76, 20),
            Color.FromArgb(78, 151, 168), Color.FromArgb(43, 64, 107), Color.FromArgb(29, 123, 99),
            Color.FromArgb(179, 8, 14), Color.FromArgb(255, 204, 0)
        };

        private readonly List<Series> items = new List<Series>();
        private readonly Chart chart;

        internal SeriesCollection(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>Number of series.</summary>
        public int Count => items.Count;

        /// <summary>The series at index.</summary>
        public Series this[int index] => items[index];

        /// <summary>
        /// Puts a series on the chart; a series without a colour gets one from the palette.
        /// </summary>
        public Series Add(Series series)
        {
            if (items.Contains(series))
            {
                return series;
            }
            series.Chart?.Series.Remove(series);
            series.Chart = chart;
            if (series.Color.IsEmpty)
            {
                series.Color = Palette[items.Count % Palette.Length];
            }
            items.Add(series);
            chart.Changed();
            return series;
        }

        /// <summary>Takes a series off the chart.</summary>
        public void Remove(Series series)
        {
            if (items.Remove(series))
            {
                series.Chart = null;
                chart.Changed();
            }
        }

        /// <summary>Takes all series off the chart.</summary>
        public void Clear()
        {
            foreach (Series s in items)
            {
                s.Chart = null;
            }
            items.Clear();
            chart.Changed();
        }

        /// <summary>Index of a series, -1 when absent.</summary>
        public int IndexOf(Series series)
        {
            return items.IndexOf(series);
        }

        /// <inheritdoc/>
        public IEnumerator<Series> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
