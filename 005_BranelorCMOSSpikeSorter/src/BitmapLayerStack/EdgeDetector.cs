/*
 * Finds the boundary pixels of an I2DArea by sweeping a line of probe points across its bounding
 * rectangle in each of four directions. Each sweep keeps two parallel point lists, the line just
 * visited and the line being tested. It records a point when that point is inside the area while
 * its predecessor along the sweep is not. So a rightward sweep yields left edges, a leftward sweep
 * right edges, a downward sweep top edges and an upward sweep bottom edges, and the four lists
 * come back together in an EdgeDetection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    public static class EdgeDetector
    {
        public static EdgeDetection FindEdgePixels(I2DArea area)
        {
            var leftEdgePixels = ScanBitmap(area, enScanDirection.Right);
            var rightEdgePixels = ScanBitmap(area, enScanDirection.Left);
            var upperEdgePixels = ScanBitmap(area, enScanDirection.Down);
            var lowerEdgePixels = ScanBitmap(area, enScanDirection.Up);
            return new EdgeDetection(leftEdgePixels, rightEdgePixels, upperEdgePixels, lowerEdgePixels);
        }

        private static List<Point> ScanBitmap(I2DArea area, enScanDirection direction)
        {
            var edgePixels = new List<Point>();

            // Initialize places previous one line outside the rectangle, so an area pixel lying on
            // the border is reported as an edge in the first step.
            var steps = Initialize(area, direction, out var previous, out var current);

            // steps equals the width or height along the sweep, so current visits every line of
            // the bounding rectangle exactly once.
            for (var i = 0; i < steps; i++)
            {
                var edgePixelsInRow = Evaluate(area, previous, current);
                edgePixels.AddRange(edgePixelsInRow);

                previous = current;
                // Step builds a new list rather than shifting points in place, so the list now
                // held in previous is not changed by the move.
                current = Step(current, direction);
            }

            return edgePixels;
        }

        private static int Initialize(I2DArea area, enScanDirection direction, out List<Point> previous, out List<Point> current)
        {
            previous = new List<Point>();
            current = new List<Point>();
            int steps;
            switch (direction)
            {
                case enScanDirection.Left:
                    for (var i = 0; i < area.Height; i++)
                    {
                        // For a leftward sweep the lines are columns with one point per row,
                        // starting at the rightmost column with previous one column beyond it.
                        previous.Add(new Point(area.Left + area.Width, area.Top + i));
                        current.Add(new Point(area.Left + area.Width - 1, area.Top + i));
                    }
                    steps = area.Width;
                    break;
                case enScanDirection.Right:
                    for (var i = 0; i < area.Height; i++)
                    {
                        previous.Add(new Point(area.Left - 1, area.Top + i));
                        current.Add(new Point(area.Left, area.Top + i));
                    }
                    steps = area.Width;
                    break;
                case enScanDirection.Up:
                    for (var i = 0; i < area.Width; i++)
                    {
                        previous.Add(new Point(area.Left + i, area.Top + area.Height));
                        current.Add(new Point(area.Left + i, area.Top + area.Height - 1));
                    }
                    steps = area.Height;
                    break;
                case enScanDirection.Down:
                    for (var i = 0; i < area.Width; i++)
                    {
                        previous.Add(new Point(area.Left + i, area.Top - 1));
                        current.Add(new Point(area.Left + i, area.Top));
                    }
                    steps = area.Height;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }

            return steps;
        }

        private static List<Point> Step(List<Point> current, enScanDirection direction)
        {
            var newPoints = new List<Point>();
            foreach (var p in current)
            {
                switch (direction)
                {
                    case enScanDirection.Left:
                        newPoints.Add(new Point(p.X - 1, p.Y));
                        break;
                    case enScanDirection.Right:
                        newPoints.Add(new Point(p.X + 1, p.Y));
                        break;
                    case enScanDirection.Up:
                        newPoints.Add(new Point(p.X, p.Y - 1));
                        break;
                    case enScanDirection.Down:
                        newPoints.Add(new Point(p.X, p.Y + 1));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
                }
            }
            return newPoints;
        }

        private static List<Point> Evaluate(I2DArea area, List<Point> previous, List<Point> current)
        {
            var edgePixelsInRow = new List<Point>();
            for (var index = 0; index < current.Count; index++)
            {
                // previous[index] is the neighbour of current[index] against the sweep direction,
                // because both lists are built from the same loop index and Step keeps their
                // order. Example: a row with area pixels at x = 2..4 in a width-6 rectangle gives
                // x = 2 when sweeping right and x = 4 when sweeping left, and a gap inside a row
                // adds further edges at its borders.
                if (area.IsInArea(current[index]) && !area.IsInArea(previous[index]))
                    edgePixelsInRow.Add(current[index]);
            }

            return edgePixelsInRow;
        }

        private static bool IsColored(Color color)
        {
            if (color.A == 0)
                return false;
            return !color.IsKnownColor || (color.ToKnownColor() != KnownColor.White && color.ToKnownColor() != KnownColor.Transparent);
        }

        private static bool IsUncoloredOrOutside(Bitmap bm, Point point)
        {
            if (point.X >= bm.Width || point.X < 0 || point.Y >= bm.Height || point.Y < 0)
                return true;
            return !IsColored(bm.GetPixel(point.X, point.Y));
        }

        private enum enScanDirection
        {
            Left,
            Right,
            Up,
            Down
        }

        /// <summary>
        /// Holds the four edge lists in the order the constructor receives them; each list is
        /// ordered by sweep step, then by row or column index within a step.
        /// </summary>
        public class EdgeDetection
        {
            public EdgeDetection(List<Point> leftEdgePixels, List<Point> rightEdgePixels, List<Point> topEdgePixels, List<Point> bottomEdgePixels)
            {
                LeftEdgePixels = leftEdgePixels;
                RightEdgePixels = rightEdgePixels;
                TopEdgePixels = topEdgePixels;
                BottomEdgePixels = bottomEdgePixels;
            }

            public List<Point> LeftEdgePixels { get; }

            public List<Point> RightEdgePixels { get; }

            public List<Point> TopEdgePixels { get; }

            public List<Point> BottomEdgePixels { get; }
        }
    }
}
