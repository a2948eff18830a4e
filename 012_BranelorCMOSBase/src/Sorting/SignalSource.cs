using System;
using System.Threading.Tasks;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Where a unit's source signal lives. This base keeps the samples in memory; a derived source
    /// (e.g. one backed by a cache or file) overrides <see cref="SetData"/> and
    /// <see cref="GetDataAsync"/>, while the tick and the sample count stay here.
    /// </summary>
    [Serializable]
    public class SignalSource
    {
        private double[] data = new double[0];

        /// <summary>
        /// The time between two samples (µs); -1 before the first <see cref="Set"/>.
        /// </summary>
        public long Tick { get; private set; } = -1;

        /// <summary>
        /// The number of samples.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// The duration of the signal (µs): samples times tick.
        /// </summary>
        public long Duration
        {
            get { return Tick > 0 ? Length * Tick : 0; }
        }

        /// <summary>
        /// Stores the signal (null is stored as an empty signal) and its tick.
        /// </summary>
        public void Set(double[] data, long tick)
        {
            data = data ?? new double[0];
            Tick = tick;
            Length = data.Length;
            SetData(data);
        }

        /// <summary>
        /// Gets the signal.
        /// </summary>
        public Task<double[]> GetAsync()
        {
            return GetDataAsync();
        }

        /// <summary>
        /// Stores the samples; called by <see cref="Set"/>.
        /// </summary>
        protected virtual void SetData(double[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Gets the samples; called by <see cref="GetAsync"/>.
        /// </summary>
        protected virtual Task<double[]> GetDataAsync()
        {
            return Task.FromResult(data);
        }
    }
}
