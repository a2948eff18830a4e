// Stand-in for TeeChart (commercial chart, no registry serves it): a text box drawn in a corner of the plot area.
using System;
using System.Drawing;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart.Tools
{
    /// <summary>
    /// Corner of the plot area an annotation sits in.
    /// </summary>
    public enum AnnotationPositions
    {
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom
    }

    /// <summary>
    /// A text box in a corner of the plot area.
    /// </summary>
    public class Annotation : Tool
    {
        /// <summary>Creates an annotation not yet on a chart.</summary>
        public Annotation()
        {
        }

        /// <summary>Creates an annotation on chart.</summary>
        public Annotation(Chart chart) : base(chart)
        {
        }

        /// <summary>The text; may hold several lines.</summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>The corner.</summary>
        public AnnotationPositions Position { get; set; } = AnnotationPositions.LeftTop;

        /// <summary>Font of the text.</summary>
        public Font Font { get; set; } = SystemFonts.DefaultFont;

        /// <summary>Colour of the text.</summary>
        public Color TextColor { get; set; } = Color.Black;

        /// <summary>Fill of the box.</summary>
        public ChartBrush Brush { get; } = new ChartBrush(Color.White);

        /// <summary>Border of the box.</summary>
        public ChartPen Pen { get; } = new ChartPen(Color.Gray);

        /// <inheritdoc/>
        internal override void Draw(Graphics g)
        {
            if (!Active || Chart == null || string.IsNullOrEmpty(Text))
            {
                return;
            }
            const int margin = 4;
            Rectangle plot = Chart.ChartRect;
            SizeF size = g.MeasureString(Text, Font);
            int w = (int)Math.Ceiling(size.Width) + 2 * margin;
            int h = (int)Math.Ceiling(size.Height) + 2 * margin;
            bool left = Position == AnnotationPositions.LeftTop || Position == AnnotationPositions.LeftBottom;
            bool top = Position == AnnotationPositions.LeftTop || Position == AnnotationPositions.RightTop;
            var box = new Rectangle(left ? plot.Left + margin : plot.Right - margin - w, top ? plot.Top + margin : plot.Bottom - margin - h, w, h);
            if (Brush.Visible)
            {
                using (var brush = new SolidBrush(Brush.Color))
                {
                    g.FillRectangle(brush, box);
                }
            }
            if (Pen.Visible)
            {
                using (System.Drawing.Pen pen = Pen.CreatePen())
                {
                    g.DrawRectangle(pen, box);
                }
            }
            using (var brush = new SolidBrush(TextColor))
            {
                g.DrawString(Text, Font, brush, box.Left + margin, box.Top + margin);
            }
        }
    }
}
