using System;
using Branelor.DataStream;

namespace BranelorFilterLib.SpaceFilter
{
    /// <summary>
    /// Unsharp mask: subtracts the Gaussian-smoothed frame from every frame, which removes spatial
    /// fluctuations larger than sigma and keeps smaller features (a constant frame becomes 0).
    /// </summary>
    public class Laplacian : IFilter
    {
        private readonly Gaussian mask;

        /// <summary>
        /// Initializes the filter.
        /// </summary>
        /// <param name="sigma">The sigma of the Gaussian mask in sensors (greater than 0).</param>
        /// <param name="border">How positions outside the array are treated.</param>
        public Laplacian(double sigma, BorderHandlingMethod border)
        {
            mask = new Gaussian(sigma, border);
        }

        /// <summary>
        /// Filters every frame in place.
        /// </summary>
        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        /// <summary>
        /// Filters every frame in place and reports progress from 0 to 100.
        /// </summary>
        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            var smooth = new DataBlock<double>(source);
            mask.Apply(smooth, progress);
            var data = source.Data;
            for (long i = 0; i < data.LongLength; i++)
            {
                data[i] -= smooth.Data[i];
            }
        }
    }
}
