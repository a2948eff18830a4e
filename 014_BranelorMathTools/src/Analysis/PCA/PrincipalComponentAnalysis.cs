using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
    /// <summary>
    /// Principal component analysis by eigendecomposition of a covariance matrix. It is also the
    /// base of the incremental variants, which supply mean and covariance (or the components)
    /// themselves.
    /// </summary>
    public class PrincipalComponentAnalysis : IPrincipalComponentAnalysis
    {
        /// <summary>
        /// Mean of the fitted data (subtracted by <see cref="enCenteringMethod.SubtractMean"/>).
        /// </summary>
        public Vector<double> Mean { get; protected set; }

        /// <summary>
        /// Covariance matrix the components are computed from.
        /// </summary>
        public Matrix<double> Covariance { get; protected set; }

        /// <inheritdoc/>
        public Vector<double> Eigenvalues { get; protected set; }

        /// <inheritdoc/>
        public Matrix<double> ComponentMatrix { get; protected set; }

        /// <summary>
        /// Creates an analysis of data with the given mean and covariance; call
        /// <see cref="Compute"/> before reading the components.
        /// </summary>
        public static PrincipalComponentAnalysis FromCovarianceMatrix(Vector<double> mean, Matrix<double> covariance)
        {
            if (covariance.RowCount != covariance.ColumnCount || mean.Count != covariance.RowCount)
                throw new ArgumentException("The covariance must be square and match the mean.");
            return new PrincipalComponentAnalysis { Mean = mean, Covariance = covariance };
        }

        /// <summary>
        /// Eigendecomposition of the covariance: eigenvalues in descending order, eigenvectors as
        /// the columns of <see cref="ComponentMatrix"/>.
        /// </summary>
        public void Compute()
        {
            var evd = Covariance.Evd(Symmetricity.Symmetric);
            int d = Covariance.RowCount;
            // MathNet gives the eigenvalues of a symmetric matrix in ascending order.
            var order = Enumerable.Range(0, d).OrderByDescending(i => evd.EigenValues[i].Real).ToArray();
            Eigenvalues = Vector<double>.Build.Dense(d, i => evd.EigenValues[order[i]].Real);
            ComponentMatrix = Matrix<double>.Build.Dense(d, d, (r, c) => evd.EigenVectors[r, order[c]]);
        }

        /// <inheritdoc/>
        public Matrix<double> Transform(Matrix<double> data, enCenteringMethod centering, int numComponents)
        {
            if (ComponentMatrix == null)
                throw new InvalidOperationException("The components have not been computed.");
            if (numComponents < 1 || numComponents > ComponentMatrix.ColumnCount)
                throw new ArgumentOutOfRangeException(nameof(numComponents));

            var components = ComponentMatrix.SubMatrix(0, ComponentMatrix.RowCount, 0, numComponents);
            var projected = data.Multiply(components);
            if (centering == enCenteringMethod.SubtractMean)
            {
                // (X - 1 m') V = X V - 1 (m' V)
                var shift = components.TransposeThisAndMultiply(Mean);
                for (int c = 0; c < numComponents; c++)
                    for (int r = 0; r < projected.RowCount; r++)
                        projected.At(r, c, projected.At(r, c) - shift[c]);
            }
            return projected;
        }
    }
}
