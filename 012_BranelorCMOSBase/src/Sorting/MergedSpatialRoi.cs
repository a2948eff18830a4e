using System;
using System.Collections.Generic;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// A ROI made of several ROIs (e.g. the ROIs of units that may be the same neuron); it remembers
    /// which ROIs it holds.
    /// </summary>
    [Serializable]
    public class MergedSpatialRoi : SpatialRoi
    {
        /// <summary>
        /// The merged ROIs by their ROI index (a ROI merged twice under one index counts once).
        /// </summary>
        public Dictionary<int, SpatialRoi> ContainedRois { get; } = new Dictionary<int, SpatialRoi>();

        /// <summary>
        /// Adds the sensors of a ROI and records it under its index.
        /// </summary>
        public void MergeWith(int roiIndex, SpatialRoi roi)
        {
            foreach (var sensor in roi.GetSensors())
            {
                Add(sensor);
            }
            ContainedRois[roiIndex] = roi;
        }
    }
}
