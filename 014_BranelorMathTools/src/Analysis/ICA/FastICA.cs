/*
 * Separates independent components from a matrix whose rows are samples and whose columns are
 * channels. Process keeps the data as one row block. Whitening computes the column means and a
 * whitening matrix K from the covariance's largest eigenvalues, and Whiten applies them. Separate
 * then updates the k-by-k matrix w until it converges, MaxIterations is reached or the token is
 * cancelled, and finally maps w back to the centred data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Analysis.ICA
{
    /// <summary>
    /// FastICA (Hyvärinen 1999) with symmetric decorrelation and the log-cosh contrast: the data
    /// are centred and whitened by PCA, then all unmixing vectors are updated together until the
    /// rotation changes by less than <see cref="Tolerance"/>.
    /// </summary>
    public class FastICA : IIcaAlgorithm
    {
        /// <summary>
        /// Upper limit of iterations (default 200).
        /// </summary>
        public int MaxIterations { get; set; } = 200;

        /// <summary>
        /// Convergence limit on max |1 - |w_new . w_old|| (default 1e-4).
        /// </summary>
        public double Tolerance { get; set; } = 1e-4;

        /// <inheritdoc/>
        public int NumIterations { get; protected set; }

        /// <inheritdoc/>
        public bool HasConverged { get; protected set; }

        /// <inheritdoc/>
        public IcaResult Process(Matrix<double> data, CancellationToken token, int numComponents, Matrix<double> init)
        {
            var blocks = new List<Matrix<double>> { data };
            var whitening = Whitening(blocks, numComponents, out var mean);
            var white = new List<Matrix<double>> { Whiten(data, mean, whitening) };
            return Separate(white, whitening, init, token);
        }

        /// <summary>
        /// Mean and whitening matrix K [d, k] of the row blocks: Xc K has unit covariance.
        /// </summary>
        protected static Matrix<double> Whitening(IReadOnlyList<Matrix<double>> blocks, int numComponents, out Vector<double> mean)
        {
            // Rows are samples and columns are channels, so at most d components can be kept.
            int d = blocks[0].ColumnCount;
            if (numComponents < 1 || numComponents > d)
                throw new ArgumentOutOfRangeException(nameof(numComponents));

            // The row counts are summed as long, so many large blocks do not overflow an int
            // total.
            long n = blocks.Sum(b => (long)b.RowCount);
            if (n < 2)
                throw new ArgumentException("At least two samples are needed.");

            mean = Vector<double>.Build.Dense(d);
            foreach (var b in blocks)
                mean.Add(b.ColumnSums(), mean);
            // The mean needs every block's column sums before any block can be centred, so a
            // second pass over the blocks builds the covariance.
            mean = mean.Divide(n);

            var cov = Matrix<double>.Build.Dense(d, d);
            foreach (var b in blocks)
            {
                var c = Whiten(b, mean, null);
                cov.Add(c.TransposeThisAndMultiply(c), cov);
            }
            // The sample covariance divides by n - 1, which is why at least two rows are required.
            cov = cov.Divide(n - 1);

            var evd = cov.Evd(Symmetricity.Symmetric);
            // These are the indices of the numComponents largest eigenvalues, largest first, so
            // component 0 follows the direction of greatest variance.
            var order = Enumerable.Range(0, d).OrderByDescending(i => evd.EigenValues[i].Real).Take(numComponents).ToArray();
            var k = Matrix<double>.Build.Dense(d, numComponents);
            for (int j = 0; j < numComponents; j++)
            {
                double lambda = evd.EigenValues[order[j]].Real;
                // Rejects eigenvalues at or below 1e-12 times the largest, or times 1 when the
                // largest is below 1. The negated test rejects NaN too. With a largest eigenvalue
                // of 4, the limit is 4e-12.
                if (!(lambda > 1e-12 * Math.Max(1, evd.EigenValues[order[0]].Real)))
                    throw new ArgumentException("The data have fewer independent directions than components requested.");
                // Dividing each eigenvector by sqrt(lambda) gives its whitened column unit
                // variance; for example, an eigenvalue of 4 halves its eigenvector.
                k.SetColumn(j, evd.EigenVectors.Column(order[j]).Divide(Math.Sqrt(lambda)));
            }
            return k;
        }

        /// <summary>
        /// (block - mean) K, or only the centred block when <paramref name="whitening"/> is null.
        /// </summary>
        protected static Matrix<double> Whiten(Matrix<double> block, Vector<double> mean, Matrix<double> whitening)
        {
            var centred = block.Clone();
            for (int c = 0; c < centred.ColumnCount; c++)
                for (int r = 0; r < centred.RowCount; r++)
                    centred.At(r, c, centred.At(r, c) - mean[c]);
            return whitening == null ? centred : centred.Multiply(whitening);
        }

        /// <summary>
        /// FastICA iteration on whitened row blocks, then the result in terms of the original
        /// (centred) data.
        /// </summary>
        protected IcaResult Separate(IReadOnlyList<Matrix<double>> white, Matrix<double> whitening, Matrix<double> init, CancellationToken token)
        {
            int k = whitening.ColumnCount;
            long n = white.Sum(b => (long)b.RowCount);

            // Each row of w is one unmixing vector in whitened space. Without init, w starts as
            // standard normal random numbers, so results can differ between runs.
            var w = init != null ? init.Clone() : Matrix<double>.Build.Random(k, k, new Normal());
            if (w.RowCount != k || w.ColumnCount != k)
                throw new ArgumentException("The initial matrix must be numComponents x numComponents.", nameof(init));
            w = Decorrelate(w);

            NumIterations = 0;
            HasConverged = false;
            while (NumIterations < MaxIterations)
            {
                // Cancellation is checked once per iteration and ends the run with
                // TaskCanceledException rather than a partial result.
                if (token.IsCancellationRequested)
                    throw new TaskCanceledException();

                // w_new = E{z g(w'z)} - E{g'(w'z)} w, with g = tanh.
                var gz = Matrix<double>.Build.Dense(k, k);
                var gPrime = Vector<double>.Build.Dense(k);
                foreach (var z in white)
                {
                    // g is samples by k, holding tanh of each sample's projections. g'z adds
                    // g_i(t) z(t) over the samples into row i.
                    var g = z.TransposeAndMultiply(w);
                    g.MapInplace(Math.Tanh);
                    gz.Add(g.TransposeThisAndMultiply(z), gz);
                    for (int c = 0; c < k; c++)
                    {
                        double s = 0;
                        for (int r = 0; r < g.RowCount; r++)
                            s += 1 - g.At(r, c) * g.At(r, c);
                        gPrime[c] += s;
                    }
                }
                // Both averages divide by the total n, so splitting the data into blocks does not
                // change the update.
                var wNew = gz.Divide(n).Subtract(Matrix<double>.Build.DiagonalOfDiagonalVector(gPrime.Divide(n)).Multiply(w));
                wNew = Decorrelate(wNew);

                // A row that only flipped sign gives |1 - |-1|| = 0, so a sign change counts as no
                // change.
                var change = wNew.TransposeAndMultiply(w).Diagonal().Select(x => Math.Abs(Math.Abs(x) - 1)).Max();
                w = wNew;
                NumIterations++;
                if (change < Tolerance)
                {
                    HasConverged = true;
                    break;
                }
            }

            // K w' is d by k; the centred data multiplied by it give the sources.
            var demixing = whitening.TransposeAndMultiply(w);
            var sources = Enumerable.Range(0, k).Select(i => Vector<double>.Build.Dense((int)n)).ToList();
            int offset = 0;
            foreach (var z in white)
            {
                var s = z.TransposeAndMultiply(w);
                for (int i = 0; i < k; i++)
                    sources[i].SetSubVector(offset, s.RowCount, s.Column(i));
                offset += s.RowCount;
            }

            // The mixing matrix is the pseudoinverse because demixing is not square when fewer
            // components than channels are kept.
            return new IcaResult
            {
                DemixingMatrix = demixing,
                MixingMatrix = demixing.PseudoInverse(),
                SourceSignal = sources
            };
        }

        /// <summary>
        /// Symmetric decorrelation (W W')^(-1/2) W.
        /// </summary>
        private static Matrix<double> Decorrelate(Matrix<double> w)
        {
            // Since W W' = E D E', the product E D^(-1/2) E' W equals (W W')^(-1/2) W and has
            // orthonormal rows.
            var evd = w.TransposeAndMultiply(w).Evd(Symmetricity.Symmetric);
            var e = evd.EigenVectors;
            // The clamp at 1e-300 keeps a singular W from causing a division by zero.
            var d = Vector<double>.Build.Dense(w.RowCount, i => 1 / Math.Sqrt(Math.Max(evd.EigenValues[i].Real, 1e-300)));
            return e.Multiply(Matrix<double>.Build.DiagonalOfDiagonalVector(d)).TransposeAndMultiply(e).Multiply(w);
        }
    }
}
