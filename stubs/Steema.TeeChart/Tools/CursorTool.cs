// Stand-in for TeeChart (commercial chart, no registry serves it): a cursor line over the chart. It draws a
// vertical and/or horizontal line at XValue/YValue; the user drags it with the left mouse button (or it follows
// the mouse), and every move, from the mouse or from code, raises Change.
using System;
using System.Drawing;
using System.Windows.Forms;
using Steema.TeeChart.Drawing;
using Steema.TeeChart.Styles;

namespace Steema.TeeChart.Tools
{
    /// <summary>
    /// Which lines a cursor shows.
    /// </summary>
    public enum CursorToolStyles
    {
        /// <summary>A horizontal line at <see cref="CursorTool.YValue"/>.</summary>
        Horizontal,
        /// <summary>A vertical line at <see cref="CursorTool.XValue"/>.</summary>
        Vertical,
        /// <summary>Both lines.</summary>
        Both
    }

    /// <summary>
    /// Position of a cursor after a move.
    /// </summary>
    public class CursorChangeEventArgs : EventArgs
    {
        /// <summary>Creates the arguments of a move.</summary>
        public CursorChangeEventArgs(double xValue, double yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        /// <summary>The x value, in units of the cursor's horizontal axis.</summary>
        public double XValue { get; }

        /// <summary>The y value, in units of the cursor's vertical axis.</summary>
        public double YValue { get; }
    }

    /// <summary>
    /// Handles <see cref="CursorTool.Change"/>.
    /// </summary>
    public delegate void CursorChangeEventHandler(object sender, CursorChangeEventArgs e);

    /// <summary>
    /// A draggable cursor line. Its values are in the units of the axes of <see cref="Series"/>, or of the bottom
    /// and left axes when it has none.
    /// </summary>
    public class CursorTool : Tool
    {
        /// <summary>Distance in pixels within which the mouse grabs the line.</summary>
        private const int GrabDistance = 3;

        private double xValue;
        private double yValue;
        private bool dragX;
        private bool dragY;

        /// <summary>Creates a cursor not yet on a chart.</summary>
        public CursorTool()
        {
        }

        /// <summary>Creates a cursor on chart.</summary>
        public CursorTool(Chart chart) : base(chart)
        {
        }

        /// <summary>
        /// Raised whenever the cursor moves: dragged by the user or set through XValue/YValue.
        /// </summary>
        public event CursorChangeEventHandler Change;

        /// <summary>Which lines are shown.</summary>
        public CursorToolStyles Style { get; set; } = CursorToolStyles.Both;

        /// <summary>The line pen.</summary>
        public ChartPen Pen { get; } = new ChartPen(Color.Black);

        /// <summary>
        /// True: the lines cross the whole plot area; false: they span only the band of the cursor's axes.
        /// </summary>
        public bool UseChartRect { get; set; }

        /// <summary>True: the cursor follows the mouse without a button.</summary>
        public bool FollowMouse { get; set; }

        /// <summary>The series whose axes the values refer to; null for the bottom and left axes.</summary>
        public Series Series { get; set; }

        /// <summary>Position of the vertical line; setting it raises <see cref="Change"/>.</summary>
        public double XValue
        {
            get { return xValue; }
            set
            {
                xValue = value;
                OnMoved();
            }
        }

        /// <summary>Position of the horizontal line; setting it raises <see cref="Change"/>.</summary>
        public double YValue
        {
            get { return yValue; }
            set
            {
                yValue = value;
                OnMoved();
            }
        }

        private bool ShowsVertical => Style != CursorToolStyles.Horizontal;

        private bool ShowsHorizontal => Style != CursorToolStyles.Vertical;

        private Axis HorizAxis => Series?.GetHorizAxis ?? Chart?.Axes.Bottom;

        private Axis VertAxis => Series?.GetVertAxis ?? Chart?.Axes.Left;

        private void OnMoved()
        {
            Changed();
            Change?.Invoke(this, new CursorChangeEventArgs(xValue, yValue));
        }

        /// <summary>
        /// Pixel extent of the vertical line (top, bottom) and of the horizontal line (left, right).
        /// </summary>
        private void Extent(out int top, out int bottom, out int left, out int right)
        {
            Rectangle plot = Chart.ChartRect;
            if (UseChartRect)
            {
                top = plot.Top;
                bottom = plot.Bottom;
                left = plot.Left;
                right = plot.Right;
                return;
            }
            top = VertAxis.IStartPos;
            bottom = VertAxis.IEndPos;
            left = HorizAxis.IStartPos;
            right = HorizAxis.IEndPos;
        }

        /// <inheritdoc/>
        internal override void Draw(Graphics g)
        {
            if (!Active || Chart == null || !Pen.Visible)
            {
                return;
            }
            Extent(out int top, out int bottom, out int left, out int right);
            using (System.Drawing.Pen pen = Pen.CreatePen())
            {
                if (ShowsVertical && HorizAxis.IAxisSize > 0)
                {
                    int x = HorizAxis.CalcPosValue(xValue);
                    g.DrawLine(pen, x, top, x, bottom);
                }
                if (ShowsHorizontal && VertAxis.IAxisSize > 0)
                {
                    int y = VertAxis.CalcPosValue(yValue);
                    g.DrawLine(pen, left, y, right, y);
                }
            }
        }

        /// <summary>
        /// Which lines lie under (x, y).
        /// </summary>
        private void Hit(int x, int y, out bool onVertical, out bool onHorizontal)
        {
            onVertical = false;
            onHorizontal = false;
            if (!Active || Chart == null)
            {
                return;
            }
            Extent(out int top, out int bottom, out int left, out int right);
            if (ShowsVertical && HorizAxis.IAxisSize > 0 && y >= top - GrabDistance && y <= bottom + GrabDistance)
            {
                onVertical = Math.Abs(x - HorizAxis.CalcPosValue(xValue)) <= GrabDistance;
            }
            if (ShowsHorizontal && VertAxis.IAxisSize > 0 && x >= left - GrabDistance && x <= right + GrabDistance)
            {
                onHorizontal = Math.Abs(y - VertAxis.CalcPosValue(yValue)) <= GrabDistance;
            }
        }

        /// <inheritdoc/>
        internal override bool MouseDown(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || FollowMouse)
            {
                return false;
            }
            Hit(e.X, e.Y, out dragX, out dragY);
            return dragX || dragY;
        }

        /// <inheritdoc/>
        internal override void MouseMove(MouseEventArgs e, bool dragging)
        {
            if (!Active || Chart == null)
            {
                return;
            }
            bool moveX = dragging ? dragX : FollowMouse && ShowsVertical;
            bool moveY = dragging ? dragY : FollowMouse && ShowsHorizontal;
            if (!moveX && !moveY)
            {
                return;
            }
            if (moveX)
            {
                xValue = HorizAxis.CalcPosPoint(e.X);
            }
            if (moveY)
            {
                yValue = VertAxis.CalcPosPoint(e.Y);
            }
            OnMoved();
        }

        /// <inheritdoc/>
        internal override Cursor CursorAt(int x, int y)
        {
            if (FollowMouse)
            {
                return null;
            }
            Hit(x, y, out bool onVertical, out bool onHorizontal);
            if (onVertical && onHorizontal)
            {
                return Cursors.SizeAll;
            }
            if (onVertical)
            {
                return Cursors.SizeWE;
            }
            return onHorizontal ? Cursors.SizeNS : null;
        }
    }
}
