using System;
using Branelor.DataStream;

namespace BranelorFilterLib
{
    /// <summary>
    /// Test data for filter previews.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Generates a reproducible test movie of electrical images (Tick 50 µs): per frame a slow
        /// wave across the array (amplitude 3), three negative spots of radius 1, 2 and 4 sensors
        /// (amplitude 10) and uniform noise (standard deviation 1), so that smoothing, sharpening and
        /// border handling all show.
        /// </summary>
        /// <param name="nTime">The number of frames.</param>
        /// <param name="nCols">The number of columns.</param>
        /// <param name="nRows">The number of rows.</param>
        /// <returns>A block with dims [nTime, nCols, nRows] and region (0, 0, nCols - 1, nRows - 1).</returns>
        public static DataBlock<double> GenTestData(int nTime, int nCols, int nRows)
        {
            var meta = new DataBlockMeta
            {
                Tick = 50,
                From = 0,
                To = 50L * nTime,
                Region = new Frame(0, 0, nCols - 1, nRows - 1)
            };
            var block = new DataBlock<double>(new[] { nTime, nCols, nRows }, meta);

            // Spot centres and radii as fractions of the array size.
            double[,] spots = { { 0.25, 0.3, 1 }, { 0.7, 0.35, 2 }, { 0.45, 0.72, 4 } };
            var random = new Random(42);
            long i = 0;
            for (int t = 0; t < nTime; t++)
            {
                for (int x = 0; x < nCols; x++)
                {
                    for (int y = 0; y < nRows; y++, i++)
                    {
                        double value = 3 * Math.Sin(2 * Math.PI * (x + 0.5 * y) / Math.Max(nCols, 1));
                        for (int s = 0; s < spots.GetLength(0); s++)
                        {
                            double dx = x - spots[s, 0] * nCols;
                            double dy = y - spots[s, 1] * nRows;
                            double radius = spots[s, 2];
                            value -= 10 * Math.Exp(-(dx * dx + dy * dy) / (2 * radius * radius));
                        }
                        // Uniform noise on [-sqrt(3), sqrt(3)] has standard deviation 1.
                        value += Math.Sqrt(3) * (2 * random.NextDouble() - 1);
                        block.Data[i] = value;
                    }
                }
            }

            return block;
        }
    }
}
