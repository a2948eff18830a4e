/*
 * Helpers that turn double arrays into 8-bit grayscale bitmaps and generate seeded synthetic
 * signals for exercising filters.
 */
using Branelor.DataStream;
using System;
using System.Drawing;
using System.Linq;

namespace Branelor.CMOS.Filter
{
    public class Utils
    {
        /// <summary>
        /// Maps each value v to 127*v/range+127, truncated and clamped to 0..255, so zero lands on
        /// 127. With range 1, 0.5 gives 190; with autoRange over {-2, 2}, range is 4 and the values
        /// give 63 and 190.
        /// </summary>
        public static byte[] doubleToByteArray(double[] data, bool autoRange)
        {
            byte[] result = new byte[data.Length];

            double range = 1;
            if (autoRange)
            {
                // LINQ Max throws on an empty sequence, so autoRange needs at least one value.
                range = data.Max() - data.Min();
            }

            for (int i = 0; i < data.Length; i++)
            {
                double tmp = 127.0 * (data[i] / range) + 127.0;
                if (tmp > 255.0)
                {
                    tmp = 255.0;
                }
                else if (tmp < 0.0)
                {
                    tmp = 0.0;
                }

                result[i] = (byte)tmp;
            }

            return result;
        }

        public static Bitmap bitmapFromByteDataBlock(DataBlock<double> data)
        {
            // Width comes from Dims[1] and height from Dims[2]; only the values Get(0) returns are
            // drawn, scaled with autoRange.
            return bitmapFromByteArray(doubleToByteArray(data.Get(0), true), data.Dims[1], data.Dims[2]);
        }

        public static Bitmap bitmapFromByteArray(byte[] array, int width, int height)
        {
            Bitmap image = new Bitmap(width, height);

            for (int x = 0; x < image.Width; x++)
            {
                for (int y = 0; y < image.Height; y++)
                {
                    // The array is read column by column: with height 3, pixel (1, 2) reads index
                    // 3*1+2 = 5.
                    byte value = array[height * x + y];
                    Color col = Color.FromArgb(value, value, value);
                    image.SetPixel(x, y, col);
                }
            }

            return image;
        }

        /// <summary>
        /// Builds a sine of amplitude 3000 with a period of 400 samples (0.005π per step) over
        /// noise with sigma 1000, plus bursts of +5000 lasting 20 samples.
        /// </summary>
        public static DataBlock<double> GenTestDataTime(int length)
        {
            DataBlock<double> testData = GenNormalNoise(new int[] { length,1,1 },0,1000);
            testData.Meta.From = 0;
            testData.Meta.To = length-1;
            testData.Meta.Tick = 50;
            for (int i = 0; i < length; i++)
            {
                testData.Data[i] += 3000 * Math.Sin(0.005 * Math.PI * i);
            }

            Random rand = new Random(42);

            // Each candidate sample starts a burst with probability 200/length, and the next 100
            // positions are skipped after a burst. Stopping at length-20 keeps i+j inside the
            // array, and for length 20 or less no burst is added.
            double amountSpikes = 200.0 / length;
            int spikeSpacing = 100;
            for (int i = 0; i < length-20; )
            {
                if (rand.NextDouble() < amountSpikes)
                {
                    for (int j = 0; j < 20; j++)
                    {
                        testData.Data[i + j] += 5000;
                    }
                    i += spikeSpacing;
                }
                else
                {
                    i++;
                }
            }

            return testData;
        }

        public static DataBlock<double> GenNormalNoise(int[] dims, double mean = 0, double sigma = 1)
        {
            DataBlock<double> rand = new DataBlock<double>(dims, new DataBlockMeta{Tick = 50});
            double mean2 = mean;
            // These are coefficients of an odd polynomial in u = 2z-1. For sigma 1 they are about
            // 1.253, 1.031 and 0.081, so outputs stay within about 2.365 sigma of the mean, and z
            // = 0.5 gives exactly the mean.
            double p1 = sigma * Math.Sqrt(2.0 * Math.PI) * 1.0 / 2.0;
            double p3 = sigma * Math.Sqrt(2.0 * Math.PI) * (Math.Pow(Math.PI, 2.0) / 24.0);
            double p5 = sigma * Math.Sqrt(2.0 * Math.PI) * (Math.Pow(Math.PI, 3.0) / 960.0);

            // Seed 42 yields the same sequence on every call, so generated data is reproducible.
            Random random = new Random(42);
            double z = 0;
            // Data is filled as one flat array, so every element across all dimensions gets its
            // own draw.
            for (int i = 0; i < rand.Data.Length; i++)
            {
                z = random.NextDouble();

                rand.Data[i] = mean2 + 1.0 * p1 * (2.0 * z - 1.0) + 
                    1.0 * p3 * Math.Pow(2.0 * z - 1.0, 3.0) +
                    1.0 * p5 * Math.Pow(2.0 * z - 1.0, 5.0);
            }

            return rand;
        }
    }
}
