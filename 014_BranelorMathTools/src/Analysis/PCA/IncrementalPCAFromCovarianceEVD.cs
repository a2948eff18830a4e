using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.PCA
{
    /// <summary>
    /// Incremental PCA that sums the rows and their outer products batch by batch and
    /// eigendecomposes the resulting covariance at <see cref="EndBatch"/>. The sums are taken about
    /// the mean of the first batch, which keeps the cancellation small for data with an offset.
    /// The batches are used as work space and restored (up to rounding).
    /// </summary>
    public class IncrementalPCAFromCovarianceEVD : PrincipalComponentAnalysis, IIncrementalPCA
    {
        private Vector<double> shift;
        private Vector<double> sum;
        private Matrix<double> sumOfProducts;
        private long count;

        /// <inheritdoc/>
        public void BeginBatch(int dimension)
        {
            if (dimension < 1)
                throw new ArgumentOutOfRangeException(nameof(dimension));
            shift = null;
            sum = Vector<double>.Build.Dense(dimension);
            sumOfProducts = Matrix<double>.Build.Dense(dimension, dimension);
            count = 0;
        }

        /// <inheritdoc/>
        public void ComputeNextBatch(Matrix<double> batch)
        {
            if (sum == null)
                throw new InvalidOperationException("BeginBatch must be called first.");
            if (batch.ColumnCount != sum.Count)
                throw new ArgumentException("The batch has the wrong number of columns.", nameof(batch));
            if (batch.RowCount == 0)
                return;

            if (shift == null)
                shift = batch.ColumnSums().Divide(batch.RowCount);

            // The batch is shifted in place for the sums and restored afterwards, so no copy of a
            // large batch is made.
            Shift(batch, -1);
            sum.Add(batch.ColumnSums(), sum);
            sumOfProducts.Add(batch.TransposeThisAndMultiply(batch), sumOfProducts);
            Shift(batch, 1);
            count += batch.RowCount;
        }

        private void Shift(Matrix<double> batch, double sign)
        {
            for (int c = 0; c < batch.ColumnCount; c++)
            {
                double v = sign * shift[c];
                for (int r = 0; r < batch.RowCount; r++)
                    batch.At(r, c, batch.At(r, c) + v);
            }
        }

        /// <inheritdoc/>
        public void EndBatch()
        {
            if (count < 2)
                throw new InvalidOperationException("At least two rows are needed for a PCA.");

            var meanShifted = sum.Divide(count);
            Mean = meanShifted.Add(shift);
            Covariance = sumOfProducts.Subtract(meanShifted.OuterProduct(meanShifted).Multiply(count)).Divide(count - 1);
            Compute();
        }
    }
}
