using System;
using Branelor.MathTools.Clustering;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// A peak of a unit's source signal: its time (µs from the start of the signal), its amplitude,
    /// whether it counts as a spike of the unit, and optionally the signal cut out around it.
    /// </summary>
    [Serializable]
    public class SourcePeak : Peak
    {
        /// <summary>
        /// Whether the peak is one of the unit's spikes (false: rejected by the amplitude threshold).
        /// </summary>
        public bool IncludePeak { get; set; }

        /// <summary>
        /// The source signal around the peak (null if not kept).
        /// </summary>
        public double[] Cutout { get; set; }

        /// <summary>
        /// Constructor for a peak without cutout.
        /// </summary>
        public SourcePeak(long timeStamp, double amplitude, bool includePeak) : base(timeStamp, amplitude)
        {
            IncludePeak = includePeak;
        }

        /// <summary>
        /// Constructor for a peak with its cutout.
        /// </summary>
        public SourcePeak(long timeStamp, double amplitude, double[] cutout, bool includePeak) : base(timeStamp, amplitude)
        {
            Cutout = cutout;
            IncludePeak = includePeak;
        }

        /// <summary>
        /// A copy that shares the cutout array, or a copy without it.
        /// </summary>
        internal SourcePeak Copy(bool withCutout)
        {
            return new SourcePeak(TimeStamp, Amplitude, withCutout ? Cutout : null, IncludePeak);
        }
    }
}
