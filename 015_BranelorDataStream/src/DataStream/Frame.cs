namespace Branelor.DataStream
{
    /// <summary>
    /// A rectangle of sensors given by its inclusive column (Left..Right) and row (Top..Bottom) bounds.
    /// </summary>
    public class Frame
    {
        /// <summary>
        /// Gets or sets the first column.
        /// </summary>
        public int Left { get; set; }

        /// <summary>
        /// Gets or sets the first row.
        /// </summary>
        public int Top { get; set; }

        /// <summary>
        /// Gets or sets the last column (inclusive).
        /// </summary>
        public int Right { get; set; }

        /// <summary>
        /// Gets or sets the last row (inclusive).
        /// </summary>
        public int Bottom { get; set; }

        /// <summary>
        /// Gets the number of columns, e.g. Left 2 and Right 4 give 3.
        /// </summary>
        public int Width
        {
            get { return Right - Left + 1; }
        }

        /// <summary>
        /// Gets the number of rows.
        /// </summary>
        public int Height
        {
            get { return Bottom - Top + 1; }
        }

        /// <summary>
        /// Initializes an empty frame at 0,0 (1 x 1).
        /// </summary>
        public Frame()
        {
        }

        /// <summary>
        /// Initializes a frame from its inclusive bounds.
        /// </summary>
        public Frame(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        /// <summary>
        /// Initializes a copy of another frame.
        /// </summary>
        public Frame(Frame frame) : this(frame.Left, frame.Top, frame.Right, frame.Bottom)
        {
        }

        /// <summary>
        /// Tells whether the sensor at column x and row y lies inside the frame (bounds inclusive).
        /// </summary>
        public bool Containes(int x, int y)
        {
            return x >= Left && x <= Right && y >= Top && y <= Bottom;
        }
    }
}
