using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The peaks found in a unit's source signal. A peak is one of the unit's spikes (IncludePeak)
    /// when its amplitude is at or below <see cref="Threshold"/> (spikes are negative).
    /// </summary>
    [Serializable]
    public class UnitPeaks
    {
        private readonly object peaksLock = new object();
        private List<SourcePeak> peaks = new List<SourcePeak>();
        private double threshold = double.NaN;

        /// <summary>
        /// The time between two samples of the source signal and the cutouts (µs).
        /// </summary>
        public long Tick { get; private set; }

        /// <summary>
        /// The number of peaks (included or not).
        /// </summary>
        public int Count
        {
            get
            {
                lock (peaksLock)
                {
                    return peaks.Count;
                }
            }
        }

        /// <summary>
        /// The number of samples of a cutout (0 without cutouts).
        /// </summary>
        public int NumSamples
        {
            get
            {
                lock (peaksLock)
                {
                    var withCutout = peaks.FirstOrDefault(x => x.Cutout != null);
                    return withCutout == null ? 0 : withCutout.Cutout.Length;
                }
            }
        }

        /// <summary>
        /// The time a cutout spans (µs): samples times tick.
        /// </summary>
        public long CutoutWidth
        {
            get { return NumSamples * Tick; }
        }

        /// <summary>
        /// The amplitude threshold. Setting it includes every peak at or below it and excludes the
        /// others. After <see cref="Set"/> without applying a threshold it is the largest amplitude of
        /// the included peaks (NaN if none is included).
        /// </summary>
        public double Threshold
        {
            get { return threshold; }
            set
            {
                lock (peaksLock)
                {
                    threshold = value;
                    foreach (var peak in peaks)
                    {
                        peak.IncludePeak = peak.Amplitude <= value;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the peaks (kept with their cutouts) and sets their tick.
        /// </summary>
        /// <param name="peaks">The peaks, in time order.</param>
        /// <param name="tick">The tick of the source signal (µs).</param>
        /// <param name="applyThreshold">True: the peaks' IncludePeak flags are set from the current
        /// <see cref="Threshold"/>; false: the flags are kept and the threshold follows from them.</param>
        public void Set(List<SourcePeak> peaks, long tick, bool applyThreshold)
        {
            lock (peaksLock)
            {
                this.peaks = new List<SourcePeak>(peaks);
                Tick = tick;
                if (applyThreshold)
                {
                    Threshold = threshold;
                }
                else
                {
                    var included = this.peaks.Where(x => x.IncludePeak).ToList();
                    threshold = included.Count > 0 ? included.Max(x => x.Amplitude) : double.NaN;
                }
            }
        }

        /// <summary>
        /// Copies of the peaks without their cutouts.
        /// </summary>
        public List<SourcePeak> GetWithoutCutout()
        {
            lock (peaksLock)
            {
                return peaks.Select(x => x.Copy(false)).ToList();
            }
        }

        /// <summary>
        /// Copies of the peaks with their cutouts.
        /// </summary>
        public Task<List<SourcePeak>> GetWithCutoutAsync()
        {
            lock (peaksLock)
            {
                return Task.FromResult(peaks.Select(x => x.Copy(true)).ToList());
            }
        }

        /// <summary>
        /// The included peaks' times (µs).
        /// </summary>
        internal List<long> GetIncludedTimeStamps()
        {
            lock (peaksLock)
            {
                return peaks.Where(x => x.IncludePeak).Select(x => x.TimeStamp).ToList();
            }
        }

        /// <summary>
        /// The included peaks' amplitudes.
        /// </summary>
        internal List<double> GetIncludedAmplitudes()
        {
            lock (peaksLock)
            {
                return peaks.Where(x => x.IncludePeak).Select(x => x.Amplitude).ToList();
            }
        }

        /// <summary>
        /// Removes the peaks; tick and threshold stay.
        /// </summary>
        public void Clear()
        {
            lock (peaksLock)
            {
                peaks = new List<SourcePeak>();
            }
        }
    }
}
