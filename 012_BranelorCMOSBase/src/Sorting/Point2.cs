using System;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// A sensor position on the chip grid (X = column, Y = row). Whether it counts from 0 or 1 is
    /// up to the owner (see <see cref="SpatialRoi"/>). Two points are equal when both coordinates
    /// are, so it serves as a dictionary or hash set key.
    /// </summary>
    [Serializable]
    public struct Point2 : IEquatable<Point2>
    {
        /// <summary>
        /// Column.
        /// </summary>
        public int X { get; }

        /// <summary>
        /// Row.
        /// </summary>
        public int Y { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="x">Column.</param>
        /// <param name="y">Row.</param>
        public Point2(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <inheritdoc/>
        public bool Equals(Point2 other)
        {
            return X == other.X && Y == other.Y;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Point2 && Equals((Point2)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                return (X * 397) ^ Y;
            }
        }

        /// <summary>
        /// Compares both coordinates.
        /// </summary>
        public static bool operator ==(Point2 a, Point2 b)
        {
            return a.Equals(b);
        }

        /// <summary>
        /// Compares both coordinates.
        /// </summary>
        public static bool operator !=(Point2 a, Point2 b)
        {
            return !a.Equals(b);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "(" + X + "," + Y + ")";
        }
    }
}
