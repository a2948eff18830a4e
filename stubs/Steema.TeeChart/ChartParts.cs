// Stand-in for TeeChart (commercial chart, no registry serves it): the parts of a chart that hold appearance
// settings (header, legend, panel, walls, aspect) and the mouse zoom, with the small enums and the paint event
// delegate the callers name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Drawing;

namespace Steema.TeeChart
{
    /// <summary>
    /// Colour themes a chart can be given. The stand-in stores the theme; it does not restyle the chart.
    /// </summary>
    public enum ThemeType
    {
        Default,
        Classic,
        Web,
        Excel,
        Pastel,
        Grayscale
    }

    /// <summary>
    /// Axes a mouse zoom changes.
    /// </summary>
    public enum ZoomDirections
    {
        Horizontal,
        Vertical,
        Both,
        None
    }

    /// <summary>
    /// Handles the chart's BeforeDraw and AfterDraw events; g draws on the chart being painted.
    /// </summary>
    public delegate void PaintChartEventHandler(object sender, Graphics3D g);

    /// <summary>
    /// The text above the plot.
    /// </summary>
    public class ChartTitle
    {
        /// <summary>The text; empty leaves no room for a title.</summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>Whether the title is drawn.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Font of the title.</summary>
        public Font Font { get; set; } = new Font(SystemFonts.DefaultFont.FontFamily, 10f, FontStyle.Bold);

        /// <summary>Colour of the title.</summary>
        public Color Color { get; set; } = Color.Black;

        internal bool Shown => Visible && !string.IsNullOrEmpty(Text);
    }

    /// <summary>
    /// The list of series titles at the right of the plot.
    /// </summary>
    public class Legend
    {
        /// <summary>Whether the legend is drawn.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Font of the entries.</summary>
        public Font Font { get; set; } = SystemFonts.DefaultFont;

        /// <summary>Background of the legend box.</summary>
        public Color Color { get; set; } = Color.White;

        /// <summary>Border of the legend box.</summary>
        public ChartPen Pen { get; } = new ChartPen(Color.Gray);
    }

    /// <summary>
    /// The background of the whole chart.
    /// </summary>
    public class ChartPanel
    {
        /// <summary>Fill colour.</summary>
        public Color Color { get; set; } = Color.White;

        /// <summary>Whether no background is painted.</summary>
        public bool Transparent { get; set; }

        /// <summary>Gradient fill, used instead of <see cref="Color"/> when visible.</summary>
        public ChartGradient Gradient { get; } = new ChartGradient();

        /// <summary>Border line.</summary>
        public ChartPen Pen { get; } = new ChartPen(Color.Black);

        /// <summary>Raised or lowered border.</summary>
        public ChartBevel Bevel { get; } = new ChartBevel();
    }

    /// <summary>
    /// One wall of the plot area.
    /// </summary>
    public class ChartWall
    {
        /// <summary>Whether the wall is drawn.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>Fill colour.</summary>
        public Color Color { get; set; } = Color.White;

        /// <summary>Whether the wall is left unfilled.</summary>
        public bool Transparent { get; set; }

        /// <summary>Gradient fill, used instead of <see cref="Color"/> when visible.</summary>
        public ChartGradient Gradient { get; } = new ChartGradient();

        /// <summary>Border line.</summary>
        public ChartPen Pen { get; } = new ChartPen(Color.Gray);
    }

    /// <summary>
    /// The walls around the plot area; in this flat chart only the back wall (the plot background) is drawn.
    /// </summary>
    public class ChartWalls
    {
        /// <summary>Whether the walls are drawn.</summary>
        public bool Visible { get; set; } = true;

        /// <summary>The plot background.</summary>
        public ChartWall Back { get; } = new ChartWall();

        /// <summary>The left wall; stored only.</summary>
        public ChartWall Left { get; } = new ChartWall();

        /// <summary>The bottom wall; stored only.</summary>
        public ChartWall Bottom { get; } = new ChartWall();
    }

    /// <summary>
    /// How the chart is rendered.
    /// </summary>
    public class ChartAspect
    {
        /// <summary>Whether the chart is drawn in 3D. Stored only; the stand-in always draws flat.</summary>
        public bool View3D { get; set; } = true;

        /// <summary>Antialiasing of lines.</summary>
        public SmoothingMode SmoothingMode { get; set; } = SmoothingMode.HighSpeed;
    }

    /// <summary>
    /// Zooming with the mouse: dragging a rectangle right and down zooms the axes to it, dragging left or up
    /// undoes the zoom.
    /// </summary>
    public class ChartZoom
    {
        private readonly Chart chart;
        private Dictionary<Axis, Axis.Range> saved;

        internal ChartZoom(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>Whether the mouse may zoom.</summary>
        public bool Allow { get; set; } = true;

        /// <summary>Which axes a zoom changes.</summary>
        public ZoomDirections Direction { get; set; } = ZoomDirections.Both;

        /// <summary>Smallest drag, in pixels, that counts as a zoom.</summary>
        public int MinPixels { get; set; } = 16;

        /// <summary>The rectangle drawn while dragging.</summary>
        public ChartPen Pen { get; } = new ChartPen(Color.Black) { Style = DashStyle.Dash };

        /// <summary>Whether the axes show a zoomed range.</summary>
        public bool Zoomed => saved != null;

        /// <summary>
        /// Sets the axes to the values under the pixel rectangle r and raises the chart's Zoomed event.
        /// </summary>
        public void ZoomRect(Rectangle r)
        {
            if (Direction == ZoomDirections.None)
            {
                return;
            }
            bool horizontal = Direction != ZoomDirections.Vertical;
            bool vertical = Direction != ZoomDirections.Horizontal;
            var targets = new List<Tuple<Axis, double, double>>();
            foreach (Axis axis in chart.Axes.All)
            {
                if (axis.IAxisSize <= 0 || (axis.Horizontal ? !horizontal : !vertical))
                {
                    continue;
                }
                targets.Add(axis.Horizontal
                    ? Tuple.Create(axis, axis.CalcPosPoint(r.Left), axis.CalcPosPoint(r.Right))
                    : Tuple.Create(axis, axis.CalcPosPoint(r.Bottom), axis.CalcPosPoint(r.Top)));
            }
            if (saved == null)
            {
                saved = new Dictionary<Axis, Axis.Range>();
                foreach (Axis axis in chart.Axes.All)
                {
                    saved[axis] = axis.SaveRange();
                }
            }
            foreach (Tuple<Axis, double, double> t in targets)
            {
                t.Item1.SetMinMax(t.Item2, t.Item3);
            }
            chart.Parent?.RaiseZoomed();
            chart.Invalidate();
        }

        /// <summary>
        /// Gives the axes back the ranges they had before the first zoom and raises the chart's UndoneZoom event;
        /// does nothing when not zoomed.
        /// </summary>
        public void Undo()
        {
            if (saved == null)
            {
                return;
            }
            foreach (KeyValuePair<Axis, Axis.Range> item in saved)
            {
                item.Key.RestoreRange(item.Value);
            }
            saved = null;
            chart.Parent?.RaiseUndoneZoom();
            chart.Invalidate();
        }
    }
}
