using System;
using Branelor.DataStream;

namespace BranelorFilterLib
{
    /// <summary>
    /// A filter that changes a block of sensor data (dims [time, column, row]) in place.
    /// </summary>
    public interface IFilter
    {
        /// <summary>
        /// Filters the block in place.
        /// </summary>
        /// <param name="source">The block; its data are overwritten with the result.</param>
        void Apply(DataBlock<double> source);

        /// <summary>
        /// Filters the block in place and reports progress from 0 to 100.
        /// </summary>
        /// <param name="source">The block; its data are overwritten with the result.</param>
        /// <param name="progress">Receives the progress in percent; may be null.</param>
        void Apply(DataBlock<double> source, IProgress<int> progress);
    }
}
