/*
 * Presents a bitmap as an I2DArea anchored at the origin, where a point belongs to the area when
 * it lies inside the bitmap and its pixel counts as colored.
 */
using System.Drawing;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    internal class BitmapWrapper : I2DArea
    {
        private readonly Bitmap bitmap;

        public int Left => 0;
        public int Top => 0;
        
        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        public BitmapWrapper(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        public bool IsInArea(Point point)
        {
            return !IsUncoloredOrOutside(point);
        }

        private bool IsColored(Color color)
        {
            if (color.A == 0)
                return false;
            return !color.IsKnownColor || (color.ToKnownColor() != KnownColor.White && color.ToKnownColor() != KnownColor.Transparent);
        }

        private bool IsUncoloredOrOutside(Point point)
        {
            // Points off the bitmap count as uncolored, so the edge scans that probe one pixel
            // past the border get false instead of a GetPixel exception.
            if (point.X >= bitmap.Width || point.X < 0 || point.Y >= bitmap.Height || point.Y < 0)
                return true;
            var color = bitmap.GetPixel(point.X, point.Y);
            return !IsColored(color);
        }
    }
}
