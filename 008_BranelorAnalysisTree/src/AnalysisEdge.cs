using System;
using System.Drawing;

namespace Branelor.AnalysisTree
{
    /// <summary>
    /// Anaylsis edge which defines the relationship between nodes
    /// </summary>
    public class AnalysisEdge
    {
        /// <summary>
        /// Bezier offset factor
        /// </summary>
        private const double bezierFactor = 0.5;

        /// <summary>
        /// Location of the origin node
        /// </summary>
        internal Point FromLocation
        {
            get
            {
                return StartNode.Location;
            }
        }

        /// <summary>
        /// Location of the origin node
        /// </summary>
        internal Point FromRelative
        {
            get
            {
                return StartNode.RelativePosition;
            }
        }

        /// <summary>
        /// Desitination node
        /// </summary>
        internal Point ToLocation
        {
            get
            {
                return EndNode.Location;
            }
        }

        /// <summary>
        /// Relative position of the destination node
        /// </summary>
        internal Point ToRelative
        {
            get
            {
                return EndNode.RelativePosition;
            }
        }

        /// <summary>
        /// Start node
        /// </summary>
        internal AnalysisNode StartNode { get; }

        /// <summary>
        /// End node
        /// </summary>
        internal AnalysisNode EndNode { get; }

        /// <summary>
        /// State of the edge
        /// </summary>
        public EdgeSettings.enState State { get; set; }

        /// <summary>
        /// Indicates, if the edge state should be fixed instead of updating according to the node acitivity
        /// </summary>
        public bool FixedState { get; set; }

        /// <summary>
        /// Constructure of the analysis edge class
        /// </summary>
        /// <param name="start">Start node</param>
        /// <param name="end">End node</param>
        public AnalysisEdge(AnalysisNode start, AnalysisNode end)
        {
            StartNode = start;
            EndNode = end;

            State = EdgeSettings.enState.Active;
            FixedState = false;
        }       

        /// <summary>
        /// Make a point array out of the bezier curve
        /// </summary>
        /// <returns>Array of 4 points, or 7 if the same node is used again</returns>
        internal Point[] MakeBezierPoints()
        {
            // Edges spanning one column get this single cubic segment. Wider spans append a second
            // segment, so DrawBeziers always receives 3n + 1 points: 4 or 7.
            Point[] pts = MakeBezierCurvePoints();

            // For a span of more than one column, the first curve covers only one column step. A
            // second segment then runs to the middle of the end node's left side, at
            // StartNode.Height / 2 below its top. Its control points sit at one and two thirds of
            // that line, so it draws straight.
            if (FromRelative.X < ToRelative.X - 1)
            {
                // Case when the connection loops back to the parent node

                // Offset for the consecutive point
                Point offset = ToLocation + new Size(0, StartNode.Height / 2);

                // Two points between the nodes
                Point mid1 = new Point((2 * pts[3].X + offset.X) / 3, (2 * pts[3].Y + offset.Y) / 3);
                Point mid2 = new Point((2 * offset.X + pts[3].X) / 3, (2 * offset.Y + pts[3].Y) / 3);

                return new[] { pts[0], pts[1], pts[2], pts[3], mid1, mid2, offset };
            }
            else
            {
                // Default case as bezier curve with 4 points
                return pts;
            }
        }

        /// <summary>
        /// Make a point array out of the bezier curve
        /// </summary>
        /// <returns>Array of 4 points</returns>
        private Point[] MakeBezierCurvePoints()
        {
            // 1st = start
            Point offset = FromLocation + new Size(StartNode.Width - 10, StartNode.Height / 2);
            // 4th = end
            int distance = GetPixelDistanceForXStep();
            // The curve ends one column step plus the node width right of the start node's left
            // side. Example: node width 80, step 100 gives start X = 70, end X = 180 and both
            // control points at X = 120. The first control point is at the start height and the
            // second at the end height, so the curve leaves and arrives horizontally.
            Point offset2 = offset + new Size(distance + 10, ToLocation.Y - FromLocation.Y);
            // 2nd = start + a point from start to assure tangent links
            Point offsetStart = offset + new Size((int)(distance * bezierFactor), 0);
            // 3rd = end - a point from end to assure tangent links
            Point offsetEnd = offset + new Size((int)(distance * bezierFactor), offset2.Y - offset.Y);

            return new[] { offset, offsetStart, offsetEnd, offset2 };
        }

        /// <summary>
        /// Computes the pixel distance for exactly one 
        /// </summary>
        /// <returns></returns>
        private int GetPixelDistanceForXStep()
        {
            // Pixels per column of relative position, by integer division: 300 px over 3 columns
            // gives 100. Both nodes must sit in different columns.
            return (ToLocation.X - FromLocation.X) / (ToRelative.X - FromRelative.X);
        }

        /// <summary>
        /// General equation for creating arrow points
        /// </summary>
        /// <param name="xoffset">Relative X offset</param>
        /// <param name="t">Linear offset [0,1]</param>
        /// <param name="edgeWidth">Edge width factor</param>
        /// <param name="animate">Indicates if the arrow points should be animated</param>
        /// <returns></returns>
        internal PointF[] MakeArrowPoints(int xoffset, float t, double edgeWidth, bool animate)
        {
            AnalysisNode startnode = StartNode;
            AnalysisNode endnode = EndNode;

            // The curved path is used only for the first column of a sloped edge. Further columns
            // (xoffset > 0) lie on the straight run at the end node's height.
            if (FromLocation.Y != ToLocation.Y && xoffset == 0)
            {
                // Bezier case
                Point[] bezierpts = MakeBezierCurvePoints();
                // The chevron is built pointing right around pt, then turned to the curve's
                // tangent at t.
                float angle = AngleToBezier(bezierpts, t);
                PointF pt = PositionOnBezier(bezierpts, t);

                // Two back points lie half a node height times edgeWidth above and below pt, and
                // the tip is 10 px ahead.
                return new[] {
                    Rotate(pt + new Size(0, -(int)(startnode.Height / 2.0 * edgeWidth)), pt, angle),
                    Rotate(pt + new Size(10, 0), pt, angle),
                    Rotate(pt + new Size(0, (int)(startnode.Height / 2.0 * edgeWidth)), pt, angle)
                };
            }
            else
            {
                // Only straight lines
                int incr = (int)(GetPixelDistanceForXStep() * (xoffset + t));

                // X moves right from the start node's right edge by (xoffset + t) column steps. Y
                // is the middle of the end node.
                Point arrowOffset = new Point(startnode.Location.X + startnode.Width + incr, endnode.Location.Y + endnode.Height / 2);

                if (!animate)
                {
                    // Arrows on non-animated edges are shifted right by a tenth of the node width;
                    // animated ones are not.
                    arrowOffset += new Size(startnode.Width / 10, 0);
                }

                return new[] {
                    (PointF)(arrowOffset + new Size(0, -(int)(startnode.Height / 2.0 * edgeWidth))),
                    (PointF)(arrowOffset + new Size(10, 0)),
                    (PointF)(arrowOffset + new Size(0, (int)(startnode.Height / 2.0 * edgeWidth))),
                };
            }
        }

        /// <summary>
        /// Computes the point on an cubic bezier curve (all four points must be provided in the array)
        /// </summary>
        /// <param name="pts">4 points for the bezier curve</param>
        /// <param name="t">Linear offset [0,1]</param>
        /// <returns></returns>
        private PointF PositionOnBezier(Point[] pts, float t)
        {
            // Cubic Bernstein form: t = 0 gives pts[0] and t = 1 gives pts[3].
            double x =
                (Math.Pow(1 - t, 3) * pts[0].X) +
                3 * (1 - t) * (1 - t) * t * pts[1].X +
                3 * (1 - t) * t * t * pts[2].X +
                Math.Pow(t, 3) * pts[3].X;

            double y =
                Math.Pow(1 - t, 3) * pts[0].Y +
                3 * (1 - t) * (1 - t) * t * pts[1].Y +
                3 * (1 - t) * t * t * pts[2].Y +
                Math.Pow(t, 3) * pts[3].Y;

            return new PointF((float)x, (float)y);
        }

        /// <summary>
        /// Angle of the bezier curve. (all four points must be provided in the array)
        /// </summary>
        /// <param name="pts">4 points for the bezier curve</param>
        /// <param name="t">Linear offset [0,1]</param>
        /// <returns></returns>
        private float AngleToBezier(Point[] pts, float t)
        {
            // Derivative of the same cubic. Only its direction is used, so it is not normalised.
            double tsqr = t * t;
            // f'x(t)
            double xdot =
                -3 * (1 - t) * (1 - t) * pts[0].X +
                (9 * tsqr - 12 * t + 3) * pts[1].X +
                (6 * t - 9 * tsqr) * pts[2].X +
                3 * tsqr * pts[3].X;
            // f'y(t)
            double ydot =
                -3 * (1 - t) * (1 - t) * pts[0].Y +
                (9 * tsqr - 12 * t + 3) * pts[1].Y +
                (6 * t - 9 * tsqr) * pts[2].Y +
                3 * tsqr * pts[3].Y;

            // xdot = cos(angle), ydot = sin(angle)
            return (float)Math.Atan2(ydot, xdot);
        }

        /// <summary>
        /// Rotates the point p around m by the given angle
        /// </summary>
        /// <param name="p">Point coordiantes</param>
        /// <param name="m">Center coordinates</param>
        /// <param name="angle">Angle in rad</param>
        /// <returns></returns>
        private PointF Rotate(PointF p, PointF m, float angle)
        {
            // Standard rotation matrix. It works in the same Y-down screen coordinates as the
            // Atan2 angle, so the chevron follows the curve's direction on screen.
            double[][] R = new[]
            {
                new[] {Math.Cos(angle), -Math.Sin(angle)},
                new[] {Math.Sin(angle), Math.Cos(angle)}
            };

            return new PointF
            {
                X = (float)((p.X - m.X) * R[0][0] + (p.Y - m.Y) * R[0][1]) + m.X,
                Y = (float)((p.X - m.X) * R[1][0] + (p.Y - m.Y) * R[1][1]) + m.Y,
            };
        }
    }
}
