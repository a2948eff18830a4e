/*
 * Turns buffered CMOS sensor data into spatial ROIs and sorted neuron units, and connects a
 * processing pipeline, a WinForms view and a distributed sorter. Process detects connected
 * components for each channel and accumulates them together with totalDuration. MergeRois turns
 * those components into ROIs in OutRoiData. RerunSpikeSorting feeds the ROIs and a DataCache
 * through a fresh DistributedSorterControl, and MakeSortedUnitCollection publishes the result to
 * OutSortedUnits, OutTimeStampData and sortedUnits. Unit edits made in the results view are
 * reapplied by UpdateUnits, redundancy removal marks units as rejected, and units move in and out
 * through XML, CSV and HDF5. View commands arrive through OnSorterViewEvtControl, and
 * processCancellationSource is shared by the ROI, sorting and redundancy runs, which replace it
 * rather than reset it.
 */
using MathNet.Numerics;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.SpikeSorter.Caching;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.Distributed;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.MatlabPorts;
using Branelor.CMOS.SpikeSorter.ResultsView;
using Branelor.CMOS.SpikeSorter.RoiView;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.CMOS.SpikeSorter.Utils;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.MathTools.Clustering;
using Branelor.MathTools.MathNetHelpers;
using Branelor.Tools;
using BranelorFilterLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter
{
    /// <summary>
    /// Spike Sorter
    /// </summary>
    public class SpikeSorterTool : CMosAnalysisToolBase, IDisposable
    {
        /// <summary>
        /// Name and TypeID form the Identifier handed to the base class. TypeID is compared in
        /// LoadH5, LoadTemplateH5 and ImportFromHdf5File to recognise HDF5 groups that belong to
        /// this tool.
        /// </summary>
        public static string Name = "SpikeSorter";
        public static Guid TypeID = Guid.Parse("7263D1B7-F57A-42DE-8F51-5D6326D22F2A");

        /// <summary>
        /// Sent through EvtSortingInProgress once with true at the start of a sorting run and once
        /// with false at its end. It carries the token source of that run, so a subscriber can
        /// cancel it.
        /// </summary>
        public class SortingInProgressEventArgs : EventArgs
        {
            public SortingInProgressEventArgs(bool inProgress, CancellationTokenSource cts)
            {
                InProgress = inProgress;
                CancellationTokenSource = cts;
            }
            public bool InProgress { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; set; }
        }
        /// <summary>
        /// Raised through EvtError by RemoveRedundantUnits. ErrorMessage holds a short text for
        /// display, and FullErrorInfo holds the full error info or the text of the exception.
        /// </summary>
        public class ErrorEventArgs : EventArgs
        {
            public string Caption { get; }
            public string ErrorMessage { get; }
            public string FullErrorInfo { get; }
            public ErrorEventArgs(string caption, string errorMessage, string fullErrorInfo)
            {
                Caption = caption;
                ErrorMessage = errorMessage;
                FullErrorInfo = fullErrorInfo;
            }
        }

        #region Properties
        /// <summary>
        /// Every ROI, sorting or redundancy run disposes and replaces this source before it starts.
        /// A token captured by a running task therefore belongs to the source that was current when
        /// that task began, and the Stop commands cancel only the source that is current now.
        /// </summary>
        private CancellationTokenSource processCancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Grows with every channel of every Process call and is consumed by MergeRois. Only Clear
        /// empties it, so detections from successive blocks add up until the next StartRoiProcess.
        /// </summary>
        private List<ConnectedComponent> connectedComponents;
        /// <summary>
        /// Sum of BufferedTo − BufferedFrom over processed blocks, handed to RoiMerger along with
        /// the components. For example, blocks spanning 0..5,000,000 and 5,000,000..10,000,000 give
        /// 10,000,000.
        /// </summary>
        private long totalDuration;
        private bool overlayIsShowing;
        /// <summary>
        /// Starts at long.MaxValue, so the first reading taken while the tool is On always counts
        /// as a new minimum and gets logged. After that, only lower readings are logged.
        /// </summary>
        private long minAvailableRAMInMB = long.MaxValue;

        /// <summary>
        /// Turns the spike count of each sensor into a coloured map. The finished map comes back
        /// through OnOverlayMapCreatorEvtData.
        /// </summary>
        private MapCreator mapCreator;

        private DataBufferSensor<double> inSensorData;
        private DataBufferSpike inSpikeData;
        /// <summary>
        /// Null until a sorting run, an XML load or an HDF5 load builds it. Export and
        /// RemoveRedundantUnits check it for null; the consistency update reads it directly.
        /// </summary>
        private AnalysisUnitCollection sortedUnits;
        private SorterClientManager clientManager;

        private System.Timers.Timer statusTimer = null;
        private readonly PerformanceCounter ramCounter;

        public SpikeSorterView View { get; }
        public ISorterControl SorterControl { get; internal set; }
        public SettingsSpikeSorterCollection Settings { get; }
        /// <summary>
        /// Write-only. Each assignment subscribes OnInSensorDataEvtState on the new buffer, and
        /// that handler takes no action for any state.
        /// </summary>
        public DataBufferSensor<double> InSensorData
        {
            set
            {
                inSensorData = value;
                inSensorData.EvtState += OnInSensorDataEvtState;
            }
        }
        /// <summary>
        /// Write-only. Each assignment subscribes OnInSpikeDataEvtState, so clearing the spike
        /// buffer removes the overlay, and appending spikes redraws the overlay while it is shown.
        /// </summary>
        public DataBufferSpike InSpikeData
        {
            set
            {
                inSpikeData = value;
                inSpikeData.EvtState += OnInSpikeDataEvtState;
            }
        }
        public DataBufferSortedUnits OutSortedUnits { get; }
        public DataBufferRoi OutRoiData { get; }
        public DataBufferTimestamp OutTimeStampData { get; }

        public event EventHandler EvtRequestUpdateDataSource;
        public event EventHandler<SortingInProgressEventArgs> EvtSortingInProgress;
        public event EventHandler<ErrorEventArgs> EvtError;

        private IDataSource dataSource;
        private string cacheFile;
        private DataCache cache;

        /// <summary>
        /// Before InSensorData has been assigned, the setter only stores the value. Once sensor
        /// data is attached, it also hands the source to the results view and reports its raw-data
        /// access to the view.
        /// </summary>
        public IDataSource DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;

                if (this.inSensorData != null)
                {
                    View.ResultsView.DataSource = dataSource;
                    View.SetRawDataAvailable(dataSource.HasRawDataAccess);
                }
            }
        }

        /// <summary>
        /// Driven by the results view through OnUnitsConsistencyStateChanged. Export reads it and,
        /// when it is false, offers a consistency update before writing anything.
        /// </summary>
        public bool UnitsAreInConsistentState { get; set; }
        #endregion

        #region Enabled
        /// <summary>
        /// The flag lives in Settings.SpikeSorter, so it travels with saved settings. In the
        /// setter, `On` reads back the value just written: true moves the tool to Idle, and false
        /// runs Clear, which empties the buffers, the components and totalDuration.
        /// </summary>
        public override bool On
        {
            get
            {
                return Settings.SpikeSorter.On;
            }
            set
            {
                Settings.SpikeSorter.On = value;

                View.Enabled = value;
                if (On)
                {
                    SetState(enState.Idle);
                }
                else
                {
                    Clear();
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds the output buffers, settings, client manager, view and map creator, then wires
        /// their events. The map creator starts with firing activity, range 0–50 and the jet colour
        /// map; Process later overwrites Max. The constructor ends with On = false, so the tool
        /// starts cleared and its view disabled.
        /// </summary>
        public SpikeSorterTool(string name)
            : base(new Identifier(Name, TypeID, name, Guid.NewGuid()))
        {
            // Makes MathNet.Numerics use the best native linear-algebra provider it finds, falling
            // back to managed code.
            MathNet.Numerics.Control.UseBestProviders();

            connectedComponents = new List<ConnectedComponent>();

            OutRoiData = new DataBufferRoi(ID, "RoiData");
            OutRoiData.EvtState += OnOutRoiDataEvtState;

            OutTimeStampData = new DataBufferTimestamp(ID, "TimeStampData");

            Settings = new SettingsSpikeSorterCollection();

            clientManager = new SorterClientManager(Settings);
            View = new SpikeSorterView(Settings, clientManager);
            View.EvtControl += OnSorterViewEvtControl;
            View.ResultsView.EvtConsistencyState += OnUnitsConsistencyStateChanged;

            mapCreator = new MapCreator("MapCreator");
            mapCreator.Settings.ActivityType = Tools.enActivityType.Firing;
            mapCreator.Settings.Min = 0;
            mapCreator.Settings.Max = 50;
            mapCreator.Settings.ColorMap = enColorMap.jetClear;
            mapCreator.EvtData += OnOverlayMapCreatorEvtData;

            OutSortedUnits = new DataBufferSortedUnits(ID, "SortedUnitsData");
            OutSortedUnits.EvtState += OnOutSortedUnitsEvtState;

            cache = new DataCache();

            // Windows performance counter "Available MBytes" in the "Memory" category. The last
            // argument opens it read-only.
            ramCounter = new PerformanceCounter("Memory", "Available MBytes", true);

            UnitsAreInConsistentState = true;

            // Auto-reset timer with a one-second interval. Each tick samples the RAM counter in
            // OnStatusTimerElapsed.
            statusTimer = new System.Timers.Timer();
            statusTimer.Interval = 1000;
            statusTimer.AutoReset = true;
            statusTimer.Elapsed += OnStatusTimerElapsed;

            // Assigns through the property rather than the field, so that Clear runs and the view
            // is disabled.
            On = false;
        }

        /// <summary>
        /// The results view reports here whether its edited units still match their computed state,
        /// and Export reads the result.
        /// </summary>
        private void OnUnitsConsistencyStateChanged(object sender, SorterResultsView.ConsistencyStateEventArgs e)
        {
            UnitsAreInConsistentState = e.UnitsAreConsistent;
        }

        /// <summary>
        /// Disables the results view and shows the wait cursor, recomputes the units marked as
        /// changed on a pool thread, then restores both. sortedUnits is read without a null check,
        /// so a unit collection must already exist. When no unit has HasChanged set, only the
        /// cursor and enabled state are toggled.
        /// </summary>
        public async Task RunConsistencyUpdate()
        {
            Application.UseWaitCursor = true;
            View.ResultsView.Enabled = false;

            if (sortedUnits.GetAllUnits().Any(x => x.HasChanged))
                await Task.Run(() => UpdateUnits());

            View.ResultsView.Enabled = true;
            Application.UseWaitCursor = false;
        }

        private void OnStatusTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // NextValue returns a float, and the cast truncates it; for example, 2048.9 MB becomes
            // 2048.
            long available = (long)ramCounter.NextValue();

            // Readings taken while the tool is off neither log nor lower the stored minimum.
            if (On && available < minAvailableRAMInMB)
            {
                View.ProcessingView.AddGlobalLogEntry($"New Minimum available RAM in MB: {available}", LogEventArgs.enMessageType.Global, -1);
                minAvailableRAMInMB = available;
            }
        }

        /// <summary>
        /// Shuts the view down, stops the RAM timer and deletes the temporary cache file, if
        /// InitializeCache created one.
        /// </summary>
        public void Finish()
        {
            View.Finish();

            statusTimer.Enabled = false;
            statusTimer.Stop();

            if (!string.IsNullOrEmpty(cacheFile) && File.Exists(cacheFile)) File.Delete(cacheFile);
        }

        #region Event Handlers
        /// <summary>
        /// Cleared removes the overlay. Appended rebuilds the spike-count overlay only while the
        /// overlay toggle is on, so new spikes don't cost a map rebuild when nothing shows them.
        /// </summary>
        private void OnInSpikeDataEvtState(DataBufferBase.StateEventArgs obj)
        {
            switch (obj.State)
            {
                case DataBufferBase.enState.Cleared:
                    View.ProcessingView.ClearOverlay();
                    break;
                case DataBufferBase.enState.Appended:
                    if (overlayIsShowing)
                        MakeSpikeOverlay();
                    break;
            }
        }

        private void OnInSensorDataEvtState(DataBufferBase.StateEventArgs obj)
        {
            switch (obj.State)
            {
                case DataBufferBase.enState.Cleared:
                    break;
                case DataBufferBase.enState.Complete:
                    break;
            }
        }

        /// <summary>
        /// The map always goes to the results view as its spike count map. The processing view
        /// receives it as an overlay only while the toggle is on.
        /// </summary>
        private void OnOverlayMapCreatorEvtData(MapCreator.DataEventArgs obj)
        {
            if (overlayIsShowing)
            {
                View.ProcessingView.SetOverlay(obj.Map);
            }
            View.ResultsView.ShowSpikeCountMap(obj.Map);
        }

        /// <summary>
        /// async void, because it is an event handler; an exception from an awaited command
        /// surfaces on the UI synchronization context. Each command runs to completion before the
        /// handler returns, and a command value not listed here throws ArgumentOutOfRangeException.
        /// </summary>
        private async void OnSorterViewEvtControl(object sender, SpikeSorterView.ControlEventArgs e)
        {
            switch (e.Command)
            {
                case SpikeSorterView.enCommand.StartSortingProcess:
                    {
                        await RerunSpikeSorting();
                    }
                    break;

                case SpikeSorterView.enCommand.StopSortingProcess:
                    {
                        // Cancels the current source. RunSpikeSorting sees the cancelled token and
                        // clears the unit and timestamp buffers instead of publishing results.
                        processCancellationSource.Cancel();
                    }
                    break;

                case SpikeSorterView.enCommand.StartRoiProcess:
                    {
                        // Busy first, then Clear wipes the buffers, the components and
                        // totalDuration, so detection restarts from zero. A new token source is
                        // handed to NotifyPredecessorDataRequired.
                        SetState(enState.Busy);

                        Clear();

                        processCancellationSource = new CancellationTokenSource();
                        NotifyPredecessorDataRequired(processCancellationSource);
                    }
                    break;

                case SpikeSorterView.enCommand.StopRoiProcess:
                    {
                        processCancellationSource.Cancel();
                    }
                    break;
                case SpikeSorterView.enCommand.MergeRois:
                    {
                        // After the merge the logs are cleared, and the overlay is redrawn on top
                        // of the new ROIs when it is on.
                        await MergeRois();
                        View.ProcessingView.ClearLogs();

                        if (overlayIsShowing)
                        {
                            MakeSpikeOverlay();
                        }
                    }
                    break;

                case SpikeSorterView.enCommand.Settings:
                    ShowSettingsDialog();
                    break;

                case SpikeSorterView.enCommand.ToggleRoiOverlay:
                    ToggleRoiOverlay();
                    break;

                case SpikeSorterView.enCommand.LoadUnitsFromXml:
                    await LoadUnitsFromXml();
                    break;

                case SpikeSorterView.enCommand.SaveUnitsToXml:
                    await SaveUnitsToXml();
                    break;
                case SpikeSorterView.enCommand.SaveRoisToXml:
                    SaveRois();
                    break;

                case SpikeSorterView.enCommand.LoadFromHdf5:
                    await ImportFromHdf5();
                    break;

                case SpikeSorterView.enCommand.SaveToHdf5:
                    await Export(SettingsToolBase.enExportFormat.ToolsExport);
                    break;

                case SpikeSorterView.enCommand.SaveToCsv:
                    await Export(SettingsToolBase.enExportFormat.CSVExport);
                    break;

                case SpikeSorterView.enCommand.GetSpikeCountMap:
                    MakeSpikeOverlay();
                    break;
                case SpikeSorterView.enCommand.RunConsistencyUpdate:
                    await RunConsistencyUpdate();
                    break;
                case SpikeSorterView.enCommand.RunRedundancyRemoval:
                    await RunRedundancyRemoval();
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        #region Control
        /// <summary>
        /// Clears the three output buffers: timestamps, ROIs and sorted units.
        /// </summary>
        private void ClearAllBuffers()
        {
            ClearBuffer(OutTimeStampData);
            ClearBuffer(OutRoiData);

            ClearBuffer(OutSortedUnits);
        }
        #endregion

        #region Unit and ROI import/export
        /// <summary>
        /// Writes the current contents of OutRoiData to the chosen XML file. Cancelling the dialog
        /// writes nothing.
        /// </summary>
        private void SaveRois()
        {
            var dlg = new SaveFileDialog
            {
                Title = "Save Rois to file",
                Filter = "XML Files (*.xml)|*.xml"
            };

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                RoiIO.Write(dlg.FileName, OutRoiData.Get());
            }
        }

        /// <summary>
        /// The import runs on a pool thread. units, tick and duration are out parameters assigned
        /// inside the lambda, so they are declared up front and read after the await. The file's
        /// tick and duration then overwrite DataSource.SourceInfo, so later exports use the values
        /// from the file.
        /// </summary>
        private async Task LoadUnitsFromXml()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Select stored unit file",
                Filter = "XML Files (*.xml)|*.xml"
            };
            long tick;
            long duration;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                tick = 0;
                duration = 0;
                var units = new List<NeuronUnit>();
                await Task.Run(() => UnitXmlMatlabIO.Import(dlg.FileName, out units, out tick, out duration));

                // Takes one ROI per distinct RoiIndex, from the first unit with that index, in
                // order of first appearance. Units with RoiIndex 3, 3, 1 give [ROI of index 3, ROI
                // of index 1].
                var rois = units.Select(x => x.RoiIndex).Distinct().Select(x => units.First(u => u.RoiIndex == x).Roi).ToList();

                ShowRoisInProcessingView(rois);
                MakeSortedUnitCollection(units, inSensorData.From, inSensorData.To);

                DataSource.SourceInfo.Duration = duration;
                DataSource.SourceInfo.Tick = tick;
                DataSource.SourceInfo.SensorFrame = inSensorData.CMosMeaMeta.SensorFrame;

                View.ResultsView.SetSortingResult(sortedUnits, DataSource, inSensorData.CMosMeaMeta);
                View.ShowResultsView();
            }
        }

        /// <summary>
        /// Only units that have a SourceSignal become AnalysisUnits, numbered 0, 1, … in list
        /// order. OutSortedUnits still receives the whole list. Timestamp keys and labels use the
        /// 1-based index. Input [A with signal, B without, C with signal] gives AnalysisUnits 0 = A
        /// and 1 = C, and timestamp keys 1 and 2.
        /// </summary>
        private void MakeSortedUnitCollection(List<NeuronUnit> unitList, long from, long to)
        {
            var units = new List<AnalysisUnit>();
            int index = 0;
            foreach (var unit in unitList)
            {
                if (unit.SourceSignal != null)
                {
                    units.Add(new AnalysisUnit(index) { Unit = unit });
                    index++;
                }
            }
            sortedUnits = new AnalysisUnitCollection(units);

            OutSortedUnits.Set(unitList);
            OutSortedUnits.From = from;
            OutSortedUnits.To = to;

            OutTimeStampData.Clear();
            // The label reads "Unit " + (index + 1) + ": (column,row)"; for example, index 0 at
            // column 5, row 9 gives "Unit 1: (5,9)".
            OutTimeStampData.Add(units.ToDictionary(x => x.Index + 1, x =>
                new TimeStampData(new UnitInfo(x.Index + 1, x.Unit.SensorID, "Unit " + (x.Index + 1).ToString() +": ("+x.Unit.Column+","+x.Unit.Row+")", true), x.Unit.Time)));

            OutTimeStampData.From = from;
            OutTimeStampData.To = to;
        }

        /// <summary>
        /// Clears the buffer before storing the list, so no ROI from an earlier list remains. From
        /// and To record the interval that the ROIs were derived from.
        /// </summary>
        private void SetRoiBuffer(List<SpatialRoi> rois, long from, long to)
        {
            OutRoiData.Clear();
            OutRoiData.Set(rois);
            OutRoiData.From = from;
            OutRoiData.To = to;
        }

        #endregion

        #region Overlay methods
        /// <summary>
        /// Flips the flag and syncs the toolbar button. Turning the overlay on rebuilds the map
        /// from the spike buffer, and turning it off removes it.
        /// </summary>
        private void ToggleRoiOverlay()
        {
            overlayIsShowing = !overlayIsShowing;

            View.ProcessingView.SetToolbarShowOverlay(overlayIsShowing);

            if (overlayIsShowing)
            {
                MakeSpikeOverlay();
            }
            else
            {
                View.ProcessingView.ClearOverlay();
            }
        }
        #endregion

        /// <summary>
        /// The dialog opens at the mouse position and works on the tool's Settings object.
        /// UpdateSorterSettings runs whatever the dialog result, so the client manager and sorter
        /// control reflect Settings afterwards.
        /// </summary>
        private void ShowSettingsDialog()
        {
            var settingsDialog = new DlgSettingsSorter(Settings)
            {
                Location = System.Windows.Forms.Control.MousePosition
            };
            settingsDialog.ShowDialog();

            UpdateSorterSettings();
        }

        /// <summary>
        /// Builds a pixel array the size of the sensor frame and writes each channel's spike count
        /// at that channel's frame index. Pixels without spikes stay 0. A 64 × 64 frame gives 4096
        /// entries, and a channel with 12 spikes sets its pixel to 12. The array is wrapped in the
        /// chunk, packet and sensor-ROI dictionaries that MapCreator.Work takes.
        /// </summary>
        private void MakeSpikeOverlay()
        {
            var frame = inSensorData.CMosMeaMeta.SensorFrame;

            var spikesInPixel = new int[frame.Width * frame.Height];

            var spikes = inSpikeData.Get();

            foreach (var channel in spikes.Keys)
            {
                var index = inSensorData.CMosMeaMeta.GetFrameDataIndex(frame, channel);

                spikesInPixel[index] = spikes[channel].Count;
            }

            var dataChunk = new DataChunk<int>(0, 0, false, spikesInPixel);

            var dict = new Dictionary<int, DataChunk<int>>();
            dict.Add(0, dataChunk);

            var dataPacket = new RawDataPacket<int>(0, 0, dict);

            var data = new Dictionary<int, RawDataPacket<int>>();
            // Key 1 pairs this packet with the InfoFrame whose ID is 1 below. The two numbers must
            // agree for the map creator to match data to frame.
            data.Add(1, dataPacket);

            mapCreator.ChipRegion = frame;

            var sensorRois = new Dictionary<int, InfoFrame>();
            InfoFrame infoFrame = new InfoFrame() { ID = 1, Frame = frame };
            sensorRois.Add(infoFrame.ID, infoFrame);
            mapCreator.SensorRois = sensorRois;
            mapCreator.Work(data);
        }

        #region ROI and spike sorting methods
        /// <summary>
        /// Copies the detection thresholds from settings into the merger, casting decimals to
        /// double, and runs the merge on a pool thread. The result is stored with the From/To of
        /// the analysis interval at currentIntervalID and then drawn.
        /// </summary>
        public async Task MergeRois()
        {
            var merger = new RoiMerger(connectedComponents, totalDuration);
            merger.MinEventsPerSecondForSeed = (double)Settings.RoiDetection.EventsPerSec;
            merger.MaxRoiSize = Settings.RoiDetection.MaxRoiSize;
            merger.OverlapRejectionThreshold = (double)Settings.RoiDetection.RejectThreshold;
            merger.RoiOverlapThreshold = (double)Settings.RoiDetection.OverlapThreshold;

            List<SpatialRoi> rois = await Task.Run(() => MergeRoisInternal(merger));

            SetRoiBuffer(rois, analysisDone.Intervals[currentIntervalID].From, analysisDone.Intervals[currentIntervalID].To);

            ShowRoisInProcessingView(rois);
        }

        /// <summary>
        /// The steps depend on each other in this order: seeds are found, inactive seeds are
        /// dropped, initial ROIs are grown from the remaining seeds, and the ROIs are recomputed.
        /// The components left without a seed are not used further.
        /// </summary>
        private List<SpatialRoi> MergeRoisInternal(RoiMerger merger)
        {
            var seedRoiMap = merger.GetRoiSeeds();

            merger.RemoveInactiveSeeds(seedRoiMap);

            var roiList = merger.GetInitialRois(seedRoiMap, out var ccListWithoutSeed);

            return merger.GenerateRoiRecompute(roiList);
        }

        /// <summary>
        /// Replaces the token source so this run gets a token that is not cancelled, announces the
        /// start, clears earlier results and asks for a data source update. Sorting then runs on a
        /// pool thread. When it finishes or is cancelled, the tool and both views return to Idle,
        /// and the end is announced with the same source.
        /// </summary>
        private async Task RerunSpikeSorting()
        {
            processCancellationSource.Dispose();
            processCancellationSource = new CancellationTokenSource();

            EvtSortingInProgress?.Invoke(this, new SortingInProgressEventArgs(true, processCancellationSource));

            View.ResultsView.SetState(SorterResultsView.enState.ProcessData);
            View.ProcessingView.SetState(SorterRoiView.enState.ProcessData);

            ClearSortingResult();

            EvtRequestUpdateDataSource?.Invoke(this, EventArgs.Empty);

            // Progress<T> captures the current SynchronizationContext when it is constructed.
            // Created here on the UI thread, it runs NotifyProgress there, even though sorting
            // reports from the pool.
            var taskProgressHandler = new Progress<Tuple<Guid, int>>(i => NotifyProgress(i.Item2));
            await Task.Run(async () => await RunSpikeSorting(processCancellationSource.Token, taskProgressHandler));

            SetState(enState.Idle);

            View.ProcessingView.SetState(SorterRoiView.enState.Idle);
            View.ResultsView.SetState(SorterResultsView.enState.Idle);


            EvtSortingInProgress?.Invoke(this, new SortingInProgressEventArgs(false, processCancellationSource));
        }
        #endregion

        #region Export
        /// <summary>
        /// Writes the full OutSortedUnits list, including units without a source signal, together
        /// with the source's tick and duration. Cancelling the dialog writes nothing.
        /// </summary>
        private async Task SaveUnitsToXml()
        {
            var dlg = new SaveFileDialog
            {
                Title = "Select location to store unit file",
                Filter = "XML Files (*.xml)|*.xml"
            };

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                await Task.Run(async () => await UnitXmlMatlabIO.Export(dlg.FileName,
                                                               OutSortedUnits.Get(),
                                                               DataSource.SourceInfo.Tick,
                                                               DataSource.SourceInfo.Duration));
            }
        }

        /// <summary>
        /// Does nothing without a sorting result. When edits are pending, the user must agree to a
        /// consistency update; declining cancels the export. NotifyExport receives the chosen
        /// format.
        /// </summary>
        private async Task Export(SettingsToolBase.enExportFormat format)

        {
            if (sortedUnits == null) return;

            if (!UnitsAreInConsistentState)
            {
                if (!await CheckForSpikeSorterConsistency())
                    return;
            }

            NotifyExport(format);
        }

        /// <summary>
        /// Writes the AnalysisUnit collection, not the raw buffer, as CSV using Settings and the
        /// source duration. sortedUnits must already be built.
        /// </summary>
        public async Task SaveCsv(StreamWriter streamWriter)
        {
            await UnitCsvIO.Export(streamWriter, sortedUnits, Settings, DataSource.SourceInfo.Duration);
        }

        /// <summary>
        /// OK runs the update and returns true, so the export continues. Cancel returns false and
        /// nothing is updated.
        /// </summary>
        private async Task<bool> CheckForSpikeSorterConsistency()
        {

            if (MessageBox.Show("There are pending changes in the Spike Sorter that need to be executed before exporting the results. Apply changes now?", "Action needed before Export", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                await RunConsistencyUpdate();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Blocks the calling thread until the asynchronous HDF5 export has finished.
        /// </summary>
        public override void SaveH5(Writer writer)
        {
            SaveH5Async(writer).Wait();
        }


        #endregion
        /// <summary>
        /// Writes nothing while the tool is off. The SpikeSorter Export setting picks the units:
        /// All takes the whole OutSortedUnits list, and Selected takes units marked in the results
        /// view. Any other value writes nothing. The unit and ROI intervals are saved with the
        /// units.
        /// </summary>
        public async Task SaveH5Async(Writer writer)
        {
            if (On)
            {
                var saveIO = new SpikeSorterHdf5IO.DataIO()
                {
                    Settings = Settings,
                    From = OutSortedUnits.From,
                    To = OutSortedUnits.To,
                    RoiFrom = OutRoiData.From,
                    RoiTo = OutRoiData.To
                };

                var h5 = new SpikeSorterHdf5IO(ID, saveIO, DataSource.SourceInfo.SensorFrame, inSensorData.CMosMeaMeta, null);

                switch (Settings.SpikeSorter.Export)
                {
                    case SettingsToolBase.enExport.All:
                        {
                            saveIO.Units = OutSortedUnits.Get();
                            await h5.ExportAsync(writer);
                        }
                        break;

                    case SettingsToolBase.enExport.Selected:
                        {
                            // Reads from sortedUnits.View, so the selection comes from the units
                            // the results view holds rather than from the output buffer.
                            saveIO.Units = sortedUnits.View.Where(x => x.Selected).Select(x => x.Unit).ToList();
                            await h5.ExportAsync(writer);
                        }
                        break;
                }
            }
        }


        #region Load/Save Settings
        /// <summary>
        /// A template carries settings only. No frame, metadata or cache is passed to the HDF5
        /// writer.
        /// </summary>
        public override void SaveTemplateH5(Writer writer)
        {
            var dataIO = new SpikeSorterHdf5IO.DataIO()
            {
                Settings = Settings,
            };

            SaveTemplateH5(writer, dataIO, ID);
        }

        /// <summary>
        /// Static so that a template can be written for any identifier and DataIO, without a tool
        /// instance.
        /// </summary>
        public static void SaveTemplateH5(Writer writer, SpikeSorterHdf5IO.DataIO dataIO, Identifier id)
        {
            var h5 = new SpikeSorterHdf5IO(id, dataIO, null, null, null);

            h5.ExportTemplate(writer);
        }

        /// <summary>
        /// A group with another TypeID returns a failure without touching any state. The cache is
        /// initialised first because the loader receives it. The DataIO is prefilled with the
        /// current buffers and intervals, and the import overwrites them. Results are rebuilt only
        /// when the import produced Settings. A data source update is requested in either case, and
        /// an error recorded by the loader turns the result into a failure even after results have
        /// been shown.
        /// </summary>
        public override ResultTuple LoadH5(Hdf5Group group)
        {
            var id = new Identifier();
            id.Read(group);

            if (id.TypeID == TypeID)
            {
                InitializeCache();
                var loadIo = new SpikeSorterHdf5IO.DataIO() { Settings = Settings, Units = OutSortedUnits.Get(), From = OutSortedUnits.From, To = OutSortedUnits.To, RoiFrom = OutRoiData.From, RoiTo = OutRoiData.To };
                var h5loader = new SpikeSorterHdf5IO(ID, loadIo, DataSource.SourceInfo.SensorFrame, inSensorData.CMosMeaMeta, cache);

                h5loader.Import(group);
                var units = loadIo.Units;

                if (loadIo.Settings != null)
                {
                    UpdateSorterSettings();

                    MakeSortedUnitCollection(units, loadIo.From, loadIo.To);

                    View.ResultsView.SetSortingResult(sortedUnits, DataSource, inSensorData.CMosMeaMeta);

                    var rois = units.Select(x => x.RoiIndex).Distinct().Select(x => units.First(u => u.RoiIndex == x).Roi).ToList();

                    ShowRoisInProcessingView(rois);
                    SetRoiBuffer(rois, loadIo.RoiFrom, loadIo.RoiTo);

                    // CompactOnce applies to the next full blocking collection, which the
                    // following GC.Collect triggers, and then reverts to the default. This
                    // compacts the large-object heap after a big import.
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();

                    View.ShowResultsView();
                }

                RequestDataSourceUpdate();

                if (loadIo.HasError)
                    return ResultTuple.CreateFailTuple("SpikeSorterTool: " + Environment.NewLine + loadIo.ErrorMessage);

                return ResultTuple.CreateOkTuple();
            }

            return ResultTuple.CreateFailTuple("SpikeSorterTool: Error loading data from file.");
        }

        /// <summary>
        /// Reads settings from a template group. Unlike LoadH5, a mismatched TypeID throws instead
        /// of returning a failure tuple.
        /// </summary>
        public override void LoadTemplateH5(Hdf5Group spikeSorterGroup)
        {
            var id = new Identifier();
            id.Read(spikeSorterGroup);

            if (id.TypeID == TypeID)
            {
                var loadIo = new SpikeSorterHdf5IO.DataIO() { Settings = Settings };
                var h5loader = new SpikeSorterHdf5IO(ID, loadIo, null, null, cache);
                h5loader.ImportTemplate(spikeSorterGroup);

                if (loadIo.Settings != null)
                {
                    UpdateSorterSettings();
                }
            }
            else
            {
                throw new Exception("SpikeSorterTool: Error loading settings from file.");
            }
        }
        #endregion

        #region Import/Export
        /// <summary>
        /// Disables the view and shows the wait cursor during the import. Any exception becomes a
        /// message box, and the finally block restores the view whatever the outcome.
        /// </summary>
        private async Task ImportFromHdf5()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Select HDF5 File with Sorted Units",
                Filter = "Tools Import (*." + FileExtensions.ToolsExport + ")| *." + FileExtensions.ToolsExport
            };

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                Application.UseWaitCursor = true;
                View.Enabled = false;

                try
                {
                    await ImportFromHdf5File(dlg.FileName);
                }
                catch (Exception x)
                {
                    MessageBox.Show("An error occurred while loading the file: " + x.Message, "Error loading file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    View.Enabled = true;
                    Application.UseWaitCursor = false;
                }
            }
        }

        /// <summary>
        /// Scans the file's custom data groups and loads the first group whose TypeID matches, on a
        /// pool thread, then stops. A failed load, or a file without any matching group, throws.
        /// The reader is closed and disposed in the finally block even when LoadH5 throws.
        /// </summary>
        private async Task ImportFromHdf5File(string fileName)
        {
            bool loaded = false;
            var reader = new Reader();

            try
            {
                reader.Open(fileName);

                foreach (KeyValuePair<System.Guid, Hdf5Group> kvp in reader.File.CustomData)
                {
                    var id = new Identifier();
                    id.Read(kvp.Value);
                    if (id.TypeID == TypeID)
                    {
                        loaded = true;
                        var result = await Task.Run(() => LoadH5(kvp.Value));
                        if (!result.IsOK())
                            throw new Exception("SpikeSorterTool: Error loading data from file.");
                        break;
                    }
                }
            }
            finally
            {
                reader.Close();
                reader.Dispose();
            }

            if (!loaded)
            {
                throw new Exception("SpikeSorterTool: Error loading data from file.");
            }
        }
        #endregion

        #region Sorting methods
        /// <summary>
        /// Removes units and timestamps from the buffers, the collection and the results view, then
        /// redraws the current ROIs, so the processing view shows ROIs without unit results.
        /// </summary>
        private void ClearSortingResult()
        {
            ClearBuffer(OutSortedUnits);
            ClearBuffer(OutTimeStampData);

            sortedUnits?.Clear();

            View.ResultsView.Clear();

            ShowRoisInProcessingView(OutRoiData.Get());
        }

        /// <summary>
        /// Returns a completed Task but does all of its work synchronously; a token already
        /// cancelled on entry returns at once. Handlers are removed from the previous control, and
        /// that control is finished, so it no longer reaches the view. Each run creates a new
        /// DistributedSorterControl, and the direct casts below require it to be a SorterControl.
        /// UpdateSorterSettings must run after the control is created, because it configures that
        /// control.
        /// </summary>
        public Task RunSpikeSorting(CancellationToken cancellationToken, IProgress<Tuple<Guid, int>> progressHandler)
        {
            if (cancellationToken.IsCancellationRequested) return Task.FromResult(0);

            InitializeCache();
            clientManager.Initialize(inSensorData.CMosMeaMeta, DataSource.SourceInfo);
            ClearSortingResult();

            if (SorterControl != null)
            {
                SorterControl.EvtLogEntry -= OnLogEntry;
                var control = SorterControl as SorterControl;
                if (control != null)
                {
                    control.EvtRoiStarted -= OnRoiStarted;
                    control.EvtRoiFinished -= OnRoiFinished;
                    control.EvtRoiCancelled -= OnRoiCancelled;
                    control.Finish();
                }
            }

            SorterControl = new DistributedSorterControl(clientManager, DataSource, inSensorData.CMosMeaMeta, Settings.SorterComputing.MaxNumberSortingThreads);
            SorterControl.EvtLogEntry += OnLogEntry;

            ((SorterControl)SorterControl).EvtRoiStarted += OnRoiStarted;
            ((SorterControl)SorterControl).EvtRoiFinished += OnRoiFinished;
            ((SorterControl)SorterControl).EvtRoiCancelled += OnRoiCancelled;
            UpdateSorterSettings();

            var roiList = OutRoiData.Get();
            View.ProcessingView.ShowSortingStarted();
            // Tags each percentage with this tool's instance ID for the outer handler. When
            // reached through RerunSpikeSorting this runs on a pool thread, where no
            // SynchronizationContext is captured, so the callback runs on the thread pool.
            var progress = new Progress<int>(r => progressHandler?.Report(new Tuple<Guid, int>(this.ID.InstanceID, r)));
            ((IProgress<int>)progress).Report(0);

            View.ShowProcessingView();

            // Blocks until every ROI has been sorted or the token is cancelled. The cache supplies
            // sensor data to the sorter.
            var unitList = SorterControl.RunSorting(roiList, cache, cancellationToken, progress);

            if (!cancellationToken.IsCancellationRequested)
            {
                View.ProcessingView.ShowSortingFinished(unitList);
                MakeSortedUnitCollection(unitList, inSensorData.From, inSensorData.To);

                // An empty result still replaces the buffers through MakeSortedUnitCollection, but
                // the results view is cleared instead of switched to.
                if (unitList.Count > 0)
                {
                    View.ResultsView.SetSortingResult(sortedUnits, DataSource, inSensorData.CMosMeaMeta);

                    View.ShowResultsView();
                }
                else
                {
                    View.ResultsView.Clear();
                }
            }
            else
            {
                // After cancellation, partial results are removed from the unit and timestamp
                // buffers.
                ClearBuffer(OutSortedUnits);
                ClearBuffer(OutTimeStampData);
            }

            return Task.FromResult(0);
        }

        private void OnRoiCancelled(object sender, SorterControl.RoiProcessingEventArgs e)
        {
            View.ProcessingView.ShowRoiProcessingCancelled(e.RoiIndex);
        }

        private void OnRoiFinished(object sender, SorterControl.RoiProcessingFinishedEventArgs e)
        {
            View.ProcessingView.ShowRoiProcessingFinished(e.RoiIndex, e.Result?.Units);
        }

        private void OnRoiStarted(object sender, SorterControl.RoiProcessingEventArgs e)
        {
            View.ProcessingView.ShowRoiProcessingStarted(e.RoiIndex, e.ClientName);
        }

        /// <summary>
        /// Every entry goes to the global log. Roi-type entries are also added to the log of their
        /// ROI, with an action label derived from ActionType.
        /// </summary>
        private void OnLogEntry(object sender, LogEventArgs e)
        {
            View.ProcessingView.AddGlobalLogEntry(e.LogEntry, e.MessageType, e.RoiIndex);

            if (e.MessageType == LogEventArgs.enMessageType.Roi)
            {
                var currentAction = RoiProgressInfo.GetCurrentAction(e.ActionType);
                View.ProcessingView.AddRoiLogEntry(e.RoiIndex, e.LogEntry, currentAction);
            }
        }
        #endregion

        #region Pipeline methods
        /// <summary>
        /// For each channel block, the data is copied so the input buffer stays unaltered. The
        /// difference filter runs in place on the copy, the sum-threshold filter turns it into a
        /// boolean event block, and connected components are extracted and appended. Progress
        /// resets to 0 and climbs 33/66/100 for each channel. Cancellation returns early without
        /// updating timestamps, keeping components already added.
        /// </summary>
        protected override void Process(CancellationToken cancellationToken, IProgress<int> progressHandler)
        {
            if (On)
            {
                // Sets the colour map's upper bound to 20 × Duration × 1E-6; a Duration of
                // 300,000,000 gives Max 6000.
                mapCreator.Settings.Max = (long)(20 * DataSource.SourceInfo.Duration * 1E-6);

                int threads = System.Environment.ProcessorCount;

                View.ProcessingView.Clear();

                // Counted before the channel loop, so a block that is cancelled partway still adds
                // its span to totalDuration.
                totalDuration += inSensorData.BufferedTo - inSensorData.BufferedFrom;

                foreach (var channel in inSensorData.Entities.Keys)
                {
                    if (cancellationToken.IsCancellationRequested) return;

                    var chunk = inSensorData.Entities[channel];

                    // Filters are applied to this copy, which keeps the chunk in inSensorData
                    // unchanged for other consumers.
                    var originalBlock = new DataBlock<double>(chunk.Dims, chunk.Meta);
                    chunk.CopyTo(originalBlock);

                    // preprocessing steps
                    var diffFilter = new PreprocessingFilter(0);

                    var sumThreshFilter = new SumThresholdFilter(Settings.RoiDetection.TCEDetectionTimeDim, Settings.RoiDetection.TCEDetectionYDim, Settings.RoiDetection.TCEDetectionXDim, threads);

                    //connected components
                    var ccFilter = new ConnectedComponentsFilter(0, threads);
                    // Caps how many frames a single connected component may span, at 100,000.
                    ccFilter.MaxFramesPerCC = 100000;

                    progressHandler.Report(0);

                    diffFilter.Apply(originalBlock);
                    progressHandler.Report(33);

                    if (cancellationToken.IsCancellationRequested) return;

                    DataBlock<bool> tces = sumThreshFilter.Apply(originalBlock);
                    progressHandler.Report(66);

                    if (cancellationToken.IsCancellationRequested) return;

                    List<ConnectedComponent> ccList = ccFilter.Apply(tces);
                    progressHandler.Report(100);

                    if (cancellationToken.IsCancellationRequested) return;

                    connectedComponents.AddRange(ccList);
                }

                // Reached only when every channel was processed without cancellation. The interval
                // and OutRoiData are then stamped with BufferedTo.
                UpdateAnalysisTimestamps(inSensorData.BufferedTo);
            }
        }

        /// <summary>
        /// Records the interval time stamp in the base class, then applies the same stamp to the
        /// ROI buffer.
        /// </summary>
        private void UpdateAnalysisTimestamps(long timeStamp)
        {
            SetIntervalTimeStamp(timeStamp);

            UpdateAnalysisTimestamps(OutRoiData, timeStamp);
        }
        #endregion

        #region State Management
        /// <summary>
        /// Maps the base state to the view state. Any state other than Idle, Busy or Disabled
        /// leaves the view as it is.
        /// </summary>
        protected override void OnSetState()
        {
            if (State == enState.Idle)
            {
                View.SetState(SpikeSorterView.enState.Idle);
            }
            else if (State == enState.Busy)
            {
                View.SetState(SpikeSorterView.enState.ProcessData);
            }
            else if (State == enState.Disabled)
            {
                View.SetState(SpikeSorterView.enState.Disabled);
            }
        }

        protected override void OnModeChanged(enProcessingMode mode)
        {
            View.SetMode(mode);
        }

        /// <summary>
        /// Forwards the base class's RawDataAvailable property to the view rather than the
        /// handler's argument.
        /// </summary>
        protected override void OnRawDataAvailable(bool available)
        {
            View.SetRawDataAvailable(RawDataAvailable);
        }

        /// <summary>
        /// Clearing the unit buffer also clears the results view. Complete needs no action.
        /// </summary>
        private void OnOutSortedUnitsEvtState(DataBufferBase.StateEventArgs obj)
        {
            switch (obj.State)
            {
                case DataBufferBase.enState.Cleared:
                    View.ResultsView.Clear();
                    break;
                case DataBufferBase.enState.Complete:
                    break;
            }
        }

        /// <summary>
        /// Complete draws the stored ROIs in the processing view, and Cleared empties that view.
        /// </summary>
        private void OnOutRoiDataEvtState(DataBufferBase.StateEventArgs obj)
        {
            switch (obj.State)
            {
                case DataBufferBase.enState.Complete:
                    ShowRoisInProcessingView(OutRoiData.Get());
                    break;

                case DataBufferBase.enState.Cleared:
                    View.ProcessingView.Clear();
                    break;
            }
        }

        /// <summary>
        /// Reads the sensor metadata from inSensorData, so sensor data must be attached. The
        /// toolbar toggle is resynced, and the overlay is redrawn on top of the ROIs when it is on.
        /// </summary>
        private void ShowRoisInProcessingView(List<SpatialRoi> rois)
        {
            View.ProcessingView.ShowRois(rois, inSensorData.CMosMeaMeta);
            View.ProcessingView.SetToolbarShowOverlay(overlayIsShowing);

            if (overlayIsShowing)
            {
                MakeSpikeOverlay();
            }
        }

        /// <summary>
        /// A newly opened file drops unit results only. ROIs and connected components stay.
        /// </summary>
        public override void HandleOpenFile()
        {
            ClearSortingResult();
        }
        #endregion

        #region Clear
        /// <summary>
        /// Resets everything the ROI detection accumulates, as well as the output buffers, and
        /// replaces the token source. sortedUnits and the views are left alone.
        /// </summary>
        public override void Clear()
        {
            ClearAllBuffers();
            connectedComponents.Clear();
            totalDuration = 0;
            processCancellationSource.Dispose();
            processCancellationSource = new CancellationTokenSource();
        }

        #region UpdateSorterSettings
        /// <summary>
        /// Remote sorting is switched on or off in every case. The remaining settings apply only
        /// when a SorterControl exists, and that path reads DataSource.SourceInfo. Each call
        /// creates a new bound provider and a new amplitude clustering, replacing those on the
        /// control. MaxPCABatchDuration feeds both the control and its redundancy removal.
        /// </summary>
        public void UpdateSorterSettings()
        {
            if (clientManager != null)
                clientManager.Enabled = Settings.SorterComputing.EnableRemoteSorting;

            if (SorterControl == null) return;

            var control = SorterControl as SorterControl;

            if (control != null)
            {
                control.NumSortingThreads = Settings.SorterComputing.MaxNumberSortingThreads;
                control.MaxBatchDuration = Settings.SorterComputing.MaxPCABatchDuration;

                // RoiProcessing
                var chip = DataSource.SourceInfo.Type;
                var area = GetSensorArea(chip);

                control.RoiProcessing.UnitNumberBounds = new UnitsPerRoiBoundProvider(Settings.SorterGeneral, area);
                control.OnlinePcaAlgorithm = Settings.SorterGeneral.OnlinePcaAlgorithm;

                var roiProcessingIca = control.RoiProcessing as RoiProcessingIca;
                if (roiProcessingIca != null)
                {
                    roiProcessingIca.Embedding = Settings.SorterGeneral.Embedding;
                    roiProcessingIca.IcaMaxIterations = Settings.SorterGeneral.IcaMaxIterations;
                    // The tolerance is stored as an exponent of ten; −6 gives 1E-6.
                    roiProcessingIca.IcaTolerance = Math.Pow(10, Settings.SorterGeneral.IcaToleranceExponent);
                    roiProcessingIca.IcaFixedInitialization = Settings.SorterGeneral.IcaFixedInitialization;
                }

                // SpikeTimeIdentification
                if (Settings.PeakDetection.Upsampling.Upsample)
                {
                    // Upsampling uses the configured tick. Without upsampling, the source's own
                    // tick is used, so spike times keep the recording's resolution.
                    control.UpsamplingTick = Settings.PeakDetection.Upsampling.Tick;
                }
                else
                {
                    control.UpsamplingTick = DataSource.SourceInfo.Tick;
                }
                control.PeakDetectorNoiseFactor = (double)Settings.PeakDetection.PeakDetectionThreshold;


                // SpikeTimeIdentification
                if (roiProcessingIca != null)
                {
                    roiProcessingIca.PeakDetectionThreshold = (double)Settings.PeakDetection.PeakDetectionThreshold;
                    roiProcessingIca.MinPeaksPerSecond = Settings.PostProcessing.NoiseRejectionMinPeaksPerSecond;
                    roiProcessingIca.EnableMinPeaksCriterion = Settings.PostProcessing.NoiseRejectionEnableMinPeaksCriterion;
                    roiProcessingIca.MinAbsoluteSkewness = (double)Settings.PostProcessing.NoiseRejectionMinAbsoluteSkewness;
                }

                control.SpikeTimeIdentification.AmplitudeClustering = new ExponentialGMMClustering();
                control.SpikeTimeIdentification.MaxRSTD = (double)Settings.PostProcessing.NoiseRejectionMaxRSTD;
                control.SpikeTimeIdentification.ClusterMergeThreshold =
                    (double)Settings.PeakDetection.PeakDetectionClusterMergeThreshold;
                control.SpikeTimeIdentification.CutoutWidth = Settings.PeakDetection.PeakDetectionCutoutWidth;
                control.SpikeTimeIdentification.FixedSeed = Settings.SorterGeneral.IcaFixedInitialization;

                // RedundancyRemoval
                control.RedundancyRemoval.MaxDistance = Settings.PostProcessing.RedundancyRemovalMaxDistance;
                control.RedundancyRemoval.FractionCoincidentSpikes =
                    (double)Settings.PostProcessing.RedundancyRemovalFractionCoincidentSpikes;
                control.RedundancyRemoval.SimilarityAverageWaveforms =
                    (double)Settings.PostProcessing.RedundancyRemovalAverageWaveformSimilarity;
                control.RedundancyRemoval.MaxShift = Settings.PostProcessing.RedundancyRemovalMaxSpikeShift;
                control.RedundancyRemoval.Jitter = Settings.PostProcessing.RedundancyRemovalJitter;
                control.RedundancyRemoval.MaxBatchDuration = Settings.SorterComputing.MaxPCABatchDuration;
            }

            View.ProcessingView.ShowRemoteProcessing(Settings.SorterComputing.EnableRemoteSorting);
        }

        internal static int GetSensorArea(enChipType chip)
        {
            switch (chip)
            {
                case enChipType.MEA256:
                case enChipType.MEA256HD:
                    // Each chip maps to its listed value; the bound provider gets this as its
                    // sensor area.
                    return 256;
                case enChipType.MEA1K:
                case enChipType.MEA1kHD:
                    return 1024;
                case enChipType.MEA1kHDr110:
                    return 1296;
                case enChipType.MEA4kHD:
                    return 4096;
                default:
                    // An unlisted chip type throws, which makes UpdateSorterSettings fail while a
                    // sorter control exists.
                    throw new ArgumentOutOfRangeException(nameof(chip), chip, null);
            }
        }

        /// <summary>
        /// Sets the memory limit of the cache. When a recording reaches MinDurationForFileCache,
        /// the cache gets a file source in a new temporary file, and any previous cache file is
        /// deleted. If that fails, or for shorter recordings, the cache stays in memory without a
        /// limit (long.MaxValue). It is cleared in every case, so no data from an earlier run
        /// carries over.
        /// </summary>
        private void InitializeCache()
        {
            cache.MaxBytesInCache = Settings.SorterComputing.MaxBytesInMemoryCache;

            if (DataSource.SourceInfo.Duration >= Settings.SorterComputing.MinDurationForFileCache)
            {
                try
                {
                    cache.Source = new MatFileSource();
                    if (!string.IsNullOrEmpty(cacheFile) && File.Exists(cacheFile)) File.Delete(cacheFile);
                    // Path.GetTempFileName creates an empty file with a unique name and returns
                    // its path. That file then backs the cache.
                    cacheFile = Path.GetTempFileName();
                    cache.Source.Initialize(cacheFile, false);
                }
                catch (Exception e)
                {
                    MessageBox.Show("An error occurred while creating the cache file: " + e.Message, "Error creating cache file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    cache.Source = null;
                    cache.MaxBytesInCache = long.MaxValue;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(cacheFile) && File.Exists(cacheFile)) File.Delete(cacheFile);
                cache.Source = null;
                cache.MaxBytesInCache = long.MaxValue;
            }

            cache.Clear();
        }
        #endregion
        #endregion

        /// <summary>
        /// Raises the update event synchronously on the caller's thread and returns a completed
        /// Task.
        /// </summary>
        public Task RequestDataSourceUpdate()
        {
            EvtRequestUpdateDataSource?.Invoke(this, EventArgs.Empty);

            return Task.FromResult(0);
        }

        #region Unit Updates
        /// <summary>
        /// Collects the distinct ROI indices of units that are changed and not rejected, then
        /// updates each ROI in parallel. The units of one ROI are handled sequentially by one
        /// thread. Recordings longer than MaxPCABatchDuration take the batched path, which reads
        /// the data in slices. Afterwards, only units that are not rejected are kept, in their old
        /// index order, and renumbered.
        /// </summary>
        private void UpdateUnits()
        {
            var units = sortedUnits.GetAllUnits();
            var roiIndizes = units.Where(HasToUpdate).Select(x => x.Unit.RoiIndex).Distinct();

            if (DataSource.SourceInfo.Duration > Settings.SorterComputing.MaxPCABatchDuration)
            {
                Parallel.ForEach(roiIndizes, roiIndex => UpdateUnitsInRoiBatched(units, roiIndex));
            }
            else
            {
                Parallel.ForEach(roiIndizes, roiIndex => UpdateUnitsInRoi(units, roiIndex));
            }

            // Rejected units are dropped here. With indices 0, 1, 2 and unit 1 rejected, the
            // survivors become 0 and 1 in the new collection.
            var results = units.Where(x => !x.Rejected).OrderBy(x => x.Index).Select(x => x.Unit).ToList();

            MakeSortedUnitCollection(results, inSensorData.From, inSensorData.To);

            View.ResultsView.SetSortingResult(sortedUnits, DataSource, inSensorData.CMosMeaMeta);

            View.ResultsView.NotifyConsistencyUpdateFinished();
        }

        /// <summary>
        /// Starts with the ROI of the first unit that has this index and recomputes the channels
        /// only when a unit's ROI differs from the previous one. Ordering by sensor count reduces
        /// how often that happens. A unit is rejected when it cannot be rebuilt, or when batched
        /// location fails. On success, the rebuilt unit keeps the old tags and its HasChanged flag
        /// is cleared.
        /// </summary>
        private void UpdateUnitsInRoiBatched(List<AnalysisUnit> allUnits, int roiIndex)
        {
            var sti = new SpikeTimeIdentification();
            sti.PerformClusterAnalysis = false;
            sti.CutoutWidth = Settings.PeakDetection.PeakDetectionCutoutWidth;
            var updatedUnits = allUnits.Where(x => HasToUpdate(x) && x.Unit.RoiIndex == roiIndex).OrderBy(x => x.Unit.Roi.SensorCount);
            var roi = allUnits.First(x => x.Unit.RoiIndex == roiIndex).Unit.Roi;
            var frames = DataSource.GetSensorRois();
            var channels = GetRoiChannelsForRoiFromFrames(roi, frames);
            foreach (var unit in updatedUnits)
            {
                if (!unit.Unit.Roi.Equals(roi))
                {
                    roi = unit.Unit.Roi;
                    channels = GetRoiChannelsForRoiFromFrames(roi, frames);
                }

                var u = ConstructTemporaryUnit(unit, sti, channels);
                if (u == null)
                {
                    unit.Rejected = true;
                    continue;
                }

                var tags = unit.Unit.Tags;
                var t = UnitLocator.ExtractInformationBatched(u, DataSource, Settings.SorterComputing.MaxPCABatchDuration, inSensorData.CMosMeaMeta);
                t.Wait();

                if (t.Result.IsOK())
                {
                    unit.Unit = u;
                    unit.Unit.Tags = tags;
                    unit.HasChanged = false;
                }
                else
                {
                    unit.Rejected = true;
                }
            }
        }

        /// <summary>
        /// Collects the 1-based sensors of the ROI in each sensor frame, converts them to channel
        /// IDs, skips frames that have no sensors, and sorts the IDs ascending across all frames.
        /// Frames yielding [7, 3] and [5] give [3, 5, 7].
        /// </summary>
        private List<int> GetRoiChannelsForRoiFromFrames(SpatialRoi roi, Dictionary<int, Frame> sensorRois)
        {
            var sensorsPerRoi = roi.GetSensorsPerRoi1Based(sensorRois);
            List<int> roiChannels = new List<int>();
            foreach(var sensorsPerRoiElement in sensorsPerRoi)
            {
                if (sensorsPerRoiElement.Value.Count > 0)
                {
                    roiChannels.AddRange(ChannelNumberConverter.GetChannelIDsFrom1BasedSensors(sensorsPerRoiElement.Value, inSensorData.CMosMeaMeta));
                }
            }
            roiChannels.Sort();
            return roiChannels;
        }

        /// <summary>
        /// Turns each peak's IncludePeak flag into 1 or 0, in the same order as the peaks, and
        /// hands that list to DummyClustering as the amplitude clustering; flags true, false, true
        /// give [1, 0, 1]. The source signal is loaded synchronously. ProjectionInfo copies the ROI
        /// and the ICA results of the old unit, and the rebuilt unit reuses the old SourceSignal
        /// reference. Returns null when no unit can be formed.
        /// </summary>
        private static NeuronUnit ConstructTemporaryUnit(AnalysisUnit unit, SpikeTimeIdentification sti, List<int> roiChannels)
        {
            var cutous = unit.Unit.Peaks.GetWithoutCutout();
            var amplitudes = cutous.Select(x => x.IncludePeak ? 1 : 0).ToList();
            sti.AmplitudeClustering = new DummyClustering(amplitudes);
            // The tick and clustering are reset on every call, because the callers reuse one
            // SpikeTimeIdentification for all units of a ROI.
            sti.Tick = unit.Unit.SourceSignal.Tick;
            var t = unit.Unit.SourceSignal.GetAsync();
            t.Wait();
            var sourceSignal = t.Result;

            var info = new SorterControl.ProjectionInfo
            {
                RoiIndex = unit.Unit.RoiIndex,
                Roi = unit.Unit.Roi,
                RoiChannels = roiChannels,
                Unmixing = unit.Unit.Unmixing,
                IcaIterations = unit.Unit.IcaIterations,
                IcaConverged = unit.Unit.IcaConverged
            };

            var u = sti.GetSpikeUnit(sourceSignal.ToVector(), cutous.Cast<Peak>().ToList(), unit.Unit.NoiseStd, info, unit.Unit.Peaks.Tick);
            if (u == null)
                return null;
            u.SourceSignal = unit.Unit.SourceSignal;
            return u;
        }

        /// <summary>
        /// Same flow as the batched variant, but reads the ROI's sensor data into memory first. The
        /// data is keyed by sensor frame and limited to the minimal frame around the ROI, and it is
        /// read again whenever the ROI changes. Location then works on the in-memory blocks instead
        /// of the DataSource.
        /// </summary>
        private void UpdateUnitsInRoi(List<AnalysisUnit> allUnits, int roiIndex)
        {
            var sti = new SpikeTimeIdentification();
            sti.PerformClusterAnalysis = false;
            sti.CutoutWidth = Settings.PeakDetection.PeakDetectionCutoutWidth;
            var updatedUnits = allUnits.Where(x => HasToUpdate(x) && x.Unit.RoiIndex == roiIndex).OrderBy(x => x.Unit.Roi.SensorCount);
            var roi = allUnits.First(x => x.Unit.RoiIndex == roiIndex).Unit.Roi;
            var data = new Dictionary<int, DataBlock<double>>();
            var frames = DataSource.GetSensorRois();
            var sensorsPerRoi = roi.GetSensorsPerRoi1Based(frames);
            List<int> roiChannels = GetRoiChannelsForRoiFromFrames(roi, frames);

            foreach (var kvp in sensorsPerRoi)
            {
                if (kvp.Value.Count > 0)
                {
                    var frame = roi.GetRoiInFrame(frames[kvp.Key]).GetMinimalFrameAroundRoi();

                    var t = DataSource.ReadSensorDataAsync(frame);
                    t.Wait();
                    var sensorData = t.Result;

                    data[kvp.Key] = sensorData;
                }
            }

            foreach (var unit in updatedUnits)
            {
                if (!unit.Unit.Roi.Equals(roi))
                {
                    roi = unit.Unit.Roi;
                    sensorsPerRoi = roi.GetSensorsPerRoi1Based(frames);
                    roiChannels = GetRoiChannelsForRoiFromFrames(roi, frames);
                    // Emptied before reloading, so blocks from the previous ROI are not passed on
                    // with the new one.
                    data.Clear();

                    foreach (var kvp in sensorsPerRoi)
                    {
                        if (kvp.Value.Count > 0)
                        {
                            var frame = roi.GetRoiInFrame(frames[kvp.Key]).GetMinimalFrameAroundRoi();

                            var t = DataSource.ReadSensorDataAsync(frame);
                            t.Wait();
                            var sensorData = t.Result;

                            data[kvp.Key] = sensorData;
                        }
                    }
                }

                var u = ConstructTemporaryUnit(unit, sti, roiChannels);
                if (u == null)
                {
                    unit.Rejected = true;
                    continue;
                }

                var tags = unit.Unit.Tags;
                var t2 = UnitLocator.ExtractInformation(u, data, inSensorData.CMosMeaMeta);
                t2.Wait();

                if (t2.Result.IsOK())
                {
                    unit.Unit = u;
                    unit.Unit.Tags = tags;
                    unit.HasChanged = false;
                }
                else
                {
                    unit.Rejected = true;
                }
            }
        }

        /// <summary>
        /// A unit needs recomputing only when it has been edited and is not already rejected.
        /// </summary>
        private bool HasToUpdate(AnalysisUnit unit)
        {
            return unit.HasChanged && !unit.Rejected;
        }
        #endregion

        /// <summary>
        /// Disables the results view and marks the tool Busy while removal runs on a pool thread.
        /// The count is then shown; it is 0 after an error or cancellation as well.
        /// </summary>
        private async Task RunRedundancyRemoval()
        {
            Application.UseWaitCursor = true;
            View.ResultsView.Enabled = false;

            SetState(enState.Busy);

            var count = await Task.Run(() => RemoveRedundantUnits());
            
            MessageBox.Show($"Redundancy removal finished, removed {count} units.", "Redundancy Removal Finished", MessageBoxButtons.OK, MessageBoxIcon.Information);

            SetState(enState.Idle);

            View.ResultsView.Enabled = true;
            Application.UseWaitCursor = false;
        }

        /// <summary>
        /// Returns 0 when no collection exists. A sorter control is created if none exists yet,
        /// without log or ROI handlers. Only units that are not rejected are checked, keyed by unit
        /// ID, and duplicate IDs throw inside the try and are reported through EvtError. Units
        /// absent from the result are marked rejected, not removed; UpdateUnits later drops
        /// rejected units. With 10 checked and 7 kept, 3 are rejected and 3 is returned.
        /// </summary>
        private int RemoveRedundantUnits()
        {
            if (sortedUnits == null)
                return 0;

            var units = sortedUnits.GetAllUnits();

            if (SorterControl == null)
            {
                SorterControl = new DistributedSorterControl(clientManager, DataSource, inSensorData.CMosMeaMeta, Settings.SorterComputing.MaxNumberSortingThreads);
                UpdateSorterSettings();
            }

            var control = SorterControl as SorterControl;

            if (control != null)
            {
                try
                {
                    processCancellationSource?.Dispose();
                    processCancellationSource = new CancellationTokenSource();

                    var unitsToCheck = units.Where(x => !x.Rejected).ToList();
                    Dictionary<Guid, AnalysisUnit> unitDictionary = unitsToCheck.ToDictionary(x => x.Unit.ID, x => x);

                    var numUnitsBefore = unitDictionary.Count;

                    // Blocks this pool thread until removal finishes. The fresh token lets a Stop
                    // command cancel it, in which case 0 is returned.
                    var t = control.RedundancyRemoval.RemoveRedundantUnits(unitsToCheck.Select(x => x.Unit).ToList(), Settings.SorterComputing.MaxNumberSortingThreads, processCancellationSource.Token);
                    t.Wait();

                    if (processCancellationSource.IsCancellationRequested) return 0;

                    var l = t.Result;

                    if (!l.HasError)
                    {
                        var result = l.UnitsAfterRedundancyRemoval;

                        // The set difference of IDs before and after is exactly the set of units
                        // that removal discarded.
                        var removedUnitIds = unitDictionary.Keys.Except(result.Select(x => x.ID));
                        sortedUnits.RejectUnits(x => removedUnitIds.Contains(x.Unit.ID),  reject:true);
                        
                        var numUnitsRemoved = numUnitsBefore - result.Count;

                        return numUnitsRemoved;
                    }

                    var errorMessage = "An error occurred while running redundancy removal: \n\n" + l.ErrorMessage;
                    // A reported error returns 0 and leaves every unit unchanged.
                    EvtError?.Invoke(this, new ErrorEventArgs("Error in Redundancy Removal", errorMessage, l.FullErrorInfo));
                }
                catch (Exception ex)
                {
                    var errorMessage = "An error occurred while running redundancy removal: \n\n" + ex.Message;
                    EvtError?.Invoke(this, new ErrorEventArgs("Error in Redundancy Removal", errorMessage, ex.ToString()));
                }
            }

            return 0;
        }

        #region IDisposable
        /// <summary>
        /// Releases the token source, the timer, the RAM counter, the view and the client manager,
        /// then deletes the temporary cache file, if there is one.
        /// </summary>
        public void Dispose()
        {
            processCancellationSource?.Dispose();

            statusTimer?.Dispose();

            ramCounter?.Dispose();

            View?.Dispose();
            clientManager?.Dispose();

            if (!string.IsNullOrEmpty(cacheFile) && File.Exists(cacheFile)) File.Delete(cacheFile);
        }

        #endregion
    }
}
