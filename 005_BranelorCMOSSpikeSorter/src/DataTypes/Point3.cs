using System;

namespace Branelor.CMOS.SpikeSorter.DataTypes
{
    /// <summary>
    /// A stixel: a sensor position on the chip grid (X = column, Y = row, 0-based) at a sample index
    /// in time. Two points are equal when all three coordinates are.
    /// </summary>
    [Serializable]
    public struct Point3 : IEquatable<Point3>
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
        /// Sample index.
        /// </summary>
        public int T { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="x">Column.</param>
        /// <param name="y">Row.</param>
        /// <param name="t">Sample index.</param>
        public Point3(int x, int y, int t)
        {
            X = x;
            Y = y;
            T = t;
        }

        /// <inheritdoc/>
        public bool Equals(Point3 other)
        {
            return X == other.X && Y == other.Y && T == other.T;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Point3 && Equals((Point3)obj);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            unchecked
            {
                return (((X * 397) ^ Y) * 397) ^ T;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return "(" + X + "," + Y + "," + T + ")";
        }
    }
}
