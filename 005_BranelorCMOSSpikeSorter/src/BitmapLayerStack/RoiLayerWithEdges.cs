using System;
using System.Collections.Generic;
using System.Drawing;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    /// <summary>
    /// A ROI layer that also outlines each ROI along its edge pixels (<see cref="RoiInfo.Edges"/>).
    /// It is drawn at the size of the view rather than one pixel per sensor, so the outline keeps
    /// its width in pixels.
    /// </summary>
    internal class RoiLayerWithEdges : RoiLayer, IBitmapLayerVariableSize
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="referenceFrame">The sensor frame the ROIs lie in (1-based).</param>
        public RoiLayerWithEdges(Branelor.DataStream.Frame referenceFrame) : base(referenceFrame)
        {
            DrawRois = true;
            EdgeColor = Color.Black;
            EdgeWidth = 1;
        }

        /// <summary>
        /// If false only the outlines are drawn, on the background.
        /// </summary>
        public bool DrawRois { get; set; }

        /// <summary>
        /// Colour of the outlines.
        /// </summary>
        public Color EdgeColor { get; set; }

        /// <summary>
        /// Width of the outlines (pixels), drawn inside the edge sensors.
        /// </summary>
        public int EdgeWidth { get; set; }

        /// <summary>
        /// Draws the ROIs (if <see cref="DrawRois"/>) and their outlines.
        /// </summary>
        protected override Bitmap DrawBitmap()
        {
            Bitmap bm;
            if (DrawRois)
            {
                bm = base.DrawBitmap();
            }
            else
            {
                bm = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
                using (var g = Graphics.FromImage(bm))
                {
                    g.Clear(BackColor);
                }
            }

            using (var g = Graphics.FromImage(bm))
            using (var brush = new SolidBrush(EdgeColor))
            {
                foreach (var info in Rois)
                {
                    if (info.Edges == null)
                    {
                        continue;
                    }
                    DrawEdge(g, brush, info.Edges.LeftEdgePixels, bm, (r, w) => new Rectangle(r.Left, r.Top, w, r.Height));
                    DrawEdge(g, brush, info.Edges.RightEdgePixels, bm, (r, w) => new Rectangle(r.Right - w, r.Top, w, r.Height));
                    DrawEdge(g, brush, info.Edges.TopEdgePixels, bm, (r, w) => new Rectangle(r.Left, r.Top, r.Width, w));
                    DrawEdge(g, brush, info.Edges.BottomEdgePixels, bm, (r, w) => new Rectangle(r.Left, r.Bottom - w, r.Width, w));
                }
            }
            return bm;
        }

        /// <summary>
        /// Fills the strip of one side of each edge sensor.
        /// </summary>
        private void DrawEdge(Graphics g, Brush brush, List<Point> pixels, Bitmap bm, Func<Rectangle, int, Rectangle> side)
        {
            foreach (var p in pixels)
            {
                var r = GetSensorRectangle(new Point2(p.X, p.Y), bm.Width, bm.Height);
                // The strip never exceeds the sensor, so thin sensors at small sizes stay covered.
                int w = Math.Max(1, Math.Min(EdgeWidth, Math.Min(r.Width, r.Height)));
                g.FillRectangle(brush, side(r, w));
            }
        }
    }
}
