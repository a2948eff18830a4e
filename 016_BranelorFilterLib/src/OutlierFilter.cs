using System;
using System.Linq;
using Branelor.DataStream;

namespace BranelorFilterLib
{
    /// <summary>
    /// Finds defect sensors, whose trace spread (standard deviation over time) lies more than a
    /// threshold of robust standard deviations away from the median spread of all sensors, and
    /// blanks their traces.
    /// </summary>
    public class OutlierFilter : IFilter
    {
        private readonly double threshold;
        private readonly bool interpolate;

        /// <summary>
        /// Initializes the filter.
        /// </summary>
        /// <param name="threshold">Sensors further than this many robust standard deviations (1.4826 x MAD) from the median spread are defect.</param>
        /// <param name="interpolate">True: a defect trace becomes the mean of its intact neighbours (8-neighbourhood); false: it becomes zero.</param>
        public OutlierFilter(double threshold, bool interpolate)
        {
            this.threshold = threshold;
            this.interpolate = interpolate;
        }

        /// <summary>
        /// Blanks the defect sensors in place.
        /// </summary>
        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        /// <summary>
        /// Blanks the defect sensors in place and reports progress from 0 to 100.
        /// </summary>
        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            int frames = source.Dims[0];
            int cols = source.Dims[1];
            int rows = source.Dims[2];
            int frameSize = cols * rows;
            if (frames == 0 || frameSize == 0)
            {
                progress?.Report(100);
                return;
            }

            var spread = new double[frameSize];
            double[] trace = null;
            for (int x = 0; x < cols; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    source.Get(x, y, ref trace);
                    spread[x * rows + y] = FilterMath.Std(trace, FilterMath.Mean(trace));
                }
            }

            double median = Median(spread);
            double robustStd = 1.4826 * Median(spread.Select(s => Math.Abs(s - median)).ToArray());
            // With no spread among the sensors (robust std 0) there is no scale to judge by.
            if (robustStd == 0)
            {
                progress?.Report(100);
                return;
            }

            var defect = spread.Select(s => Math.Abs(s - median) > threshold * robustStd).ToArray();

            var data = source.Data;
            for (int x = 0; x < cols; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    if (!defect[x * rows + y])
                    {
                        continue;
                    }

                    for (int t = 0; t < frames; t++)
                    {
                        long frame = (long)t * frameSize;
                        double value = 0;
                        if (interpolate)
                        {
                            int n = 0;
                            for (int i = Math.Max(0, x - 1); i <= Math.Min(cols - 1, x + 1); i++)
                            {
                                for (int j = Math.Max(0, y - 1); j <= Math.Min(rows - 1, y + 1); j++)
                                {
                                    if (!defect[i * rows + j])
                                    {
                                        value += data[frame + i * rows + j];
                                        n++;
                                    }
                                }
                            }
                            value = n > 0 ? value / n : 0;
                        }
                        data[frame + x * rows + y] = value;
                    }
                }
            }
            progress?.Report(100);
        }

        private static double Median(double[] values)
        {
            var sorted = (double[])values.Clone();
            Array.Sort(sorted);
            int n = sorted.Length;
            return n % 2 == 1 ? sorted[n / 2] : 0.5 * (sorted[n / 2 - 1] + sorted[n / 2]);
        }
    }
}
