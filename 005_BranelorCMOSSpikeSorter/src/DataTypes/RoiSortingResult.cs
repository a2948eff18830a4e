using System;
using System.Collections.Generic;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.DataTypes
{
    /// <summary>
    /// The units found in one ROI. Serializable, because remote clients send it back to the host.
    /// </summary>
    [Serializable]
    public class RoiSortingResult
    {
        /// <summary>
        /// An empty result (a ROI without units).
        /// </summary>
        public RoiSortingResult()
        {
            Units = new List<NeuronUnit>();
        }

        /// <summary>
        /// A result holding the given units.
        /// </summary>
        /// <param name="units">The units found in the ROI.</param>
        public RoiSortingResult(List<NeuronUnit> units)
        {
            Units = units ?? new List<NeuronUnit>();
        }

        /// <summary>
        /// The units found in the ROI.
        /// </summary>
        public List<NeuronUnit> Units { get; set; }
    }
}
