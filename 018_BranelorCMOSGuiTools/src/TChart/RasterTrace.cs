using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// The traces of the row styles: one row per trace with a tick per time stamp, the trace labels written in the
    /// rows, and rows selected by a click on their label.
    /// </summary>
    public class RasterTrace : LineTrace
    {
        /// <summary>
        /// The selection of every trace after a change.
        /// </summary>
        public class TraceSelectionChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Creates the arguments.
            /// </summary>
            public TraceSelectionChangedEventArgs(Dictionary<int, bool> traceSelection)
            {
                TraceSelection = traceSelection;
            }

            /// <summary>
            /// Whether each trace, by ID, is selected.
            /// </summary>
            public Dictionary<int, bool> TraceSelection { get; }
        }

        private const int LabelPadding = 3;
        private readonly HashSet<int> selected = new HashSet<int>();
        private readonly Dictionary<int, Rectangle> labelBoxes = new Dictionary<int, Rectangle>();

        internal RasterTrace(FastLine owner) : base(owner)
        {
            owner.Chart.MouseClick += OnChartMouseClick;
        }

        /// <summary>
        /// Raised when a click on a label selected or deselected a row.
        /// </summary>
        public event Action<TraceSelectionChangedEventArgs> EvtTraceSelectionChanged;

        /// <summary>
        /// Adds time stamps to traces, by trace ID; IDs without a trace are skipped.
        /// </summary>
        public void AddRasterTimeStamps(Dictionary<int, List<long>> timeStamps)
        {
            foreach (KeyValuePair<int, List<long>> entry in timeStamps)
            {
                AddTimeStamps(entry.Key, entry.Value);
            }
        }

        /// <inheritdoc/>
        internal override void DrawRows(Graphics g, Rectangle plot)
        {
            var settings = Owner.Settings as SettingsRasterTrace;
            labelBoxes.Clear();
            selected.RemoveWhere(id => Find(id) == null);
            using (var back = new SolidBrush(Color.FromArgb(110, settings.SelectedTraceBackColor)))
            using (var labelBack = new SolidBrush(Color.FromArgb(200, Color.White)))
            {
                foreach (TraceData t in Items)
                {
                    RowBand(t.ID, plot, out int top, out int bottom);
                    bool isSelected = selected.Contains(t.ID);
                    if (isSelected)
                    {
                        int band = (int)Math.Round((bottom - top) * Math.Max(0, Math.Min(1, settings.SelectedTraceColorBandRatio)));
                        g.FillRectangle(back, plot.Left, (top + bottom - band) / 2, plot.Width, Math.Max(1, band));
                    }
                    if (!settings.ShowTraceLabels || !settings.SettingsTrace.TryGetValue(t.ID, out SettingsTraceItem item))
                    {
                        continue;
                    }
                    Font font = SystemFonts.DefaultFont;
                    Size size = Size.Ceiling(g.MeasureString(item.Label, font));
                    var box = new Rectangle(plot.Left + 1, (top + bottom - size.Height) / 2, size.Width + 2 * LabelPadding, size.Height);
                    g.FillRectangle(labelBack, box);
                    using (var text = new SolidBrush(isSelected ? settings.SelectedTraceLabelColor : Color.Black))
                    {
                        g.DrawString(item.Label, font, text, box.Left + LabelPadding, box.Top);
                    }
                    labelBoxes[t.ID] = box;
                }
            }
        }

        private void OnChartMouseClick(object sender, MouseEventArgs e)
        {
            var settings = (SettingsRasterTrace)Owner.Settings;
            if (e.Button != MouseButtons.Left || !settings.SelectOnLabelClick)
            {
                return;
            }
            foreach (KeyValuePair<int, Rectangle> box in labelBoxes)
            {
                if (!box.Value.Contains(e.Location))
                {
                    continue;
                }
                if (!selected.Remove(box.Key))
                {
                    selected.Add(box.Key);
                }
                Owner.Chart.Invalidate();
                var selection = new Dictionary<int, bool>();
                foreach (TraceData t in Items)
                {
                    selection[t.ID] = selected.Contains(t.ID);
                }
                EvtTraceSelectionChanged?.Invoke(new TraceSelectionChangedEventArgs(selection));
                return;
            }
        }
    }
}
