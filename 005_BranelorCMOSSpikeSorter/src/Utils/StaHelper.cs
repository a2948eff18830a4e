/*
 * Feeds unit spike times, together with blocks of sensor data, into StaCreator, which writes its
 * output into the given DataBufferSta. Callers either pass data already loaded or let the helper
 * read it from an IDataSource. When it reads, it blocks on the asynchronous call and hands the
 * value array from one read to the next for reuse. Single-unit overloads copy the caller's
 * SettingsStaCreator into a new StaCreator, while the multi-unit path uses default settings with
 * MinimumEventCount set to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.CMOS.Base;
using Branelor.CMOS.Tools;
using Branelor.CMOS.FileIO;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.CMOS.SpikeSorter.DummyFileIO;

namespace Branelor.CMOS.SpikeSorter.Utils
{
    internal static class StaHelper
    {
        /// <summary>
        /// Reads the whole recording in batches of at most maxBatchDuration, which must be positive
        /// for the loop to end; for example, Duration 250 and batch 100 give reads 0-100, 100-200
        /// and 200-250. One StaCreator instance processes every batch, always with ROI id 0.
        /// </summary>
        public static void CreateSta(DataBufferSta staBuffer, IDataSource dataSource, NeuronUnit unit, SpatialRoi roi, long maxBatchDuration, SettingsStaCreator settings)
        {
            // Create a temporary StaCreator
            StaCreator tmpStaCreator = new StaCreator();
            tmpStaCreator.Settings.Copy(settings);

            // Allocate buffer to read sensor data
            double[] valueBuffer = new double[0];

            for (long currentPosition = 0; currentPosition < dataSource.SourceInfo.Duration; currentPosition += maxBatchDuration)
            {
                // Load batch of data
                DataBlock<double> loadedData = ReadDataBlock(dataSource, roi, currentPosition,
                    Math.Min(currentPosition + maxBatchDuration, dataSource.SourceInfo.Duration), valueBuffer);
                // The array returned by one read is passed into the next read.
                valueBuffer = loadedData.Data;

                // Process data batch
                CreateStaInternal(tmpStaCreator, 0, staBuffer, loadedData, unit);
            }
        }

        public static void CreateSta(DataBufferSta staBuffer, DataBlock<double> buffer, NeuronUnit unit, SettingsStaCreator settings)
        {
            CreateStaInternal(staBuffer, 0, buffer, unit, settings);
        }

        public static void CreateSta(DataBufferSta staBuffer, int roiID, DataBlock<double> buffer, NeuronUnit unit, SettingsStaCreator settings)
        {
            CreateStaInternal(staBuffer, roiID, buffer, unit, settings);
        }

        /// <summary>
        /// Covers every sensor ROI of the source: the given roi is cut down to the part inside each
        /// sensor ROI, ROIs with no sensors in that intersection are skipped, and the sensor ROI's
        /// key is used as the id. valueBuffer is passed by ref so the caller gets the last array
        /// back for reuse.
        /// </summary>
        public static void CreateStas(DataBufferSta staBuffer, IDataSource dataSource, IEnumerable<NeuronUnit> units,
            SpatialRoi roi, long from, long to, ref double[] valueBuffer)
        {
            foreach (var sensorRoi in dataSource.GetSensorRois())
            {
                var currentSensorRoi = roi.GetRoiInFrame(sensorRoi.Value);
                if (currentSensorRoi.SensorCount > 0)
                {
                    DataBlock<double> loadedData = ReadDataBlock(dataSource, currentSensorRoi, from, to, valueBuffer);
                    valueBuffer = loadedData.Data;
                    CreateStaInternal(staBuffer, sensorRoi.Key, loadedData, units);
                }
            }
        }

        /// <summary>
        /// Reads the smallest frame enclosing roi and waits for the task; if the read fails, Wait
        /// throws an AggregateException that wraps the error.
        /// </summary>
        private static DataBlock<double> ReadDataBlock(IDataSource dataSource, SpatialRoi roi, long from, long to, double[] valueBuffer)
        {
            var minRoi = roi.GetMinimalFrameAroundRoi();
            var task = dataSource.ReadSensorDataAsync(minRoi, from, to, valueBuffer);
            task.Wait();
            return task.Result;
        }

        private static void CreateStaInternal(StaCreator staCreator, int roiID, DataBufferSta staBuffer, DataBlock<double> buffer, NeuronUnit unit)
        {
            // Each call wraps the unit's times in a new timestamp buffer, labelled with the unit's
            // RoiIndex and SensorID.
            DataBufferTimestamp tmpTimestamps = new DataBufferTimestamp(new Identifier(), "TimeStamps");
            tmpTimestamps.Add(new UnitInfo(unit.RoiIndex, unit.SensorID, "Unit", true), unit.Time);
            // Runs with no cancellation token.
            staCreator.Process(tmpTimestamps, roiID, buffer, staBuffer, System.Threading.CancellationToken.None, null);
        }

        private static void CreateStaInternal(DataBufferSta staBuffer, int roiID, DataBlock<double> buffer, NeuronUnit unit, SettingsStaCreator settings)
        {
            StaCreator tmpStaCreator = new StaCreator();
            tmpStaCreator.Settings.Copy(settings);
            CreateStaInternal(tmpStaCreator, roiID, staBuffer, buffer, unit);
        }

        /// <summary>
        /// Units get consecutive indices 0, 1, 2 in enumeration order, not their own RoiIndex.
        /// </summary>
        private static void CreateStaInternal(DataBufferSta staBuffer, int roiID, DataBlock<double> buffer, IEnumerable<NeuronUnit> units)
        {
            DataBufferTimestamp tmpTimestamps = new DataBufferTimestamp(new Identifier(), "TimeStampData");
            int unitIdx = 0;
            foreach (var unit in units)
            {
                tmpTimestamps.Add(new UnitInfo(unitIdx, unit.SensorID, "Unit " + unitIdx, true), unit.Time);
                ++unitIdx;
            }

            StaCreator staCreator = new StaCreator();
            // This is the only setting changed from a new StaCreator's defaults.
            staCreator.Settings.MinimumEventCount = 0;
            staCreator.Process(tmpTimestamps, roiID, buffer, staBuffer, System.Threading.CancellationToken.None, null);
        }
    }
}
