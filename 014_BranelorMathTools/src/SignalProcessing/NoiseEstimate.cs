using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.SignalProcessing
{
    /// <summary>
    /// Robust noise estimates of a signal.
    /// </summary>
    public static class NoiseEstimate
    {
        /// <summary>
        /// Standard deviation of Gaussian noise estimated from the median absolute deviation:
        /// median(|x - median(x)|) / 0.6745, so spikes barely affect it. NaN for a missing or empty
        /// signal.
        /// </summary>
        public static double MedianAbsoluteDeviation(Vector<double> signal)
        {
            if (signal == null || signal.Count == 0)
                return double.NaN;

            var values = signal.ToArray();
            double median = MathNet.Numerics.Statistics.ArrayStatistics.MedianInplace(values);
            for (int i = 0; i < values.Length; i++)
                values[i] = Math.Abs(values[i] - median);
            return MathNet.Numerics.Statistics.ArrayStatistics.MedianInplace(values) / 0.6745;
        }
    }
}
