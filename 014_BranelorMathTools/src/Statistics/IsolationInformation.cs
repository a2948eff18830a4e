using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.Statistics
{
    /// <summary>
    /// Isolation information of a cluster (Neymotin et al. 2011): the Kullback-Leibler divergence
    /// of the cluster's distribution from that of other values, in bits, estimated from nearest
    /// neighbour distances (Wang, Kulkarni and Verdú 2009).
    /// </summary>
    public static class IsolationInformation
    {
        /// <summary>
        /// D(cluster || other) in bits for 1-D values: (1/n) sum log2(nu_i / rho_i) +
        /// log2(m / (n - 1)), with rho_i the distance of value i to its nearest neighbour in the
        /// cluster and nu_i the distance to the nearest value of <paramref name="other"/>. NaN
        /// when the cluster has fewer than two values or <paramref name="other"/> is empty.
        /// </summary>
        public static double Compute(Vector<double> cluster, Vector<double> other)
        {
            int n = cluster.Count, m = other.Count;
            if (n < 2 || m < 1)
                return double.NaN;

            var c = cluster.OrderBy(v => v).ToArray();
            var o = other.OrderBy(v => v).ToArray();
            double scale = Math.Max(c.Max(Math.Abs), o.Max(Math.Abs));
            // Equal values would give a zero distance; the floor keeps the logarithm finite.
            double floor = Math.Max(scale, 1) * 1e-9;

            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double rho = double.PositiveInfinity;
                if (i > 0) rho = c[i] - c[i - 1];
                if (i < n - 1) rho = Math.Min(rho, c[i + 1] - c[i]);
                double nu = NearestDistance(o, c[i]);
                sum += Math.Log(Math.Max(nu, floor) / Math.Max(rho, floor), 2);
            }
            return sum / n + Math.Log((double)m / (n - 1), 2);
        }

        private static double NearestDistance(double[] sorted, double value)
        {
            int index = Array.BinarySearch(sorted, value);
            if (index >= 0)
                return 0;
            index = ~index;
            double d = double.PositiveInfinity;
            if (index < sorted.Length) d = sorted[index] - value;
            if (index > 0) d = Math.Min(d, value - sorted[index - 1]);
            return d;
        }
    }
}
