using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// Time intervals of a <see cref="FastLine"/>, by ID: a shaded band between two times with border lines. An
    /// enabled interval is moved by dragging its inside and resized by dragging a border, never longer than its
    /// maximum duration.
    /// </summary>
    public class Interval
    {
        /// <summary>
        /// An interval changed by the user.
        /// </summary>
        public class IntervalChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Creates the arguments.
            /// </summary>
            public IntervalChangedEventArgs(double from, double to)
            {
                From = from;
                To = to;
            }

            /// <summary>
            /// Start, in signal time units.
            /// </summary>
            public double From { get; }

            /// <summary>
            /// End, in signal time units.
            /// </summary>
            public double To { get; }
        }

        private class Item
        {
            public double From;
            public double To;
            public long MaxDuration = long.MaxValue;
            public Color LineColor = Color.Blue;
            public DashStyle DashStyle = DashStyle.Solid;
            public Color FillColor = Color.LightBlue;
            public bool Enabled = true;
            public bool Visible = true;
        }

        private enum enDrag
        {
            None,
            Move,
            From,
            To
        }

        private const int GrabDistance = 4;
        private readonly FastLine owner;
        private readonly Dictionary<int, Item> items = new Dictionary<int, Item>();
        private Item dragged;
        private enDrag drag;
        private double dragStart;
        private double dragFrom;
        private double dragTo;
        private bool zoomAllowed;

        internal Interval(FastLine owner)
        {
            this.owner = owner;
            owner.Chart.MouseDown += OnChartMouseDown;
            owner.Chart.MouseMove += OnChartMouseMove;
            owner.Chart.MouseUp += OnChartMouseUp;
        }

        /// <summary>
        /// Raised when the user has moved or resized an interval (at the end of the drag).
        /// </summary>
        public event Action<IntervalChangedEventArgs> EvtIntervalChanged;

        /// <summary>
        /// Adds an interval from..to in signal time units; an existing one with that ID is replaced.
        /// </summary>
        public void AddInterval(int id, double from, double to)
        {
            items[id] = new Item { From = Math.Min(from, to), To = Math.Max(from, to) };
            owner.Chart.Invalidate();
        }

        /// <summary>
        /// Sets the longest duration the user may resize an interval to, in signal time units.
        /// </summary>
        public void SetMaxDuration(int id, long maxDuration)
        {
            Set(id, i => i.MaxDuration = maxDuration);
        }

        /// <summary>
        /// Sets the border colour and dash and the fill colour.
        /// </summary>
        public void SetLayout(int id, Color lineColor, DashStyle dashStyle, Color fillColor)
        {
            Set(id, i =>
            {
                i.LineColor = lineColor;
                i.DashStyle = dashStyle;
                i.FillColor = fillColor;
            });
        }

        /// <summary>
        /// Sets whether the user may drag the interval.
        /// </summary>
        public void Enable(int id, bool enable)
        {
            Set(id, i => i.Enabled = enable);
        }

        /// <summary>
        /// Shows or hides the interval; a hidden interval cannot be dragged.
        /// </summary>
        public void SetVisible(int id, bool visible)
        {
            Set(id, i => i.Visible = visible);
        }

        /// <summary>
        /// Moves the interval to from..to, in signal time units.
        /// </summary>
        public void SetPosition(int id, double from, double to)
        {
            Set(id, i =>
            {
                i.From = Math.Min(from, to);
                i.To = Math.Max(from, to);
            });
        }

        /// <summary>
        /// Draws the visible intervals inside plot.
        /// </summary>
        internal void Draw(Graphics g, Rectangle plot)
        {
            foreach (Item item in items.Values)
            {
                if (!item.Visible)
                {
                    continue;
                }
                int x0 = Pixel(item.From);
                int x1 = Pixel(item.To);
                using (var brush = new SolidBrush(Color.FromArgb(120, item.FillColor)))
                using (var pen = new Pen(item.LineColor, 2) { DashStyle = item.DashStyle })
                {
                    g.FillRectangle(brush, x0, plot.Top, Math.Max(1, x1 - x0), plot.Height);
                    g.DrawLine(pen, x0, plot.Top, x0, plot.Bottom);
                    g.DrawLine(pen, x1, plot.Top, x1, plot.Bottom);
                }
            }
        }

        private int Pixel(double time)
        {
            return owner.Chart.Axes.Bottom.CalcXPosValue(time * owner.Settings.XAxisUnitFactor);
        }

        private double Time(int pixel)
        {
            return owner.Chart.Axes.Bottom.CalcPosPoint(pixel) / owner.Settings.XAxisUnitFactor;
        }

        private void OnChartMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !owner.Chart.Chart.ChartRect.Contains(e.Location))
            {
                return;
            }
            foreach (Item item in items.Values)
            {
                if (!item.Visible || !item.Enabled)
                {
                    continue;
                }
                int x0 = Pixel(item.From);
                int x1 = Pixel(item.To);
                if (Math.Abs(e.X - x0) <= GrabDistance)
                {
                    drag = enDrag.From;
                }
                else if (Math.Abs(e.X - x1) <= GrabDistance)
                {
                    drag = enDrag.To;
                }
                else if (e.X > x0 && e.X < x1)
                {
                    drag = enDrag.Move;
                }
                else
                {
                    continue;
                }
                dragged = item;
                dragStart = Time(e.X);
                dragFrom = item.From;
                dragTo = item.To;
                // The chart would start a zoom rectangle on the same press.
                zoomAllowed = owner.Chart.Zoom.Allow;
                owner.Chart.Zoom.Allow = false;
                return;
            }
        }

        private void OnChartMouseMove(object sender, MouseEventArgs e)
        {
            if (dragged == null)
            {
                return;
            }
            double shift = Time(e.X) - dragStart;
            double from = dragFrom;
            double to = dragTo;
            if (drag == enDrag.Move)
            {
                from += shift;
                to += shift;
            }
            else if (drag == enDrag.From)
            {
                from = Math.Max(Math.Min(from + shift, to), to - dragged.MaxDuration);
            }
            else
            {
                to = Math.Min(Math.Max(to + shift, from), from + dragged.MaxDuration);
            }
            dragged.From = from;
            dragged.To = to;
            owner.Chart.Invalidate();
        }

        private void OnChartMouseUp(object sender, MouseEventArgs e)
        {
            if (dragged == null)
            {
                return;
            }
            Item item = dragged;
            dragged = null;
            drag = enDrag.None;
            owner.Chart.Zoom.Allow = zoomAllowed;
            if (item.From != dragFrom || item.To != dragTo)
            {
                EvtIntervalChanged?.Invoke(new IntervalChangedEventArgs(item.From, item.To));
            }
        }

        private void Set(int id, Action<Item> change)
        {
            if (items.TryGetValue(id, out Item item))
            {
                change(item);
                owner.Chart.Invalidate();
            }
        }
    }
}
