using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Steema.TeeChart.Tools;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// The cursors of a <see cref="FastLine"/>, by ID: vertical lines at a time that the user drags sideways.
    /// </summary>
    public class CursorTool
    {
        /// <summary>
        /// Kind of cursor. The callers place every cursor by time, so both kinds are a vertical line at a time.
        /// </summary>
        public enum enCursorStyle
        {
            /// <summary>A line at a time, moved horizontally.</summary>
            Horizontal,
            /// <summary>A vertical line at a time.</summary>
            Vertical
        }

        /// <summary>
        /// A cursor moved by the user.
        /// </summary>
        public class CursorEventArgs : EventArgs
        {
            /// <summary>
            /// Creates the arguments.
            /// </summary>
            public CursorEventArgs(int id, long xValue)
            {
                ID = id;
                XValue = xValue;
            }

            /// <summary>
            /// ID of the cursor.
            /// </summary>
            public int ID { get; }

            /// <summary>
            /// New time of the cursor, in signal time units.
            /// </summary>
            public long XValue { get; }
        }

        private readonly FastLine owner;
        private readonly Dictionary<int, Steema.TeeChart.Tools.CursorTool> cursors = new Dictionary<int, Steema.TeeChart.Tools.CursorTool>();
        private readonly Dictionary<int, long> positions = new Dictionary<int, long>();
        private bool settingFromCode;

        internal CursorTool(FastLine owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Raised when the user dragged a cursor (not when code moved it).
        /// </summary>
        public event Action<CursorEventArgs> EvtCursorChanged;

        /// <summary>
        /// Adds a cursor at time 0; an existing cursor with that ID is replaced.
        /// </summary>
        public void AddCursor(int id, enCursorStyle style, DashStyle dashStyle)
        {
            if (cursors.TryGetValue(id, out Steema.TeeChart.Tools.CursorTool old))
            {
                owner.Chart.Tools.Remove(old);
            }
            var cursor = new Steema.TeeChart.Tools.CursorTool { Style = CursorToolStyles.Vertical, UseChartRect = true };
            cursor.Pen.Style = dashStyle;
            cursor.Pen.Width = 2;
            cursor.Change += (sender, e) => OnCursorChange(id, e.XValue);
            owner.Chart.Tools.Add(cursor);
            cursors[id] = cursor;
            SetCursorX(id, 0);
        }

        /// <summary>
        /// Sets the colour of a cursor.
        /// </summary>
        public void SetCursorColor(int id, Color color)
        {
            if (cursors.TryGetValue(id, out Steema.TeeChart.Tools.CursorTool cursor))
            {
                cursor.Pen.Color = color;
                owner.Chart.Invalidate();
            }
        }

        /// <summary>
        /// Moves a cursor to a time, in signal time units.
        /// </summary>
        public void SetCursorX(int id, long xValue)
        {
            // Moving the cursor redraws the chart, so a worker thread's call runs on the view's UI thread.
            if (owner.InvokeRequired)
            {
                owner.Invoke(new Action<int, long>(SetCursorX), id, xValue);
                return;
            }
            if (!cursors.TryGetValue(id, out Steema.TeeChart.Tools.CursorTool cursor))
            {
                return;
            }
            positions[id] = xValue;
            settingFromCode = true;
            try
            {
                cursor.XValue = xValue * owner.Settings.XAxisUnitFactor;
            }
            finally
            {
                settingFromCode = false;
            }
        }

        /// <summary>
        /// Shows or hides a cursor; a hidden cursor cannot be dragged.
        /// </summary>
        public void SetCursorVisible(int id, bool visible)
        {
            if (cursors.TryGetValue(id, out Steema.TeeChart.Tools.CursorTool cursor))
            {
                cursor.Active = visible;
            }
        }

        /// <summary>
        /// Places the cursors again after the time units changed.
        /// </summary>
        internal void Refresh()
        {
            foreach (KeyValuePair<int, long> position in new List<KeyValuePair<int, long>>(positions))
            {
                SetCursorX(position.Key, position.Value);
            }
        }

        private void OnCursorChange(int id, double axisValue)
        {
            if (settingFromCode)
            {
                return;
            }
            long xValue = (long)Math.Round(axisValue / owner.Settings.XAxisUnitFactor);
            positions[id] = xValue;
            EvtCursorChanged?.Invoke(new CursorEventArgs(id, xValue));
        }
    }
}
