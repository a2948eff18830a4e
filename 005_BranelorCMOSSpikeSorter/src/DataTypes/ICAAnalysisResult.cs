using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.CMOS.SpikeSorter.DataTypes
{
    /// <summary>
    /// The sources an ICA separated from one ROI, with the details of the run and of the rejection
    /// of noisy sources.
    /// </summary>
    public class ICAAnalysisResult : SourceRepresentation
    {
        /// <summary>
        /// Mixing matrix: one row per source, one column per channel and embedding lag.
        /// </summary>
        public Matrix<double> MixingMatrix { get; set; }

        /// <summary>
        /// Iterations the ICA ran.
        /// </summary>
        public int NumIterations { get; set; }

        /// <summary>
        /// Whether the ICA converged.
        /// </summary>
        public bool HasConverged { get; set; }

        /// <summary>
        /// Per source: whether its sign was flipped to make its skewness negative.
        /// </summary>
        public List<bool> SkewnessCorrected { get; set; }

        /// <summary>
        /// The estimated number of neurons (the number of components the ICA looked for).
        /// </summary>
        public int EstimatedNumNeurons { get; set; }

        /// <summary>
        /// The fewest peaks a source needed to be kept.
        /// </summary>
        public int MinNumberPeaks { get; set; }

        /// <summary>
        /// Sources rejected because they had too few peaks.
        /// </summary>
        public int NumSourcesRejectedFromNumPeaks { get; set; }

        /// <summary>
        /// Sources rejected because their skewness was too small.
        /// </summary>
        public int NumSourcesRejectedFromSkewness { get; set; }
    }
}
