using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.MatlabPorts;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.MathTools.Clustering;

namespace Branelor.CMOS.SpikeSorterClient
{
    /// <summary>
    /// The project's sorter, run on one ROI that the host sent. The units keep their source signal
    /// in memory, because the host moves it into its own cache when the result arrives.
    /// </summary>
    internal class ClientSorterControl : SorterControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dataSource">The data of the ROI.</param>
        /// <param name="meaSettings">The chip.</param>
        public ClientSorterControl(IDataSource dataSource, SettingsCMOSMea meaSettings)
            : base(dataSource, meaSettings, 1)
        {
        }

        /// <summary>
        /// Takes the host's settings, as the spike sorter tool does for its own sorter. The
        /// computing and redundancy settings are not sent: batching keeps its default and the host
        /// removes redundant units.
        /// </summary>
        public void ApplySettings(SettingsSorterGeneral general, SettingsPeakDetection peakDetection, SettingsPostProcessing postProcessing)
        {
            RoiProcessing.UnitNumberBounds = new UnitsPerRoiBoundProvider(general, SpikeSorterTool.GetSensorArea(DataSource.SourceInfo.Type));
            OnlinePcaAlgorithm = general.OnlinePcaAlgorithm;

            var roiProcessingIca = RoiProcessing as RoiProcessingIca;
            if (roiProcessingIca != null)
            {
                roiProcessingIca.Embedding = general.Embedding;
                roiProcessingIca.IcaMaxIterations = general.IcaMaxIterations;
                roiProcessingIca.IcaTolerance = Math.Pow(10, general.IcaToleranceExponent);
                roiProcessingIca.IcaFixedInitialization = general.IcaFixedInitialization;
                roiProcessingIca.PeakDetectionThreshold = (double)peakDetection.PeakDetectionThreshold;
                roiProcessingIca.MinPeaksPerSecond = postProcessing.NoiseRejectionMinPeaksPerSecond;
                roiProcessingIca.EnableMinPeaksCriterion = postProcessing.NoiseRejectionEnableMinPeaksCriterion;
                roiProcessingIca.MinAbsoluteSkewness = (double)postProcessing.NoiseRejectionMinAbsoluteSkewness;
            }

            UpsamplingTick = peakDetection.Upsampling.Upsample ? peakDetection.Upsampling.Tick : DataSource.SourceInfo.Tick;
            PeakDetectorNoiseFactor = (double)peakDetection.PeakDetectionThreshold;

            SpikeTimeIdentification.AmplitudeClustering = new ExponentialGMMClustering();
            SpikeTimeIdentification.MaxRSTD = (double)postProcessing.NoiseRejectionMaxRSTD;
            SpikeTimeIdentification.ClusterMergeThreshold = (double)peakDetection.PeakDetectionClusterMergeThreshold;
            SpikeTimeIdentification.CutoutWidth = peakDetection.PeakDetectionCutoutWidth;
            SpikeTimeIdentification.FixedSeed = general.IcaFixedInitialization;
        }

        /// <summary>
        /// Sorts the ROI.
        /// </summary>
        /// <param name="roiIndex">Index of the ROI in the host's run.</param>
        /// <param name="roi">The ROI.</param>
        /// <param name="token">Cancels the sorting.</param>
        /// <returns>The units found (none if the sorting failed).</returns>
        public async Task<RoiSortingResult> SortRoiAsync(int roiIndex, SpatialRoi roi, CancellationToken token)
        {
            var units = new ConcurrentBag<NeuronUnit>();
            await ProcessRoiAndStoreResults(roiIndex, roi, units, token);
            return new RoiSortingResult(units.OrderBy(x => x.ID).ToList());
        }

        /// <summary>
        /// Keeps the source signal in the unit (the client has no cache).
        /// </summary>
        protected override Task UpdateSourceSignalSource(NeuronUnit unit)
        {
            return Task.FromResult(0);
        }
    }
}
