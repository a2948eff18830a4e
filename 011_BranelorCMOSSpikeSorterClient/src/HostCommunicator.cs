using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.Distributed;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.ProcessCommunication;

namespace Branelor.CMOS.SpikeSorterClient
{
    /// <summary>
    /// The client's end of the sorting protocol with the host (the counterpart of the host's
    /// ClientCommunicator): calls from the host are handed to the <see cref="SorterClient"/>, calls
    /// to the host are sent by method name. Received calls run one after another on the
    /// connection's thread, so the slices of a ROI arrive in order.
    /// </summary>
    internal class HostCommunicator : BaseCommunicator, ISortingProtocol
    {
        private readonly SorterClient client;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="client">Handles the host's calls.</param>
        public HostCommunicator(SorterClient client) : base(false)
        {
            this.client = client;
        }

        /// <inheritdoc/>
        public void InitializeFromData(enChipType chipType, DataSourceInfo dataSource)
        {
            client.OnInitializeFromData(chipType, dataSource);
        }

        /// <inheritdoc/>
        public void AnalyzeRoiData(int index, SpatialRoi roi, RoiData data)
        {
            client.OnRoiData(index, roi, data.Data, true);
        }

        /// <inheritdoc/>
        public void AnalyzeRoiDataPartial(int index, SpatialRoi roi, RoiData data, bool startAnalysis)
        {
            client.OnRoiData(index, roi, data.Data, startAnalysis);
        }

        /// <inheritdoc/>
        public void Start(SettingsSorterGeneral settingsSorter, SettingsPeakDetection settingsPeakDetection, SettingsPostProcessing settingsPostProcessing)
        {
            client.OnStart(settingsSorter, settingsPeakDetection, settingsPostProcessing);
        }

        /// <inheritdoc/>
        public void Cancel()
        {
            client.OnCancel();
        }

        /// <inheritdoc/>
        public void Finish()
        {
            client.OnFinish();
        }

        /// <inheritdoc/>
        public void FinishedRoi(int index, RoiSortingResult result)
        {
            SendOnExecute(Args(index, result), nameof(FinishedRoi));
        }

        /// <inheritdoc/>
        public void ClientStatus(ClientStatus status)
        {
            SendOnExecute(Args(status), nameof(ClientStatus));
        }

        /// <inheritdoc/>
        public void SendNextRoiData()
        {
            SendOnExecute(nameof(SendNextRoiData));
        }
    }
}
