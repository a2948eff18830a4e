using System;
using MathNet.Numerics.Interpolation;

namespace Branelor.MathTools
{
    /// <summary>
    /// Interpolation of regular 2-D fields, e.g. an electrode grid resampled to the pixel field of
    /// a map. The nested enums are reached by the callers as <c>Interpolate.en2DResample</c> or,
    /// through <c>using static Branelor.MathTools.Interpolate</c>, by their bare names.
    /// </summary>
    public static class Interpolate
    {
        /// <summary>
        /// Kernel used by <see cref="Resample2D"/>.
        /// </summary>
        public enum en2DResample
        {
            /// <summary>Value of the nearest grid point.</summary>
            Nearest,
            /// <summary>Bilinear interpolation.</summary>
            Linear,
            /// <summary>Separable natural cubic spline through the grid points.</summary>
            Cubic,
            /// <summary>Separable cubic convolution (Keys, a = -0.5).</summary>
            Bicubic
        }

        /// <summary>
        /// How missing values (of a channel or of a whole frame) are filled.
        /// </summary>
        public enum enMissingData
        {
            /// <summary>Missing values stay out of the map.</summary>
            Exclude,
            /// <summary>Missing values are interpolated linearly from their neighbours.</summary>
            LinearInterpolation
        }

        /// <summary>
        /// Resamples <paramref name="data"/> [rows, cols] to a field of <paramref name="rows"/> x
        /// <paramref name="cols"/> values. The corners of both fields coincide, so output row r
        /// lies at input row r * (R - 1) / (rows - 1); every kernel passes through the grid
        /// points, so the corner values are kept.
        /// </summary>
        /// <param name="mode">Interpolation kernel.</param>
        /// <param name="data">Input field, indexed [row, column].</param>
        /// <param name="rows">Number of output rows (at least 1).</param>
        /// <param name="cols">Number of output columns (at least 1).</param>
        /// <returns>The resampled field, indexed [row, column].</returns>
        public static double[,] Resample2D(en2DResample mode, double[,] data, int rows, int cols)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (rows < 1 || cols < 1 || data.GetLength(0) < 1 || data.GetLength(1) < 1)
                throw new ArgumentException("Input and output fields must not be empty.");

            int inRows = data.GetLength(0);
            int inCols = data.GetLength(1);
            var xs = Positions(inCols, cols);
            var ys = Positions(inRows, rows);

            // Separable: first along each input row, then along each output column.
            var tmp = new double[inRows, cols];
            var line = new double[inCols];
            for (int r = 0; r < inRows; r++)
            {
                for (int c = 0; c < inCols; c++)
                    line[c] = data[r, c];
                var res = Resample1D(mode, line, xs);
                for (int c = 0; c < cols; c++)
                    tmp[r, c] = res[c];
            }

            var result = new double[rows, cols];
            line = new double[inRows];
            for (int c = 0; c < cols; c++)
            {
                for (int r = 0; r < inRows; r++)
                    line[r] = tmp[r, c];
                var res = Resample1D(mode, line, ys);
                for (int r = 0; r < rows; r++)
                    result[r, c] = res[r];
            }

            return result;
        }

        private static double[] Positions(int inCount, int outCount)
        {
            var p = new double[outCount];
            for (int i = 0; i < outCount; i++)
                p[i] = outCount > 1 ? (double)i * (inCount - 1) / (outCount - 1) : 0;
            return p;
        }

        private static double[] Resample1D(en2DResample mode, double[] y, double[] positions)
        {
            var result = new double[positions.Length];
            int n = y.Length;
            if (n == 1)
            {
                for (int i = 0; i < result.Length; i++)
                    result[i] = y[0];
                return result;
            }

            IInterpolation spline = null;
            if (mode == en2DResample.Cubic && n >= 3)
            {
                var x = new double[n];
                for (int i = 0; i < n; i++)
                    x[i] = i;
                spline = CubicSpline.InterpolateNaturalSorted(x, y);
            }

            for (int i = 0; i < positions.Length; i++)
            {
                double t = positions[i];
                switch (mode)
                {
                    case en2DResample.Nearest:
                        result[i] = y[Clamp((int)Math.Round(t, MidpointRounding.AwayFromZero), n)];
                        break;
                    case en2DResample.Bicubic:
                        result[i] = CubicConvolution(y, t);
                        break;
                    case en2DResample.Cubic when spline != null:
                        result[i] = spline.Interpolate(t);
                        break;
                    default:
                        int k = Clamp((int)Math.Floor(t), n - 1);
                        double f = t - k;
                        result[i] = f == 0 ? y[k] : y[k] * (1 - f) + y[k + 1] * f;
                        break;
                }
            }

            return result;
        }

        private static double CubicConvolution(double[] y, double t)
        {
            int k = (int)Math.Floor(t);
            double f = t - k;
            if (f == 0)
                return y[Clamp(k, y.Length)];

            double sum = 0;
            for (int j = -1; j <= 2; j++)
                sum += y[Clamp(k + j, y.Length)] * Keys(f - j);
            return sum;
        }

        private static double Keys(double x)
        {
            const double a = -0.5;
            x = Math.Abs(x);
            if (x <= 1)
                return ((a + 2) * x - (a + 3)) * x * x + 1;
            if (x < 2)
                return ((a * x - 5 * a) * x + 8 * a) * x - 4 * a;
            return 0;
        }

        private static int Clamp(int i, int count)
        {
            return i < 0 ? 0 : (i >= count ? count - 1 : i);
        }
    }
}
