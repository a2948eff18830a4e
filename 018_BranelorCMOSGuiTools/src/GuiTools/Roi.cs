namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// A rectangular region of sensors in chip grid coordinates (1-based, like InfoSite.GridX/GridY):
    /// the sensors Left..Left+Width-1 by Top..Top+Height-1.
    /// </summary>
    public class Roi
    {
        /// <summary>
        /// Initializes an empty region at the origin.
        /// </summary>
        public Roi()
        {
        }

        /// <summary>
        /// Initializes a region from its top-left sensor and its size in sensors.
        /// </summary>
        public Roi(int left, int top, int width, int height)
        {
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Gets or sets the grid column of the leftmost sensor.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Gets or sets the grid row of the topmost sensor.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Gets or sets the number of sensor columns.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the number of sensor rows.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Tells whether the sensor at grid position (x, y) lies inside the region.
        /// </summary>
        public bool Contains(int x, int y)
        {
            return x >= Left && x < Left + Width && y >= Top && y < Top + Height;
        }

        /// <summary>
        /// Returns a copy of the region.
        /// </summary>
        public Roi Copy()
        {
            return new Roi(Left, Top, Width, Height);
        }

        /// <summary>
        /// Value equality over position and size.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Roi;
            return other != null && Left == other.Left && Top == other.Top && Width == other.Width && Height == other.Height;
        }

        /// <summary>
        /// Hash over position and size.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((Left * 397 ^ Top) * 397 ^ Width) * 397 ^ Height;
            }
        }

        /// <summary>
        /// Returns e.g. "(3, 4) 2 x 2".
        /// </summary>
        public override string ToString()
        {
            return "(" + Left + ", " + Top + ") " + Width + " x " + Height;
        }
    }
}
