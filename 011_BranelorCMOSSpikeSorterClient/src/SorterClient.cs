using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.Distributed;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.DataStream;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;
using Branelor.ProcessCommunication.TCP;

namespace Branelor.CMOS.SpikeSorterClient
{
    /// <summary>
    /// Sorts ROIs for a running CMOS-MEA-Tools: connects to it as its settings say (named pipes to a
    /// host name, or TCP to an address), then sorts each ROI the host sends, returns the units and
    /// asks for the next ROI. It reports its load every few seconds and connects again when the
    /// connection ends.
    /// </summary>
    internal class SorterClient
    {
        /// <summary>
        /// Application name both ends of the connection share.
        /// </summary>
        public const string ApplicationName = "CMOS-MEA-Tools";

        /// <summary>
        /// The host's TCP port.
        /// </summary>
        public const int TcpPort = 56999;

        /// <summary>
        /// How long a pipe connection attempt waits for the host (ms).
        /// </summary>
        private const int pipeTimeout = 5000;

        /// <summary>
        /// Wait between connection attempts (ms).
        /// </summary>
        private const int retryDelay = 2000;

        /// <summary>
        /// Interval of the load reports (ms).
        /// </summary>
        private const int statusInterval = 2000;

        private readonly ApplicationSettings settings;
        private readonly HostCommunicator communicator;
        private readonly object sync = new object();
        private readonly Dictionary<int, List<DataBlock<double>>> partialData = new Dictionary<int, List<DataBlock<double>>>();
        private SettingsCMOSMea meaSettings;
        private DataSourceInfo sourceInfo;
        private SettingsSorterGeneral settingsGeneral;
        private SettingsPeakDetection settingsPeakDetection;
        private SettingsPostProcessing settingsPostProcessing;
        private CancellationTokenSource runCancellation = new CancellationTokenSource();
        private volatile ConnectionBase connection;
        private int activeRois;
        private TimeSpan lastCpuTime;
        private DateTime lastStatusTime = DateTime.UtcNow;

        /// <summary>
        /// A line for the log (raised on worker threads).
        /// </summary>
        public event EventHandler<string> EvtLog;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">Where the host is and how to reach it.</param>
        public SorterClient(ApplicationSettings settings)
        {
            this.settings = settings;
            communicator = new HostCommunicator(this);
            NumWorkers = Math.Max(1, Environment.ProcessorCount / 2);
        }

        /// <summary>
        /// How many ROIs are sorted at the same time.
        /// </summary>
        public int NumWorkers { get; set; }

        /// <summary>
        /// True while connected to the host.
        /// </summary>
        public bool IsConnected => connection?.IsConnected == true;

        /// <summary>
        /// Connects to the host and serves it until the token is cancelled; after a lost
        /// connection, or while no host is found, it tries again every few seconds.
        /// </summary>
        public async Task RunAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var current = await ConnectAsync();
                if (current == null)
                {
                    await Delay(retryDelay, token);
                    continue;
                }

                Log("Connected to " + current.RemoteHostname + " (" + settings.DefaultConnectionProtocol + ")");
                var disconnected = new TaskCompletionSource<bool>();
                current.EvtState += (s, e) =>
                {
                    if (e.State == enState.Disconnected)
                    {
                        disconnected.TrySetResult(true);
                    }
                };
                connection = current;
                using (token.Register(() => current.Close(false)))
                {
                    while (current.IsConnected && !token.IsCancellationRequested)
                    {
                        await Task.WhenAny(disconnected.Task, Delay(statusInterval, token));
                        if (current.IsConnected)
                        {
                            SendStatus();
                        }
                    }
                }
                current.Dispose();
                connection = null;
                CancelRun();
                Log("Disconnected");
            }
        }

        /// <summary>
        /// One connection attempt as the settings say; null if no host answered.
        /// </summary>
        private async Task<ConnectionBase> ConnectAsync()
        {
            enConnectionResult result;
            ConnectionBase newConnection;
            if (settings.DefaultConnectionProtocol == ApplicationSettings.enConnectionProtocol.TCP)
            {
                var tcp = new TCPClient(communicator, new TcpServerConfig(ApplicationName, TcpPort));
                newConnection = tcp;
                result = await tcp.Connect(settings.DefaultIPAddress.ToString());
            }
            else
            {
                var pipe = new PipeClient(communicator, new PipeServerConfig(ApplicationName, "AldaTroIn", "AldaTroOut", pipeTimeout));
                newConnection = pipe;
                result = await pipe.Connect(settings.DefaultHostname);
            }

            if (result == enConnectionResult.Success)
            {
                return newConnection;
            }
            newConnection.Dispose();
            return null;
        }

        private static async Task Delay(int milliseconds, CancellationToken token)
        {
            try
            {
                await Task.Delay(milliseconds, token);
            }
            catch (TaskCanceledException)
            {
            }
        }

        #region calls from the host

        /// <summary>
        /// The host names the chip and the recording the next ROIs come from.
        /// </summary>
        internal void OnInitializeFromData(enChipType chipType, DataSourceInfo info)
        {
            lock (sync)
            {
                meaSettings = new SettingsCMOSMea(chipType);
                sourceInfo = info;
            }
            Log("Recording: " + chipType + ", " + info.Duration / 1000 + " ms");
        }

        /// <summary>
        /// The host starts a run with these settings: the client asks for a ROI per free worker.
        /// </summary>
        internal void OnStart(SettingsSorterGeneral general, SettingsPeakDetection peakDetection, SettingsPostProcessing postProcessing)
        {
            int free;
            lock (sync)
            {
                settingsGeneral = general;
                settingsPeakDetection = peakDetection;
                settingsPostProcessing = postProcessing;
                if (runCancellation.IsCancellationRequested)
                {
                    runCancellation = new CancellationTokenSource();
                }
                free = Math.Max(0, NumWorkers - activeRois);
            }
            Log("Run started");
            for (int i = 0; i < free; i++)
            {
                communicator.SendNextRoiData();
            }
        }

        /// <summary>
        /// Data of a ROI arrived: the whole ROI, or one time slice of it. The ROI is sorted once its
        /// last slice is there.
        /// </summary>
        internal void OnRoiData(int index, SpatialRoi roi, DataBlock<double> data, bool last)
        {
            List<DataBlock<double>> slices;
            CancellationToken token;
            lock (sync)
            {
                if (!partialData.TryGetValue(index, out slices))
                {
                    slices = new List<DataBlock<double>>();
                    partialData[index] = slices;
                }
                slices.Add(data);
                if (!last)
                {
                    return;
                }
                partialData.Remove(index);
                token = runCancellation.Token;
                activeRois++;
            }

            Task.Run(() => SortRoiAsync(index, roi, slices, token));
        }

        /// <summary>
        /// The host cancels the run: running ROIs are abandoned and nothing is returned for them.
        /// </summary>
        internal void OnCancel()
        {
            CancelRun();
            Log("Run cancelled");
        }

        /// <summary>
        /// The host closes the connection.
        /// </summary>
        internal void OnFinish()
        {
            CancelRun();
            connection?.Close(true);
        }

        private void CancelRun()
        {
            lock (sync)
            {
                runCancellation.Cancel();
                partialData.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Sorts a ROI with the project's sorter, sends the units and the client's load, and asks
        /// for the next ROI. A failed ROI is returned without units, so the host's run goes on.
        /// </summary>
        private async Task SortRoiAsync(int index, SpatialRoi roi, List<DataBlock<double>> slices, CancellationToken token)
        {
            RoiSortingResult result;
            var stopwatch = Stopwatch.StartNew();
            Log("ROI " + (index + 1) + ": sorting " + roi.SensorCount + " sensors");
            try
            {
                SettingsCMOSMea mea;
                DataSourceInfo info;
                lock (sync)
                {
                    mea = meaSettings;
                    info = sourceInfo;
                }
                var control = new ClientSorterControl(new RoiDataSource(info, slices), mea);
                control.ApplySettings(settingsGeneral, settingsPeakDetection, settingsPostProcessing);
                result = await control.SortRoiAsync(index, roi, token);
            }
            catch (Exception ex)
            {
                Log("ROI " + (index + 1) + ": error: " + ex.Message);
                result = new RoiSortingResult();
            }
            finally
            {
                lock (sync)
                {
                    activeRois--;
                }
            }

            if (token.IsCancellationRequested)
            {
                return;
            }
            Log("ROI " + (index + 1) + ": " + result.Units.Count + " units in " + stopwatch.ElapsedMilliseconds / 1000.0 + " s");
            communicator.FinishedRoi(index, result);
            SendStatus();
            communicator.SendNextRoiData();
        }

        /// <summary>
        /// Sends the client's load: the process's share of all processors since the last report,
        /// the machine's memory in use, and the busy and all workers.
        /// </summary>
        private void SendStatus()
        {
            var now = DateTime.UtcNow;
            var cpuTime = Process.GetCurrentProcess().TotalProcessorTime;
            double elapsed = (now - lastStatusTime).TotalMilliseconds * Environment.ProcessorCount;
            int cpu = elapsed > 0 ? (int)Math.Min(100, 100 * (cpuTime - lastCpuTime).TotalMilliseconds / elapsed) : 0;
            lastCpuTime = cpuTime;
            lastStatusTime = now;

            communicator.ClientStatus(new ClientStatus
            {
                CpuLoadPercentage = cpu,
                MemoryLoadPercentage = GetMemoryLoad(),
                NumActiveThreads = activeRois,
                NumTotalThreads = NumWorkers
            });
        }

        /// <summary>
        /// Memory in use of the machine (%), from /proc/meminfo; 0 where that is not available.
        /// </summary>
        private static int GetMemoryLoad()
        {
            try
            {
                var values = File.ReadAllLines("/proc/meminfo")
                    .Select(x => x.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    .Where(x => x.Length >= 2)
                    .ToDictionary(x => x[0], x => double.Parse(x[1]));
                return (int)(100 * (1 - values["MemAvailable"] / values["MemTotal"]));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private void Log(string line)
        {
            EvtLog?.Invoke(this, DateTime.Now.ToString("HH:mm:ss") + "  " + line);
        }
    }
}
