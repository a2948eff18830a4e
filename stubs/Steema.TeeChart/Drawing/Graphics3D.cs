// Stand-in for TeeChart (commercial chart, no registry serves it): the drawing surface handed to the chart's
// BeforeDraw and AfterDraw handlers, a thin wrapper around a GDI+ Graphics with a current pen, brush and font.
using System;
using System.Drawing;

namespace Steema.TeeChart.Drawing
{
    /// <summary>
    /// Draws lines, rectangles and text on the chart with the current <see cref="Pen"/>, <see cref="Brush"/> and
    /// <see cref="Font"/>.
    /// </summary>
    public class Graphics3D
    {
        /// <summary>
        /// Wraps a GDI+ surface of the given chart.
        /// </summary>
        public Graphics3D(Graphics graphics, Chart chart)
        {
            Graphics = graphics;
            Chart = chart;
            Pen = new ChartPen(Color.Black);
            Brush = new ChartBrush(Color.White);
            Font = SystemFonts.DefaultFont;
        }

        /// <summary>
        /// The GDI+ surface.
        /// </summary>
        public Graphics Graphics { get; }

        /// <summary>
        /// The chart being drawn.
        /// </summary>
        public Chart Chart { get; }

        /// <summary>
        /// Pen of lines and outlines.
        /// </summary>
        public ChartPen Pen { get; set; }

        /// <summary>
        /// Fill of rectangles and ellipses.
        /// </summary>
        public ChartBrush Brush { get; set; }

        /// <summary>
        /// Font of text.
        /// </summary>
        public Font Font { get; set; }

        /// <summary>
        /// Colour of text.
        /// </summary>
        public Color TextColor { get; set; } = Color.Black;

        /// <summary>
        /// Draws a line from (x0, y0) to (x1, y1) with the current pen.
        /// </summary>
        public void Line(int x0, int y0, int x1, int y1)
        {
            if (!Pen.Visible)
            {
                return;
            }
            using (var pen = Pen.CreatePen())
            {
                Graphics.DrawLine(pen, x0, y0, x1, y1);
            }
        }

        /// <summary>
        /// Draws a line between two points with the current pen.
        /// </summary>
        public void Line(Point p0, Point p1)
        {
            Line(p0.X, p0.Y, p1.X, p1.Y);
        }

        /// <summary>
        /// Fills a rectangle with the current brush and outlines it with the current pen.
        /// </summary>
        public void Rectangle(Rectangle rect)
        {
            if (Brush.Visible)
            {
                using (var brush = new SolidBrush(Brush.Color))
                {
                    Graphics.FillRectangle(brush, rect);
                }
            }
            if (Pen.Visible)
            {
                using (var pen = Pen.CreatePen())
                {
                    Graphics.DrawRectangle(pen, rect);
                }
            }
        }

        /// <summary>
        /// Fills and outlines the rectangle between the given edges.
        /// </summary>
        public void Rectangle(int left, int top, int right, int bottom)
        {
            Rectangle(System.Drawing.Rectangle.FromLTRB(Math.Min(left, right), Math.Min(top, bottom), Math.Max(left, right), Math.Max(top, bottom)));
        }

        /// <summary>
        /// Fills and outlines the ellipse inside the given edges.
        /// </summary>
        public void Ellipse(int left, int top, int right, int bottom)
        {
            var rect = System.Drawing.Rectangle.FromLTRB(Math.Min(left, right), Math.Min(top, bottom), Math.Max(left, right), Math.Max(top, bottom));
            if (Brush.Visible)
            {
                using (var brush = new SolidBrush(Brush.Color))
                {
                    Graphics.FillEllipse(brush, rect);
                }
            }
            if (Pen.Visible)
            {
                using (var pen = Pen.CreatePen())
                {
                    Graphics.DrawEllipse(pen, rect);
                }
            }
        }

        /// <summary>
        /// Writes text with its upper left corner at (x, y).
        /// </summary>
        public void TextOut(int x, int y, string text)
        {
            using (var brush = new SolidBrush(TextColor))
            {
                Graphics.DrawString(text ?? string.Empty, Font, brush, x, y);
            }
        }

        /// <summary>
        /// Width of text in the current font, in pixels.
        /// </summary>
        public int TextWidth(string text)
        {
            return (int)Math.Ceiling(Graphics.MeasureString(text ?? string.Empty, Font).Width);
        }

        /// <summary>
        /// Height of text in the current font, in pixels.
        /// </summary>
        public int TextHeight(string text)
        {
            return (int)Math.Ceiling(Graphics.MeasureString(string.IsNullOrEmpty(text) ? "Wg" : text, Font).Height);
        }

        /// <summary>
        /// Restricts drawing to rect until <see cref="UnClip"/>.
        /// </summary>
        public void ClipRectangle(Rectangle rect)
        {
            Graphics.SetClip(rect);
        }

        /// <summary>
        /// Removes the clipping set by <see cref="ClipRectangle"/>.
        /// </summary>
        public void UnClip()
        {
            Graphics.ResetClip();
        }
    }
}
