using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace Branelor.MathTools.Analysis.PCA
{
    /// <summary>
    /// Incremental PCA without a covariance matrix: a d x d factor R with R'R equal to the scatter
    /// matrix about the running mean is updated by a QR decomposition of [R; centred rows; mean
    /// correction row] for each chunk of rows, and the components come from the SVD of R at
    /// <see cref="EndBatch"/> (the update of Ross et al. 2008, as in scikit-learn's
    /// IncrementalPCA, keeping all components).
    /// </summary>
    public class IncrementalPCAFromSVD : PrincipalComponentAnalysis, IIncrementalPCA
    {
        // Rows per QR update; bounds the work space independently of the batch length.
        private const int ChunkRows = 4096;

        private int dimension;
        private Matrix<double> factor;
        private Vector<double> mean;
        private long count;

        /// <inheritdoc/>
        public void BeginBatch(int dimension)
        {
            if (dimension < 1)
                throw new ArgumentOutOfRangeException(nameof(dimension));
            this.dimension = dimension;
            factor = null;
            mean = Vector<double>.Build.Dense(dimension);
            count = 0;
        }

        /// <inheritdoc/>
        public void ComputeNextBatch(Matrix<double> batch)
        {
            if (mean == null)
                throw new InvalidOperationException("BeginBatch must be called first.");
            if (batch.ColumnCount != dimension)
                throw new ArgumentException("The batch has the wrong number of columns.", nameof(batch));

            for (int start = 0; start < batch.RowCount; start += ChunkRows)
                Update(batch.SubMatrix(start, Math.Min(ChunkRows, batch.RowCount - start), 0, dimension));
        }

        /// <inheritdoc/>
        public void EndBatch()
        {
            if (count < 2)
                throw new InvalidOperationException("At least two rows are needed for a PCA.");

            var svd = factor.Svd(true);
            // Singular values come in descending order.
            Eigenvalues = svd.S.PointwiseMultiply(svd.S).Divide(count - 1);
            ComponentMatrix = svd.VT.Transpose();
            Mean = mean.Clone();
            Covariance = factor.TransposeThisAndMultiply(factor).Divide(count - 1);
        }

        private void Update(Matrix<double> chunk)
        {
            int m = chunk.RowCount;
            var chunkMean = chunk.ColumnSums().Divide(m);
            int previousRows = factor?.RowCount ?? 0;
            int extra = count > 0 ? 1 : 0;
            // Zero rows pad the stack to at least d rows; they do not change the scatter.
            int rows = Math.Max(dimension, previousRows + m + extra);
            var stack = Matrix<double>.Build.Dense(rows, dimension);

            if (factor != null)
                stack.SetSubMatrix(0, 0, factor);
            for (int c = 0; c < dimension; c++)
                for (int r = 0; r < m; r++)
                    stack.At(previousRows + r, c, chunk.At(r, c) - chunkMean[c]);
            if (count > 0)
            {
                double w = Math.Sqrt((double)count * m / (count + m));
                for (int c = 0; c < dimension; c++)
                    stack.At(previousRows + m, c, w * (mean[c] - chunkMean[c]));
            }

            factor = stack.QR(QRMethod.Thin).R;
            mean = mean.Multiply((double)count / (count + m)).Add(chunkMean.Multiply((double)m / (count + m)));
            count += m;
        }
    }
}
