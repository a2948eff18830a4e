using System;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.SignalProcessing
{
    /// <summary>
    /// Band-limited resampling by windowed-sinc interpolation.
    /// </summary>
    public static class Resampler
    {
        // Zero crossings of the sinc on each side of the interpolation point.
        private const int ZeroCrossings = 16;

        /// <summary>
        /// Resamples <paramref name="signal"/>, sampled every <paramref name="oldTick"/>, to one
        /// sampled every <paramref name="newTick"/> over the same duration (output sample i lies at
        /// time i * newTick). A Blackman-windowed sinc, cut off at the lower of the two Nyquist
        /// frequencies, interpolates; its weights are normalised to unit DC gain. When upsampling
        /// by an integer factor the original samples are kept. Samples beyond the ends repeat the
        /// first or last sample.
        /// </summary>
        public static Vector<double> Resample(Vector<double> signal, int oldTick, int newTick)
        {
            if (oldTick <= 0 || newTick <= 0)
                throw new ArgumentOutOfRangeException(oldTick <= 0 ? nameof(oldTick) : nameof(newTick));
            if (oldTick == newTick)
                return signal.Clone();

            var x = signal.ToArray();
            int n = x.Length;
            int count = (int)((long)n * oldTick / newTick);
            var y = new double[count];
            if (n == 0)
                return Vector<double>.Build.Dense(y);

            // Cut-off relative to the input Nyquist frequency (< 1 when decimating).
            double cutoff = Math.Min(1.0, (double)oldTick / newTick);
            int half = (int)Math.Ceiling(ZeroCrossings / cutoff);
            int gcd = Gcd(oldTick, newTick);
            int phases = oldTick / gcd;

            // Weights for each fractional position (phase) of an output sample between inputs.
            var kernel = new double[phases][];
            for (int p = 0; p < phases; p++)
            {
                double frac = (double)p * gcd / oldTick;
                var w = new double[2 * half];
                double sum = 0;
                for (int j = 0; j < 2 * half; j++)
                {
                    double tau = frac - (j - half + 1);
                    w[j] = Weight(tau, cutoff, half);
                    sum += w[j];
                }
                for (int j = 0; j < w.Length; j++)
                    w[j] /= sum;
                kernel[p] = w;
            }

            for (int i = 0; i < count; i++)
            {
                long position = (long)i * newTick;
                long k0 = position / oldTick;
                var w = kernel[(int)(position % oldTick) / gcd];
                double acc = 0;
                for (int j = 0; j < w.Length; j++)
                {
                    long k = k0 + j - half + 1;
                    acc += w[j] * x[k < 0 ? 0 : (k >= n ? n - 1 : k)];
                }
                y[i] = acc;
            }

            return Vector<double>.Build.Dense(y);
        }

        private static double Weight(double tau, double cutoff, int half)
        {
            double u = tau / half;
            if (Math.Abs(u) >= 1)
                return 0;
            double window = 0.42 + 0.5 * Math.Cos(Math.PI * u) + 0.08 * Math.Cos(2 * Math.PI * u);
            double arg = Math.PI * cutoff * tau;
            double sinc = Math.Abs(arg) < 1e-12 ? 1 : Math.Sin(arg) / arg;
            return cutoff * sinc * window;
        }

        private static int Gcd(int a, int b)
        {
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }
            return a;
        }
    }
}
