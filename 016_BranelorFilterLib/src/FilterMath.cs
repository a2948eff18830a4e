using System;

namespace BranelorFilterLib
{
    /// <summary>
    /// Simple statistics of sample series used by the filters.
    /// </summary>
    public static class FilterMath
    {
        /// <summary>
        /// Gets the mean of the values (0 for none).
        /// </summary>
        public static double Mean(double[] x)
        {
            if (x.Length == 0)
            {
                return 0;
            }

            double sum = 0;
            for (int i = 0; i < x.Length; i++)
            {
                sum += x[i];
            }

            return sum / x.Length;
        }

        /// <summary>
        /// Gets the (population) standard deviation of the values around the given mean, e.g.
        /// {1, 3} with mean 2 gives 1 (0 for none).
        /// </summary>
        public static double Std(double[] x, double mean)
        {
            if (x.Length == 0)
            {
                return 0;
            }

            double sum = 0;
            for (int i = 0; i < x.Length; i++)
            {
                double d = x[i] - mean;
                sum += d * d;
            }

            return Math.Sqrt(sum / x.Length);
        }
    }
}
