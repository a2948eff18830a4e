// Stand-in for TeeChart (commercial chart, no registry serves it): the base of chart tools and the chart's tool
// list. A tool draws on top of the series and may take the mouse (the chart passes its mouse events on).
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Steema.TeeChart.Tools
{
    /// <summary>
    /// Something drawn over the series that may react to the mouse.
    /// </summary>
    public abstract class Tool
    {
        private bool active = true;

        /// <summary>Creates a tool not yet on a chart.</summary>
        protected Tool()
        {
        }

        /// <summary>Creates a tool on chart.</summary>
        protected Tool(Chart chart)
        {
            chart?.Tools.Add(this);
        }

        /// <summary>The chart the tool is on.</summary>
        public Chart Chart { get; internal set; }

        /// <summary>Whether the tool draws and takes the mouse.</summary>
        public bool Active
        {
            get { return active; }
            set { active = value; Changed(); }
        }

        /// <summary>Repaints the chart when it repaints on changes.</summary>
        protected void Changed()
        {
            Chart?.Changed();
        }

        /// <summary>Draws the tool after the series.</summary>
        internal virtual void Draw(Graphics g)
        {
        }

        /// <summary>A button went down; returns true when the tool takes the following moves.</summary>
        internal virtual bool MouseDown(MouseEventArgs e)
        {
            return false;
        }

        /// <summary>The mouse moved; dragging is true while this tool holds the mouse.</summary>
        internal virtual void MouseMove(MouseEventArgs e, bool dragging)
        {
        }

        /// <summary>The mouse pointer shape over (x, y), or null when the tool does not mind.</summary>
        internal virtual Cursor CursorAt(int x, int y)
        {
            return null;
        }
    }

    /// <summary>
    /// The tools of a chart.
    /// </summary>
    public class ToolsCollection : IEnumerable<Tool>
    {
        private readonly List<Tool> items = new List<Tool>();
        private readonly Chart chart;

        internal ToolsCollection(Chart chart)
        {
            this.chart = chart;
        }

        /// <summary>Number of tools.</summary>
        public int Count => items.Count;

        /// <summary>The tool at index.</summary>
        public Tool this[int index] => items[index];

        /// <summary>Puts a tool on the chart.</summary>
        public Tool Add(Tool tool)
        {
            if (!items.Contains(tool))
            {
                tool.Chart?.Tools.Remove(tool);
                tool.Chart = chart;
                items.Add(tool);
                chart.Changed();
            }
            return tool;
        }

        /// <summary>Takes a tool off the chart.</summary>
        public void Remove(Tool tool)
        {
            if (items.Remove(tool))
            {
                tool.Chart = null;
                chart.Changed();
            }
        }

        /// <summary>Takes all tools off the chart.</summary>
        public void Clear()
        {
            foreach (Tool t in items)
            {
                t.Chart = null;
            }
            items.Clear();
            chart.Changed();
        }

        /// <inheritdoc/>
        public IEnumerator<Tool> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
