using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The spike-triggered averages of a unit: one average per channel (sensor ID), all over the same
    /// window of PreInterval before to PostInterval after the spikes, sampled at Tick (µs).
    /// </summary>
    [Serializable]
    public class UnitSta
    {
        private readonly object dataLock = new object();
        private Dictionary<int, double[]> data = new Dictionary<int, double[]>();

        /// <summary>
        /// The time between two samples (µs).
        /// </summary>
        public long Tick { get; private set; }

        /// <summary>
        /// The window before the spike (µs).
        /// </summary>
        public long PreInterval { get; private set; }

        /// <summary>
        /// The window after the spike (µs).
        /// </summary>
        public long PostInterval { get; private set; }

        /// <summary>
        /// Replaces the averages (channel ID to samples) and sets their window and tick.
        /// </summary>
        public void Set(Dictionary<int, double[]> sta, long preInterval, long postInterval, long tick)
        {
            lock (dataLock)
            {
                data = new Dictionary<int, double[]>(sta ?? new Dictionary<int, double[]>());
                PreInterval = preInterval;
                PostInterval = postInterval;
                Tick = tick;
            }
        }

        /// <summary>
        /// Gets the averages by channel ID.
        /// </summary>
        public Task<Dictionary<int, double[]>> GetAsync()
        {
            lock (dataLock)
            {
                return Task.FromResult(data);
            }
        }

        /// <summary>
        /// The channel IDs, ascending.
        /// </summary>
        public IEnumerable<int> GetKeys()
        {
            lock (dataLock)
            {
                return data.Keys.OrderBy(x => x).ToList();
            }
        }

        /// <summary>
        /// The largest absolute value of each channel's average (0 for an empty one).
        /// </summary>
        public Dictionary<int, double> GetAbsoluteMaximum()
        {
            lock (dataLock)
            {
                return data.ToDictionary(x => x.Key, x => x.Value.Length == 0 ? 0 : x.Value.Max(v => Math.Abs(v)));
            }
        }

        /// <summary>
        /// Removes the averages; window and tick stay.
        /// </summary>
        public void Clear()
        {
            lock (dataLock)
            {
                data = new Dictionary<int, double[]>();
            }
        }
    }
}
