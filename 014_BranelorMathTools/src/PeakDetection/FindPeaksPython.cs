using System.Collections.Generic;
using Branelor.MathTools.Clustering;
using MathNet.Numerics.LinearAlgebra;

namespace Branelor.MathTools.PeakDetection
{
    /// <summary>
    /// Peak detection as scipy.signal.find_peaks with a height limit: local maxima (the middle of
    /// a flat top counts once, the first and last sample never) whose value reaches
    /// <see cref="MinPeakHeight"/>.
    /// </summary>
    public class FindPeaksPython
    {
        /// <summary>
        /// Sampling interval of the signal; a peak at sample i gets the time stamp i * Tick.
        /// </summary>
        public long Tick { get; set; } = 1;

        /// <summary>
        /// Smallest value a peak must reach.
        /// </summary>
        public double MinPeakHeight { get; set; } = double.NegativeInfinity;

        /// <summary>
        /// The peaks of <paramref name="signal"/> in time order.
        /// </summary>
        public IEnumerable<Peak> FindPeaks(Vector<double> signal)
        {
            var x = signal.AsArray() ?? signal.ToArray();
            var peaks = new List<Peak>();
            int last = x.Length - 1;
            int i = 1;
            while (i < last)
            {
                if (x[i - 1] < x[i])
                {
                    int ahead = i + 1;
                    while (ahead < last && x[ahead] == x[i])
                        ahead++;
                    if (x[ahead] < x[i])
                    {
                        int peak = (i + ahead - 1) / 2;
                        if (x[peak] >= MinPeakHeight)
                            peaks.Add(new Peak(peak * Tick, x[peak]));
                        i = ahead;
                        continue;
                    }
                }
                i++;
            }
            return peaks;
        }
    }
}
