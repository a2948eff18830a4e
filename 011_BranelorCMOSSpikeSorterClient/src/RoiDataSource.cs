using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.DataStream;

namespace Branelor.CMOS.SpikeSorterClient
{
    /// <summary>
    /// The data of one ROI as the host sent it: one block, or time slices in order starting at 0,
    /// already offset-corrected, scaled and filtered. Reads return the requested time range of the
    /// ROI's frame, whatever frame is asked for.
    /// </summary>
    internal class RoiDataSource : IDataSource
    {
        private readonly List<DataBlock<double>> slices;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sourceInfo">The recording the ROI comes from.</param>
        /// <param name="slices">The time slices of the ROI, in order.</param>
        public RoiDataSource(DataSourceInfo sourceInfo, List<DataBlock<double>> slices)
        {
            SourceInfo = sourceInfo;
            this.slices = slices;
        }

        /// <inheritdoc/>
        public DataSourceInfo SourceInfo { get; }

        /// <inheritdoc/>
        public bool HasRawDataAccess => true;

        /// <summary>
        /// The data are only read, so the clone shares them.
        /// </summary>
        public IDataSource Clone()
        {
            return new RoiDataSource(SourceInfo, slices);
        }

        /// <inheritdoc/>
        public Task<DataBlock<double>> ReadSensorDataAsync(Frame frame)
        {
            if (slices.Count == 1)
            {
                return Task.FromResult(slices[0]);
            }
            return ReadSensorDataAsync(frame, 0, long.MaxValue, null);
        }

        /// <inheritdoc/>
        public Task<DataBlock<double>> ReadSensorDataAsync(Frame frame, long from, long to)
        {
            return ReadSensorDataAsync(frame, from, to, null);
        }

        /// <inheritdoc/>
        public Task<DataBlock<double>> ReadSensorDataAsync(Frame frame, long from, long to, double[] buffer)
        {
            long tick = SourceInfo.Tick;
            var first = slices[0];
            int frameSize = first.Dims[1] * first.Dims[2];
            long totalFrames = slices.Sum(x => (long)x.Dims[0]);
            long startFrame = Math.Max(0, (from + tick - 1) / tick);
            long endFrame = Math.Min(totalFrames, to == long.MaxValue ? totalFrames : (to + tick - 1) / tick);
            int frames = (int)Math.Max(0, endFrame - startFrame);

            var data = buffer != null && buffer.Length == (long)frames * frameSize ? buffer : new double[(long)frames * frameSize];
            long sliceStart = 0;
            foreach (var slice in slices)
            {
                long sliceEnd = sliceStart + slice.Dims[0];
                long copyFrom = Math.Max(startFrame, sliceStart);
                long copyTo = Math.Min(endFrame, sliceEnd);
                if (copyTo > copyFrom)
                {
                    Array.Copy(slice.Data, (copyFrom - sliceStart) * frameSize, data, (copyFrom - startFrame) * frameSize, (copyTo - copyFrom) * frameSize);
                }
                sliceStart = sliceEnd;
            }

            var meta = new DataBlockMeta(first.Meta)
            {
                From = startFrame * tick,
                To = endFrame * tick
            };
            return Task.FromResult(new DataBlock<double>(ref data, new[] { frames, first.Dims[1], first.Dims[2] }, meta));
        }

        /// <summary>
        /// The host sends no sensor ROIs.
        /// </summary>
        public Dictionary<int, Frame> GetSensorRois()
        {
            return null;
        }
    }
}
