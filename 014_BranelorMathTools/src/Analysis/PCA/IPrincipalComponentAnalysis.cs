using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
    /// <summary>
    /// Whether <see cref="IPrincipalComponentAnalysis.Transform"/> subtracts the mean first.
    /// </summary>
    public enum enCenteringMethod
    {
        /// <summary>The data are projected as they are.</summary>
        None,
        /// <summary>The mean of the fitted data is subtracted before the projection.</summary>
        SubtractMean
    }

    /// <summary>
    /// A fitted principal component analysis.
    /// </summary>
    public interface IPrincipalComponentAnalysis
    {
        /// <summary>
        /// Variances along the components, in descending order (one per input dimension).
        /// </summary>
        Vector<double> Eigenvalues { get; }

        /// <summary>
        /// The components as columns [d, d], in the order of <see cref="Eigenvalues"/>.
        /// </summary>
        Matrix<double> ComponentMatrix { get; }

        /// <summary>
        /// Projects the rows of <paramref name="data"/> [N, d] onto the first
        /// <paramref name="numComponents"/> components, giving [N, numComponents].
        /// </summary>
        Matrix<double> Transform(Matrix<double> data, enCenteringMethod centering, int numComponents);
    }

    /// <summary>
    /// A principal component analysis fitted batch by batch.
    /// </summary>
    public interface IIncrementalPCA : IPrincipalComponentAnalysis
    {
        /// <summary>
        /// Starts a new fit for data of <paramref name="dimension"/> columns.
        /// </summary>
        void BeginBatch(int dimension);

        /// <summary>
        /// Adds the rows of <paramref name="batch"/> to the fit.
        /// </summary>
        void ComputeNextBatch(Matrix<double> batch);

        /// <summary>
        /// Finishes the fit; the components can be read afterwards.
        /// </summary>
        void EndBatch();
    }
}
