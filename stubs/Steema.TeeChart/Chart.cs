// Stand-in for TeeChart (commercial chart, no registry serves it): the chart model behind a TChart control. It
// holds the series, axes, tools and appearance parts, lays out the plot area and draws everything with GDI+:
// BeforeDraw, background, header, legend, plot background, grid, series, axes, tools, AfterDraw.
using System;
using System.Collections.Generic;
using System.Drawing;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;
using Steema.TeeChart.Tools;

namespace Steema.TeeChart
{
    /// <summary>
    /// The contents and layout of a chart.
    /// </summary>
    public class Chart
    {
        private const int Margin = 6;
        private bool layoutDone;

        /// <summary>
        /// Creates the chart of a control (or of none, for drawing into images only).
        /// </summary>
        public Chart(TChart parent)
        {
            Parent = parent;
            Series = new SeriesCollection(this);
            Axes = new Axes(this);
            Tools = new ToolsCollection(this);
            Zoom = new ChartZoom(this);
            Export = new ChartExport(this);
        }

        /// <summary>The control showing the chart, if any.</summary>
        public TChart Parent { get; }

        /// <summary>The series.</summary>
        public SeriesCollection Series { get; }

        /// <summary>The axes.</summary>
        public Axes Axes { get; }

        /// <summary>The tools.</summary>
        public ToolsCollection Tools { get; }

        /// <summary>The title above the plot.</summary>
        public ChartTitle Header { get; } = new ChartTitle();

        /// <summary>The legend.</summary>
        public Legend Legend { get; } = new Legend();

        /// <summary>The background.</summary>
        public ChartPanel Panel { get; } = new ChartPanel();

        /// <summary>The plot background.</summary>
        public ChartWalls Walls { get; } = new ChartWalls();

        /// <summary>Rendering options.</summary>
        public ChartAspect Aspect { get; } = new ChartAspect();

        /// <summary>Mouse zoom.</summary>
        public ChartZoom Zoom { get; }

        /// <summary>Export to image files.</summary>
        public ChartExport Export { get; }

        /// <summary>The theme; stored only.</summary>
        public ThemeType CurrentTheme { get; set; }

        /// <summary>Whether changes to series, axes and tools repaint the control by themselves.</summary>
        public bool AutoRepaint { get; set; } = true;

        /// <summary>The plot area of the last layout, in pixels.</summary>
        public Rectangle ChartRect { get; private set; }

        /// <summary>
        /// Repaints the control (from any thread).
        /// </summary>
        public void Invalidate()
        {
            Parent?.InvalidateChart();
        }

        /// <summary>
        /// Called by the parts on changes: repaints when <see cref="AutoRepaint"/> is on.
        /// </summary>
        internal void Changed()
        {
            if (AutoRepaint)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Lays the chart out for the control's size if it has not been drawn yet, so that pixel conversions work
        /// before the first paint.
        /// </summary>
        internal void EnsureLayout()
        {
            if (layoutDone)
            {
                return;
            }
            Rectangle bounds = Parent != null ? Parent.ClientRectangle : new Rectangle(0, 0, 400, 250);
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                Layout(g, bounds);
            }
        }

        /// <summary>
        /// Forgets the layout so the next pixel conversion lays out for the control again (after drawing into an
        /// image of another size).
        /// </summary>
        internal void ResetLayout()
        {
            layoutDone = false;
        }

        /// <summary>
        /// Draws the whole chart into bounds of g, raising the control's BeforeDraw and AfterDraw events around it.
        /// AfterDraw is raised even when drawing fails, so handlers may pair it with BeforeDraw.
        /// </summary>
        public void Draw(Graphics g, Rectangle bounds)
        {
            var g3 = new Graphics3D(g, this);
            Parent?.RaiseBeforeDraw(g3);
            try
            {
                g.SmoothingMode = Aspect.SmoothingMode;
                Layout(g, bounds);
                DrawBackground(g, bounds);
                DrawPlot(g);
                g.SetClip(bounds);
                foreach (Tool tool in Tools)
                {
                    tool.Draw(g);
                }
                g.ResetClip();
            }
            finally
            {
                g3.Pen = new ChartPen(Color.Black);
                Parent?.RaiseAfterDraw(g3);
            }
        }

        /// <summary>
        /// Fits the automatic axes and places the header, legend, plot area and axis bands in bounds.
        /// </summary>
        private void Layout(Graphics g, Rectangle bounds)
        {
            Rectangle r = bounds;
            r.Inflate(-Margin, -Margin);
            if (Header.Shown)
            {
                int h = (int)Math.Ceiling(g.MeasureString(Header.Text, Header.Font).Height);
                r = Rectangle.FromLTRB(r.Left, r.Top + h + 4, r.Right, r.Bottom);
            }
            LegendRect = Rectangle.Empty;
            List<Series> entries = LegendEntries();
            if (entries.Count > 0)
            {
                int w = 0;
                int h = 4;
                foreach (Series s in entries)
                {
                    SizeF size = g.MeasureString(LegendText(s), Legend.Font);
                    w = Math.Max(w, (int)Math.Ceiling(size.Width));
                    h += (int)Math.Ceiling(size.Height) + 2;
                }
                w += 24;
                LegendRect = new Rectangle(r.Right - w, r.Top, w, Math.Min(h + 2, r.Height));
                r = Rectangle.FromLTRB(r.Left, r.Top, r.Right - w - Margin, r.Bottom);
            }
            foreach (Axis axis in Axes.All)
            {
                axis.AdjustRange(Series);
            }
            int left = 0, right = 10, top = 8, bottom = 4;
            foreach (Axis axis in Axes.All)
            {
                if (!Shown(axis))
                {
                    continue;
                }
                double share = Math.Max(0, axis.EndPosition - axis.StartPosition) / 100d;
                int length = (int)((axis.Horizontal ? r.Width : r.Height) * share);
                if (length <= 0)
                {
                    continue;
                }
                int space = axis.MeasureSpace(g, length);
                if (axis.Horizontal)
                {
                    if (axis.OtherSide)
                    {
                        top = Math.Max(top, space);
                    }
                    else
                    {
                        bottom = Math.Max(bottom, space);
                    }
                }
                else if (axis.OtherSide)
                {
                    right = Math.Max(right, space);
                }
                else
                {
                    left = Math.Max(left, space);
                }
            }
            Rectangle plot = Rectangle.FromLTRB(r.Left + left, r.Top + top, r.Right - right, r.Bottom - bottom);
            if (plot.Width < 1 || plot.Height < 1)
            {
                plot = new Rectangle(plot.Left, plot.Top, Math.Max(1, plot.Width), Math.Max(1, plot.Height));
            }
            ChartRect = plot;
            foreach (Axis axis in Axes.All)
            {
                axis.SetLayout(plot);
            }
            layoutDone = true;
        }

        /// <summary>The legend box of the last layout.</summary>
        private Rectangle LegendRect { get; set; }

        /// <summary>
        /// Whether an axis is drawn: axes on, the axis visible, and the right and top axes only when a series uses
        /// them.
        /// </summary>
        private bool Shown(Axis axis)
        {
            if (!Axes.Visible || !axis.Visible)
            {
                return false;
            }
            if (axis != Axes.Right && axis != Axes.Top)
            {
                return true;
            }
            foreach (Series s in Series)
            {
                if (s.Visible && (s.GetVertAxis == axis || s.GetHorizAxis == axis))
                {
                    return true;
                }
            }
            return false;
        }

        private List<Series> LegendEntries()
        {
            var entries = new List<Series>();
            if (Legend.Visible)
            {
                foreach (Series s in Series)
                {
                    if (s.Visible && s.ShowInLegend)
                    {
                        entries.Add(s);
                    }
                }
            }
            return entries;
        }

        private string LegendText(Series s)
        {
            return string.IsNullOrEmpty(s.Title) ? s.GetType().Name + Series.IndexOf(s) : s.Title;
        }

        private void DrawBackground(Graphics g, Rectangle bounds)
        {
            if (!Panel.Transparent)
            {
                Panel.Gradient.Fill(g, bounds, Panel.Color);
            }
            Rectangle inner = Panel.Bevel.Draw(g, bounds);
            if (Panel.Pen.Visible && Panel.Bevel.Outer == BevelStyles.None && Panel.Bevel.Inner == BevelStyles.None)
            {
                using (Pen pen = Panel.Pen.CreatePen())
                {
                    g.DrawRectangle(pen, inner.Left, inner.Top, inner.Width - 1, inner.Height - 1);
                }
            }
            if (Header.Shown)
            {
                SizeF size = g.MeasureString(Header.Text, Header.Font);
                using (var brush = new SolidBrush(Header.Color))
                {
                    g.DrawString(Header.Text, Header.Font, brush, bounds.Left + (bounds.Width - size.Width) / 2, bounds.Top + Margin);
                }
            }
            if (LegendRect.IsEmpty)
            {
                return;
            }
            using (var back = new SolidBrush(Legend.Color))
            {
                g.FillRectangle(back, LegendRect);
            }
            if (Legend.Pen.Visible)
            {
                using (Pen pen = Legend.Pen.CreatePen())
                {
                    g.DrawRectangle(pen, LegendRect);
                }
            }
            float y = LegendRect.Top + 3;
            using (var text = new SolidBrush(Color.Black))
            {
                foreach (Series s in LegendEntries())
                {
                    string caption = LegendText(s);
                    SizeF size = g.MeasureString(caption, Legend.Font);
                    using (var mark = new SolidBrush(s.LegendColor))
                    {
                        g.FillRectangle(mark, LegendRect.Left + 4, y + size.Height / 2 - 4, 12, 8);
                    }
                    g.DrawString(caption, Legend.Font, text, LegendRect.Left + 20, y);
                    y += size.Height + 2;
                }
            }
        }

        private void DrawPlot(Graphics g)
        {
            Rectangle plot = ChartRect;
            if (Walls.Visible && Walls.Back.Visible)
            {
                if (!Walls.Back.Transparent)
                {
                    Walls.Back.Gradient.Fill(g, plot, Walls.Back.Color);
                }
                if (Walls.Back.Pen.Visible)
                {
                    using (Pen pen = Walls.Back.Pen.CreatePen())
                    {
                        g.DrawRectangle(pen, plot);
                    }
                }
            }
            if (Axes.Visible)
            {
                foreach (Axis axis in Axes.All)
                {
                    if (Shown(axis))
                    {
                        axis.DrawGrid(g, plot);
                    }
                }
            }
            foreach (Series s in Series)
            {
                if (!s.Visible || s.GetVertAxis == null)
                {
                    continue;
                }
                // Each series stays inside the plot area and inside the band of its vertical axis.
                Axis vert = s.GetVertAxis;
                Axis horiz = s.GetHorizAxis;
                Rectangle clip = Rectangle.FromLTRB(
                    Math.Max(plot.Left, horiz.IStartPos), Math.Max(plot.Top, vert.IStartPos),
                    Math.Min(plot.Right, horiz.IEndPos) + 1, Math.Min(plot.Bottom, vert.IEndPos) + 1);
                if (clip.Width <= 0 || clip.Height <= 0)
                {
                    continue;
                }
                g.SetClip(clip);
                s.DrawSeries(g);
                g.ResetClip();
            }
            foreach (Axis axis in Axes.All)
            {
                if (Shown(axis))
                {
                    axis.Draw(g);
                }
            }
        }
    }
}
