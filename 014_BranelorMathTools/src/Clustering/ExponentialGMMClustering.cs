using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// Clusters the magnitudes of values with a 1-D Gaussian mixture fitted by expectation
    /// maximisation. Mixtures of 1 to <see cref="MaxComponents"/> components are fitted (each from
    /// an evenly spread start and from random ones) and the one with the lowest BIC is kept; each
    /// value gets the label of its most likely component, labels ordered by the component means.
    /// </summary>
    public class ExponentialGMMClustering : I1DClustering
    {
        private const int Restarts = 3;
        private const int MaxIterations = 200;
        private const double LogLikelihoodTolerance = 1e-8;

        /// <summary>
        /// Largest number of components tried (default 4).
        /// </summary>
        public int MaxComponents { get; set; } = 4;

        /// <summary>
        /// True: the random starts use a fixed seed, so repeated runs give the same labels.
        /// </summary>
        public bool FixedSeed { get; set; }

        /// <inheritdoc/>
        public List<int> PerformClustering(List<double> values)
        {
            var x = values.Select(Math.Abs).ToArray();
            if (x.Length < 2)
                return Enumerable.Repeat(0, x.Length).ToList();

            var random = FixedSeed ? new Random(1) : new Random();
            Mixture best = null;
            for (int k = 1; k <= Math.Max(1, MaxComponents); k++)
            {
                // Each component needs a few values to be estimated at all.
                if (k > 1 && x.Length < 5 * k)
                    break;
                for (int restart = 0; restart < (k == 1 ? 1 : Restarts); restart++)
                {
                    var m = Fit(x, k, restart == 0 ? null : random);
                    if (best == null || m.Bic < best.Bic)
                        best = m;
                }
            }

            return Label(x, best);
        }

        private class Mixture
        {
            public double[] Weight;
            public double[] Mean;
            public double[] Variance;
            public double Bic;
        }

        /// <summary>
        /// Fits k components by EM, started from means at random values, or spread evenly from the
        /// smallest to the largest value without <paramref name="random"/> (so that a group of large
        /// values far from the rest gets a component of its own).
        /// </summary>
        private static Mixture Fit(double[] x, int k, Random random)
        {
            int n = x.Length;
            double mean = x.Average();
            double variance = x.Select(v => (v - mean) * (v - mean)).Sum() / n;
            double floor = Math.Max(variance * 1e-6, 1e-12);

            var m = new Mixture { Weight = new double[k], Mean = new double[k], Variance = new double[k] };
            for (int j = 0; j < k; j++)
            {
                m.Weight[j] = 1.0 / k;
                m.Mean[j] = k == 1 ? mean : random == null ? x.Min() + (x.Max() - x.Min()) * j / (k - 1) : x[random.Next(n)];
                m.Variance[j] = Math.Max(variance, floor);
            }

            var resp = new double[n, k];
            double previous = double.NegativeInfinity, logLikelihood = 0;
            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                logLikelihood = Expectation(x, m, resp);
                Maximisation(x, m, resp, floor);
                if (logLikelihood - previous < LogLikelihoodTolerance * Math.Abs(logLikelihood))
                    break;
                previous = logLikelihood;
            }

            int parameters = 3 * k - 1;
            m.Bic = -2 * logLikelihood + parameters * Math.Log(n);
            // A component that has shrunk onto fewer than 5 values (an outlier or two) fits them
            // with a vanishing variance; such a mixture is not taken.
            if (k > 1 && m.Weight.Any(w => w * n < 5))
                m.Bic = double.PositiveInfinity;
            return m;
        }

        private static double Expectation(double[] x, Mixture m, double[,] resp)
        {
            int k = m.Mean.Length;
            double logLikelihood = 0;
            var logp = new double[k];
            for (int i = 0; i < x.Length; i++)
            {
                double max = double.NegativeInfinity;
                for (int j = 0; j < k; j++)
                {
                    logp[j] = LogDensity(x[i], m, j);
                    max = Math.Max(max, logp[j]);
                }
                double sum = 0;
                for (int j = 0; j < k; j++)
                    sum += Math.Exp(logp[j] - max);
                for (int j = 0; j < k; j++)
                    resp[i, j] = Math.Exp(logp[j] - max) / sum;
                logLikelihood += max + Math.Log(sum);
            }
            return logLikelihood;
        }

        private static void Maximisation(double[] x, Mixture m, double[,] resp, double floor)
        {
            int n = x.Length;
            for (int j = 0; j < m.Mean.Length; j++)
            {
                double nj = 0, sum = 0;
                for (int i = 0; i < n; i++)
                {
                    nj += resp[i, j];
                    sum += resp[i, j] * x[i];
                }
                if (nj < 1e-10)
                {
                    // An empty component keeps its place but no longer takes part.
                    m.Weight[j] = 1e-300;
                    continue;
                }
                double mu = sum / nj, ss = 0;
                for (int i = 0; i < n; i++)
                    ss += resp[i, j] * (x[i] - mu) * (x[i] - mu);
                m.Weight[j] = nj / n;
                m.Mean[j] = mu;
                m.Variance[j] = Math.Max(ss / nj, floor);
            }
        }

        private static double LogDensity(double x, Mixture m, int j)
        {
            double d = x - m.Mean[j];
            return Math.Log(m.Weight[j]) - 0.5 * Math.Log(2 * Math.PI * m.Variance[j]) - d * d / (2 * m.Variance[j]);
        }

        private static List<int> Label(double[] x, Mixture m)
        {
            var component = new int[x.Length];
            for (int i = 0; i < x.Length; i++)
            {
                int best = 0;
                for (int j = 1; j < m.Mean.Length; j++)
                    if (LogDensity(x[i], m, j) > LogDensity(x[i], m, best))
                        best = j;
                component[i] = best;
            }

            // Labels 0..L-1 of the components that got values, ordered by their means.
            var used = component.Distinct().OrderBy(j => m.Mean[j]).ToList();
            return component.Select(j => used.IndexOf(j)).ToList();
        }
    }
}
