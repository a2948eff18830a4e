using System;
using Steema.TeeChart;
using Steema.TeeChart.Styles;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// Zoom of a <see cref="FastLine"/>. The user zooms by dragging a rectangle right and down and goes back by
    /// dragging left or up; this class fits the value axis and forgets zoom steps.
    /// </summary>
    public class ZoomTool
    {
        private readonly FastLine owner;

        internal ZoomTool(FastLine owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Fits the value axis once to the data of all traces (with 5 % room; bins keep zero in view). The row
        /// styles keep their rows.
        /// </summary>
        public void YAdjustSignal()
        {
            if (owner.IsRaster)
            {
                return;
            }
            double min = double.PositiveInfinity;
            double max = double.NegativeInfinity;
            foreach (Series series in owner.Chart.Series)
            {
                for (int i = 0; i < series.Count; i++)
                {
                    double y = series.YValues[i];
                    if (!double.IsNaN(y))
                    {
                        min = Math.Min(min, y);
                        max = Math.Max(max, y);
                    }
                }
            }
            if (min > max)
            {
                return;
            }
            if (owner.Style == FastLine.enStyle.Envelope)
            {
                min = Math.Min(0, min);
            }
            double room = max > min ? (max - min) * 0.05 : Math.Max(1, Math.Abs(max) * 0.05);
            owner.Chart.Axes.Left.SetMinMax(min - room, max + room);
        }

        /// <summary>
        /// Forgets the user's zoom steps and shows the set time span (resetXZoom) and the set or fitted value range
        /// (resetYZoom) again; an axis not reset keeps its current range.
        /// </summary>
        public void ResetZoomHistory(bool resetXZoom, bool resetYZoom = true)
        {
            Axis bottom = owner.Chart.Axes.Bottom;
            Axis left = owner.Chart.Axes.Left;
            double xMin = bottom.Minimum, xMax = bottom.Maximum, yMin = left.Minimum, yMax = left.Maximum;
            bool yAutomatic = left.Automatic;
            owner.Chart.Zoom.Undo();
            if (resetXZoom)
            {
                owner.ApplyXAxis();
            }
            else
            {
                bottom.SetMinMax(xMin, xMax);
            }
            if (resetYZoom)
            {
                owner.ApplyYAxis();
            }
            else if (!yAutomatic)
            {
                left.SetMinMax(yMin, yMax);
            }
        }
    }
}
