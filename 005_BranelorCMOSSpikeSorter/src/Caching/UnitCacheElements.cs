/*
 * Wraps the three kinds of unit data with a byte estimate that counts only the stored double
 * values, at eight bytes each.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.Caching
{
    /// <summary>
    /// Holds the source signal
    /// </summary>
    internal class SourceCacheElement : ICacheElementContent<double[]>
    {
        public SourceCacheElement(double[] signal)
        {
            Content = signal;
            // For example, a 1000-sample signal counts as 8000 bytes.
            TotalBytes = signal.Length * sizeof(double);
        }

        public long TotalBytes { get; }
        public double[] Content { get; }
    }

    /// <summary>
    /// Holds the STA
    /// </summary>
    internal class StaCacheElement : ICacheElementContent<Dictionary<int, double[]>>
    {
        public StaCacheElement(Dictionary<int, double[]> sta)
        {
            Content = sta;
            if (sta.Count > 0)
            {
                // Every STA array is assumed to be as long as the first one, so 4 entries of 50
                // samples give 1600 bytes; an empty dictionary leaves TotalBytes at 0.
                TotalBytes = sta.Count * sta.Values.First().Length * sizeof(double);
            }
        }

        public long TotalBytes { get; }
        public Dictionary<int, double[]> Content { get; }
    }

    /// <summary>
    /// Holds the cutouts
    /// </summary>
    internal class CutoutCacheElement : ICacheElementContent<List<SourcePeak>>
    {
        public CutoutCacheElement(List<SourcePeak> peaks)
        {
            Content = peaks;
            if (peaks.Count > 0)
            {
                // Sized from the first peak's cutout length in the same way; the SourcePeak
                // objects themselves are not counted.
                TotalBytes = peaks.Count * peaks[0].Cutout.Length * sizeof(double);
            }
        }

        public long TotalBytes { get; }
        public List<SourcePeak> Content { get; }
    }
}
