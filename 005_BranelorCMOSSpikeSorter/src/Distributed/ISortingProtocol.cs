using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.Settings;

namespace Branelor.CMOS.SpikeSorter.Distributed
{
    /// <summary>
    /// The calls between the sorting host and a remote sorting client. Both ends implement it: a
    /// call on one end is sent by method name and runs the method of the same name on the other.
    /// </summary>
    public interface ISortingProtocol
    {
        /// <summary>
        /// Host to client: the chip and the recording the ROIs come from.
        /// </summary>
        void InitializeFromData(enChipType chipType, DataSourceInfo dataSource);

        /// <summary>
        /// Host to client: sort a ROI with its whole data.
        /// </summary>
        void AnalyzeRoiData(int index, SpatialRoi roi, RoiData data);

        /// <summary>
        /// Host to client: one time slice of the data of a ROI, in order; the ROI is sorted once
        /// startAnalysis is true.
        /// </summary>
        void AnalyzeRoiDataPartial(int index, SpatialRoi roi, RoiData data, bool startAnalysis);

        /// <summary>
        /// Host to client: the settings of the run; the client then asks for ROIs.
        /// </summary>
        void Start(SettingsSorterGeneral settingsSorter, SettingsPeakDetection settingsPeakDetection, SettingsPostProcessing settingsPostProcessing);

        /// <summary>
        /// Host to client: abort the running ROIs.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Host to client: the host closes the connection.
        /// </summary>
        void Finish();

        /// <summary>
        /// Client to host: the units of a sorted ROI.
        /// </summary>
        void FinishedRoi(int index, RoiSortingResult result);

        /// <summary>
        /// Client to host: the client's load.
        /// </summary>
        void ClientStatus(ClientStatus status);

        /// <summary>
        /// Client to host: the client can take the next ROI.
        /// </summary>
        void SendNextRoiData();
    }
}
