using System.Collections.Generic;
using System.Threading;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.ICA
{
    /// <summary>
    /// An independent component analysis.
    /// </summary>
    public interface IIcaAlgorithm
    {
        /// <summary>
        /// Separates the columns of <paramref name="data"/> [N, d] (one row per sample) into
        /// <paramref name="numComponents"/> independent sources.
        /// </summary>
        /// <param name="data">Mixed signals, one column per signal.</param>
        /// <param name="token">Cancels the iteration (TaskCanceledException).</param>
        /// <param name="numComponents">Number of sources (at most d).</param>
        /// <param name="init">Start of the rotation [numComponents, numComponents], or null for a
        /// random start.</param>
        IcaResult Process(Matrix<double> data, CancellationToken token, int numComponents, Matrix<double> init);

        /// <summary>
        /// Iterations used by the last <see cref="Process"/>.
        /// </summary>
        int NumIterations { get; }

        /// <summary>
        /// Whether the last <see cref="Process"/> reached the tolerance.
        /// </summary>
        bool HasConverged { get; }
    }

    /// <summary>
    /// Result of an ICA: with the centred data Xc [N, d], the sources are S = Xc W and
    /// Xc is approximately S A.
    /// </summary>
    public class IcaResult
    {
        /// <summary>
        /// W [d, numComponents]; column i gives source i.
        /// </summary>
        public Matrix<double> DemixingMatrix { get; set; }

        /// <summary>
        /// A [numComponents, d]; row i is the contribution of source i to the signals.
        /// </summary>
        public Matrix<double> MixingMatrix { get; set; }

        /// <summary>
        /// The sources (unit variance), one vector of N samples each.
        /// </summary>
        public List<Vector<double>> SourceSignal { get; set; }
    }
}
