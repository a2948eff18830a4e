/*
 * Serves as the host's endpoint for one sorting client and works in two directions. Calls the host
 * makes to set up, feed, start, cancel or finish a client are packed with Args and handed to
 * SendOnExecute under the calling method's own name. Calls that report back (a finished RoI, a
 * status, a request for more data) become events carrying this communicator's ID, so one handler
 * can serve many clients.
 */
using System;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;

namespace Branelor.CMOS.SpikeSorter.Distributed {
    public class ClientCommunicator : BaseCommunicator, ISortingProtocol {
        public event EventHandler<RoiFinishedEventArgs> EvtRoiFinished;
        public event EventHandler<NextRoiEventArgs> EvtSendNextRoi;
        public event EventHandler<ClientStatusEventArgs> EvtClientStatus;

        public int ID { get; }

        /// <summary>
        /// ID is set once here and stamped on every event this class raises; ClientConnector takes
        /// it from a counter shared by its pipe and TCP loops.
        /// </summary>
        public ClientCommunicator(int id) : base(true) {
            ID = id;
        }

        public void InitializeFromData(enChipType chipType, DataSourceInfo dataSource) {
            // nameof ties the operation name passed to SendOnExecute to the method name, so
            // renaming any of these methods changes the name that is sent.
            SendOnExecute(Args(chipType, dataSource), nameof(InitializeFromData));
        }

        public void AnalyzeRoiData(int index, SpatialRoi roi, RoiData data) {
            SendOnExecute(Args(index, roi, data), nameof(AnalyzeRoiData));
        }

        /// <summary>
        /// Called by the SortingHost if partially sorting is enabled, sends subset of a RoI
        /// </summary>
        /// <param name="index"></param>
        /// <param name="roi"></param>
        /// <param name="data"></param>
        /// <param name="startAnalysis"></param>
        public void AnalyzeRoiDataPartial(int index, SpatialRoi roi, RoiData data, bool startAnalysis) {
            // The argument order given to Args is index, roi, data, startAnalysis.
            SendOnExecute(Args(index, roi, data, startAnalysis), nameof(AnalyzeRoiDataPartial));
        }

        public void FinishedRoi(int index, RoiSortingResult result) {
            // The null-conditional invoke means a result that arrives with no subscriber is
            // dropped without an error.
            EvtRoiFinished?.Invoke(this, new RoiFinishedEventArgs(ID, index, result));
        }

        public void Start(SettingsSorterGeneral settingsSorter, SettingsPeakDetection settingsPeakDetection, SettingsPostProcessing settingsPostProcessing) {
            SendOnExecute(Args(settingsSorter, settingsPeakDetection, settingsPostProcessing), nameof(Start));
        }

        public void Cancel() {
            // Cancel and Finish pass no arguments, only the operation name.
            SendOnExecute(nameof(Cancel));
        }

        public void Finish() {
            SendOnExecute(nameof(Finish));
        }

        public void ClientStatus(ClientStatus status) {
            EvtClientStatus?.Invoke(this, new ClientStatusEventArgs(ID, status));
        }

        public void SendNextRoiData() {
            // SendData is always true here; this class never uses the constructor's default of
            // false.
            EvtSendNextRoi?.Invoke(this, new NextRoiEventArgs(ID, true));
        }


        public class RoiFinishedEventArgs : EventArgs {
            public RoiFinishedEventArgs(int id, int roiIndex, RoiSortingResult result) {
                ID = id;
                RoiIndex = roiIndex;
                Result = result;
            }

            public int ID { get; set; }
            public int RoiIndex { get; set; }
            public RoiSortingResult Result { get; set; }
        }

        public class NextRoiEventArgs : EventArgs {
            public NextRoiEventArgs(int id, bool sendData = false) {
                ID = id;
                SendData = sendData;
            }

            public int ID { get; set; }

            /// <summary>
            /// True if a new RoiCluster should be sent as the result of request.
            /// False if client should wait for a new Roi
            /// </summary>
            public bool SendData { get; set; }
        }

        public class ClientStatusEventArgs : EventArgs {
            public ClientStatusEventArgs(int id, ClientStatus status) {
                ID = id;
                Status = status;
            }

            public int ID { get; set; }
            public ClientStatus Status { get; set; }
        }
    }
}
