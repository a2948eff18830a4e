// Stand-in for TeeChart (commercial chart, no registry serves it): line and point series. Lines join the points
// in order with GDI+ polylines (several points in one pixel column are reduced to that column's first, lowest,
// highest and last point, so long signals draw quickly); points draw a small marker at each point.
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Styles
{
    /// <summary>
    /// Marker shapes of <see cref="SeriesPointer"/>.
    /// </summary>
    public enum PointerStyles
    {
        Rectangle,
        Circle,
        Triangle,
        DownTriangle,
        Diamond,
        Cross,
        DiagCross,
        HorizLine,
        VertLine
    }

    /// <summary>
    /// The marker drawn at each point of a series.
    /// </summary>
    public class SeriesPointer
    {
        /// <summary>Shape of the marker.</summary>
        public PointerStyles Style { get; set; } = PointerStyles.Rectangle;

        /// <summary>Half width in pixels.</summary>
        public int HorizSize { get; set; } = 3;

        /// <summary>Half height in pixels.</summary>
        public int VertSize { get; set; } = 3;

        /// <summary>Whether markers are drawn.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Outline of the markers; hidden by default.</summary>
        public ChartPen Pen { get; } = new ChartPen(Color.Black) { Visible = false };

        /// <summary>
        /// Draws one marker centred on (x, y).
        /// </summary>
        internal void Draw(Graphics g, float x, float y, Color color)
        {
            float h = HorizSize;
            float v = VertSize;
            var rect = new RectangleF(x - h, y - v, 2 * h, 2 * v);
            using (var brush = new SolidBrush(color))
            using (var line = new Pen(color))
            {
                switch (Style)
                {
                    case PointerStyles.Circle:
                        g.FillEllipse(brush, rect);
                        break;
                    case PointerStyles.Triangle:
                        g.FillPolygon(brush, new[] { new PointF(x, y - v), new PointF(x + h, y + v), new PointF(x - h, y + v) });
                        break;
                    case PointerStyles.DownTriangle:
                        g.FillPolygon(brush, new[] { new PointF(x, y + v), new PointF(x + h, y - v), new PointF(x - h, y - v) });
                        break;
                    case PointerStyles.Diamond:
                        g.FillPolygon(brush, new[] { new PointF(x, y - v), new PointF(x + h, y), new PointF(x, y + v), new PointF(x - h, y) });
                        break;
                    case PointerStyles.Cross:
                        g.DrawLine(line, x - h, y, x + h, y);
                        g.DrawLine(line, x, y - v, x, y + v);
                        break;
                    case PointerStyles.DiagCross:
                        g.DrawLine(line, x - h, y - v, x + h, y + v);
                        g.DrawLine(line, x - h, y + v, x + h, y - v);
                        break;
                    case PointerStyles.HorizLine:
                        g.DrawLine(line, x - h, y, x + h, y);
                        break;
                    case PointerStyles.VertLine:
                        g.DrawLine(line, x, y - v, x, y + v);
                        break;
                    default:
                        g.FillRectangle(brush, rect);
                        break;
                }
            }
            if (Pen.Visible && Style != PointerStyles.Cross && Style != PointerStyles.DiagCross
                && Style != PointerStyles.HorizLine && Style != PointerStyles.VertLine)
            {
                using (Pen outline = Pen.CreatePen())
                {
                    if (Style == PointerStyles.Circle)
                    {
                        g.DrawEllipse(outline, rect.X, rect.Y, rect.Width, rect.Height);
                    }
                    else
                    {
                        g.DrawRectangle(outline, rect.X, rect.Y, rect.Width, rect.Height);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A series drawn as a polyline through its points.
    /// </summary>
    public abstract class LineBase : Series
    {
        /// <summary>Limit of pixel coordinates handed to GDI+.</summary>
        private const float PixelLimit = 100000f;

        /// <summary>Creates a line not yet on a chart.</summary>
        protected LineBase()
        {
        }

        /// <summary>Creates a line on chart.</summary>
        protected LineBase(Chart chart) : base(chart)
        {
        }

        /// <summary>
        /// Width, dash style and visibility of the line; its colour is the series or point colour.
        /// </summary>
        public ChartPen LinePen { get; } = new ChartPen(Color.Black);

        /// <inheritdoc/>
        protected override void Draw(Graphics g, Axis horiz, Axis vert)
        {
            VisibleRange(horiz, out int first, out int last);
            if (LinePen.Visible)
            {
                using (Pen pen = LinePen.CreatePen())
                {
                    new Polyline(g, pen).Walk(this, horiz, vert, first, last);
                }
            }
            DrawPointers(g, horiz, vert, first, last);
        }

        /// <summary>
        /// Draws the markers of the points, if the series has visible ones.
        /// </summary>
        protected virtual void DrawPointers(Graphics g, Axis horiz, Axis vert, int first, int last)
        {
        }

        /// <summary>
        /// Pixel of a value, kept in a range GDI+ can draw.
        /// </summary>
        internal static float Pixel(Axis axis, double value)
        {
            return (float)Math.Max(-PixelLimit, Math.Min(PixelLimit, axis.ValueToPixel(value)));
        }

        /// <summary>
        /// Collects the points into runs of one colour and draws each run as a polyline.
        /// </summary>
        private sealed class Polyline
        {
            private readonly Graphics g;
            private readonly Pen pen;
            private readonly List<PointF> run = new List<PointF>();
            private Color runColor = Color.Empty;
            private bool hasColumn;
            private int column;
            private PointF colFirst, colMin, colMax, colLast;

            public Polyline(Graphics g, Pen pen)
            {
                this.g = g;
                this.pen = pen;
            }

            public void Walk(LineBase series, Axis horiz, Axis vert, int first, int last)
            {
                for (int i = first; i <= last; i++)
                {
                    double x = series.XValues.Items[i];
                    double y = series.YValues.Items[i];
                    if (double.IsNaN(x) || double.IsNaN(y))
                    {
                        FlushRun();
                        continue;
                    }
                    var p = new PointF(Pixel(horiz, x), Pixel(vert, y));
                    Color c = series.ColorOfPoint(i);
                    if (c.A == 0)
                    {
                        // The segment into a transparent point is left out; the next segment starts here.
                        FlushRun();
                        AddToColumn(p);
                        continue;
                    }
                    if (!runColor.IsEmpty && c != runColor)
                    {
                        FlushColumn();
                        PointF previous = run[run.Count - 1];
                        FlushRun();
                        run.Add(previous);
                    }
                    runColor = c;
                    AddToColumn(p);
                }
                FlushRun();
            }

            private void AddToColumn(PointF p)
            {
                int col = (int)Math.Floor(p.X);
                if (hasColumn && col == column)
                {
                    if (p.Y < colMin.Y)
                    {
                        colMin = p;
                    }
                    if (p.Y > colMax.Y)
                    {
                        colMax = p;
                    }
                    colLast = p;
                    return;
                }
                FlushColumn();
                hasColumn = true;
                column = col;
                colFirst = colMin = colMax = colLast = p;
            }

            private void FlushColumn()
            {
                if (!hasColumn)
                {
                    return;
                }
                hasColumn = false;
                Append(colFirst);
                Append(colMin);
                Append(colMax);
                Append(colLast);
            }

            private void Append(PointF p)
            {
                if (run.Count == 0 || run[run.Count - 1] != p)
                {
                    run.Add(p);
                }
            }

            private void FlushRun()
            {
                FlushColumn();
                if (run.Count >= 2 && !runColor.IsEmpty)
                {
                    pen.Color = runColor;
                    g.DrawLines(pen, run.ToArray());
                }
                run.Clear();
                runColor = Color.Empty;
            }
        }
    }

    /// <summary>
    /// A line for many points: one pen, no markers.
    /// </summary>
    public class FastLine : LineBase
    {
        /// <summary>Creates a line not yet on a chart.</summary>
        public FastLine()
        {
        }

        /// <summary>Creates a line on chart.</summary>
        public FastLine(Chart chart) : base(chart)
        {
        }
    }

    /// <summary>
    /// A line whose segments take the colour of the point they end at, with optional markers.
    /// </summary>
    public class Line : LineBase
    {
        /// <summary>Creates a line not yet on a chart.</summary>
        public Line()
        {
        }

        /// <summary>Creates a line on chart.</summary>
        public Line(Chart chart) : base(chart)
        {
        }

        /// <summary>Markers at the points; hidden by default.</summary>
        public SeriesPointer Pointer { get; } = new SeriesPointer { Visible = false };

        /// <inheritdoc/>
        protected override void DrawPointers(Graphics g, Axis horiz, Axis vert, int first, int last)
        {
            if (Pointer.Visible)
            {
                Points.DrawMarkers(this, Pointer, g, horiz, vert, first, last);
            }
        }
    }

    /// <summary>
    /// A marker at each point, not joined.
    /// </summary>
    public class Points : Series
    {
        /// <summary>Creates a point series not yet on a chart.</summary>
        public Points()
        {
        }

        /// <summary>Creates a point series on chart.</summary>
        public Points(Chart chart) : base(chart)
        {
        }

        /// <summary>The markers.</summary>
        public SeriesPointer Pointer { get; } = new SeriesPointer();

        /// <inheritdoc/>
        protected override void Draw(Graphics g, Axis horiz, Axis vert)
        {
            if (!Pointer.Visible)
            {
                return;
            }
            VisibleRange(horiz, out int first, out int last);
            DrawMarkers(this, Pointer, g, horiz, vert, first, last);
        }

        /// <summary>
        /// Draws the markers of points first..last, leaving out transparent and NaN points.
        /// </summary>
        internal static void DrawMarkers(Series series, SeriesPointer pointer, Graphics g, Axis horiz, Axis vert, int first, int last)
        {
            for (int i = first; i <= last; i++)
            {
                double x = series.XValues.Items[i];
                double y = series.YValues.Items[i];
                Color c = series.ColorOfPoint(i);
                if (double.IsNaN(x) || double.IsNaN(y) || c.A == 0)
                {
                    continue;
                }
                pointer.Draw(g, LineBase.Pixel(horiz, x), LineBase.Pixel(vert, y), c);
            }
        }
    }
}
