/*
 * Checks the signal filters, FastICA, the batch and incremental PCA, and the 2D resampling against
 * signals with known answers. Sine builds test tones at the sampling rate Fs. Gain turns a
 * filtered tone into an amplitude ratio against its unit-amplitude input. Each check compares
 * results either to a value derived from how the data was built or to another route to the same
 * result.
 */
using System;
using System.Linq;
using System.Threading;
using Branelor.DspFilterNet;
using Branelor.MathTools;
using Branelor.MathTools.Analysis.ICA;
using Branelor.MathTools.Analysis.PCA;
using Branelor.MathTools.MathNetHelpers;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class MathToolsTests
    {
        /// <summary>
        /// Sampling rate in Hz; every tone and filter in the file uses it.
        /// </summary>
        private const double Fs = 20000;

        private static double[] Sine(double frequency, int n)
        {
            // Sample i lies at time i / Fs, so 20000 samples span one second.
            return Enumerable.Range(0, n).Select(i => Math.Sin(2 * Math.PI * frequency * i / Fs)).ToArray();
        }

        // RMS of the second half relative to a unit sine, after the filter has settled.
        private static double Gain(double[] y)
        {
            // A unit sine's mean square is 0.5, so the ratio's square root is the amplitude gain:
            // an output of amplitude 0.5 has mean square 0.125 and gives 0.5.
            return Math.Sqrt(y.Skip(y.Length / 2).Average(v => v * v) / 0.5);
        }

        [Theory]
        [InlineData(FamilyType.Butterworth)]
        [InlineData(FamilyType.ChebyshevI)]
        [InlineData(FamilyType.Chebyshev2)]
        [InlineData(FamilyType.Elliptic)]
        [InlineData(FamilyType.Bessel)]
        [InlineData(FamilyType.Legendre)]
        public void BandPassPassesTheBandDampsOutsideAndIsChunkInvariant(FamilyType family)
        {
            // The Band-Pass item's defaults: 500-6000 Hz, order 2.
            var p = new ParamsNet { SampleRate = Fs, Frequency = 3250, BandwidthHz = 5500, Order = 2 };

            // 2000 Hz lies inside the band 3250 ± 2750 Hz, that is 500 to 6000 Hz.
            var inside = Sine(2000, 20000);
            // A copy is filtered in place, so the original stays available for the chunked run.
            var whole = (double[])inside.Clone();
            new FilterNet(family, FilterType.BandPass, p).Process(whole);
            // Allows for passband ripple of some families around unity gain.
            Assert.InRange(Gain(whole), 0.85, 1.05);

            var outside = Sine(50, 20000);
            new FilterNet(family, FilterType.BandPass, p).Process(outside);
            // 50 Hz is well below the band and must come out at under a tenth of its amplitude.
            Assert.True(Gain(outside) < 0.1);

            var chunked = new FilterNet(family, FilterType.BandPass, p);
            var first = inside.Take(7777).ToArray();
            var second = inside.Skip(7777).ToArray();
            // One filter object takes both pieces, so its state must carry over at the uneven
            // split of 7777 samples.
            chunked.Process(first);
            chunked.Process(second);
            // Exact equality: the split output must be bit-identical to the single run.
            Assert.Equal(whole, first.Concat(second).ToArray());
        }

        [Fact]
        public void NotchRemovesItsFrequencyOnly()
        {
            var p = new ParamsNet { SampleRate = Fs, Frequency = 50 };
            // 40000 samples give two seconds for the notch to settle before the measured half.
            var hum = Sine(50, 40000);
            new FilterNet(FamilyType.Notch, FilterType.Notch, p).Process(hum);
            Assert.True(Gain(hum) < 0.01);

            var other = Sine(500, 40000);
            new FilterNet(FamilyType.Notch, FilterType.Notch, p).Process(other);
            Assert.True(Gain(other) > 0.99);
        }

        [Fact]
        public void FastIcaSeparatesTwoMixedSources()
        {
            int n = 20000;
            // Two non-Gaussian sources: a square wave from the sign of a slow sine, and a sawtooth
            // from -0.5 to 0.5.
            var sources = Matrix<double>.Build.Dense(n, 2, (r, c) => c == 0 ? Math.Sign(Math.Sin(r * 0.013)) : (r * 0.0071) % 1.0 - 0.5);
            var mixing = Matrix<double>.Build.DenseOfArray(new double[,] { { 1, 0.6 }, { 0.4, 1 } });
            var ica = new FastICA { MaxIterations = 1000, Tolerance = 1e-6 };
            // A fixed starting matrix keeps the run repeatable.
            var init = Matrix<double>.Build.Dense(2, 2, (r, c) => 0.1 + (r == c ? 1 : 0));

            // Each row of the data is a mix of both sources through the mixing matrix.
            var result = ica.Process(sources * mixing, CancellationToken.None, 2, init);

            Assert.True(ica.HasConverged);
            // Each estimate matches exactly one true source, up to order and sign.
            var corr = Matrix<double>.Build.Dense(2, 2, (i, j) => Math.Abs(MathNet.Numerics.Statistics.Correlation.Pearson(result.SourceSignal[i], sources.Column(j))));
            // One pairing of estimates with sources must have both absolute correlations high,
            // with a product above 0.99 squared.
            Assert.True(Math.Max(corr[0, 0] * corr[1, 1], corr[0, 1] * corr[1, 0]) > 0.99 * 0.99);
            // The crossed pairing must be near zero, so neither estimate matches both sources.
            Assert.True(Math.Min(corr[0, 0] * corr[1, 1], corr[0, 1] * corr[1, 0]) < 0.01);
        }

        [Fact]
        public void PcaReturnsComponentsInOrderOfVariance()
        {
            // Standard deviations 1, 3 and 0.5 along the axes, rotated by 45 degrees in x-y.
            var normal = new Normal(0, 1, new Random(1));
            var data = Matrix<double>.Build.Dense(9000, 3);
            for (int r = 0; r < data.RowCount; r++)
            {
                // x = u + v and y = -u + v, so the variance along (1, 1)/√2 is 2 · 9 = 18 and
                // along (1, -1)/√2 it is 2 · 1 = 2; z adds 0.5² = 0.25.
                double u = normal.Sample(), v = 3 * normal.Sample();
                data[r, 0] = 100 + u + v;
                data[r, 1] = -20 - u + v;
                data[r, 2] = 5 + 0.5 * normal.Sample();
            }

            // The offsets 100, -20 and 5 are removed by the column means before the covariance.
            var mean = data.ColumnMeans();
            var pca = PrincipalComponentAnalysis.FromCovarianceMatrix(mean, data.CovarianceMatrixAlongColumnInPlace(mean));
            pca.Compute();
            IIncrementalPCA evd = new IncrementalPCAFromCovarianceEVD(), svd = new IncrementalPCAFromSVD();
            foreach (var incremental in new[] { evd, svd })
            {
                incremental.BeginBatch(3);
                // Batches of 4000, 4000 and a final 1000 rows; Math.Min trims the last one.
                for (int start = 0; start < data.RowCount; start += 4000)
                    incremental.ComputeNextBatch(data.SubMatrix(start, Math.Min(4000, data.RowCount - start), 0, 3));
                incremental.EndBatch();
            }

            foreach (var analysis in new IPrincipalComponentAnalysis[] { pca, evd, svd })
            {
                var e = analysis.Eigenvalues;
                Assert.True(e[0] > e[1] && e[1] > e[2]);
                // The expected eigenvalues 18 and 0.25 are given tolerances for sampling noise.
                Assert.InRange(e[0], 17, 19);
                Assert.InRange(e[2], 0.22, 0.28);
                var first = analysis.ComponentMatrix.Column(0);
                // The first component must be ±(1, 1)/√2; the absolute value allows for either
                // sign.
                Assert.InRange(Math.Abs(first[0] + first[1]) / Math.Sqrt(2), 0.99, 1.01);
            }
        }

        [Fact]
        public void Resample2DKeepsTheCorners()
        {
            // The four corners are all different, so a swapped or flipped corner would show.
            var field = new double[,] { { 1, 2, 3 }, { 4, 9, 6 }, { 7, 8, -5 } };
            foreach (Interpolate.en2DResample mode in Enum.GetValues(typeof(Interpolate.en2DResample)))
            {
                // 17 x 11 output; its corners at [0,0], [0,10], [16,0] and [16,10] must equal the
                // input corners.
                var result = Interpolate.Resample2D(mode, field, 17, 11);
                Assert.Equal(new[] { 1.0, 3, 7, -5 }, new[] { result[0, 0], result[0, 10], result[16, 0], result[16, 10] });
            }
        }
    }
}
