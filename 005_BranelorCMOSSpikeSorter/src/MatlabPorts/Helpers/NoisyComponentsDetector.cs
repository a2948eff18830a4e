using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Branelor.MathTools.PeakDetection;
using Branelor.MathTools.SignalProcessing;

namespace Branelor.CMOS.SpikeSorter.MatlabPorts.Helpers
{
    /// <summary>
    /// Finds the ICA sources that are noise rather than neurons: a neuron's source is skewed (its
    /// spikes point one way) and, if the peak criterion is on, has enough spike-like peaks.
    /// </summary>
    public class NoisyComponentsDetector
    {
        /// <summary>
        /// The outcome of <see cref="Detect"/>.
        /// </summary>
        public class NoiseCheckResult
        {
            /// <summary>
            /// The fewest peaks a source needed.
            /// </summary>
            public int MinNumberPeaks { get; set; }

            /// <summary>
            /// Sources skewed enough but with too few peaks.
            /// </summary>
            public int NumSourcesRejectedFromNumPeaks { get; set; }

            /// <summary>
            /// Sources not skewed enough.
            /// </summary>
            public int NumSourcesRejectedFromSkewness { get; set; }

            /// <summary>
            /// Per source: true if it is kept.
            /// </summary>
            public bool[] SourcesToKeep { get; set; }
        }

        /// <summary>
        /// Sample interval of the sources (µs).
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// If true, a source also needs <see cref="MinPeaks"/> peaks.
        /// </summary>
        public bool EnableMinPeaksCriterion { get; set; }

        /// <summary>
        /// The smallest absolute skewness a source must have.
        /// </summary>
        public double MinAbsoluteSkewness { get; set; }

        /// <summary>
        /// The fewest peaks a source must have.
        /// </summary>
        public int MinPeaks { get; set; }

        /// <summary>
        /// A peak must exceed this many times the noise (median absolute deviation estimate).
        /// </summary>
        public double PeakDetectionThreshold { get; set; }

        /// <summary>
        /// Checks each source. The sources are expected with their spikes pointing down (negative
        /// skewness), so the peaks are counted in the negated signal.
        /// </summary>
        /// <param name="sources">The source signals.</param>
        /// <param name="absSkewness">The absolute skewness of each source.</param>
        public NoiseCheckResult Detect(List<Vector<double>> sources, Vector<double> absSkewness)
        {
            var result = new NoiseCheckResult
            {
                MinNumberPeaks = EnableMinPeaksCriterion ? MinPeaks : 0,
                SourcesToKeep = new bool[sources.Count]
            };

            for (int i = 0; i < sources.Count; i++)
            {
                // NaN (a constant source) fails this comparison and is rejected.
                if (!(absSkewness[i] >= MinAbsoluteSkewness))
                {
                    result.NumSourcesRejectedFromSkewness++;
                    continue;
                }

                if (EnableMinPeaksCriterion && CountPeaks(sources[i]) < MinPeaks)
                {
                    result.NumSourcesRejectedFromNumPeaks++;
                    continue;
                }

                result.SourcesToKeep[i] = true;
            }
            return result;
        }

        private int CountPeaks(Vector<double> source)
        {
            var noise = NoiseEstimate.MedianAbsoluteDeviation(source);
            var finder = new FindPeaksPython
            {
                Tick = Tick > 0 ? Tick : 1,
                MinPeakHeight = PeakDetectionThreshold * noise
            };
            return finder.FindPeaks(source.Negate()).Count();
        }
    }
}
