using System;
using System.Linq;
using System.Numerics;
using MathNet.Numerics;

namespace Branelor.DspFilterNet
{
    /// <summary>
    /// Analog prototype of Papoulis' optimum-L ("Legendre") low-pass: |H(jw)|^2 = 1 / (1 + L_n(w^2))
    /// with L_n built from Legendre polynomials so that the response is monotonic with the
    /// steepest possible slope at the cut-off (w = 1, -3 dB).
    /// </summary>
    internal static class LegendrePrototype
    {
        /// <summary>
        /// The <paramref name="order"/> poles in the left half plane.
        /// </summary>
        public static Complex[] Poles(int order)
        {
            // L_n(w) as a polynomial in w = omega^2 (coefficients in ascending powers).
            var l = OptimumL(order);

            // 1 + L_n(-s^2) = 0 gives the poles of H(s) H(-s).
            var d = new double[2 * order + 1];
            for (int j = 0; j < l.Length; j++)
                d[2 * j] = (j % 2 == 0 ? 1 : -1) * l[j];
            d[0] += 1;

            var roots = FindRoots.Polynomial(d).Where(r => r.Real < 0).ToList();
            // Exact conjugate pairs and real poles, as the section pairing expects.
            var poles = roots.Where(r => Math.Abs(r.Imaginary) <= 1e-9).Select(r => new Complex(r.Real, 0)).ToList();
            foreach (var r in roots.Where(r => r.Imaginary > 1e-9))
            {
                poles.Add(r);
                poles.Add(Complex.Conjugate(r));
            }
            if (poles.Count != order)
                throw new InvalidOperationException("Legendre prototype: pole search failed for order " + order + ".");
            return poles.ToArray();
        }

        /// <summary>
        /// L_n(w) = integral from -1 to 2w - 1 of [(x + 1) for even n] (sum a_i P_i(x))^2 dx.
        /// Odd n = 2k + 1: a_i = (2i + 1) / (sqrt(2) (k + 1)) for all i up to k. Even n = 2k + 2:
        /// a_i = (2i + 1) / sqrt((k + 1)(k + 2)) for the i up to k of the same parity as k.
        /// </summary>
        private static double[] OptimumL(int n)
        {
            if (n < 1)
                throw new ArgumentOutOfRangeException(nameof(n));

            bool odd = n % 2 == 1;
            int k = odd ? (n - 1) / 2 : (n - 2) / 2;
            double a0 = odd ? 1 / (Math.Sqrt(2) * (k + 1)) : 1 / Math.Sqrt((k + 1) * (k + 2));

            var sum = new double[k + 1];
            double[] previous = { 1 }, current = { 1 };
            for (int i = 0; i <= k; i++)
            {
                if (i == 1)
                {
                    previous = current;
                    current = new double[] { 0, 1 };
                }
                else if (i > 1)
                {
                    // i P_i = (2i - 1) x P_(i-1) - (i - 1) P_(i-2)
                    var next = Add(Scale(Multiply(new double[] { 0, 1 }, current), (2.0 * i - 1) / i), Scale(previous, -(i - 1.0) / i));
                    previous = current;
                    current = next;
                }
                if (odd || i % 2 == k % 2)
                    sum = Add(sum, Scale(current, (2 * i + 1) * a0));
            }

            var integrand = Multiply(sum, sum);
            if (!odd)
                integrand = Multiply(integrand, new double[] { 1, 1 });

            var antiderivative = new double[integrand.Length + 1];
            for (int i = 0; i < integrand.Length; i++)
                antiderivative[i + 1] = integrand[i] / (i + 1);

            // F(2w - 1) - F(-1) by Horner's scheme on polynomials in w.
            var result = new[] { antiderivative[antiderivative.Length - 1] };
            for (int i = antiderivative.Length - 2; i >= 0; i--)
                result = Add(Multiply(result, new double[] { -1, 2 }), new[] { antiderivative[i] });
            double atMinusOne = antiderivative.Select((c, i) => c * Math.Pow(-1, i)).Sum();
            result[0] -= atMinusOne;
            return result;
        }

        private static double[] Multiply(double[] a, double[] b)
        {
            var r = new double[a.Length + b.Length - 1];
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < b.Length; j++)
                    r[i + j] += a[i] * b[j];
            return r;
        }

        private static double[] Add(double[] a, double[] b)
        {
            var r = new double[Math.Max(a.Length, b.Length)];
            for (int i = 0; i < r.Length; i++)
                r[i] = (i < a.Length ? a[i] : 0) + (i < b.Length ? b[i] : 0);
            return r;
        }

        private static double[] Scale(double[] a, double factor)
        {
            return a.Select(v => v * factor).ToArray();
        }
    }
}
