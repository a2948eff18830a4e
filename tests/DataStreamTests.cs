using System.Linq;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class DataStreamTests
    {
        [Fact]
        public void DataBlockFramesAndTracesFollowTimeColumnRowLayout()
        {
            // 3 frames of 2 columns x 4 rows; each value is its own index t*W*H + x*H + y.
            var dims = new[] { 3, 2, 4 };
            var block = new DataBlock<double>(Enumerable.Range(0, 24).Select(i => (double)i).ToArray(), dims, new DataBlockMeta());

            Assert.Equal(Enumerable.Range(8, 8).Select(i => (double)i), block.Get(1));
            Assert.Equal(new double[] { 6, 14, 22 }, block.Get(1, 2));

            block.Set(2, new double[8]);
            Assert.Equal(new double[] { 6, 14, 0 }, block.Get(1, 2));

            // Along time, every trace is handed over with its column and row and written back.
            block.ApplyAlongAxis((trace, col, row) => trace[0] = 100 * col + row, 0, null);
            Assert.Equal(new double[] { 102, 14, 0 }, block.Get(1, 2));
            Assert.Equal(3, block.Get(0)[3]);
        }

        [Fact]
        public void FrameBoundsAreInclusive()
        {
            var frame = new Frame(3, 5, 4, 7);
            Assert.Equal(2, frame.Width);
            Assert.Equal(3, frame.Height);
            Assert.Equal(1, new Frame(2, 2, 2, 2).Width);
            Assert.True(frame.Containes(3, 5) && frame.Containes(4, 7));
            Assert.False(frame.Containes(2, 5) || frame.Containes(5, 7) || frame.Containes(3, 4) || frame.Containes(3, 8));
        }

        [Fact]
        public void SensorIDsMapToGridAndFrameDataIndex()
        {
            var mea = new SettingsCMOSMea(enChipType.MEA256);
            // IDs count column by column from 1: column 2, row 3 of a 16-row chip is 16 + 3.
            var site = mea.GetSensorInfo(2, 3);
            Assert.Equal(19, site.ID);
            Assert.Same(site, mea.GetSensorInfo(19));
            Assert.Equal(16 + 2, mea.GetFrameDataIndex(mea.SensorFrame, 19));
            Assert.Equal(1 * 3 + 1, mea.GetFrameDataIndex(new Frame(1, 2, 3, 4), 19));
            Assert.Equal(-1, mea.GetFrameDataIndex(new Frame(3, 1, 4, 4), 19));
        }
    }
}
