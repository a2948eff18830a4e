// Stand-in for TeeChart (commercial chart, no registry serves it): the pen, brush, gradient and bevel settings
// that the chart parts and tools hold, turned into GDI+ pens and brushes when the chart draws.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Steema.TeeChart.Drawing
{
    /// <summary>
    /// Border styles of the chart panel.
    /// </summary>
    public enum BevelStyles
    {
        None,
        Raised,
        Lowered
    }

    /// <summary>
    /// Line settings: colour, dash style, width and visibility.
    /// </summary>
    public class ChartPen
    {
        /// <summary>
        /// Creates a visible solid pen of one pixel.
        /// </summary>
        public ChartPen(Color color)
        {
            Color = color;
            Style = DashStyle.Solid;
            Width = 1;
            Visible = true;
        }

        /// <summary>
        /// Line colour.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Dash style.
        /// </summary>
        public DashStyle Style { get; set; }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Whether the line is drawn.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Whether a theme may restyle this pen. Stored only; the stand-in has no styling.
        /// </summary>
        public bool UseStyling { get; set; } = true;

        /// <summary>
        /// Creates the GDI+ pen for these settings; the caller disposes it.
        /// </summary>
        public Pen CreatePen()
        {
            var pen = new Pen(Color, Width < 1 ? 1 : Width);
            if (Style != DashStyle.Custom)
            {
                pen.DashStyle = Style;
            }
            return pen;
        }
    }

    /// <summary>
    /// Two-colour vertical gradient.
    /// </summary>
    public class ChartGradient
    {
        /// <summary>
        /// Whether the gradient replaces the plain fill.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Colour at the top.
        /// </summary>
        public Color StartColor { get; set; } = Color.White;

        /// <summary>
        /// Colour at the bottom.
        /// </summary>
        public Color EndColor { get; set; } = Color.LightGray;

        /// <summary>
        /// Fills rect with the gradient when visible, otherwise with the plain colour.
        /// </summary>
        internal void Fill(Graphics g, Rectangle rect, Color plain)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            if (Visible)
            {
                using (var brush = new LinearGradientBrush(rect, StartColor, EndColor, LinearGradientMode.Vertical))
                {
                    g.FillRectangle(brush, rect);
                }
            }
            else
            {
                using (var brush = new SolidBrush(plain))
                {
                    g.FillRectangle(brush, rect);
                }
            }
        }
    }

    /// <summary>
    /// Fill settings: colour and visibility.
    /// </summary>
    public class ChartBrush
    {
        /// <summary>
        /// Creates a visible brush of the given colour.
        /// </summary>
        public ChartBrush(Color color)
        {
            Color = color;
            Visible = true;
        }

        /// <summary>
        /// Fill colour.
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Whether the fill is drawn.
        /// </summary>
        public bool Visible { get; set; }
    }

    /// <summary>
    /// The raised or lowered border of the chart panel.
    /// </summary>
    public class ChartBevel
    {
        /// <summary>
        /// Style of the inner border.
        /// </summary>
        public BevelStyles Inner { get; set; } = BevelStyles.None;

        /// <summary>
        /// Style of the outer border.
        /// </summary>
        public BevelStyles Outer { get; set; } = BevelStyles.Raised;

        /// <summary>
        /// Width of each border in pixels.
        /// </summary>
        public int Width { get; set; } = 1;

        /// <summary>
        /// Draws the borders inside rect and returns the rectangle left inside them.
        /// </summary>
        internal Rectangle Draw(Graphics g, Rectangle rect)
        {
            rect = DrawOne(g, rect, Outer);
            return DrawOne(g, rect, Inner);
        }

        private Rectangle DrawOne(Graphics g, Rectangle rect, BevelStyles style)
        {
            if (style == BevelStyles.None || Width <= 0)
            {
                return rect;
            }
            Color light = style == BevelStyles.Raised ? Color.White : Color.Gray;
            Color dark = style == BevelStyles.Raised ? Color.Gray : Color.White;
            for (int i = 0; i < Width; i++)
            {
                using (var lightPen = new Pen(light))
                using (var darkPen = new Pen(dark))
                {
                    g.DrawLine(lightPen, rect.Left, rect.Top, rect.Right - 1, rect.Top);
                    g.DrawLine(lightPen, rect.Left, rect.Top, rect.Left, rect.Bottom - 1);
                    g.DrawLine(darkPen, rect.Right - 1, rect.Top, rect.Right - 1, rect.Bottom - 1);
                    g.DrawLine(darkPen, rect.Left, rect.Bottom - 1, rect.Right - 1, rect.Bottom - 1);
                }
                rect.Inflate(-1, -1);
            }
            return rect;
        }
    }
}
