using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.CMOS.SpikeSorter.DataTypes
{
    /// <summary>
    /// The sources separated from the data of one ROI and the matrix that computes them from the
    /// time-embedded data.
    /// </summary>
    public class SourceRepresentation
    {
        /// <summary>
        /// The number of sources (0 when there are none).
        /// </summary>
        public int ComponentCount
        {
            get { return SourceSignal?.Count ?? 0; }
        }

        /// <summary>
        /// Demixing matrix: one row per channel and embedding lag (all channels at lag 0 first, then
        /// lag 1, ...), one column per source.
        /// </summary>
        public Matrix<double> DemixingMatrix { get; set; }

        /// <summary>
        /// The source signals, one vector per source.
        /// </summary>
        public List<Vector<double>> SourceSignal { get; set; }
    }
}
