using System;
using System.Collections.Generic;
using System.Drawing;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Draws sampled signals as lines into a rectangle. Several samples in one pixel column are reduced to that
    /// column's first, lowest, highest and last sample, so long signals draw quickly.
    /// </summary>
    internal static class TracePainter
    {
        /// <summary>
        /// Draws values[i] at time offset + i·tick.
        /// </summary>
        /// <param name="g">Target.</param>
        /// <param name="pen">Pen of the line.</param>
        /// <param name="area">Rectangle the axis ranges map onto.</param>
        /// <param name="values">Sample values.</param>
        /// <param name="offset">Time of the first sample.</param>
        /// <param name="tick">Time between samples.</param>
        /// <param name="xMin">Time at the left edge.</param>
        /// <param name="xSpan">Time from the left to the right edge.</param>
        /// <param name="yMin">Value at the bottom edge.</param>
        /// <param name="ySpan">Value from the bottom to the top edge.</param>
        public static void Draw(Graphics g, Pen pen, Rectangle area, IList<double> values, double offset, double tick,
            double xMin, double xSpan, double yMin, double ySpan)
        {
            if (values.Count < 2 || xSpan <= 0 || ySpan <= 0 || area.Width <= 0 || area.Height <= 0)
            {
                return;
            }
            var points = new List<PointF>();
            int column = int.MinValue;
            PointF first = PointF.Empty, low = PointF.Empty, high = PointF.Empty, last = PointF.Empty;
            for (int i = 0; i < values.Count; i++)
            {
                double x = area.Left + (offset + i * tick - xMin) / xSpan * area.Width;
                double y = area.Bottom - (values[i] - yMin) / ySpan * area.Height;
                var p = new PointF((float)Math.Max(-1e5, Math.Min(1e5, x)), (float)Math.Max(-1e5, Math.Min(1e5, y)));
                int c = (int)Math.Floor(p.X);
                if (c == column)
                {
                    low = p.Y > low.Y ? p : low;
                    high = p.Y < high.Y ? p : high;
                    last = p;
                    continue;
                }
                if (column != int.MinValue)
                {
                    Append(points, first, low, high, last);
                }
                column = c;
                first = low = high = last = p;
            }
            Append(points, first, low, high, last);
            if (points.Count >= 2)
            {
                g.DrawLines(pen, points.ToArray());
            }
        }

        private static void Append(List<PointF> points, params PointF[] column)
        {
            foreach (PointF p in column)
            {
                if (points.Count == 0 || points[points.Count - 1] != p)
                {
                    points.Add(p);
                }
            }
        }
    }
}
