/*
 * Turns connected components of sensor activity into spatial ROIs. Components are grouped by their
 * CenterOfMass into seeds, and seeds with too few components for the recording duration are
 * dropped. Each remaining seed becomes an ROI made of all its components' sensors plus the center
 * point. GenerateRoiRecompute then grows the ROIs one at a time, merging the most overlapping
 * neighbour while the result stays within MaxRoiSize. It also discards remaining ROIs that overlap
 * a finished ROI too strongly.
 */
#pragma warning disable CS0618
using System.Collections.Generic;
using System;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.Base;
using System.Linq;

namespace Branelor.CMOS.SpikeSorter.MatlabPorts
{
    public class RoiMerger
    {
        private readonly List<ConnectedComponent> components;
        private readonly long duration;
        /// <summary>
        /// The minimum component count for a seed is ceil(MinEventsPerSecondForSeed * duration *
        /// 1E-6). With the default 3 and a duration of 60,000,000, that is 180.
        /// </summary>
        public double MinEventsPerSecondForSeed { get; set; }
        public double RoiOverlapThreshold { get; set; }
        /// <summary>
        /// The default is 169 sensors, 13 by 13. It caps component size for seeds and ROI size
        /// during merging.
        /// </summary>
        public int MaxRoiSize { get; set; }
        /// <summary>
        /// A remaining ROI whose overlap with a finished ROI exceeds this value is discarded.
        /// </summary>
        public double OverlapRejectionThreshold { get; set; }
        public RoiMerger(List<ConnectedComponent> components, long duration)
        {
            this.components = components;
            this.duration = duration;

            MinEventsPerSecondForSeed = 3;
            RoiOverlapThreshold = 0.1;
            MaxRoiSize = 13 * 13;
            OverlapRejectionThreshold = 0.6;
        }

        /// <summary>
        /// Every center of mass gets a key, but only components with at most MaxRoiSize sensors are
        /// added, so a key can map to an empty list.
        /// </summary>
        public Dictionary<Point2, List<ConnectedComponent>> GetRoiSeeds()
        {
            Dictionary<Point2, List<ConnectedComponent>> unitsInCenterOfMass = new Dictionary<Point2, List<ConnectedComponent>>();
            foreach (var cc in components)
            {
                if (!unitsInCenterOfMass.ContainsKey(cc.CenterOfMass))
                {
                    unitsInCenterOfMass.Add(cc.CenterOfMass, new List<ConnectedComponent>());
                }
                if (cc.GetSensors().Count <= MaxRoiSize)
                {
                    unitsInCenterOfMass[cc.CenterOfMass].Add(cc);
                }
            }
            return unitsInCenterOfMass;
        }

        public void RemoveInactiveSeeds(Dictionary<Point2, List<ConnectedComponent>> seeds)
        {
            int minEvents = (int)Math.Ceiling(MinEventsPerSecondForSeed * duration * 1E-6);
            // The keys are copied first, because removing from a Dictionary while enumerating it
            // throws.
            foreach (var key in seeds.Keys.ToList())
            {
                if (seeds[key].Count < minEvents)
                {
                    seeds.Remove(key);
                }
            }
        }

        /// <summary>
        /// Seeds below the threshold are not turned into ROIs; their components are returned
        /// through unprocessedComponents instead. After RemoveInactiveSeeds, no seed is below the
        /// threshold.
        /// </summary>
        public LinkedList<SpatialRoi> GetInitialRois(Dictionary<Point2, List<ConnectedComponent>> seeds, out List<ConnectedComponent> unprocessedComponents)
        {
            unprocessedComponents = new List<ConnectedComponent>();
            LinkedList<SpatialRoi> rois = new LinkedList<SpatialRoi>();
            int minEvents = (int)Math.Ceiling(MinEventsPerSecondForSeed * duration * 1E-6);

            foreach (var entry in seeds)
            {
                if (entry.Value.Count >= minEvents)
                {
                    var roi = GetRoiFromConnectedComponents(entry.Value);
                    // The seed's center point is added to the ROI on top of the component sensors.
                    roi.Add(entry.Key);
                    rois.AddLast(roi);
                }
                else
                {
                    unprocessedComponents.AddRange(entry.Value);
                }
            }
            return rois;
        }

        private SpatialRoi GetRoiFromConnectedComponents(IEnumerable<ConnectedComponent> comps)
        {
            var spatialRoi = new SpatialRoi();
            foreach (var comp in comps)
            {
                foreach (var sensor in comp.GetSensors())
                {
                    spatialRoi.Add(sensor);
                }
            }
            return spatialRoi;
        }

        /// <summary>
        /// Consumes the input list. Each pass removes the first ROI and skips it if it already has
        /// MaxRoiSize sensors or more. Otherwise it merges neighbours into that ROI, stores the
        /// result, and prunes the list.
        /// </summary>
        public List<SpatialRoi> GenerateRoiRecompute(LinkedList<SpatialRoi> rois)
        {
            List<SpatialRoi> finalRois = new List<SpatialRoi>();
            while (rois.Count > 0)
            {
                var curRoi = rois.First.Value;
                rois.RemoveFirst();

                if (curRoi.SensorCount >= MaxRoiSize)
                {
                    continue;
                }

                while (true)
                {
                    double maxOverlap = 0;
                    LinkedListNode<SpatialRoi> maxOverlapGtNode = null;
                    var gtNode = rois.First;
                    while (gtNode != null)
                    {
                        var curOverlap = curRoi.GetOverlap(gtNode.Value);
                        // Another ROI with overlap exactly 1 and fewer sensors is dropped. The
                        // scan advances before the removal, so iteration continues from the next
                        // node.
                        if (curOverlap == 1 && gtNode.Value.SensorCount < curRoi.SensorCount)
                        {
                            gtNode = gtNode.Next;
                            if (gtNode?.Previous != null)
                            {
                                rois.Remove(gtNode.Previous);
                            }
                            continue;
                        }
                        if (curOverlap > maxOverlap)
                        {
                            maxOverlap = curOverlap;
                            maxOverlapGtNode = gtNode;
                        }
                        gtNode = gtNode.Next;
                    }
                    // Growth stops when the best overlap is below RoiOverlapThreshold, or NaN
                    // given the negated comparison, or when nothing overlapped.
                    if (!(maxOverlap >= RoiOverlapThreshold) || maxOverlapGtNode == null)
                    {
                        break;
                    }
                    var mergedRoi = SpatialRoi.Merge(curRoi, maxOverlapGtNode.Value);
                    // A merge that would exceed MaxRoiSize ends growth and leaves the candidate in
                    // the list.
                    if (mergedRoi.SensorCount > MaxRoiSize)
                    {
                        break;
                    }
                    curRoi = mergedRoi;
                    rois.Remove(maxOverlapGtNode);
                }
                finalRois.Add(curRoi);
                RemoveStronglyOverlappingRois(rois, curRoi);
            }
            return finalRois;
        }

        private void RemoveStronglyOverlappingRois(LinkedList<SpatialRoi> rois, SpatialRoi finalRoi)
        {
            {
                var gtNode = rois.First;
                while (gtNode != null)
                {
                    // Next is saved first, because LinkedList.Remove detaches the node and clears
                    // its Next.
                    var nextNode = gtNode.Next;
                    if (finalRoi.GetOverlap(gtNode.Value) > OverlapRejectionThreshold)
                    {
                        rois.Remove(gtNode);
                    }
                    gtNode = nextNode;
                }
            }
        }
    }
}
