using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.CMOS.Base;
using Branelor.DataStream;

namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// Builds spike-triggered averages (STAs): for each unit of a time stamp buffer the sensor data of
    /// every ROI block is averaged over the windows [t - Pre, t + Post) around the unit's time stamps
    /// that lie completely inside the block. Repeated calls (segment after segment) extend the STAs
    /// already in the STA buffer, weighted by their sweep counts.
    /// </summary>
    public class StaCreator
    {
        /// <summary>
        /// Gets the settings used by Process.
        /// </summary>
        public SettingsStaCreator Settings { get; private set; }

        /// <summary>
        /// Initializes a creator with default settings.
        /// </summary>
        public StaCreator()
        {
            Settings = new SettingsStaCreator("SettingsStaCreator");
        }

        /// <summary>
        /// Averages the sensor data of every ROI of the sensor buffer around the time stamps of each unit.
        /// </summary>
        /// <param name="timeStamps">The units and their time stamps (µs).</param>
        /// <param name="sensorData">The sensor data blocks by ROI.</param>
        /// <param name="staBuffer">Receives the STAs by unit and ROI.</param>
        /// <param name="cancellationToken">Stops after the current unit.</param>
        /// <param name="progressHandler">Receives 0..100, or null.</param>
        public void Process(DataBufferTimestamp timeStamps, DataBufferSensor<double> sensorData, DataBufferSta staBuffer, CancellationToken cancellationToken, IProgress<int> progressHandler = null)
        {
            if (sensorData == null)
            {
                return;
            }
            Process(timeStamps, new Dictionary<int, DataBlock<double>>(sensorData.Entities), staBuffer, cancellationToken, progressHandler);
        }

        /// <summary>
        /// Averages one data block (stored as ROI roiID) around the time stamps of each unit.
        /// </summary>
        /// <param name="timeStamps">The units and their time stamps (µs).</param>
        /// <param name="roiID">The ROI ID the STAs are stored under.</param>
        /// <param name="data">The sensor data.</param>
        /// <param name="staBuffer">Receives the STAs by unit and ROI.</param>
        /// <param name="cancellationToken">Stops after the current unit.</param>
        /// <param name="progressHandler">Receives 0..100, or null.</param>
        public void Process(DataBufferTimestamp timeStamps, int roiID, DataBlock<double> data, DataBufferSta staBuffer, CancellationToken cancellationToken, IProgress<int> progressHandler = null)
        {
            Process(timeStamps, new Dictionary<int, DataBlock<double>> { { roiID, data } }, staBuffer, cancellationToken, progressHandler);
        }

        private void Process(DataBufferTimestamp timeStamps, Dictionary<int, DataBlock<double>> blocks, DataBufferSta staBuffer, CancellationToken cancellationToken, IProgress<int> progressHandler)
        {
            if (timeStamps == null || staBuffer == null)
            {
                return;
            }
            long preInterval = Settings.PreSpikeInterval;
            long postInterval = Settings.PostSpikeInterval;
            int minimumEventCount = Settings.MinimumEventCount;
            var units = timeStamps.Get();
            int done = 0;
            foreach (var unit in units.OrderBy(u => u.Key))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                var info = unit.Value.SourceInfo;
                int unitID = info.ID;
                // The sweeps are counted per unit; all ROI blocks of one call span the same time.
                int oldSweeps = staBuffer.Contains(unitID) ? staBuffer.GetN(unitID) : 0;
                var oldBlocks = staBuffer.Contains(unitID) ? staBuffer.Get(unitID) : new Dictionary<int, DataBlock<double>>();

                var newStas = new Dictionary<int, DataBlock<double>>();
                int newSweeps = 0;
                foreach (var roi in blocks)
                {
                    if (roi.Value == null || roi.Value.IsEmpty() || roi.Value.Meta.Tick <= 0)
                    {
                        continue;
                    }
                    DataBlock<double> oldBlock;
                    oldBlocks.TryGetValue(roi.Key, out oldBlock);
                    int sweeps;
                    newStas[roi.Key] = Average(roi.Value, unit.Value.TimeStamps, preInterval, postInterval, oldBlock, oldBlock == null ? 0 : oldSweeps, out sweeps);
                    newSweeps = Math.Max(newSweeps, sweeps);
                }
                // A unit with enough time stamps in all is kept from its first sweep on, so that STAs
                // built chunk by chunk (fewer sweeps per chunk than the minimum) still add up.
                int sweepsSoFar = oldSweeps + newSweeps;
                if (newStas.Count > 0 && (sweepsSoFar >= minimumEventCount || (sweepsSoFar > 0 && unit.Value.TimeStamps.Count >= minimumEventCount)))
                {
                    foreach (var sta in newStas)
                    {
                        staBuffer.Add(unitID, info, sta.Key, sta.Value, oldSweeps + newSweeps);
                    }
                }
                done++;
                progressHandler?.Report(100 * done / units.Count);
            }
        }

        /// <summary>
        /// Averages the windows around the time stamps inside the block, combined with an earlier STA
        /// of oldSweeps sweeps (if its shape matches). The STA's meta is the block's with From = -Pre,
        /// To = Post (µs relative to the time stamp).
        /// </summary>
        internal static DataBlock<double> Average(DataBlock<double> block, List<long> timeStamps, long preInterval, long postInterval, DataBlock<double> oldSta, int oldSweeps, out int sweeps)
        {
            long tick = block.Meta.Tick;
            int pre = (int)(preInterval / tick);
            int post = (int)(postInterval / tick);
            int frames = block.Dims[0];
            int frameSize = block.Dims[1] * block.Dims[2];
            int length = (pre + post) * frameSize;

            var meta = new DataBlockMeta(block.Meta)
            {
                From = -pre * tick,
                To = post * tick,
                Tick = tick
            };
            var sta = new DataBlock<double>(new[] { pre + post, block.Dims[1], block.Dims[2] }, meta);
            var sum = sta.Data;

            sweeps = 0;
            if (timeStamps != null)
            {
                foreach (long t in timeStamps)
                {
                    long offset = t - block.Meta.From;
                    if (offset < 0)
                    {
                        continue;
                    }
                    long index = offset / tick;
                    if (index - pre < 0 || index + post > frames)
                    {
                        continue;
                    }
                    long start = (index - pre) * frameSize;
                    for (int k = 0; k < length; k++)
                    {
                        sum[k] += block.Data[start + k];
                    }
                    sweeps++;
                }
            }

            bool combine = oldSta != null && oldSweeps > 0 && oldSta.Data.Length == sum.Length;
            int total = sweeps + (combine ? oldSweeps : 0);
            if (total > 0)
            {
                for (int k = 0; k < length; k++)
                {
                    double value = sum[k] + (combine ? oldSta.Data[k] * oldSweeps : 0);
                    sum[k] = value / total;
                }
            }
            return sta;
        }
    }
}
