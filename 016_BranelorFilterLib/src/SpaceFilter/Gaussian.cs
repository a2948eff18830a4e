using System;

namespace BranelorFilterLib.SpaceFilter
{
    /// <summary>
    /// Smooths every frame with a Gaussian kernel of the given sigma (in sensors), cut at
    /// ceil(4 sigma) sensors from the centre.
    /// </summary>
    public class Gaussian : SeparableFilter
    {
        /// <summary>
        /// Initializes the filter.
        /// </summary>
        /// <param name="sigma">The standard deviation of the kernel in sensors (greater than 0).</param>
        /// <param name="border">How positions outside the array are treated.</param>
        public Gaussian(double sigma, BorderHandlingMethod border) : base(CreateKernel(sigma), border)
        {
        }

        private static double[] CreateKernel(double sigma)
        {
            if (!(sigma > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(sigma), "Sigma must be greater than 0.");
            }

            int r = (int)Math.Ceiling(4 * sigma);
            var kernel = new double[2 * r + 1];
            double sum = 0;
            for (int k = -r; k <= r; k++)
            {
                kernel[k + r] = Math.Exp(-k * k / (2 * sigma * sigma));
                sum += kernel[k + r];
            }
            for (int i = 0; i < kernel.Length; i++)
            {
                kernel[i] /= sum;
            }
            return kernel;
        }
    }
}
