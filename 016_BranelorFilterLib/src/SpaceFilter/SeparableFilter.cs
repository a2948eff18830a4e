using System;
using System.Threading;
using System.Threading.Tasks;
using Branelor.DataStream;

namespace BranelorFilterLib.SpaceFilter
{
    /// <summary>
    /// Convolves every frame of a block, in place, with a symmetric 2-D kernel that is the product of
    /// one 1-D kernel along the columns and the same along the rows.
    /// </summary>
    public abstract class SeparableFilter : IFilter
    {
        private readonly double[] kernel;
        private readonly BorderHandlingMethod border;

        /// <summary>
        /// Initializes the filter.
        /// </summary>
        /// <param name="kernel">The 1-D kernel of odd length 2r+1, centre at r, summing to 1.</param>
        /// <param name="border">How positions outside the array are treated.</param>
        protected SeparableFilter(double[] kernel, BorderHandlingMethod border)
        {
            this.kernel = kernel;
            this.border = border;
        }

        /// <summary>
        /// Gets the kernel radius r: a sensor's result depends on sensors up to r columns and rows away.
        /// </summary>
        public int Radius
        {
            get { return kernel.Length / 2; }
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
            int frames = source.Dims[0];
            int cols = source.Dims[1];
            int rows = source.Dims[2];
            int done = 0;

            Parallel.For(0, frames, () => new double[cols * rows], (t, state, buffer) =>
            {
                long offset = (long)t * cols * rows;
                // Columns: element (x, y) sits at x * rows + y, so neighbours along x are rows apart.
                for (int y = 0; y < rows; y++)
                {
                    Convolve(source.Data, offset + y, rows, cols, buffer, y, rows);
                }
                // Rows: neighbours along y are adjacent.
                for (int x = 0; x < cols; x++)
                {
                    Convolve(buffer, x * rows, 1, rows, source.Data, offset + x * rows, 1);
                }
                if (progress != null)
                {
                    progress.Report((int)(100L * Interlocked.Increment(ref done) / frames));
                }
                return buffer;
            }, buffer => { });
        }

        /// <summary>
        /// Convolves one line of n values (input from <paramref name="inStart"/> with step
        /// <paramref name="inStep"/>) with the kernel and writes it to the output line.
        /// </summary>
        private void Convolve(double[] input, long inStart, int inStep, int n, double[] output, long outStart, int outStep)
        {
            int r = Radius;
            for (int i = 0; i < n; i++)
            {
                double sum = 0;
                double weight = 0;
                for (int k = -r; k <= r; k++)
                {
                    int p = i + k;
                    if (p < 0 || p >= n)
                    {
                        if (border != BorderHandlingMethod.Mirror)
                        {
                            continue;
                        }
                        p = Mirror(p, n);
                    }
                    double w = kernel[k + r];
                    sum += w * input[inStart + (long)p * inStep];
                    weight += w;
                }
                // Unassigned: the cut kernel is scaled back to sum 1 (Mirror always sums 1).
                output[outStart + (long)i * outStep] = weight > 0 ? sum / weight : 0;
            }
        }

        /// <summary>
        /// Reflects an index into 0..n-1 about the half-sample borders, e.g. -1 → 0 and n → n-1.
        /// </summary>
        private static int Mirror(int p, int n)
        {
            int period = 2 * n;
            p %= period;
            if (p < 0)
            {
                p += period;
            }
            return p < n ? p : period - 1 - p;
        }
    }
}
