using System;
using System.Collections.Generic;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.DataTypes
{
    /// <summary>
    /// A connected region of threshold-crossing stixels (sensor × time): one activity event on the
    /// chip, found by the ROI detection.
    /// </summary>
    public class ConnectedComponent
    {
        private readonly List<Point3> stixels = new List<Point3>();
        private readonly HashSet<Point2> sensors = new HashSet<Point2>();
        private long sumX;
        private long sumY;
        private int minTime = int.MaxValue;
        private int maxTime = int.MinValue;

        /// <summary>
        /// True if the component touches the first frame of the time segment it was found in.
        /// </summary>
        public bool OnLeftFace { get; set; }

        /// <summary>
        /// True if the component touches the last frame of the time segment it was found in.
        /// </summary>
        public bool OnRightFace { get; set; }

        /// <summary>
        /// The sensor at the mean position of all stixels (rounded), so a sensor active for longer
        /// weighs more. Components with the same center seed the same ROI.
        /// </summary>
        public Point2 CenterOfMass
        {
            get
            {
                if (stixels.Count == 0)
                {
                    return new Point2(0, 0);
                }
                return new Point2((int)Math.Round((double)sumX / stixels.Count, MidpointRounding.AwayFromZero),
                                  (int)Math.Round((double)sumY / stixels.Count, MidpointRounding.AwayFromZero));
            }
        }

        /// <summary>
        /// Adds a stixel.
        /// </summary>
        /// <param name="stixel">The sensor (0-based column and row) and sample index.</param>
        public void AddStixel(Point3 stixel)
        {
            stixels.Add(stixel);
            sensors.Add(new Point2(stixel.X, stixel.Y));
            sumX += stixel.X;
            sumY += stixel.Y;
            minTime = Math.Min(minTime, stixel.T);
            maxTime = Math.Max(maxTime, stixel.T);
        }

        /// <summary>
        /// The distinct sensors the component covers.
        /// </summary>
        public ICollection<Point2> GetSensors()
        {
            return sensors;
        }

        /// <summary>
        /// Joins the components found in two neighbouring time segments. Both segments hold the
        /// boundary frame, so a left and a right component that share a stixel in it are one
        /// component; they are merged (transitively) without repeating the shared stixels.
        /// </summary>
        /// <param name="left">The components of the earlier segment.</param>
        /// <param name="right">The components of the later segment.</param>
        /// <param name="boundaryTime">The sample index of the frame both segments share.</param>
        /// <param name="nChanX">Number of sensor columns of the data.</param>
        /// <param name="nChanY">Number of sensor rows of the data.</param>
        /// <returns>The merged left components, then the right components not merged into any.</returns>
        public static List<ConnectedComponent> MergeComponents(List<ConnectedComponent> left, List<ConnectedComponent> right, int boundaryTime, int nChanX, int nChanY)
        {
            // Components are numbered left first, then right; parent links join them.
            var parent = new int[left.Count + right.Count];
            for (int i = 0; i < parent.Length; i++)
            {
                parent[i] = i;
            }

            // The boundary stixels of the left components, with the component holding each.
            var boundaryOwner = new Dictionary<Point2, int>(Math.Max(0, Math.Min(nChanX * nChanY, 1 << 16)));
            for (int i = 0; i < left.Count; i++)
            {
                if (left[i].maxTime < boundaryTime)
                {
                    continue;
                }
                foreach (var s in left[i].stixels)
                {
                    if (s.T == boundaryTime)
                    {
                        boundaryOwner[new Point2(s.X, s.Y)] = i;
                    }
                }
            }

            var mergedRight = new bool[right.Count];
            for (int j = 0; j < right.Count; j++)
            {
                if (right[j].minTime > boundaryTime)
                {
                    continue;
                }
                foreach (var s in right[j].stixels)
                {
                    if (s.T == boundaryTime && boundaryOwner.TryGetValue(new Point2(s.X, s.Y), out int owner))
                    {
                        Union(parent, owner, left.Count + j);
                        mergedRight[j] = true;
                    }
                }
            }

            // Each group is collected into its root; the root is a left component whenever the
            // group holds one, because Union keeps the smaller index as root.
            var result = new List<ConnectedComponent>();
            var groups = new Dictionary<int, ConnectedComponent>();
            for (int i = 0; i < parent.Length; i++)
            {
                int root = Find(parent, i);
                var component = i < left.Count ? left[i] : right[i - left.Count];
                if (root == i)
                {
                    var target = new ConnectedComponent();
                    groups[root] = target;
                    result.Add(target);
                }
                var group = groups[root];
                bool isRight = i >= left.Count;
                foreach (var s in component.stixels)
                {
                    // A shared stixel is already in the group through its left component.
                    if (isRight && mergedRight[i - left.Count] && s.T == boundaryTime && boundaryOwner.ContainsKey(new Point2(s.X, s.Y)))
                    {
                        continue;
                    }
                    group.AddStixel(s);
                }
                // The boundary is inside the merged segment now: only the outer faces remain.
                if (isRight)
                {
                    group.OnRightFace |= component.OnRightFace;
                }
                else
                {
                    group.OnLeftFace |= component.OnLeftFace;
                }
            }
            return result;
        }

        private static int Find(int[] parent, int i)
        {
            while (parent[i] != i)
            {
                parent[i] = parent[parent[i]];
                i = parent[i];
            }
            return i;
        }

        private static void Union(int[] parent, int a, int b)
        {
            int ra = Find(parent, a);
            int rb = Find(parent, b);
            if (ra == rb)
            {
                return;
            }
            if (ra < rb)
            {
                parent[rb] = ra;
            }
            else
            {
                parent[ra] = rb;
            }
        }
    }
}
