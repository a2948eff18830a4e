using System;

namespace Branelor.MathTools.Clustering
{
    /// <summary>
    /// A peak of a signal: its time and its value.
    /// </summary>
    [Serializable]
    public class Peak
    {
        /// <summary>
        /// Creates a peak at <paramref name="timeStamp"/> with value <paramref name="amplitude"/>.
        /// </summary>
        public Peak(long timeStamp, double amplitude)
        {
            TimeStamp = timeStamp;
            Amplitude = amplitude;
        }

        /// <summary>
        /// Time of the peak (sample index times the tick).
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// Signal value at the peak.
        /// </summary>
        public double Amplitude { get; set; }
    }
}
