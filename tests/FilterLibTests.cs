using System;
using System.Linq;
using Branelor.DataStream;
using Branelor.DspFilterNet;
using BranelorFilterLib;
using BranelorFilterLib.SpaceFilter;
using BranelorFilterLib.TimeFilter;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class FilterLibTests
    {
        [Fact]
        public void GaussianSpreadsABrightSensorSymmetricallyAndKeepsTheTotal()
        {
            // One frame of 17 x 17 sensors (idx = x * 17 + y), a bright sensor in the centre; the
            // kernel (radius ceil(4 sigma) = 4) reaches no border from where the light spreads.
            var block = new DataBlock<double>(new[] { 1, 17, 17 }, new DataBlockMeta());
            block.Data[8 * 17 + 8] = 100;
            new Gaussian(0.8, BorderHandlingMethod.Unassigned).Apply(block);
            Func<int, int, double> at = (x, y) => block.Data[(8 + x) * 17 + 8 + y];

            Assert.Equal(100, block.Data.Sum(), 9);
            Assert.True(at(0, 0) < 100 && at(0, 0) > at(0, 1) && at(0, 1) > at(0, 2) && at(0, 2) > 0);
            for (int d = 1; d <= 4; d++)
            {
                Assert.Equal(at(d, 0), at(-d, 0), 12);
                Assert.Equal(at(d, 0), at(0, d), 12);
                Assert.Equal(at(d, 1), at(-1, -d), 12);
            }

            // At a corner, mirroring keeps the total; cutting the kernel keeps a constant frame.
            var corner = new DataBlock<double>(new[] { 1, 9, 9 }, new DataBlockMeta());
            corner.Data[0] = 100;
            new Gaussian(0.8, BorderHandlingMethod.Mirror).Apply(corner);
            Assert.Equal(100, corner.Data.Sum(), 9);

            var flat = new DataBlock<double>(Enumerable.Repeat(5.0, 81).ToArray(), new[] { 1, 9, 9 }, new DataBlockMeta());
            new Gaussian(0.8, BorderHandlingMethod.Unassigned).Apply(flat);
            Assert.All(flat.Data, v => Assert.Equal(5, v, 12));
        }

        [Fact]
        public void BandPassDampsAnOutOfBandSineOnEverySensorAlikeInOneChunkOrTwo()
        {
            // 2 x 2 sensors at 20 kHz: a 50 Hz sine (amplitude 1000, phase per sensor) plus a 2 kHz
            // sine (amplitude 100) inside the 500-6000 Hz band of the filter tool's default.
            const int n = 20000;
            var meta = new DataBlockMeta { Tick = 50 };
            var block = new DataBlock<double>(new[] { n, 2, 2 }, meta);
            for (int t = 0; t < n; t++)
            {
                for (int s = 0; s < 4; s++)
                {
                    block.Data[t * 4 + s] = 1000 * Math.Sin(2 * Math.PI * 50 * t / 20000.0 + s) + 100 * Math.Sin(2 * Math.PI * 2000 * t / 20000.0);
                }
            }
            var chunks = new[] { 0, n / 2 }.Select(from => new DataBlock<double>(block.Data.Skip(from * 4).Take(n / 2 * 4).ToArray(), new[] { n / 2, 2, 2 }, meta)).ToList();
            Func<GenericTimeFilter> create = () => new GenericTimeFilter(FamilyType.Butterworth, FilterType.BandPass, new ParamsNet { Frequency = 3250, BandwidthHz = 5500, Order = 2 });

            create().Apply(block);
            var chunked = create();
            chunks.ForEach(c => chunked.Apply(c, null));

            Assert.Equal(block.Data, chunks.SelectMany(c => c.Data));
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    // After the start-up transient only the 2 kHz sine (std 100 / sqrt 2) is left.
                    var settled = block.Get(x, y).Skip(n / 2).ToArray();
                    double std = FilterMath.Std(settled, FilterMath.Mean(settled));
                    Assert.InRange(std, 0.9 * 70.7, 1.1 * 70.7);
                }
            }
        }

        [Fact]
        public void HighPassStartsEachSensorInTheSteadyStateOfItsFirstSample()
        {
            // Constant traces of 1 to 4 mV (a DC level per sensor) pass a 300 Hz high-pass as zero from the first sample.
            var block = new DataBlock<double>(Enumerable.Range(0, 400).Select(i => 1e6 * (i % 4 + 1)).ToArray(), new[] { 100, 2, 2 }, new DataBlockMeta { Tick = 50 });
            new GenericTimeFilter(FamilyType.Butterworth, FilterType.HighPass, new ParamsNet { Frequency = 300, Order = 4 }).Apply(block);
            Assert.All(block.Data, v => Assert.Equal(0, v, 6));
        }
    }
}
