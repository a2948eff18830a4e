/*
 * Bundles an ROI's index, its SpatialRoi, a color and, through the second constructor, its
 * detected edges; with the first constructor Edges stays null until it is set.
 */
using System.Drawing;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    /// <summary>
    /// Combines required information for ROI-layer detection, etc.
    /// </summary>
    class RoiInfo
    {
        public int Index { get; set; }
        public SpatialRoi Roi { get; set; }
        public Color Color { get; set; }
        public EdgeDetector.EdgeDetection Edges { get; set; }

        public RoiInfo(int index, SpatialRoi roi, Color color)
        {
            Index = index;
            Roi = roi;
            Color = color;
        }
        public RoiInfo(int index, SpatialRoi roi, Color color, EdgeDetector.EdgeDetection edges)
            : this(index, roi, color)
        {
            Edges = edges;
        }
    }
}
