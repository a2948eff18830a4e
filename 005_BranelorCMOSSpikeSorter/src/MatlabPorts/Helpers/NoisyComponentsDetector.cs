using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using Branelor.MathTools.SignalProcessing;

namespace Branelor.CMOS.SpikeSorter.MatlabPorts.Helpers
{
    /// <summary>
    /// Finds the ICA sources that are noise rather than neurons: a neuron's source is skewed (its
    /// spikes point one way) and, if the peak criterion is on, crosses the threshold more often than
    /// Gaussian noise would: <see cref="MinPeaks"/> counts the samples of noise beyond the threshold
    /// plus the spikes wanted, so the samples beyond it are counted, not the local peaks (a smooth
    /// source has fewer peaks than crossing samples, which would reject slowly firing cells).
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
        /// The fewest samples beyond the threshold a source must have.
        /// </summary>
        public int MinPeaks { get; set; }

        /// <summary>
        /// The threshold in multiples of the noise (median absolute deviation estimate).
        /// </summary>
        public double PeakDetectionThreshold { get; set; }

        /// <summary>
        /// Checks each source. The sources are expected with their spikes pointing down (negative
        /// skewness), so the samples below minus the threshold are counted.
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

                if (EnableMinPeaksCriterion && CountSamplesBeyondThreshold(sources[i]) < MinPeaks)
                {
                    result.NumSourcesRejectedFromNumPeaks++;
                    continue;
                }

                result.SourcesToKeep[i] = true;
            }
            return result;
        }

        private int CountSamplesBeyondThreshold(Vector<double> source)
        {
            var threshold = -PeakDetectionThreshold * NoiseEstimate.MedianAbsoluteDeviation(source);
            return source.Count(x => x < threshold);
        }
    }
}
