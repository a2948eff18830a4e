/*
 * Locates a sorted unit on the sensor and computes its quality measures from spike-triggered
 * averages. Each public entry point builds STAs of the raw data around the unit's spikes with
 * shared window settings, copies the ROI channels' STA traces into the unit, and then calls one
 * core routine. That routine picks the channel whose STA deviates most from its own median and
 * sets the unit's sensor ID and grid position from it. It divides that deviation by the channel's
 * noise to get the SNR and takes skewness and kurtosis from the unit's source signal.
 */
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.DataStream;
using Branelor.MathTools.Statistics;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.Utils;
using Branelor.CMOS.Tools;
using Branelor.MathTools.MathNetHelpers;
using Branelor.MathTools.SignalProcessing;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;

namespace Branelor.CMOS.SpikeSorter.MatlabPorts
{
    public static class UnitLocator
    {
        /// <summary>
        /// Returns the raw trace of one channel from its channel index and sensor row and column,
        /// so the core routine does not depend on how the data is stored.
        /// </summary>
        private delegate Vector<double> DelegateGetChannelData(int index, int row, int column);


		/// <summary>
		/// Uses only the first STA block stored for the ROI and skips ROI channels outside that
		/// block's region. When no STA exists or none was built, it returns a failure tuple before
		/// the unit's STA or measures are set.
		/// </summary>
		public static async Task<ResultTuple> ExtractInformation(NeuronUnit unit, DataBlock<double> rawData, SettingsCMOSMea meaSettings)
        {
            var staBuffer = new DataBufferSta();

            var channelConverter = new ChannelNumberConverter(meaSettings.SensorFrame);
            var roiChannels = ChannelNumberConverter.GetChannelIDs(unit.Roi, meaSettings);


            // Create STAs
            var staSettings = CreateStaSettings();
            StaHelper.CreateSta(staBuffer, rawData, unit, staSettings);


            // Get Sta Data
            var staData = new Dictionary<int, double[]>();
            if (staBuffer.Contains(unit.RoiIndex))
            {
                if (staBuffer.GetN(unit.RoiIndex) == 0)
                    return ResultTuple.CreateFailTuple("No STAs created, possibly because the timestamps were too close to the beginning or end of the file!");

                var staDataBlock = staBuffer.Get(unit.RoiIndex, 0);
                foreach (var each in roiChannels)
                {
                    var position = channelConverter.GetRowColOnSensor(each);
                    // Containes takes the column first, then the row.
                    if (staDataBlock.Meta.Region.Containes(position.Column, position.Row))
                    {
                        var staPosition = channelConverter.GetRowColInDataBlock(each, staDataBlock.Meta.Region);
                        staData.Add(each, staDataBlock.Get(staPosition.Column, staPosition.Row));
                    }
                }
                unit.STA.Set(staData, staSettings.PreSpikeInterval, staSettings.PostSpikeInterval, rawData.Meta.Tick);
            }
            else
            {
                return ResultTuple.CreateFailTuple("No STAs created!");
            }

            // Calculate stats
            await GetLocationAndMeasures(unit, rawData, meaSettings);

            return ResultTuple.CreateOkTuple();
		}

        /// <summary>
        /// Builds STAs from each keyed raw block and gathers channels from every STA block. A
        /// channel found in several blocks keeps the trace of the last block visited, and the tick
        /// stored with the STA is also that of the last block.
        /// </summary>
        public static async Task<ResultTuple> ExtractInformation(NeuronUnit unit, Dictionary<int, DataBlock<double>> roiRawData, SettingsCMOSMea meaSettings)
        {
	        var staBuffer = new DataBufferSta();

	        var channelConverter = new ChannelNumberConverter(meaSettings.SensorFrame);


	        // Create STAs
	        var staSettings = CreateStaSettings();
	        foreach (var rawData in roiRawData)
	        {
		        StaHelper.CreateSta(staBuffer, rawData.Key, rawData.Value, unit, staSettings);
	        }


	        var staData = new Dictionary<int, double[]>();
	        var tick = -1L;


	        // Get Sta Data
	        if (staBuffer.Contains(unit.RoiIndex))
	        {
		        if (staBuffer.GetN(unit.RoiIndex) == 0)
			        return ResultTuple.CreateFailTuple("No STAs created, possibly because the timestamps were too close to the beginning or end of the file!w");

		        var STAs = staBuffer.Get(unit.RoiIndex);
		        foreach (var blockNr in STAs.Keys)
		        {
			        var staDataBlock = STAs[blockNr];

			        tick = staDataBlock.Meta.Tick;

			        // The ROI is clipped to this block's region first, so each block lists only
			        // its own channels.
			        var roiChannels = ChannelNumberConverter.GetChannelIDs(unit.Roi.GetRoiInFrame(staDataBlock.Meta.Region), meaSettings);
			        foreach (var each in roiChannels)
			        {
				        var position = channelConverter.GetRowColOnSensor(each);
				        if (staDataBlock.Meta.Region.Containes(position.Column, position.Row))
				        {
					        var staPosition = channelConverter.GetRowColInDataBlock(each, staDataBlock.Meta.Region);
					        staData[each] = staDataBlock.Get(staPosition.Column, staPosition.Row);
				        }
			        }
		        }
		        unit.STA.Set(staData, staSettings.PreSpikeInterval, staSettings.PostSpikeInterval, tick);
	        }
	        else
	        {
		        return ResultTuple.CreateFailTuple("No STAs created!");
	        }


	        // Calculate stats
	        await GetLocationAndMeasures(unit, roiRawData, meaSettings);

	        return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Settings shared by all three entry points: no minimum event count and a 2000 µs window
        /// on each side of a spike.
        /// </summary>
        private static SettingsStaCreator CreateStaSettings()
        {
	        var staSettings = new SettingsStaCreator("")
	        {
		        MinimumEventCount = 0,
		        PreSpikeInterval = 2000, // µs
		        PostSpikeInterval = 2000 // µs
	        };
	        return staSettings;
        }

        /// <summary>
        /// StaHelper reads the data source in batches no longer than maxBatchDuration. Only the
        /// first STA block is used, and every ROI channel is looked up in it without a region
        /// check.
        /// </summary>
        public static async Task<ResultTuple> ExtractInformationBatched(NeuronUnit unit, IDataSource dataSource, long maxBatchDuration, SettingsCMOSMea meaSettings)
        {
            var staBuffer = new DataBufferSta();
           
            var channelConverter = new ChannelNumberConverter(dataSource.SourceInfo.SensorFrame);
            var roiChannels = ChannelNumberConverter.GetChannelIDs(unit.Roi, meaSettings);


            // Create STAs
            var staSettings = CreateStaSettings();
            StaHelper.CreateSta(staBuffer, dataSource, unit, unit.Roi, maxBatchDuration, staSettings);


            // Get Sta Data
            var staData = new Dictionary<int, double[]>();
            if (staBuffer.Contains(unit.RoiIndex))
            {
                if (staBuffer.GetN(unit.RoiIndex) == 0)
                    return ResultTuple.CreateFailTuple("No STAs created, possibly because the timestamps were too close to the beginning or end of the file!w");

                var staBatch = staBuffer.Get(unit.RoiIndex, 0);

                foreach (var each in roiChannels)
                {
                    var position = channelConverter.GetRowColInDataBlock(each, staBatch.Meta.Region);
                    staData.Add(each, staBatch.Get(position.Column, position.Row));
                }
            }
            else
            {
                return ResultTuple.CreateFailTuple("No STAs created!");
            }
            // This call runs only when an STA exists for the ROI index.
            unit.STA.Set(staData, staSettings.PreSpikeInterval, staSettings.PostSpikeInterval, dataSource.SourceInfo.Tick);

            // Calculate stats
            await GetLocationAndMeasures(unit, dataSource, meaSettings);

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Each call reads a single-electrode frame from the source and blocks the calling thread
        /// until that read completes. It then maps the channel into the region of the block it got
        /// back.
        /// </summary>
        private static DelegateGetChannelData GetChannelDataFromDataSource(IDataSource dataSource)
        {
            return delegate (int index, int row, int column) {
                var region = new Frame(column, row, column, row); // get one point
                var readSensorTask = dataSource.ReadSensorDataAsync(region);
                readSensorTask.Wait();
                var block = readSensorTask.Result;
                var converter = new ChannelNumberConverter(dataSource.SourceInfo.SensorFrame);
                var position = converter.GetRowColInDataBlock(index, block.Meta.Region);
                return block.Get(position.Column, position.Row).ToVector();
            };
        }

        /// <summary>
        /// Reads straight from the in-memory block; only the channel index is used, not the row and
        /// column.
        /// </summary>
        private static DelegateGetChannelData GetChannelDataFromDataBlock(DataBlock<double> rawData, SettingsCMOSMea meaSettings)
        {
            return delegate (int index, int row, int column) {
                var converter = new ChannelNumberConverter(meaSettings.SensorFrame);
                var position = converter.GetRowColInDataBlock(index, rawData.Meta.Region);
                return rawData.Get(position.Column, position.Row).ToVector();
            };
        }

        /// <summary>
        /// Uses the first block, in dictionary order, whose region contains the position, and
        /// returns null when no block does.
        /// </summary>
        private static DelegateGetChannelData GetChannelDataFromDataBlocks(Dictionary<int, DataBlock<double>> rawData, SettingsCMOSMea meaSettings)
        {
	        return delegate (int index, int row, int column)
	        {
		        var converter = new ChannelNumberConverter(meaSettings.SensorFrame);

		        foreach (var block in rawData.Values)
		        {
					if (block.Meta.Region.Containes(column, row))
					{
						var position = converter.GetRowColInDataBlock(index, block.Meta.Region);
				        return block.Get(position.Column, position.Row).ToVector();
					}
		        }
		        return null;
	        };
        }

		/// <summary>
		/// Extracts and computes the SensorID, Location (row and column), SNR, Skewness and Kurtosis parameters for the given unit.
		/// </summary>
		/// <param name="neuron">The neuron whose parameters are to be extracted and computed.</param>
		/// <param name="GetChannelData">Provides the raw data of a single channel.</param>
        private static async Task GetLocationAndMeasures(NeuronUnit neuron, DelegateGetChannelData GetChannelData, SettingsCMOSMea meaSettings)
        {

            // Calculate SensorID, Location (row and column) 
            var max = Double.MinValue;
            // Stays -1 if the STA holds no channels.
            var maxIndex = -1;
            var staData = await neuron.STA.GetAsync();
            foreach (var eachKey in staData.Keys)
            {
                // Measured from the STA's median, so that a sensor's DC offset (unfiltered data)
                // does not count as the unit's signal.
                var median = Statistics.Median(staData[eachKey]);
                // For example, an STA with maximum 10, minimum -30 and median 2 scores max(8, 32)
                // = 32, so negative and positive deflections count alike.
                var maxStaValue = Math.Max(Statistics.Maximum(staData[eachKey]) - median, median - Statistics.Minimum(staData[eachKey]));
                // Strictly greater, so on a tie the first channel in key order wins.
                if (maxStaValue > max)
                {
                    max = maxStaValue;
                    maxIndex = eachKey;
                }
            }

            neuron.SensorID = maxIndex;

            // Fill location:
            var siteInfo = meaSettings.GetSensorInfo(neuron.SensorID);
            // Row comes from GridY and Column from GridX, and the delegate receives them in that
            // order.
            neuron.Row = siteInfo.GridY;
            neuron.Column = siteInfo.GridX;

            // Reads the raw, not averaged, trace of the chosen channel for the noise estimate.
            var channelData = GetChannelData(maxIndex, neuron.Row, neuron.Column);

            // Calculate SNR
            var noise = NoiseEstimate.MedianAbsoluteDeviation(channelData);
            // STA peak deviation over the median absolute deviation of the raw channel; for
            // example, 32 over a noise of 4 gives 8.
            neuron.SNR = max / noise;

            // Calculate Skewness and Kurtosis
            var skewness_kurtosis = Statistics.SkewnessKurtosis(await neuron.SourceSignal.GetAsync());
            neuron.Skewness = skewness_kurtosis.Item1;
            // The added 3 is the offset between excess and plain kurtosis, so the stored value is
            // in the plain form if Item2 is excess kurtosis.
            neuron.Kurtosis = skewness_kurtosis.Item2 + 3;
        }


        /// <summary>
        /// Extracts and computes the SensorID, Location (row and column), SNR, Skewness and Kurtosis parameters for the given unit.
        /// </summary>
        /// <param name="neuron">The neuron whose parameters are to be extracted and computed.</param>
        /// <param name="dataSource">The data source that holds neuron information.</param>
        private static async Task GetLocationAndMeasures(NeuronUnit neuron, IDataSource dataSource, SettingsCMOSMea meaSettings)
        {
            // Each overload only picks the channel-reading delegate that fits its data type.
            await GetLocationAndMeasures(neuron, GetChannelDataFromDataSource(dataSource), meaSettings);
        }

        private static async Task GetLocationAndMeasures(NeuronUnit neuron, DataBlock<double> rawData, SettingsCMOSMea meaSettings)
        {
	        await GetLocationAndMeasures(neuron, GetChannelDataFromDataBlock(rawData, meaSettings), meaSettings);
        }

		private static async Task GetLocationAndMeasures(NeuronUnit neuron, Dictionary<int, DataBlock<double>> rawData, SettingsCMOSMea meaSettings)
        {
	        await GetLocationAndMeasures(neuron, GetChannelDataFromDataBlocks(rawData, meaSettings), meaSettings);
        }
	}
}
