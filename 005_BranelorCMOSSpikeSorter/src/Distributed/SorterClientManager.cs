using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.Settings;

namespace Branelor.CMOS.SpikeSorter.Distributed
{
    /// <summary>
    /// Keeps the remote sorting clients: accepts them while remote sorting is enabled, tells them
    /// the recording and the settings of a run, and passes their requests and results on as events
    /// naming the client.
    /// </summary>
    public class SorterClientManager : IDisposable
    {
        /// <summary>
        /// A client connected or disconnected.
        /// </summary>
        public class ClientConnectionEventArgs : EventArgs
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public ClientConnectionEventArgs(SortingClient sortingClient, bool connected)
            {
                SortingClient = sortingClient;
                Connected = connected;
            }

            /// <summary>
            /// The client.
            /// </summary>
            public SortingClient SortingClient { get; set; }

            /// <summary>
            /// True on connection, false on disconnection.
            /// </summary>
            public bool Connected { get; set; }
        }

        /// <summary>
        /// A client asks for its next ROI.
        /// </summary>
        public class NextRoiEventArgs : EventArgs
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public NextRoiEventArgs(SortingClient sortingClient, bool sendData)
            {
                SortingClient = sortingClient;
                SendData = sendData;
            }

            /// <summary>
            /// The client asking.
            /// </summary>
            public SortingClient SortingClient { get; set; }

            /// <summary>
            /// True if the next ROI and its data should be sent.
            /// </summary>
            public bool SendData { get; set; }
        }

        /// <summary>
        /// A client returned the units of a ROI.
        /// </summary>
        public class RoiFinishedEventArgs : EventArgs
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public RoiFinishedEventArgs(SortingClient sortingClient, int roiIndex, RoiSortingResult result)
            {
                SortingClient = sortingClient;
                RoiIndex = roiIndex;
                Result = result;
            }

            /// <summary>
            /// The client that sorted the ROI.
            /// </summary>
            public SortingClient SortingClient { get; set; }

            /// <summary>
            /// Index of the ROI in the run.
            /// </summary>
            public int RoiIndex { get; set; }

            /// <summary>
            /// The units found.
            /// </summary>
            public RoiSortingResult Result { get; set; }
        }

        /// <summary>
        /// The connections could not be set up.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public ErrorEventArgs(string message)
            {
                Message = message;
            }

            /// <summary>
            /// What went wrong.
            /// </summary>
            public string Message { get; set; }
        }

        private readonly object sync = new object();
        private readonly SettingsSpikeSorterCollection settings;
        private readonly ClientConnector connector;
        private readonly Dictionary<int, SortingClient> clients = new Dictionary<int, SortingClient>();
        private bool enabled;
        private bool running;
        private SettingsCMOSMea meaSettings;
        private DataSourceInfo sourceInfo;

        /// <summary>
        /// A client connected.
        /// </summary>
        public event EventHandler<ClientConnectionEventArgs> EvtClientConnected;

        /// <summary>
        /// A client disconnected; its unfinished jobs are still in its <see cref="SortingClient.Jobs"/>.
        /// </summary>
        public event EventHandler<ClientConnectionEventArgs> EvtClientDisconnected;

        /// <summary>
        /// A client asks for its next ROI (raised on the connection's thread).
        /// </summary>
        public event EventHandler<NextRoiEventArgs> EvtClientRequestNextRoi;

        /// <summary>
        /// A client returned the units of a ROI (raised on the connection's thread).
        /// </summary>
        public event EventHandler<RoiFinishedEventArgs> EvtClientFinishedRoi;

        /// <summary>
        /// The connections could not be set up (e.g. the TCP port is in use).
        /// </summary>
        public event EventHandler<ErrorEventArgs> EvtConnectionError;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The sorter settings; a run sends their current values.</param>
        public SorterClientManager(SettingsSpikeSorterCollection settings)
        {
            this.settings = settings;
            connector = new ClientConnector();
            connector.EvtClientConnected += OnClientConnected;
            connector.EvtClientDisconnected += OnClientDisconnected;
            connector.EvtConnectionError += OnConnectionError;
        }

        /// <summary>
        /// The connected clients by ID (a copy).
        /// </summary>
        public Dictionary<int, SortingClient> Clients
        {
            get
            {
                lock (sync)
                {
                    return new Dictionary<int, SortingClient>(clients);
                }
            }
        }

        /// <summary>
        /// Remote sorting on or off: on accepts clients (named pipe and TCP), off disconnects them.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (value == enabled)
                {
                    return;
                }
                enabled = value;
                if (value)
                {
                    connector.Start();
                }
                else
                {
                    connector.Finish();
                }
            }
        }

        /// <summary>
        /// Sets the chip and the recording of the next run and tells the connected clients (clients
        /// connecting later are told when they connect).
        /// </summary>
        public void Initialize(SettingsCMOSMea meaSettings, DataSourceInfo sourceInfo)
        {
            List<SortingClient> current;
            lock (sync)
            {
                this.meaSettings = meaSettings;
                this.sourceInfo = sourceInfo;
                current = clients.Values.ToList();
            }
            foreach (var client in current)
            {
                client.Communicator.InitializeFromData(meaSettings.Type, sourceInfo);
            }
        }

        /// <summary>
        /// Starts a run on the idle clients: they get the settings and then ask for ROIs. Does
        /// nothing while remote sorting is disabled.
        /// </summary>
        public void Start(CancellationToken token)
        {
            if (!enabled || token.IsCancellationRequested)
            {
                return;
            }
            List<SortingClient> idle;
            lock (sync)
            {
                running = true;
                idle = clients.Values.Where(x => x.State == SortingClient.enState.Idle).ToList();
            }
            foreach (var client in idle)
            {
                StartClient(client);
            }
        }

        /// <summary>
        /// Ends the run: the clients are idle again.
        /// </summary>
        public void Stop()
        {
            lock (sync)
            {
                running = false;
                foreach (var client in clients.Values.Where(x => x.State == SortingClient.enState.Busy))
                {
                    client.State = SortingClient.enState.Idle;
                }
            }
        }

        /// <summary>
        /// Cancels the run on all clients and forgets their jobs.
        /// </summary>
        public void Cancel()
        {
            List<SortingClient> current;
            lock (sync)
            {
                running = false;
                current = clients.Values.ToList();
            }
            foreach (var client in current)
            {
                client.Jobs.Clear();
                client.Communicator.Cancel();
                if (client.State == SortingClient.enState.Busy)
                {
                    client.State = SortingClient.enState.Idle;
                }
            }
        }

        /// <summary>
        /// Disconnects all clients and stops accepting new ones.
        /// </summary>
        public void Finish()
        {
            enabled = false;
            connector.Finish();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Finish();
            connector.Dispose();
        }

        private void StartClient(SortingClient client)
        {
            client.State = SortingClient.enState.Busy;
            client.Communicator.Start(settings.SorterGeneral, settings.PeakDetection, settings.PostProcessing);
        }

        private void OnClientConnected(object sender, ClientConnector.ClientConnectionEventArgs e)
        {
            var client = e.SortingClient;
            var com = client.Communicator;
            com.EvtRoiFinished += (s, a) => EvtClientFinishedRoi?.Invoke(this, new RoiFinishedEventArgs(client, a.RoiIndex, a.Result));
            com.EvtSendNextRoi += (s, a) => EvtClientRequestNextRoi?.Invoke(this, new NextRoiEventArgs(client, a.SendData));
            com.EvtClientStatus += (s, a) => client.Status = a.Status;

            bool startNow;
            SettingsCMOSMea mea;
            DataSourceInfo info;
            lock (sync)
            {
                clients[client.ID] = client;
                mea = meaSettings;
                info = sourceInfo;
                startNow = running && client.State == SortingClient.enState.Idle;
            }
            if (mea != null && info != null)
            {
                com.InitializeFromData(mea.Type, info);
            }
            EvtClientConnected?.Invoke(this, new ClientConnectionEventArgs(client, true));
            if (startNow)
            {
                StartClient(client);
            }
        }

        private void OnClientDisconnected(object sender, ClientConnector.ClientConnectionEventArgs e)
        {
            lock (sync)
            {
                clients.Remove(e.SortingClient.ID);
            }
            EvtClientDisconnected?.Invoke(this, new ClientConnectionEventArgs(e.SortingClient, false));
        }

        private void OnConnectionError(object sender, ClientConnector.ErrorEventArgs e)
        {
            EvtConnectionError?.Invoke(this, new ErrorEventArgs(e.Message));
        }
    }
}
