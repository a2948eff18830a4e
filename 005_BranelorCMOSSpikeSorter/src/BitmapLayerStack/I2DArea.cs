/*
 * A rectangular bounds given by Left, Top, Width and Height, plus a per-point membership test that
 * EdgeDetector uses.
 */
using System.Drawing;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    public interface I2DArea
    {
        int Left { get; }
        int Top { get; }
        int Width { get; }
        int Height { get; }
        bool IsInArea(Point point);
    }
}
