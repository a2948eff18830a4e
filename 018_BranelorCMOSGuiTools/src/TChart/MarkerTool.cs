using System;
using System.Collections.Generic;
using System.Drawing;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// The event markers of a <see cref="FastLine"/>: entities, by ID, each with its look and its time stamps. A
    /// marker is a vertical line at its time over the rows of the entity's traces (or over the whole plot) with a
    /// flag at the top or bottom and the entity's title beside its first visible marker.
    /// </summary>
    public class MarkerTool
    {
        /// <summary>
        /// Shape of a marker.
        /// </summary>
        public enum enPointerStyle
        {
            /// <summary>A vertical line with a flag; Size is (line width, flag size) in pixels.</summary>
            LineVertical
        }

        /// <summary>
        /// Where the flag and the title of a marker are.
        /// </summary>
        public enum enMarkerPos
        {
            /// <summary>Flag at the top, title left of the line.</summary>
            Up,
            /// <summary>Flag at the top, title right of the line.</summary>
            Up_Right,
            /// <summary>Flag at the bottom, title right of the line.</summary>
            DownRight,
            /// <summary>Flag at the bottom, title left of the line.</summary>
            Bottom
        }

        private class Entity
        {
            public readonly List<int> TraceIDs = new List<int>();
            public readonly List<long> TimeStamps = new List<long>();
            public Color Color = Color.Red;
            public Size PointerSize = new Size(1, 5);
            public enMarkerPos Position = enMarkerPos.Up;
            public string Title = string.Empty;
            public bool Movable;
        }

        private readonly FastLine owner;
        private readonly Dictionary<int, Entity> entities = new Dictionary<int, Entity>();

        internal MarkerTool(FastLine owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Adds an entity drawn over the rows of the given traces (all of the plot when the list is empty); an
        /// existing entity with that ID is replaced.
        /// </summary>
        public void AddNewMarkerEntity(int id, List<int> traceIDs)
        {
            var entity = new Entity();
            entity.TraceIDs.AddRange(traceIDs);
            entities[id] = entity;
            owner.Chart.Invalidate();
        }

        /// <summary>
        /// Removes all entities and their markers.
        /// </summary>
        public void RemoveMarkerEntities()
        {
            entities.Clear();
            owner.Chart.Invalidate();
        }

        /// <summary>
        /// Draws an entity's markers also over the row of a trace.
        /// </summary>
        public void AssignMarkerEntityToRasterTrace(int id, int traceID)
        {
            if (entities.TryGetValue(id, out Entity entity) && !entity.TraceIDs.Contains(traceID))
            {
                entity.TraceIDs.Add(traceID);
                owner.Chart.Invalidate();
            }
        }

        /// <summary>
        /// Stores whether the user may move the markers; this chart offers no marker dragging, so markers stay
        /// where their time stamps put them.
        /// </summary>
        public void SetMarkerEntityMovable(int id, bool movable)
        {
            if (entities.TryGetValue(id, out Entity entity))
            {
                entity.Movable = movable;
            }
        }

        /// <summary>
        /// Sets the title written beside the first visible marker.
        /// </summary>
        public void SetMarkerEntityTitle(int id, string title)
        {
            Set(id, e => e.Title = title ?? string.Empty);
        }

        /// <summary>
        /// Sets the colour of the markers.
        /// </summary>
        public void SetMarkerEntityColor(int id, Color color)
        {
            Set(id, e => e.Color = color);
        }

        /// <summary>
        /// Sets the shape and size of the markers.
        /// </summary>
        public void SetMarkerEntityPointer(int id, enPointerStyle style, Size size)
        {
            Set(id, e => e.PointerSize = size);
        }

        /// <summary>
        /// Sets where flag and title are.
        /// </summary>
        public void SetMarkerEntityPosition(int id, enMarkerPos position)
        {
            Set(id, e => e.Position = position);
        }

        /// <summary>
        /// Adds a marker at a time, in signal time units.
        /// </summary>
        public void AddMarker(int id, long timeStamp)
        {
            Set(id, e => e.TimeStamps.Add(timeStamp));
        }

        /// <summary>
        /// Draws the markers inside plot.
        /// </summary>
        internal void Draw(Graphics g, Rectangle plot)
        {
            Steema.TeeChart.Axis bottomAxis = owner.Chart.Axes.Bottom;
            double factor = owner.Settings.XAxisUnitFactor;
            foreach (Entity entity in entities.Values)
            {
                var bands = new List<Tuple<int, int>>();
                foreach (int traceID in entity.TraceIDs)
                {
                    owner.Traces.RowBand(traceID, plot, out int top, out int bottom);
                    bands.Add(Tuple.Create(top, bottom));
                }
                if (bands.Count == 0 || !owner.IsRaster)
                {
                    bands.Clear();
                    bands.Add(Tuple.Create(plot.Top, plot.Bottom));
                }
                bool titleDrawn = false;
                int flag = Math.Max(2, entity.PointerSize.Height);
                bool up = entity.Position == enMarkerPos.Up || entity.Position == enMarkerPos.Up_Right;
                bool right = entity.Position == enMarkerPos.Up_Right || entity.Position == enMarkerPos.DownRight;
                using (var pen = new Pen(entity.Color, Math.Max(1, entity.PointerSize.Width)))
                using (var brush = new SolidBrush(entity.Color))
                {
                    foreach (long timeStamp in entity.TimeStamps)
                    {
                        int x = bottomAxis.CalcXPosValue(timeStamp * factor);
                        if (x < plot.Left || x > plot.Right)
                        {
                            continue;
                        }
                        foreach (Tuple<int, int> band in bands)
                        {
                            g.DrawLine(pen, x, band.Item1, x, band.Item2);
                            int y = up ? band.Item1 : band.Item2;
                            int tip = up ? y + flag : y - flag;
                            g.FillPolygon(brush, new[] { new Point(x - flag, y), new Point(x + flag, y), new Point(x, tip) });
                        }
                        if (!titleDrawn && entity.Title.Length > 0)
                        {
                            SizeF size = g.MeasureString(entity.Title, SystemFonts.DefaultFont);
                            float tx = right ? x + flag + 2 : x - flag - 2 - size.Width;
                            float ty = up ? bands[0].Item1 + 1 : bands[0].Item2 - size.Height - 1;
                            g.DrawString(entity.Title, SystemFonts.DefaultFont, brush, tx, ty);
                            titleDrawn = true;
                        }
                    }
                }
            }
        }

        private void Set(int id, Action<Entity> change)
        {
            if (entities.TryGetValue(id, out Entity entity))
            {
                change(entity);
                owner.Chart.Invalidate();
            }
        }
    }
}
