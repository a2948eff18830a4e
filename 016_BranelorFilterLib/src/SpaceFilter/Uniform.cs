using System;

namespace BranelorFilterLib.SpaceFilter
{
    /// <summary>
    /// Replaces every sensor by the mean of the (2 width + 1) x (2 width + 1) square around it.
    /// </summary>
    public class Uniform : SeparableFilter
    {
        /// <summary>
        /// Initializes the filter.
        /// </summary>
        /// <param name="width">The half-width of the square in sensors (0 or more), e.g. 1 gives 3 x 3.</param>
        /// <param name="border">How positions outside the array are treated.</param>
        public Uniform(int width, BorderHandlingMethod border) : base(CreateKernel(width), border)
        {
        }

        private static double[] CreateKernel(int width)
        {
            if (width < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(width), "Width must not be negative.");
            }

            var kernel = new double[2 * width + 1];
            for (int i = 0; i < kernel.Length; i++)
            {
                kernel[i] = 1.0 / kernel.Length;
            }
            return kernel;
        }
    }
}
