using System;
using Branelor.DataStream;

namespace BranelorFilterLib
{
    /// <summary>
    /// Removes offsets from the sensor traces: either a fixed value from every sample, or the mean of
    /// each sensor trace.
    /// </summary>
    public class OffsetFilter : IFilter
    {
        private readonly double offset;
        private readonly bool fixedOffset;

        /// <summary>
        /// Initializes the filter.
        /// </summary>
        /// <param name="offset">The value subtracted from every sample when <paramref name="fixedOffset"/> is true.</param>
        /// <param name="fixedOffset">True: subtract <paramref name="offset"/>; false: subtract the mean of each sensor trace of the block.</param>
        public OffsetFilter(double offset, bool fixedOffset)
        {
            this.offset = offset;
            this.fixedOffset = fixedOffset;
        }

        /// <summary>
        /// Removes the offset in place.
        /// </summary>
        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        /// <summary>
        /// Removes the offset in place and reports progress from 0 to 100.
        /// </summary>
        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            if (fixedOffset)
            {
                // Subtracting 0 changes nothing, so the common call OffsetFilter(0, true) costs nothing.
                if (offset != 0)
                {
                    var data = source.Data;
                    for (long i = 0; i < data.LongLength; i++)
                    {
                        data[i] -= offset;
                    }
                }
                progress?.Report(100);
                return;
            }

            source.ApplyAlongAxis((trace, col, row) =>
            {
                double mean = FilterMath.Mean(trace);
                for (int i = 0; i < trace.Length; i++)
                {
                    trace[i] -= mean;
                }
            }, 0, progress);
        }
    }
}
