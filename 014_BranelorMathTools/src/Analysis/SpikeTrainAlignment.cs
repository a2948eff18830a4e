using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.MathTools.Analysis
{
    /// <summary>
    /// Matches the spikes of two trains: the second train is shifted against the first by
    /// multiples of the tick up to a maximum shift, and at each shift spikes closer than the
    /// jitter are paired one to one; the shift with the most pairs wins.
    /// </summary>
    public class SpikeTrainAlignment
    {
        private readonly long tick;
        private readonly long maxShift;
        private readonly long jitter;

        /// <summary>
        /// Creates the alignment; all times in the same unit (e.g. µs).
        /// </summary>
        /// <param name="tick">Step of the shifts tried (sampling interval).</param>
        /// <param name="maxShift">Largest shift tried in either direction.</param>
        /// <param name="jitter">Largest time difference of a matched pair.</param>
        public SpikeTrainAlignment(long tick, long maxShift, long jitter)
        {
            if (tick <= 0)
                throw new ArgumentOutOfRangeException(nameof(tick));
            this.tick = tick;
            this.maxShift = Math.Abs(maxShift);
            this.jitter = Math.Abs(jitter);
        }

        /// <summary>
        /// Aligns the spike times <paramref name="first"/> and <paramref name="second"/> (the lists
        /// are not changed).
        /// </summary>
        public SpikeTrainAlignmentResult Compute(List<long> first, List<long> second)
        {
            var a = first.OrderBy(x => x).ToArray();
            var b = second.OrderBy(x => x).ToArray();

            long bestShift = 0;
            int bestMatches = -1;
            for (long shift = -(maxShift / tick) * tick; shift <= maxShift; shift += tick)
            {
                int matches = CountMatches(a, b, shift);
                if (matches > bestMatches || (matches == bestMatches && Math.Abs(shift) < Math.Abs(bestShift)))
                {
                    bestMatches = matches;
                    bestShift = shift;
                }
            }

            return new SpikeTrainAlignmentResult(a.Length, b.Length, Math.Max(0, bestMatches), bestShift);
        }

        private int CountMatches(long[] a, long[] b, long shift)
        {
            // Greedy pairing in time order gives the largest number of pairs for a fixed window.
            int i = 0, j = 0, matches = 0;
            while (i < a.Length && j < b.Length)
            {
                long t = b[j] - shift;
                if (t < a[i] - jitter)
                    j++;
                else if (t > a[i] + jitter)
                    i++;
                else
                {
                    matches++;
                    i++;
                    j++;
                }
            }
            return matches;
        }
    }

    /// <summary>
    /// Outcome of <see cref="SpikeTrainAlignment.Compute"/>.
    /// </summary>
    public class SpikeTrainAlignmentResult
    {
        internal SpikeTrainAlignmentResult(int countFirst, int countSecond, int matched, long shift)
        {
            CountFirst = countFirst;
            CountSecond = countSecond;
            MatchedSpikes = matched;
            Shift = shift;
        }

        /// <summary>Number of spikes of the first train.</summary>
        public int CountFirst { get; }

        /// <summary>Number of spikes of the second train.</summary>
        public int CountSecond { get; }

        /// <summary>Number of matched pairs at the best shift.</summary>
        public int MatchedSpikes { get; }

        /// <summary>Best shift of the second train against the first.</summary>
        public long Shift { get; }

        /// <summary>
        /// Fraction of the spikes of the first (<paramref name="relativeToFirst"/> true) or of the
        /// second train that were matched; 0 for an empty train.
        /// </summary>
        public double GetFractionMatchedSpikes(bool relativeToFirst)
        {
            int total = relativeToFirst ? CountFirst : CountSecond;
            return total == 0 ? 0 : (double)MatchedSpikes / total;
        }
    }
}
