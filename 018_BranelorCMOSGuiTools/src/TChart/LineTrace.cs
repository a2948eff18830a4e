using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Steema.TeeChart.Styles;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// The traces of a <see cref="FastLine"/>, by ID. Each trace keeps its samples (or time stamps) in signal units
    /// and shows them as one chart series, converted to the axis units.
    /// </summary>
    public class LineTrace
    {
        /// <summary>
        /// One trace: its data and its series.
        /// </summary>
        protected class TraceData
        {
            /// <summary>ID of the trace.</summary>
            public int ID;
            /// <summary>Times of the samples, or the time stamps of a row trace, in signal time units.</summary>
            public readonly List<long> Times = new List<long>();
            /// <summary>Sample values in signal units (unused by the row styles).</summary>
            public readonly List<double> Values = new List<double>();
            /// <summary>The series showing the data.</summary>
            public Series Series;
        }

        /// <summary>The chart the traces belong to.</summary>
        protected readonly FastLine Owner;

        /// <summary>The traces in the order they were added.</summary>
        protected readonly List<TraceData> Items = new List<TraceData>();

        internal LineTrace(FastLine owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Number of traces.
        /// </summary>
        internal int Count => Items.Count;

        /// <summary>
        /// Adds a trace with the next free ID (0 for the first).
        /// </summary>
        public void AddTrace()
        {
            AddTrace(Items.Count == 0 ? 0 : Items.Max(t => t.ID) + 1);
        }

        /// <summary>
        /// Adds a trace with the given ID; an existing trace with that ID is kept.
        /// </summary>
        public void AddTrace(int id)
        {
            if (Find(id) != null)
            {
                return;
            }
            if (!Owner.Settings.SettingsTrace.TryGetValue(id, out SettingsTraceItem item))
            {
                item = new SettingsTraceItem { Label = id.ToString() };
                Owner.Settings.SettingsTrace.Add(id, item);
            }
            if (item.Color.IsEmpty)
            {
                item.Color = DistinguishableColors.Create(Items.Count + 1)[Items.Count];
            }
            Series series = Owner.Style == FastLine.enStyle.Envelope
                ? (Series)new Histogram { Origin = 0, LinePen = { Visible = false } }
                : new Steema.TeeChart.Styles.FastLine();
            series.Color = item.Color;
            series.Title = item.Label;
            Owner.Chart.Series.Add(series);
            Items.Add(new TraceData { ID = id, Series = series });
            if (Owner.IsRaster)
            {
                RebuildAll();
                Owner.ApplyYAxis();
            }
        }

        /// <summary>
        /// Removes the data of all traces.
        /// </summary>
        public void ClearData()
        {
            foreach (TraceData t in Items)
            {
                t.Times.Clear();
                t.Values.Clear();
                t.Series.Clear();
            }
        }

        /// <summary>
        /// Removes the data of one trace.
        /// </summary>
        public void ClearData(int id)
        {
            TraceData t = Find(id);
            if (t != null)
            {
                t.Times.Clear();
                t.Values.Clear();
                t.Series.Clear();
            }
        }

        /// <summary>
        /// Removes a trace and its settings.
        /// </summary>
        public void RemoveTrace(int id)
        {
            TraceData t = Find(id);
            if (t == null)
            {
                return;
            }
            Owner.Chart.Series.Remove(t.Series);
            Items.Remove(t);
            Owner.Settings.SettingsTrace.Remove(id);
            OnTracesChanged();
        }

        /// <summary>
        /// Removes all traces and their settings.
        /// </summary>
        public void RemoveTraces()
        {
            foreach (TraceData t in Items)
            {
                Owner.Chart.Series.Remove(t.Series);
            }
            Items.Clear();
            Owner.Settings.SettingsTrace.Clear();
            OnTracesChanged();
        }

        /// <summary>
        /// Sets the name of a trace.
        /// </summary>
        public void SetTraceLabel(int id, string label)
        {
            TraceData t = Find(id);
            if (t != null)
            {
                Owner.Settings.SettingsTrace[id].Label = label;
                t.Series.Title = label;
                Owner.Chart.Invalidate();
            }
        }

        /// <summary>
        /// Sets the factor from raw samples to signal units of a trace.
        /// </summary>
        public void SetTraceConversionFactor(int id, int factor)
        {
            if (Find(id) != null)
            {
                Owner.Settings.SettingsTrace[id].ConversionFactor = factor;
            }
        }

        /// <summary>
        /// The conversion factor of a trace (1 if it has none).
        /// </summary>
        internal int ConversionFactor(int id)
        {
            return Owner.Settings.SettingsTrace.TryGetValue(id, out SettingsTraceItem item) ? item.ConversionFactor : 1;
        }

        /// <summary>
        /// Writes samples (values × factor, in signal units) into a trace from time from on, a Tick apart,
        /// replacing its samples at or after from.
        /// </summary>
        internal void SetSamples(int id, long from, double[] values, double factor)
        {
            TraceData t = Find(id);
            if (t == null)
            {
                return;
            }
            long tick = Owner.Settings.Tick;
            int keep = t.Times.Count;
            while (keep > 0 && t.Times[keep - 1] >= from)
            {
                keep--;
            }
            bool append = keep == t.Times.Count;
            t.Times.RemoveRange(keep, t.Times.Count - keep);
            t.Values.RemoveRange(keep, t.Values.Count - keep);
            for (int i = 0; i < values.Length; i++)
            {
                t.Times.Add(from + i * tick);
                t.Values.Add(values[i] * factor);
            }
            if (append)
            {
                AddPoints(t, keep);
            }
            else
            {
                Rebuild(t);
            }
        }

        /// <summary>
        /// Adds time stamps (ticks of a row trace).
        /// </summary>
        internal void AddTimeStamps(int id, IEnumerable<long> timeStamps)
        {
            TraceData t = Find(id);
            if (t != null)
            {
                int first = t.Times.Count;
                t.Times.AddRange(timeStamps);
                AddPoints(t, first);
            }
        }

        /// <summary>
        /// Shows the data of every trace anew (after a change of units, rows or order).
        /// </summary>
        internal void RebuildAll()
        {
            foreach (TraceData t in Items)
            {
                Rebuild(t);
            }
        }

        /// <summary>
        /// Draws what the row styles show besides the series: the bands of selected rows and the labels.
        /// </summary>
        internal virtual void DrawRows(Graphics g, Rectangle plot)
        {
        }

        /// <summary>
        /// The vertical pixel band of a trace's row, or the whole plot height when it has none.
        /// </summary>
        internal void RowBand(int id, Rectangle plot, out int top, out int bottom)
        {
            top = plot.Top;
            bottom = plot.Bottom;
            int index = Items.FindIndex(t => t.ID == id);
            if (!Owner.IsRaster || index < 0)
            {
                return;
            }
            RowRange(index, out double low, out double high);
            top = Owner.Chart.Axes.Left.CalcYPosValue(high);
            bottom = Owner.Chart.Axes.Left.CalcYPosValue(low);
        }

        /// <summary>
        /// The value range of the row of the trace at index.
        /// </summary>
        protected void RowRange(int index, out double low, out double high)
        {
            int distance = Math.Max(1, Owner.Settings.TraceDistance);
            int row = Owner.Settings.StackDirection == SettingsLineTrace.enStackDirection.Top ? Items.Count - 1 - index : index;
            low = row * distance;
            high = low + distance;
        }

        /// <summary>
        /// The trace with an ID, or null.
        /// </summary>
        protected TraceData Find(int id)
        {
            return Items.Find(t => t.ID == id);
        }

        private void OnTracesChanged()
        {
            if (Owner.IsRaster)
            {
                RebuildAll();
                Owner.ApplyYAxis();
            }
            Owner.Chart.Invalidate();
        }

        private void Rebuild(TraceData t)
        {
            t.Series.Clear();
            AddPoints(t, 0);
        }

        /// <summary>
        /// Adds the points of the data from index first on to the series: for samples one point each; for a row
        /// trace a vertical tick per time stamp, split from the next by a gap.
        /// </summary>
        private void AddPoints(TraceData t, int first)
        {
            int n = t.Times.Count - first;
            if (n <= 0)
            {
                return;
            }
            double xf = Owner.Settings.XAxisUnitFactor;
            if (Owner.IsRaster)
            {
                RowRange(Items.IndexOf(t), out double low, out double high);
                double margin = (high - low) * 0.15;
                var xs = new double[3 * n];
                var ys = new double[3 * n];
                for (int i = 0; i < n; i++)
                {
                    double x = t.Times[first + i] * xf;
                    xs[3 * i] = xs[3 * i + 1] = xs[3 * i + 2] = x;
                    ys[3 * i] = low + margin;
                    ys[3 * i + 1] = high - margin;
                    ys[3 * i + 2] = double.NaN;
                }
                t.Series.Add(xs, ys);
                return;
            }
            double yf = Owner.Settings.YAxisUnitFactor;
            var px = new double[n];
            var py = new double[n];
            for (int i = 0; i < n; i++)
            {
                px[i] = t.Times[first + i] * xf;
                py[i] = t.Values[first + i] * yf;
            }
            t.Series.Add(px, py);
        }
    }
}
