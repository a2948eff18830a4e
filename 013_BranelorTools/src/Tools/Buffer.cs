using System.Collections.Generic;

namespace Branelor.Tools
{
    /// <summary>
    /// Raw samples of several channels, recorded at one sample interval from a start time, read
    /// back by time (e.g. frame by frame for a movie).
    /// </summary>
    public class Buffer
    {
        private readonly Dictionary<int, int[]> samples;

        /// <summary>
        /// Creates a buffer over the given samples.
        /// </summary>
        /// <param name="from">Time of the first sample of every channel in µs.</param>
        /// <param name="tick">Sample interval in µs (greater than 0).</param>
        /// <param name="samples">Samples per channel ID; the arrays are kept, not copied.</param>
        public Buffer(long from, long tick, Dictionary<int, int[]> samples)
        {
            From = from;
            Tick = tick;
            this.samples = samples;
        }

        /// <summary>
        /// Time of the first sample in µs.
        /// </summary>
        public long From { get; }

        /// <summary>
        /// Sample interval in µs.
        /// </summary>
        public long Tick { get; }

        /// <summary>
        /// The sample at the given time of each requested channel: the one whose interval
        /// [From + i * Tick, From + (i + 1) * Tick) contains the time. Channels that the buffer
        /// lacks, or that have no sample at that time, are left out.
        /// </summary>
        /// <param name="channelIDs">IDs of the channels to read.</param>
        /// <param name="timeStamp">Time in µs.</param>
        public Dictionary<int, int> Get(List<int> channelIDs, long timeStamp)
        {
            var result = new Dictionary<int, int>();
            if (timeStamp < From || Tick <= 0)
                return result;

            long index = (timeStamp - From) / Tick;
            foreach (int id in channelIDs)
            {
                if (samples.TryGetValue(id, out int[] data) && index < data.Length && !result.ContainsKey(id))
                    result.Add(id, data[index]);
            }
            return result;
        }
    }
}
