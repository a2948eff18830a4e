using System.Collections.Generic;
using System.Threading;
using Branelor.CMOS.SpikeSorter.MatlabPorts;
using Branelor.DataStream;

namespace Branelor.CMOS.SpikeSorter.DataTypes
{
    /// <summary>
    /// Separates the sources (putative neurons) in the data of one ROI.
    /// </summary>
    public interface IRoiProcessing
    {
        /// <summary>
        /// The number of time lags each channel is embedded with.
        /// </summary>
        int Embedding { get; }

        /// <summary>
        /// Bounds of the number of units a ROI may hold.
        /// </summary>
        UnitsPerRoiBoundProvider UnitNumberBounds { get; set; }

        /// <summary>
        /// Separates the sources.
        /// </summary>
        /// <param name="roiChannels">The channel IDs of the ROI, in the order of the embedding.</param>
        /// <param name="sensorData">The data of a frame around the ROI.</param>
        /// <param name="token">Cancels the processing.</param>
        SourceRepresentation Process(List<int> roiChannels, DataBlock<double> sensorData, CancellationToken token);
    }
}
