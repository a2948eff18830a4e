using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.MathNetHelpers
{
    /// <summary>
    /// Extension methods on MathNet matrices, vectors and plain arrays.
    /// </summary>
    public static class MathNetExtensions
    {
        /// <summary>
        /// Mean of each column (one entry per column).
        /// </summary>
        public static Vector<double> ColumnMeans(this Matrix<double> data)
        {
            if (data.RowCount == 0)
                throw new ArgumentException("The matrix has no rows.", nameof(data));
            return data.ColumnSums().Divide(data.RowCount);
        }

        /// <summary>
        /// Covariance (normalised by N - 1) of the columns of <paramref name="data"/>, one row per
        /// observation. The matrix itself is the work space: the mean is subtracted in place for
        /// the product and added back afterwards, so no centred copy of a large data matrix is
        /// made and the caller gets its data back (up to rounding).
        /// </summary>
        /// <param name="data">Observations [N, d].</param>
        /// <param name="mean">Column means of <paramref name="data"/> (d entries).</param>
        /// <returns>The d x d covariance matrix.</returns>
        public static Matrix<double> CovarianceMatrixAlongColumnInPlace(this Matrix<double> data, Vector<double> mean)
        {
            if (mean.Count != data.ColumnCount)
                throw new ArgumentException("The mean must have one entry per column.", nameof(mean));
            if (data.RowCount < 2)
                throw new ArgumentException("At least two rows are needed.", nameof(data));

            AddToColumns(data, mean, -1);
            var cov = data.TransposeThisAndMultiply(data);
            AddToColumns(data, mean, 1);
            return cov.Divide(data.RowCount - 1);
        }

        /// <summary>
        /// Wraps the array in a dense vector (<paramref name="copy"/> false: the vector shares the
        /// array) or copies it into a new one.
        /// </summary>
        public static Vector<double> ToVector(this double[] array, bool copy = true)
        {
            return copy ? Vector<double>.Build.DenseOfArray(array) : Vector<double>.Build.Dense(array);
        }

        /// <summary>
        /// Largest absolute value of the array (0 for an empty array).
        /// </summary>
        public static double MaximumAbsolute(this double[] array)
        {
            double max = 0;
            foreach (var v in array)
                max = Math.Max(max, Math.Abs(v));
            return max;
        }

        private static void AddToColumns(Matrix<double> data, Vector<double> values, double factor)
        {
            for (int c = 0; c < data.ColumnCount; c++)
            {
                var v = factor * values[c];
                for (int r = 0; r < data.RowCount; r++)
                    data.At(r, c, data.At(r, c) + v);
            }
        }
    }
}
