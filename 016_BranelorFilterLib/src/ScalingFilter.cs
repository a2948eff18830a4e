using System;
using Branelor.DataStream;

namespace BranelorFilterLib
{
    /// <summary>
    /// Multiplies every sensor trace by its own factor, e.g. to convert raw values to voltages with
    /// <see cref="DataBlockMeta.ConversionFactor"/>.
    /// </summary>
    public class ScalingFilter : IFilter
    {
        private readonly long[,] factor;

        /// <summary>
        /// Initializes the filter.
        /// </summary>
        /// <param name="factor">The factor of each sensor, indexed [column, row] like the block's frames.</param>
        public ScalingFilter(long[,] factor)
        {
            this.factor = factor ?? throw new ArgumentNullException(nameof(factor));
        }

        /// <summary>
        /// Scales the block in place.
        /// </summary>
        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        /// <summary>
        /// Scales the block in place and reports progress from 0 to 100.
        /// </summary>
        /// <exception cref="ArgumentException">The factors do not match the block's columns and rows.</exception>
        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            int cols = source.Dims[1];
            int rows = source.Dims[2];
            if (factor.GetLength(0) != cols || factor.GetLength(1) != rows)
            {
                throw new ArgumentException($"Scaling factors ({factor.GetLength(0)} x {factor.GetLength(1)}) do not match the block ({cols} x {rows}).");
            }

            var data = source.Data;
            int frameSize = cols * rows;
            for (int t = 0; t < source.Dims[0]; t++)
            {
                long i = (long)t * frameSize;
                for (int x = 0; x < cols; x++)
                {
                    for (int y = 0; y < rows; y++, i++)
                    {
                        data[i] *= factor[x, y];
                    }
                }
            }
            progress?.Report(100);
        }
    }
}
