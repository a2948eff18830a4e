/*
 * Adapts a SpatialRoi to I2DArea using the minimal frame around it, with Left and Top one less
 * than the frame's, so edge detection works in coordinates shifted by one.
 */
using System.Drawing;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    internal class RoiWrapper : I2DArea
    {
        private readonly SpatialRoi roi;

        private Branelor.DataStream.Frame roiFrame;

        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }

        public RoiWrapper(SpatialRoi roi)
        {
            this.roi = roi;
            roiFrame = roi.GetMinimalFrameAroundRoi();
            Left = roiFrame.Left - 1;
            Top = roiFrame.Top - 1;
            Width = roiFrame.Width;
            Height = roiFrame.Height;
        }

        public bool IsInArea(Point point)
        {
            // Adding 1 undoes the shift before the frame bounds check; for a frame with Left 5 and
            // Right 8, X passes for values 4 to 7.
            if (point.X + 1 > roiFrame.Right || point.X +1 < roiFrame.Left || point.Y + 1 > roiFrame.Bottom || point.Y + 1 < roiFrame.Top)
                return false;
            return roi.GetSensors().Contains(new Point2(point.X, point.Y));
        }
    }
}
