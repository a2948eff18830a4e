/*
 * Turns spike timestamps and multi-sensor recordings into per-unit spike-triggered averages (STA),
 * per-sensor spike footprints and a network layout, and shows the results as a sensor-array movie,
 * a footprint map and a conduction-velocity histogram. A StartProcess command from the view only
 * raises EvtReanalyzeTimeRange with the full timestamp range. Process then optionally
 * Gaussian-filters a clone of the sensor data and lets StaCreator fill OutStaData. It then lets
 * FootprintAnalyzer collect standard deviations and detect spikes per unit. Picking a unit loads
 * its STA blocks into selectedSta and per-sensor standard deviations into sensorStdDev, both
 * guarded by locks because movie frames are built on a worker thread. Each rendered frame is
 * cached in a last-packet field, so settings dialogs and resets can redraw it without recomputing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Branelor.DataStream;
using Branelor.CMOS.Base;
using Branelor.CMOS.Tools;
using Branelor.CMOS.GuiTools;
using Branelor.Tools;

using BranelorFilterLib.SpaceFilter;
using BranelorFilterLib.TimeAggregation;
using Branelor.FormsTools;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.CMOS.NetworkExplorer
{
    /// <summary>
    /// Analysis tool model: the constructor creates the output buffers, the helper analyzers, the
    /// settings collection and the view, and wires all their events. It then switches the tool off,
    /// which clears the buffers and disables the view until On is set.
    /// </summary>
    public class NetworkExplorerTool : CMosAnalysisToolBase
    {
        #region Types
        /// <summary>
        /// Long-running job in progress. SetTask maps it onto the base state, and OnSetState reads
        /// it back to choose the view state, because ProcessData and ExtractFootprints both map to
        /// enState.ProcessData.
        /// </summary>
        private enum enTask
        {
            None,
            ProcessData,
            PlayMovie,
            ExtractFootprints
        }
        #endregion Types

        #region Constants
        /// <summary>
        /// Type and TypeID go into the identifier given to the base class; LoadH5 and
        /// LoadTemplateH5 accept an HDF5 group only when its stored TypeID equals TypeID.
        /// </summary>
        public static string Type = "NetworkExplorerTool";
        public static Guid TypeID = new Guid("941C8EDB-78B3-4275-A5B2-6876CBCDEFFC");
        #endregion Constants

        #region Fields
        /// <summary>
        /// Detected spikes per unit ID, replaced as a whole by FootprintAnalyzer.ExtractSpikes; it
        /// feeds the footprint map, the conduction velocities and the HDF5 export and import.
        /// </summary>
        Dictionary<int, DataBufferSpike> detectedStaSpikes = new Dictionary<int, DataBufferSpike>();
        /// <summary>
        /// Last packet drawn on the footprint map, held under key 1, so the map can be redrawn
        /// after its settings dialog closes or its settings are reset.
        /// </summary>
        Dictionary<int, RawDataPacket<int>> lastActivityPacketsFootprint = new Dictionary<int, RawDataPacket<int>>();
        /// <summary>
        /// Map layout per unit ID, rebuilt from scratch from OutNetworkData by
        /// UpdateFootprintSensorArrayNetwork.
        /// </summary>
        Dictionary<int, NeuronLayout> networkLayout = new Dictionary<int, NeuronLayout>();
        
        /// <summary>
        /// Unit currently picked in the list or on the map; stays UnitInfo.Invalid until a
        /// selection, and SaveH5 skips it in that case.
        /// </summary>
        UnitInfo selectedUnit = UnitInfo.Invalid;

        /// <summary>
        /// STA blocks of the selected unit, keyed by block ID; also used as a lock object by the
        /// selection, trace and frame code.
        /// </summary>
        Dictionary<int, DataBlock<double>> selectedSta = new Dictionary<int, DataBlock<double>>();
        /// <summary>
        /// Last thresholded STA frame sent to the movie map creator, reused for redraws.
        /// </summary>
        Dictionary<int, RawDataPacket<int>> lastActivityPacketsSta = new Dictionary<int, RawDataPacket<int>>();

        /// <summary>
        /// Trace channel ID of the sensor trace; the cursor IDs below are the green frame cursor
        /// and the two blue cursors that bound the movie range.
        /// </summary>
        const int viewMovieControlSensorTraceChannelID = 1;
        const int viewMovieControlSensorTraceCursorID = 1;
        const int viewMovieControlSensorTraceMovieCursor1ID = 2;
        const int viewMovieControlSensorTraceMovieCursor2ID = 3;
        /// <summary>
        /// Cursor positions on the trace x axis, which starts at minus PreSpikeInterval; start and
        /// stop hold cursors 1 and 2 sorted so that start is not greater than stop.
        /// </summary>
        long viewMovieControlSensorTraceCursorTimeStamp = -1;
        long viewMovieControlSensorTraceMovieCursor1TimeStamp = -1;
        long viewMovieControlSensorTraceMovieCursor2TimeStamp = -1;
        long viewMovieStartCursorTimeStamp = -1;
        long viewMovieStopCursorTimeStamp = -1;
        /// <summary>
        /// Meta of the first block of the selected STA; its Tick, From and To drive stepping,
        /// playback and the video frame rate.
        /// </summary>
        DataBlockMeta selectedStaMeta;

        /// <summary>
        /// A new source replaces this one for each movie run and each processing request; stopping
        /// cancels whichever source is current.
        /// </summary>
        System.Threading.CancellationTokenSource movieCancellationSource = new System.Threading.CancellationTokenSource();
        System.Threading.CancellationTokenSource processCancellationSource = new System.Threading.CancellationTokenSource();

        StaCreator staCreator;
        MapCreator mapCreatorStaMovie;
        VideoCreator videoCreator;
        FootprintAnalyzer footprintAnalyzer;
        MapCreator mapCreatorFootprint;

        DataBufferSensor<double> inSensorData;
        DataBufferTimestamp inTimeStampData;

        /// <summary>
        /// Per-block, per-sensor standard deviation over time of the selected STA, indexed [x, y];
        /// ExtractRawDataPackets zeroes frame values below ActivityThresholdFactorSta times this
        /// value.
        /// </summary>
        Dictionary<int, double[,]> sensorStdDev = new Dictionary<int, double[,]>();

        /// <summary>
        /// Spike threshold chosen on the footprint toolstrip; it only previews until a footprint
        /// extraction copies it into the analyzer settings.
        /// </summary>
        double currrentNeuronFootprintControlThreshold;

        private enTask task = enTask.None;

        /// <summary>
        /// Payload of EvtReanalyzeTimeRange: the time range to reanalyze and the cancellation
        /// source that StopProcess later cancels.
        /// </summary>
        public class ReanalyzeEventArgs : EventArgs
        {
            public ReanalyzeEventArgs(long from, long to, CancellationTokenSource cancellationTokenSource)
            {
                this.From = from;
                this.To = to;
                this.CancellationTokenSource = cancellationTokenSource;
            }

            public CancellationTokenSource CancellationTokenSource { get; private set; }
            public long From { get; private set; }
            public long To { get; private set; }
        }

        /// <summary>
        /// Raised on StartProcess with the earliest and latest timestamp over all sources; nothing
        /// in this class runs the analysis itself in response.
        /// </summary>
        public event Action<ReanalyzeEventArgs> EvtReanalyzeTimeRange;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Settings must exist before the helpers, because each helper's settings object is put
        /// into the collection. The map creators must exist before the view toolstrips are filled
        /// from their settings. The footprint map is inverted for spike amplitude and not inverted
        /// for spike latency.
        /// </summary>
        public NetworkExplorerTool(string name)
            : base(new Hdf5.FileIO.Identifier(Type, TypeID, name, Guid.NewGuid()))
        {
            // OutStaData state changes, especially Cleared, wipe the selection and all views.
            OutStaData = new DataBufferSta(ID, "SpikeTriggeredAverage");
            OutStaData.EvtState += OnOutStaDataEvtState;

            OutNetworkData = new DataBufferNetwork(ID, "NeuralNetwork");

            Settings = new SettingsNetworkExplorerCollection();
            Settings.NetworkExplorer.EvtReset += OnSettingsNetworkExplorerEvtReset;
            Settings.NetworkExplorer.EvtNeuronFootprintSource += OnSettingsNetworkExplorerSettingsEvtNeuronFootprintSource;
            Settings.NetworkExplorer.EvtNetworkView += OnSettingsNetworkExplorerSettingsEvtNetworkView;

            staCreator = new StaCreator();
            // Changing either spike interval re-lays the trace x axis and resets the cursors.
            staCreator.Settings.EvtPreSpikeInterval += OnSettingsStaCreatorEvtSpikeInterval;
            staCreator.Settings.EvtPostSpikeInterval += OnSettingsStaCreatorEvtSpikeInterval;
            Settings.StaCreator = staCreator.Settings;

            mapCreatorStaMovie = new MapCreator("MapCreatorSta");
            mapCreatorStaMovie.Settings.ActivityType = enActivityType.Raw;
            // Fixed colour range of ±100000 with AutoMinMax off; OnMapCreatorStaMovieEvtData
            // divides map values by 1000 for the µV legend, so this shows as ±100 µV.
            mapCreatorStaMovie.Settings.Min = -100000;
            mapCreatorStaMovie.Settings.Max = 100000;
            mapCreatorStaMovie.Settings.AutoMinMax = false;
            mapCreatorStaMovie.Settings.ColorMap = enColorMap.BlackYellow;
            mapCreatorStaMovie.Settings.InvertMap = true;
            mapCreatorStaMovie.Settings.EvtReset += OnMapCreatorStaMovieSettingsEvtReset;
            mapCreatorStaMovie.EvtData += OnMapCreatorStaMovieEvtData;
            Settings.MapCreatorStaMovie = mapCreatorStaMovie.Settings;

            videoCreator = new VideoCreator();
            Settings.VideoCreator = videoCreator.Settings;

            footprintAnalyzer = new FootprintAnalyzer();
            footprintAnalyzer.Settings.ApplyGaussianFilter = true;
            Settings.FootprintAnalyzer = footprintAnalyzer.Settings;

            mapCreatorFootprint = new MapCreator("MapCreatorFootprint");
            mapCreatorFootprint.Settings.ActivityType = enActivityType.Raw;
            mapCreatorFootprint.Settings.AutoMinMax = false;
            mapCreatorFootprint.Settings.ColorMap = enColorMap.BlackYellow;
            // Same source-to-inversion rule as
            // OnSettingsNetworkExplorerSettingsEvtNeuronFootprintSource; any other source keeps
            // the creator's default.
            if (Settings.NetworkExplorer.NeuronFootprintSource == SettingsNetworkExplorer.enNeuronFootprintSource.SpikeAmplitude)
            {
                mapCreatorFootprint.Settings.InvertMap = true;
            }
            else if (Settings.NetworkExplorer.NeuronFootprintSource == SettingsNetworkExplorer.enNeuronFootprintSource.SpikeLatency)
            {
                mapCreatorFootprint.Settings.InvertMap = false;
            }
            mapCreatorFootprint.Settings.EvtReset += OnMapCreatorFootprintSettingsEvtReset;
            mapCreatorFootprint.EvtData += OnMapCreatorAxonTrackerEvtData;
            Settings.MapCreatorFootprint = mapCreatorFootprint.Settings;

            View = new NetworkExplorerView();
            View.EvtControl += OnViewEvtControl;

            View.StaSelection.EvtSelectionChanged += OnViewStaSelectionChanged;
            View.StaSelection.EvtRemoveItem += OnStaSelectionEvtRemoveItem;

            View.FootprintControl.EvtProcessDataClick += OnViewFootprintControlEvtProcessDataClick;
            View.FootprintControl.EvtSpikeThreshold += OnViewFootprintControlEvtSpikeThreshold;
            View.FootprintControl.SensorArray.SetToolStripRange(1);
            View.FootprintControl.SetToolStripSelectableFootprintSources(Settings.NetworkExplorer.SelectableNeuronFootprintSources);
            View.FootprintControl.SetToolStripFootprintSource(Settings.NetworkExplorer.NeuronFootprintSource);
            View.FootprintControl.SetToolStripSelectableNetworkViews(Settings.NetworkExplorer.SelectableNetworkViews);
            View.FootprintControl.SetToolStripNetworkView(Settings.NetworkExplorer.NetworkView);
            View.FootprintControl.EvtNeuronFootprintSource += OnViewFootprintControlEvtNeuronFootprintSource;
            View.FootprintControl.EvtNetworkView += OnViewFootprintControlEvtNetworkView; 
            View.FootprintControl.SensorArray.EvtControl += OnViewFootprintControlSensorArrayEvtControl;
            View.FootprintControl.SensorArray.EvtNeuronSelection += OnViewFootprintControlSensorArrayEvtNeuronSelection;

            View.MovieControl.EvtControl += OnViewMovieControlEvtControl;
            View.MovieControl.EvtFramesPerSingleStep += OnViewMovieControlEvtFramesPerSingleStep;
            View.MovieControl.EvtMovieSlowDown += OnViewMovieControlEvtMovieSlowDown;
            View.MovieControl.SensorArray.SetToolStripThreshold(Settings.NetworkExplorer.ActivityThresholdFactorSta);
            View.MovieControl.SensorArray.SetToolStripRange(mapCreatorStaMovie.Settings.Max);
            View.MovieControl.SensorArray.EvtRoiCursorAdd += OnViewMovieControlSensorArrayEvtRoiCursor;
            View.MovieControl.SensorArray.EvtRoiCursorPos += OnViewMovieControlSensorArrayEvtRoiCursorPos;
            View.MovieControl.SensorArray.EvtRange += OnViewMovieControlSensorArrayEvtColorMapMinMax;
            View.MovieControl.SensorArray.EvtThreshold += OnViewMovieControlSensorArrayEvtActivityThreshold;
            View.MovieControl.SensorArray.EvtControl += OnViewMovieControlSensorArrayEvtControl;

            // One trace channel and three dashed cursors: the green cursor marks the frame shown,
            // and the two blue ones mark the movie range.
            View.MovieControl.SensorTrace.Traces.AddTrace(viewMovieControlSensorTraceChannelID);

            View.MovieControl.SensorTrace.Cursors.AddCursor(viewMovieControlSensorTraceCursorID, TChart.FastLine.CursorTool.enCursorStyle.Horizontal, DashStyle.Dash);
            View.MovieControl.SensorTrace.Cursors.SetCursorColor(viewMovieControlSensorTraceCursorID, Color.Green);

            View.MovieControl.SensorTrace.Cursors.AddCursor(viewMovieControlSensorTraceMovieCursor1ID, TChart.FastLine.CursorTool.enCursorStyle.Horizontal, DashStyle.Dash);
            View.MovieControl.SensorTrace.Cursors.SetCursorColor(viewMovieControlSensorTraceMovieCursor1ID, Color.Blue);

            View.MovieControl.SensorTrace.Cursors.AddCursor(viewMovieControlSensorTraceMovieCursor2ID, TChart.FastLine.CursorTool.enCursorStyle.Horizontal, DashStyle.Dash);
            View.MovieControl.SensorTrace.Cursors.SetCursorColor(viewMovieControlSensorTraceMovieCursor2ID, Color.Blue);

            View.MovieControl.SensorTrace.Cursors.EvtCursorChanged += OnViewMovieControlSensorTraceEvtCursorChanged;
            // UpdateXAxes is switched on only while the axis is changed. With PreSpikeInterval
            // 2000 and PostSpikeInterval 3000, the axis starts at -2000 and spans 5000, ending at
            // 3000.
            View.MovieControl.SensorTrace.Settings.UpdateXAxes = true;
            View.MovieControl.SensorTrace.SetXAxisMinimum(-staCreator.Settings.PreSpikeInterval);
            View.MovieControl.SensorTrace.Settings.XAxesSpan = staCreator.Settings.PreSpikeInterval + staCreator.Settings.PostSpikeInterval;
            View.MovieControl.SensorTrace.Settings.UpdateXAxes = false;

            // Puts the frame cursor at 0 and the movie cursors at -PreSpikeInterval and
            // +PostSpikeInterval.
            SetViewMovieControlSensorDataTraceCursor();
            SetViewMovieControlSensorDataTraceCursor();

            // Seeds the toolstrip threshold from the analyzer's current spike detector threshold.
            currrentNeuronFootprintControlThreshold = footprintAnalyzer.Settings.SpikeDetector.Threshold;

            // The On setter disables the view and calls Clear, so the tool starts with empty
            // buffers.
            On = false;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// True only when selectedSta holds at least one block and no block is empty; gates movie
        /// playback, stepping, thresholds and the sensor trace.
        /// </summary>
        private bool ValidSta
        {
            get
            {
                if (selectedSta == null)
                {
                    return false;
                }
                lock (selectedSta)
                {
                    if (selectedSta.Count == 0)
                    {
                        return false;
                    }
                    foreach (DataBlock<double> staBlock in selectedSta.Values)
                    {
                        if (staBlock.IsEmpty())
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        public SettingsNetworkExplorerCollection Settings { get; private set; }
        public NetworkExplorerView View { get; private set; }
        /// <summary>
        /// Setting null resets the stored source identifier and unsubscribes from the old buffer.
        /// Setting a buffer stores its owner ID, subscribes to its state events and hands its CMOS
        /// MEA meta to the footprint analyzer.
        /// </summary>
        public DataBufferSensor<double> InSensorData
        {
            set
            {
                if (value == null && inSensorData != null)
                {
                    Settings.NetworkExplorer.InSensorDataSource = new Hdf5.FileIO.Identifier();
                    inSensorData.EvtState -= OnInSensorDataEvtState;
                }
                inSensorData = value;
                if (value != null)
                {
                    Settings.NetworkExplorer.InSensorDataSource = inSensorData.OwnerID;
                    inSensorData.EvtState += OnInSensorDataEvtState;
                    footprintAnalyzer.SettingsCMosMea = inSensorData.CMosMeaMeta;
                }
            }
        }
        /// <summary>
        /// Any previous buffer is detached and its source identifier reset; a new buffer's owner ID
        /// is copied into the existing identifier and the tool subscribes to its state and
        /// unit-selection events.
        /// </summary>
        public DataBufferTimestamp InTimeStampData
        {
            set
            {
                if (inTimeStampData != null)
                {
                    Settings.NetworkExplorer.InTimeStampDataSource = new Hdf5.FileIO.Identifier();
                    inTimeStampData.EvtState -= OnInTimeStampDataEvtState;
                    inTimeStampData.EvtUnitSelectionSelect -= OnInTimeStampDataEvtUnitSelectionSelect;
                    inTimeStampData.EvtUnitSelectionDeselect -= OnInTimeStampDataEvtUnitSelectionDeselect;
                    inTimeStampData.EvtUnitSelectionCleared -= OnInTimeStampDataEvtUnitSelectionCleared;
                    inTimeStampData.EvtUnitSelectionSelectCollection -= OnInTimeStampDataEvtUnitSelectionSelectCollection;
                }
                inTimeStampData = value;
                if (value != null)
                {
                    Settings.NetworkExplorer.InTimeStampDataSource.Copy(inTimeStampData.OwnerID);
                    inTimeStampData.EvtState += OnInTimeStampDataEvtState;
                    inTimeStampData.EvtUnitSelectionSelect += OnInTimeStampDataEvtUnitSelectionSelect;
                    inTimeStampData.EvtUnitSelectionDeselect += OnInTimeStampDataEvtUnitSelectionDeselect;
                    inTimeStampData.EvtUnitSelectionCleared += OnInTimeStampDataEvtUnitSelectionCleared;
                    inTimeStampData.EvtUnitSelectionSelectCollection += OnInTimeStampDataEvtUnitSelectionSelectCollection;
                }
            }
        }

        private void OnInTimeStampDataEvtUnitSelectionSelectCollection(List<int> obj)
        {
        }

        private void OnInTimeStampDataEvtUnitSelectionCleared()
        {
        }

        private void OnInTimeStampDataEvtUnitSelectionDeselect(int obj)
        {
        }

        private void OnInTimeStampDataEvtUnitSelectionSelect(int obj)
        {
        }

        public DataBufferSta OutStaData { get; private set; }
        public DataBufferNetwork OutNetworkData { get; private set; }
        /// <summary>
        /// Stored in the settings, so the on/off state is saved and loaded with them; switching on
        /// enters Idle, switching off calls Clear.
        /// </summary>
        public override bool On
        {
            get { return Settings.NetworkExplorer.On; }
            set
            {
                Settings.NetworkExplorer.On = value;
                View.Enabled = value;
                if (On)    // On==true
                {
                    SetState(enState.Idle);
                }
                else
                {
                    Clear();
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Handle mode changed event
        /// </summary>
        /// <param name="mode">new mode</param>
        protected override void OnModeChanged(enProcessingMode mode)
        {
            View.SetMode(mode);
        }

        /// <summary>
        /// Handle data available event
        /// </summary>
        /// <param name="available">Data available</param>
        protected override void OnRawDataAvailable(bool available)
        {
            View.SetRawDataAvailable(RawDataAvailable);
        }

        public override void HandleOpenFile()
        {
            // The trace tick must follow the sensor buffer so trace samples are spaced correctly;
            // inSensorData must be set before a file is opened.
            View.MovieControl.SensorTrace.Settings.Tick = inSensorData.Tick;
        }

        /// <summary>
        /// Model has started a new task
        /// </summary>
        /// <param name="task">New task</param>
        private void SetTask(enTask task)
        {
            // The task is stored before SetState so that OnSetState, which reads it, sees the new
            // job.
            this.task = task;
            if (task == enTask.None)
            {
                SetState(enState.Idle);
            }
            else if (task == enTask.PlayMovie)
            {
                SetState(enState.PlayMovie);
            }
            else if (task == enTask.ProcessData)
            {
                // A new processing run drops the previous STA results first.
                OutStaData.Clear();
                SetState(enState.ProcessData);
            }
            else if (task == enTask.ExtractFootprints)
            {
                SetState(enState.ProcessData);
            }
        }

        /// <summary>
        /// Idle shows the view as usable only when a timestamp buffer is connected. ReadyPlay
        /// always disables it, and the ProcessData and PlayMovie states pick their view state from
        /// the current task.
        /// </summary>
        protected override void OnSetState()
        {
            if (State == enState.Idle)
            {
                if (inTimeStampData != null)
                {
                    View.SetState(NetworkExplorerView.enState.Idle);
                }
                else
                {
                    View.SetState(NetworkExplorerView.enState.Disabled);
                }
            }
            else if (State == enState.ReadyPlay)
            {
                View.SetState(NetworkExplorerView.enState.Disabled);
            }
            else if (State == enState.ProcessData)
            {
                if (task == enTask.ProcessData)
                {
                    View.SetState(NetworkExplorerView.enState.ProcessData);
                }
                else if (task == enTask.ExtractFootprints)
                {
                    View.SetState(NetworkExplorerView.enState.ExtractFootprints);
                }
            }
            else if (State == enState.PlayMovie)
            {
                if (task == enTask.PlayMovie)
                {
                    View.SetState(NetworkExplorerView.enState.PlayMovie);
                }
            }
        }

        /// <summary>
        /// Analyze STA for a interval, given by sta buffer
        /// </summary>
        /// <param name="cancellationToken">Analyze cancellation token</param>
        /// <param name="progressHandler">Analyze progress</param>
        protected override void Process(CancellationToken cancellationToken, IProgress<int> progressHandler)
        {
            // Runs only when the tool is on and timestamps are connected, and it also expects
            // inSensorData to be set. Progress moves 0, 25, 50, 75, 100 after filtering, STA
            // creation, standard-deviation collection and spike extraction.
            if (On && inTimeStampData != null)
            {
                DataBufferSensor<double> sensorData = inSensorData;
                progressHandler.Report(0);

                // The filter is applied to a clone, each entity with mirrored borders, so the
                // shared input buffer stays unfiltered for other users.
                if (Settings.NetworkExplorer.ApplyGaussianFilter)
                {
                    sensorData = (DataBufferSensor<double>)inSensorData.Clone();
                    Gaussian sensorDataFilter = new Gaussian(Settings.NetworkExplorer.GaussianKernelSigma, BranelorFilterLib.BorderHandlingMethod.Mirror);
                    foreach (int sourceID in sensorData.Entities.Keys)
                    {
                        sensorDataFilter.Apply(sensorData.Entities[sourceID]);
                    }
                }
                progressHandler.Report(25);

                staCreator.Process(inTimeStampData, sensorData, OutStaData, cancellationToken);
                progressHandler.Report(50);
                // The analysis interval is advanced only when STA creation was not cancelled; the
                // steps after it still run and receive the token themselves.
                if (!cancellationToken.IsCancellationRequested)
                {
                    UpdateAnalysisTimestamps(sensorData.BufferedTo);
                }
                footprintAnalyzer.SettingsCMosMea = inSensorData.CMosMeaMeta;
                // Standard deviations are collected only for what MinimumEventCount allows, using
                // the same, possibly filtered, data as the STA.
                footprintAnalyzer.CollectStdDevData(inTimeStampData, Settings.StaCreator.MinimumEventCount, sensorData, cancellationToken);
                progressHandler.Report(75);
                // Replaces the spike dictionary as a whole with one result per unit in OutStaData.
                detectedStaSpikes = footprintAnalyzer.ExtractSpikes(OutStaData, cancellationToken);
                progressHandler.Report(100);

                // Refills the selection list with every unit that now has an STA.
                SetViewSelectionListControlItems();
            }
        }

        public void SetViewSelectionListControlItems()
        {
            View.StaSelection.FillList(OutStaData.GetStaUnitInfo());
        }

        /// <summary>
        /// Update analysis data buffer time intervals
        /// </summary>
        /// <param name="timeStamp">Buffered to time</param>
        private void UpdateAnalysisTimestamps(long timeStamp)
        {
            // Moves both the tool's own interval and the interval of OutStaData to the time the
            // sensor data was buffered to.
            SetIntervalTimeStamp(timeStamp);
            UpdateAnalysisTimestamps(OutStaData, timeStamp);
        }

        /// <summary>
        /// Export data to file
        /// </summary>
        /// <param name="writer">HDF5 writer</param>
        public override void SaveH5(Hdf5.FileIO.Writer writer)
        {
            // Only an active tool writes data. The DataIO gets the live buffers, spikes and
            // standard deviations, while UnitInfos picks which units go to the file.
            if (On)
            {
                NetworkExplorerHdf5IO.DataIO networkExplorerDataIo = new NetworkExplorerHdf5IO.DataIO();
                networkExplorerDataIo.Settings = Settings;
                networkExplorerDataIo.From = OutStaData.From;
                networkExplorerDataIo.To = OutStaData.To;
                networkExplorerDataIo.UnitInfos = new List<UnitInfo>();
                networkExplorerDataIo.StaBuffer = OutStaData;
                networkExplorerDataIo.StaSpikeBuffer = detectedStaSpikes;
                networkExplorerDataIo.StaStdDevs = footprintAnalyzer.StaStdDevs;
                networkExplorerDataIo.NetworkBuffer = OutNetworkData;

                // With no STA units the list stays empty. Export All takes every STA unit; any
                // other export mode takes only the selected unit, and nothing when no valid unit
                // is selected.
                if (OutStaData.Keys.Count > 0)
                {
                    if (Settings.NetworkExplorer.Export == Base.SettingsToolBase.enExport.All)
                    {
                        networkExplorerDataIo.UnitInfos = new List<UnitInfo>(OutStaData.GetStaUnitInfo());
                    }
                    else
                    {
                        if (!(selectedUnit.Equals(UnitInfo.Invalid)))
                        {
                            networkExplorerDataIo.UnitInfos.Add(selectedUnit);
                        }
                    }
                }
                var saver = new NetworkExplorerHdf5IO(ID, networkExplorerDataIo);
                saver.Export(writer);
            }
        }

        /// <summary>
        /// Export template to file
        /// </summary>
        /// <param name="writer">HDF5 writer</param>
        public override void SaveTemplateH5(Hdf5.FileIO.Writer writer)
        {
            // A template carries only the settings, with no buffers or units.
            NetworkExplorerHdf5IO.DataIO networkExplorerDataIo = new NetworkExplorerHdf5IO.DataIO();
            networkExplorerDataIo.Settings = Settings;
            SaveTemplateH5(writer, networkExplorerDataIo, ID);
        }
        
        /// <summary>
        /// Static so a template can be written for any identifier and DataIO without an existing
        /// tool instance.
        /// </summary>
        public static void SaveTemplateH5( Hdf5.FileIO.Writer writer, NetworkExplorerHdf5IO.DataIO dataIO, Hdf5.FileIO.Identifier id )
        {
            var saver = new NetworkExplorerHdf5IO(id, dataIO);
            saver.ExportTemplate(writer);
        }

        /// <summary>
        /// Import data from file
        /// </summary>
        /// <param name="group">HDF5 group with data</param>
        /// <returns>Status</returns>
        public override ResultTuple LoadH5(Hdf5.FileIO.Hdf5Group group)
        {
            // The group is accepted only when its stored TypeID matches; otherwise a fail tuple is
            // returned and nothing is changed.
            Hdf5.FileIO.Identifier identifier = new Hdf5.FileIO.Identifier();
            identifier.Read(group);
            if (identifier.TypeID == TypeID)
            {
                // The tool's own settings and buffers are handed over by reference. After Import
                // the tool reads detectedStaSpikes and OutNetworkData directly, so the import has
                // to fill these same objects.
                NetworkExplorerHdf5IO.DataIO networkExplorerDataIo = new NetworkExplorerHdf5IO.DataIO();
                networkExplorerDataIo.Settings = Settings;

                networkExplorerDataIo.From = OutStaData.From;
                networkExplorerDataIo.To = OutStaData.To;
                networkExplorerDataIo.UnitInfos = new List<UnitInfo>();
                networkExplorerDataIo.StaBuffer = OutStaData;
                networkExplorerDataIo.StaSpikeBuffer = detectedStaSpikes;
                networkExplorerDataIo.StaStdDevs = footprintAnalyzer.StaStdDevs;
                networkExplorerDataIo.NetworkBuffer = OutNetworkData;
                var loader = new NetworkExplorerHdf5IO(ID, networkExplorerDataIo);
                loader.Import(group);
                // Conduction velocities are rebuilt from the loaded spikes before the views
                // refresh; an import error is reported only after this refresh.
                footprintAnalyzer.SettingsCMosMea = inSensorData.CMosMeaMeta;
                footprintAnalyzer.ExtractNetworkConductionVelocities(detectedStaSpikes, OutNetworkData);
                UpdateViews();

                if (networkExplorerDataIo.HasError)
                {
                    return ResultTuple.CreateFailTuple("NetworkExplorerTool: " + Environment.NewLine + networkExplorerDataIo.ErrorMessage);
                }
                else
                    return ResultTuple.CreateOkTuple();
            }
            else
                return ResultTuple.CreateFailTuple("NetworkExplorerTool: Error loading data from file.");
        }

        /// <summary>
        /// Import STA setting from file
        /// </summary>
        /// <param name="group">HDF5 group with data</param>
        public override void LoadTemplateH5(Hdf5.FileIO.Hdf5Group group)
        {
            // Unlike LoadH5, a mismatched group throws instead of returning a fail tuple.
            Hdf5.FileIO.Identifier identifier = new Hdf5.FileIO.Identifier();
            identifier.Read(group);
            if (identifier.TypeID == TypeID)
            {
                NetworkExplorerHdf5IO.DataIO networkExplorerDataIo = new NetworkExplorerHdf5IO.DataIO();
                networkExplorerDataIo.Settings = Settings;

                var loader = new NetworkExplorerHdf5IO(ID, networkExplorerDataIo);
                loader.ImportTemplate(group);
            }
            else
            {
                throw new System.Exception("NetworkExplorerTool: Error loading settings from file.");
            }
        }

        /// <summary>
        /// Play STA movie between the movie cursors, repeated while looping is enabled
        /// </summary>
        private async void PlayMovieAsync()
        {
            // Does nothing without a valid STA. With LoopMovie on, the range plays again until the
            // current source is cancelled; without it, it plays once. Afterwards an active
            // recording is stopped and the movie toolbar goes back to Idle.
            if (ValidSta)
            {
                SetTask(enTask.PlayMovie);
                // A fresh source per run, because a cancelled source stays cancelled; StopMovie
                // cancels whichever source is current.
                movieCancellationSource = new CancellationTokenSource();
                bool playAgain;
                do
                {
                    await Task.Run(() => PlayMovie(viewMovieStartCursorTimeStamp, viewMovieStopCursorTimeStamp, selectedStaMeta.Tick, movieCancellationSource.Token), movieCancellationSource.Token);
                    if (Settings.NetworkExplorer.LoopMovie)
                        playAgain = !movieCancellationSource.Token.IsCancellationRequested;
                    else
                        playAgain = false;
                } while (playAgain);
                SetTask(enTask.None);
                movieCancellationSource.Dispose();
                if (videoCreator.State == VideoCreator.enState.RecordingActive)
                {
                    videoCreator.Stop();
                }
                View.MovieControl.SetState(MovieControl.enState.Idle);
            }
        }

        /// <summary>
        /// Show movie frames from start to stop time stamp
        /// </summary>
        /// <param name="from">Start time stamp</param>
        /// <param name="to">Stop time stamp</param>
        /// <param name="tick">Time between frames</param>
        /// <param name="cancellationToken">Movie cancellation token</param>
        private void PlayMovie(long from, long to, long tick, CancellationToken cancellationToken)
        {
            // Frames from both ends are included. From -2000 to 3000 with tick 50 gives 101
            // frames, each after a pause of WaitBetweenMovieFrames milliseconds. Tick must be
            // positive; with zero the loop ends only through cancellation.
            for (long timeStamp = from; timeStamp <= to; timeStamp += tick)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                Thread.Sleep((int)Settings.NetworkExplorer.WaitBetweenMovieFrames);
                ShowMovieFrame(timeStamp);
            }
        }

        /// <summary>
        /// Handle control events of view
        /// </summary>
        /// <param name="obj">Event arguments</param>
        private async void OnViewEvtControl(NetworkExplorerView.ControlEventArgs obj)
        {
            // Processing is only requested here: the range covers every source's timestamps, and
            // the subscriber gets the new cancellation source to watch.
            if (obj.Command == NetworkExplorerView.enCommand.StartProcess)             // Preprocess data
            {
                SetTask(enTask.ProcessData);
                var timestampsRange = GetRangeOfTimestamps();
                processCancellationSource = new CancellationTokenSource();
                EvtReanalyzeTimeRange?.Invoke(new ReanalyzeEventArgs(timestampsRange.Item1, timestampsRange.Item2, processCancellationSource));
            }
            else if (obj.Command == NetworkExplorerView.enCommand.StopProcess)
            {
                // Cancels the source handed out with the last reanalyze request.
                processCancellationSource.Cancel();
            }
            else if (obj.Command == NetworkExplorerView.enCommand.Export) //Export data
            {
                NotifyExport(Base.SettingsToolBase.enExportFormat.ToolsExport);
            }
            else if (obj.Command == NetworkExplorerView.enCommand.RemoveSelectedUnit) // Remove the selected unit
            {
                RemoveUnit(selectedUnit);
            }
            else if (obj.Command == NetworkExplorerView.enCommand.Settings) // Settings
            {
                // The dialog edits the live settings, so its result is not checked. The footprint
                // threshold is re-read afterwards, because the dialog may have changed the
                // analyzer's spike detector threshold.
                var dlgAlgoSettings = new DlgSettingsNetworkExplorer(Settings);
                if (dlgAlgoSettings.ShowDialog() == System.Windows.Forms.DialogResult.OK) { }
                currrentNeuronFootprintControlThreshold = footprintAnalyzer.Settings.SpikeDetector.Threshold;
                View.FootprintControl.SetToolStripSpikeThreshold((decimal)currrentNeuronFootprintControlThreshold);
            }
        }

        /// <summary>
        /// Removes a single neuron from UI and all linked structures
        /// </summary>
        /// <param name="info">unit to remove</param>
        private void RemoveUnit(UnitInfo info)
        {
            // The unit is removed from spikes, layout, STA, network, standard deviations and the
            // list. The map layout and velocity histogram are then rebuilt from what remains.
            if ( info != null )
            {
                int unitID = info.ID;
                detectedStaSpikes.Remove(unitID);
                networkLayout.Remove(unitID);
                OutStaData.Remove(unitID);
                OutNetworkData.Remove(unitID);
                footprintAnalyzer.StaStdDevs.Remove(unitID);
                View.StaSelection.RemoveItem(info);
                UpdateFootprintSensorArrayNetwork();

                footprintAnalyzer.ExtractNetworkConductionVelocities(detectedStaSpikes, OutNetworkData);
                UpdateFootprintNetworkConductionVelocities();
            }
        }
        /// <summary>
        /// Handle STA ID selection events of view
        /// </summary>
        /// <param name="e">Event arguments</param>
        private void OnViewStaSelectionChanged(SelectionListControl.SelectionEventArgs e)
        {
            // Acts only for units that have STA data. It locks sensorStdDev before selectedSta,
            // the same order ExtractRawDataPackets uses, so the two paths cannot wait on each
            // other.
            if (OutStaData.Contains(e.Selected.ID))
            {
                selectedUnit = e.Selected;
                lock (sensorStdDev)
                {
                lock (selectedSta)
                {
                    selectedSta = OutStaData.Get(selectedUnit.ID);
                    // Playback and stepping take their timing from the first block of the unit.
                    selectedStaMeta = selectedSta.First().Value.Meta;
                }
                SetViewFootprintSensorArrayFootprint(selectedUnit.ID);
                SetViewMovieControlSensorArray(selectedSta);
                }
            }
            else
            {
            }
        }
        /// <summary>
        /// Handle STA ID delete events
        /// </summary>
        /// <param name="obj">Event arguments</param>
        private void OnStaSelectionEvtRemoveItem(SelectionListControl.SelectionEventArgs obj)
        {
            RemoveUnit(obj.Selected);
        }
        private void OnViewFootprintControlEvtSpikeThreshold(FootprintControl.SpikeThresholdEventArgs obj)
        {
            // Previews spikes of the selected unit only, at the new threshold; detectedStaSpikes
            // and the analyzer settings stay unchanged.
            currrentNeuronFootprintControlThreshold = (double)obj.Factor;
            DataBufferSpike data = footprintAnalyzer.ExtractSpikes(OutStaData, selectedUnit, currrentNeuronFootprintControlThreshold);
            SetViewFootprintSensorArrayFootprint(data);
        }

        /// <summary>
        /// Handle event with synchron button click
        /// </summary>
        private async void OnViewFootprintControlEvtProcessDataClick()
        {
            // The previewed threshold is committed into the analyzer settings before all
            // footprints are extracted again.
            SetTask(enTask.ExtractFootprints);
            footprintAnalyzer.Settings.SpikeDetector.Threshold = currrentNeuronFootprintControlThreshold;
            await ExtractFootprintsAsync();
            SetTask(enTask.None);
        }

        /// <summary>
        /// Detects spikes for all units, builds the network layout from them and gives the network
        /// buffer the STA time range. It then redraws the map layout and the histogram; progress is
        /// optional and reports 50 and 100.
        /// </summary>
        public void ExtractNetwork(CancellationToken cancellationToken, IProgress<int> progress = null)
        {
            detectedStaSpikes = footprintAnalyzer.ExtractSpikes(OutStaData, cancellationToken);
            if ( progress != null ) progress.Report(50);
            OutNetworkData.Set(footprintAnalyzer.ExtractNetworkLayout(detectedStaSpikes, OutStaData.GetStaUnitInfo(), cancellationToken));
            OutNetworkData.From = OutStaData.From;
            OutNetworkData.To = OutStaData.To;
            if ( progress != null ) progress.Report(100);
            UpdateFootprintSensorArrayNetwork();
            UpdateFootprintNetworkConductionVelocities();
        }

        public async Task ExtractFootprintsAsync()
        {
            // Runs ExtractNetwork on the thread pool with a default token, which is never
            // cancelled, and without progress reporting.
            var processCancellationToken = new CancellationToken();
            Progress<int> taskProgressHandler = null;
            await Task.Run(() => ExtractNetwork(processCancellationToken, taskProgressHandler));
        }

        /// <summary>
        /// Handle neuron selection event of view
        /// </summary>
        /// <param name="obj">Event arguments</param>

        private void OnViewFootprintControlSensorArrayEvtNeuronSelection(MeaField.NeuronSelectionEventArgs obj)
        {
            // A click on a neuron in the footprint map is passed on to the STA list as a
            // selection.
            selectedUnit = OutStaData.GetUnitInfo(obj.SourcID);
            View.StaSelection.SelectSource(selectedUnit, true);
        }

        /// <summary>
        /// Handle control events of view
        /// </summary>
        /// <param name="obj">Event arguments</param>
        private void OnViewFootprintControlSensorArrayEvtControl(SensorArrayView.ControlEventArgs obj)
        {
            // Opens the map settings dialog just above the mouse pointer, then redraws the cached
            // footprint packet with whatever settings were changed.
            if (obj.Command == SensorArrayView.enCommand.Settings)
            {
                var dlgAlgoSettings = new DlgSettingsSensorArray(mapCreatorFootprint.Settings);
                dlgAlgoSettings.Location = new System.Drawing.Point(System.Windows.Forms.Control.MousePosition.X,
                                                                    System.Windows.Forms.Control.MousePosition.Y - dlgAlgoSettings.Height);
                if (dlgAlgoSettings.ShowDialog() == System.Windows.Forms.DialogResult.OK) { }
                mapCreatorFootprint.Work(lastActivityPacketsFootprint);
            }
        }
        /// <summary>
        /// Stores the choice; the settings event handler then updates the toolstrip and redraws the
        /// footprint.
        /// </summary>
        private void OnViewFootprintControlEvtNeuronFootprintSource(FootprintControl.NeuronFootprintSourceEventArgs obj)
        {
            Settings.NetworkExplorer.NeuronFootprintSource = obj.Source;
        }
        private void OnViewFootprintControlEvtNetworkView(FootprintControl.NetworkViewEventArgs obj)
        {
            Settings.NetworkExplorer.NetworkView = obj.View;
        }
        /// <summary>
        /// Handle control events of view
        /// </summary>
        /// <param name="obj">Event arguments</param>
        private void OnViewMovieControlEvtControl(MovieControl.ControlEventArgs obj)
        {
            // When a recorder is armed (Prepared), recording starts before playback so the first
            // frames are captured.
            if (obj.Command == MovieControl.enCommand.StartMovie)
            {
                if (ValidSta)
                {
                    if (videoCreator.State == VideoCreator.enState.Prepared)
                    {
                        View.MovieControl.SetState(MovieControl.enState.RecordVideo);
                        videoCreator.Start();
                    }
                    View.MovieControl.SetState(MovieControl.enState.PlayMovie);
                    PlayMovieAsync();
                }
            }
            else if (obj.Command == MovieControl.enCommand.StopMovie)
            {
                // Cancels the running movie; PlayMovie stops before its next frame.
                movieCancellationSource.Cancel();
                View.MovieControl.SetState(MovieControl.enState.Idle);
            }
            else if (obj.Command == MovieControl.enCommand.BackwardStep)
            {
                if (ValidSta)
                {
                    // Steps back FramesPerSingleStep frames only while strictly after the STA
                    // start. With the cursor at 0, 5 frames and tick 50, the target is -250,
                    // accepted only if From is below -250.
                    long dSensorData = viewMovieControlSensorTraceCursorTimeStamp - Settings.NetworkExplorer.FramesPerSingleStep * selectedStaMeta.Tick;
                    if (dSensorData > selectedStaMeta.From)
                    {
                        viewMovieControlSensorTraceCursorTimeStamp = dSensorData;
                        ShowMovieFrame(viewMovieControlSensorTraceCursorTimeStamp);
                    }
                }
            }
            else if (obj.Command == MovieControl.enCommand.ForwardStep)
            {
                if (ValidSta)
                {
                    // Steps forward the same way, accepted only while strictly before the STA end.
                    long tick = viewMovieControlSensorTraceCursorTimeStamp + Settings.NetworkExplorer.FramesPerSingleStep * selectedStaMeta.Tick;
                    if (tick < selectedStaMeta.To)
                    {
                        viewMovieControlSensorTraceCursorTimeStamp = tick;
                        ShowMovieFrame(viewMovieControlSensorTraceCursorTimeStamp);
                    }
                }
            }
            else if (obj.Command == MovieControl.enCommand.LoopMovie)
            {
                // Toggles looping and mirrors it on the toolbar button.
                Settings.NetworkExplorer.LoopMovie = !Settings.NetworkExplorer.LoopMovie;
                View.MovieControl.SetToolbarButtonRangeLoop(Settings.NetworkExplorer.LoopMovie);
            }
            else if (obj.Command == MovieControl.enCommand.RecordVideo)
            {
                // In Idle a file is chosen and the recorder armed. When already armed, the same
                // command disarms it; a cancelled dialog returns the toolbar to Idle.
                if (videoCreator.State == VideoCreator.enState.Idle)
                {
                    System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                    dlg.InitialDirectory = Environment.SpecialFolder.Personal.ToString();
                    dlg.Filter = "Video files (*.mp4)|*.mp4";
                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Needs a selected STA for its tick. With speed factor 10 and tick 50:
                        // 1000000 / 10 / 50 = 2000, truncated to int.
                        videoCreator.Settings.InputFrameRate = (int)(1000000 / videoCreator.Settings.PlaybackSpeedFactor / selectedStaMeta.Tick);
                        videoCreator.Prepare(dlg.FileName);
                        View.MovieControl.SetState(MovieControl.enState.RecorderArmed);
                    }
                    else
                        View.MovieControl.SetState(MovieControl.enState.Idle);
                }
                else if (videoCreator.State == VideoCreator.enState.Prepared)
                {
                    View.MovieControl.SetState(MovieControl.enState.Idle);
                    videoCreator.Stop();
                }
            }
        }
        /// <summary>
        /// Handle control events of view
        /// </summary>
        /// <param name="obj">Event arguments</param>
        private void OnViewMovieControlSensorArrayEvtControl(SensorArrayView.ControlEventArgs obj)
        {
            // Same pattern as the footprint map: dialog above the pointer, then redraw of the
            // cached STA frame.
            if (obj.Command == SensorArrayView.enCommand.Settings)
            {
                var dlgAlgoSettings = new DlgSettingsSensorArray(mapCreatorStaMovie.Settings);
                dlgAlgoSettings.Location = new System.Drawing.Point(System.Windows.Forms.Control.MousePosition.X,
                                                                    System.Windows.Forms.Control.MousePosition.Y - dlgAlgoSettings.Height);
                if (dlgAlgoSettings.ShowDialog() == System.Windows.Forms.DialogResult.OK) { }
                mapCreatorStaMovie.Work(lastActivityPacketsSta);
            }
        }
        private void OnViewMovieControlEvtMovieSlowDown(MovieControl.MovieSlowDownEventArgs obj)
        {
            Settings.NetworkExplorer.WaitBetweenMovieFrames = obj.WaitDuration;
        }
        private void OnViewMovieControlEvtFramesPerSingleStep(MovieControl.FramesPerSingleStepEventArgs obj)
        {
            Settings.NetworkExplorer.FramesPerSingleStep = obj.Frames;
        }
        private void OnViewMovieControlSensorArrayEvtActivityThreshold(SensorArrayView.ThresholdEventArgs obj)
        {
            // The new factor is stored always, but the frame is recomputed only while Idle with a
            // valid STA, so playback is not disturbed.
            Settings.NetworkExplorer.ActivityThresholdFactorSta = obj.Factor;
            if (State == enState.Idle)
            {
                if (ValidSta)
                {
                    Dictionary<int, RawDataPacket<int>> lastRawDataPackets = ExtractRawDataPackets(viewMovieControlSensorTraceCursorTimeStamp);
                    if (lastRawDataPackets != null)
                    {
                        lastActivityPacketsSta = lastRawDataPackets;
                        mapCreatorStaMovie.Work(lastActivityPacketsSta);
                    }
                }
            }
        }
        /// <summary>
        /// Handle color map range change of view
        /// </summary>
        /// <param name="obj">Event arguments</param>
        private void OnViewMovieControlSensorArrayEvtColorMapMinMax(SensorArrayView.RangeEventArgs obj)
        {
            // Symmetric range in map units: Range 50 gives -50000 to 50000, shown as ±50 µV in the
            // legend.
            mapCreatorStaMovie.Settings.Min = (long)(-obj.Range * 1000);
            mapCreatorStaMovie.Settings.Max = (long)(obj.Range * 1000);
            if (State == enState.Idle)
            {
                mapCreatorStaMovie.Work(lastActivityPacketsSta);
            }
        }
        private void OnViewMovieControlSensorArrayEvtRoiCursorPos(Branelor.CMOS.GuiTools.SensorArrayView.RoiCursorPosEventArgs obj)
        {
            // The sensor under the top-left corner of the moved ROI supplies the trace.
            int sensorID = inSensorData.CMosMeaMeta.GetSensorInfo(obj.NewSensorRegion.Left, obj.NewSensorRegion.Top).ID;
            SetViewMovieControlSensorDataTrace(sensorID);
        }
        private void OnViewMovieControlSensorArrayEvtRoiCursor(Branelor.CMOS.GuiTools.MeaField.RoiCursorEventArgs obj)
        {
            int sensorID = inSensorData.CMosMeaMeta.GetSensorInfo(obj.SensorRegion.Left, obj.SensorRegion.Top).ID;
            SetViewMovieControlSensorDataTrace(sensorID);
        }
        private void OnViewMovieControlSensorTraceEvtCursorChanged(TChart.FastLine.CursorTool.CursorEventArgs obj)
        {
            // While the movie plays, PlayMovie moves the frame cursor itself, so cursor events are
            // ignored; otherwise the frame under the cursor is rebuilt.
            if (obj.ID == viewMovieControlSensorTraceCursorID)
            {
                if (task == enTask.PlayMovie)
                    return;

                viewMovieControlSensorTraceCursorTimeStamp = obj.XValue;
                Dictionary<int, RawDataPacket<int>> lastRawDataPackets = ExtractRawDataPackets(viewMovieControlSensorTraceCursorTimeStamp);
                if (lastRawDataPackets != null)
                {
                    lastActivityPacketsSta = lastRawDataPackets;
                    mapCreatorStaMovie.Work(lastActivityPacketsSta);
                }
            }
            else if (obj.ID == viewMovieControlSensorTraceMovieCursor1ID)
            {
                viewMovieControlSensorTraceMovieCursor1TimeStamp = obj.XValue;
                viewMovieStartCursorTimeStamp = viewMovieControlSensorTraceMovieCursor1TimeStamp;
                viewMovieStopCursorTimeStamp = viewMovieControlSensorTraceMovieCursor2TimeStamp;
                if (viewMovieControlSensorTraceMovieCursor1TimeStamp > viewMovieControlSensorTraceMovieCursor2TimeStamp)
                {
                    viewMovieStartCursorTimeStamp = viewMovieControlSensorTraceMovieCursor2TimeStamp;
                    viewMovieStopCursorTimeStamp = viewMovieControlSensorTraceMovieCursor1TimeStamp;
                }
            }
            else if (obj.ID == viewMovieControlSensorTraceMovieCursor2ID)
            {
                viewMovieControlSensorTraceMovieCursor2TimeStamp = obj.XValue;
                viewMovieStartCursorTimeStamp = viewMovieControlSensorTraceMovieCursor1TimeStamp;
                viewMovieStopCursorTimeStamp = viewMovieControlSensorTraceMovieCursor2TimeStamp;
                if (viewMovieControlSensorTraceMovieCursor1TimeStamp > viewMovieControlSensorTraceMovieCursor2TimeStamp)
                {
                    viewMovieStartCursorTimeStamp = viewMovieControlSensorTraceMovieCursor2TimeStamp;
                    viewMovieStopCursorTimeStamp = viewMovieControlSensorTraceMovieCursor1TimeStamp;
                }
            }
        }

        /// <summary>
        /// Handle settings event reset
        /// </summary>
        private void OnSettingsNetworkExplorerEvtReset()
        {
            // After a settings reset the movie toolbar shows the reset frames per step, slowdown
            // and loop values.
            View.MovieControl.SetToolbarFramesPerSingleStep(Settings.NetworkExplorer.FramesPerSingleStep);
            View.MovieControl.SetToolbarMovieSlowDown(Settings.NetworkExplorer.WaitBetweenMovieFrames);
            View.MovieControl.SetToolbarButtonRangeLoop(Settings.NetworkExplorer.LoopMovie);
        }
        /// <summary>
        /// Re-applies the inversion rule for the new source, updates the toolstrip and redraws the
        /// selected unit's footprint.
        /// </summary>
        private void OnSettingsNetworkExplorerSettingsEvtNeuronFootprintSource()
        {
            if (Settings.NetworkExplorer.NeuronFootprintSource == SettingsNetworkExplorer.enNeuronFootprintSource.SpikeAmplitude)
            {
                mapCreatorFootprint.Settings.InvertMap = true;
            }
            else if (Settings.NetworkExplorer.NeuronFootprintSource == SettingsNetworkExplorer.enNeuronFootprintSource.SpikeLatency)
            {
                mapCreatorFootprint.Settings.InvertMap = false;
            }
            View.FootprintControl.SetToolStripFootprintSource(Settings.NetworkExplorer.NeuronFootprintSource);
            SetViewFootprintSensorArrayFootprint(selectedUnit.ID);
        }

        private void OnSettingsNetworkExplorerSettingsEvtNetworkView()
        {
            View.FootprintControl.SetToolStripNetworkView(Settings.NetworkExplorer.NetworkView);
        }
        /// <summary>
        /// Trace axis and cursors follow the spike window.
        /// </summary>
        private void OnSettingsStaCreatorEvtSpikeInterval()
        {
            View.MovieControl.SensorTrace.Settings.UpdateXAxes = true;
            View.MovieControl.SensorTrace.SetXAxisMinimum(-staCreator.Settings.PreSpikeInterval);
            View.MovieControl.SensorTrace.Settings.XAxesSpan = staCreator.Settings.PreSpikeInterval + staCreator.Settings.PostSpikeInterval;
            View.MovieControl.SensorTrace.Settings.UpdateXAxes = false;
            SetViewMovieControlSensorDataTraceCursor();
        }

        /// <summary>
        /// Used after loading from file. The tick is set first so the cursors and axis use it, then
        /// the list, layout and histogram are filled from the loaded buffers.
        /// </summary>
        private void UpdateViews()
        {
            View.MovieControl.SensorTrace.Settings.Tick = inSensorData.Tick;
            SetViewMovieControlSensorDataTraceCursor();
            OnSettingsStaCreatorEvtSpikeInterval();
            SetViewSelectionListControlItems();
            UpdateFootprintSensorArrayNetwork();
            UpdateFootprintNetworkConductionVelocities();
        }

        /// <summary>
        /// Each unit gets its soma centre and, when it has any axons, the smoothed path of segment
        /// 1 of axon 1; otherwise an empty path. The selection highlight is applied again after the
        /// locations.
        /// </summary>
        private void UpdateFootprintSensorArrayNetwork()
        {
            networkLayout.Clear();
            foreach (int ID in OutNetworkData.Keys)
            {
                NeuronFootprint neuronFootprint = OutNetworkData.Get(ID);
                List<Tuple<double, double>> axon = new List<Tuple<double, double>>();
                if (neuronFootprint.Axons.Count > 0)
                {
                    axon = neuronFootprint.Axons[1].Segments[1].SmoothedPath;
                }
                NeuronLayout neuronLayout = new NeuronLayout(ID, neuronFootprint.SomaCenter, axon, inSensorData.CMosMeaMeta.SensorFrame);
                networkLayout.Add(ID, neuronLayout);
            }
            View.FootprintControl.SensorArray.SetNetworkLocations(networkLayout);
            View.FootprintControl.SensorArray.SetNetworkNeuronSelected(selectedUnit.ID);
        }

        /// <summary>
        /// Only positive velocities of axon 1, segment 1 are counted, in bins 0.1 wide.
        /// </summary>
        private void UpdateFootprintNetworkConductionVelocities()
        {
            List<double> conductionVelocities = new List<double>();
            foreach (int ID in OutNetworkData.Keys)
            {
                NeuronFootprint neuronFootprint = OutNetworkData.Get(ID);
                if (neuronFootprint.Axons.Count > 0)
                {
                    if (neuronFootprint.Axons[1].Segments[1].ConductionVelocity > 0)
                        conductionVelocities.Add(neuronFootprint.Axons[1].Segments[1].ConductionVelocity);
                }
            }
            View.FootprintControl.Histogram.BinWidth = 0.1;
            View.FootprintControl.Histogram.Draw(conductionVelocities);
        }

        /// <summary>
        /// Units without detected spikes leave the footprint map unchanged.
        /// </summary>
        private void SetViewFootprintSensorArrayFootprint(int unitID)
        {
            if (detectedStaSpikes.ContainsKey(unitID))
            {
                View.FootprintControl.SetToolStripSpikeThreshold((decimal)footprintAnalyzer.Settings.SpikeDetector.Threshold);
                View.FootprintControl.SensorArray.SetNetworkNeuronSelected(unitID);
                SetViewFootprintSensorArrayFootprint(detectedStaSpikes[unitID]);
            }
        }

        /// <summary>
        /// Builds one int per sensor of the full frame; sensors without a spike stay 0. Latency
        /// maps 500 plus the first spike's timestamp, so -120 becomes 380. Amplitude maps the
        /// waveform minimum; only spikes with timestamp at least -200 count.
        /// </summary>
        private void SetViewFootprintSensorArrayFootprint(DataBufferSpike dbSpike)
        {
            Frame sensorFrame = inSensorData.CMosMeaMeta.SensorFrame;
            int[] mapData = new int[inSensorData.CMosMeaMeta.SensorFrame.Width * inSensorData.CMosMeaMeta.SensorFrame.Height];
            if (Settings.NetworkExplorer.NeuronFootprintSource == SettingsNetworkExplorer.enNeuronFootprintSource.SpikeLatency)
            {
                foreach (var ID in dbSpike.Keys)
                {
                    if (dbSpike.Get(ID)[0].TimeStamp >= -200)
                    {
                        var frameDataIndex = inSensorData.CMosMeaMeta.GetFrameDataIndex(sensorFrame, ID);
                        mapData[frameDataIndex] = 500 + (int)dbSpike.Get(ID)[0].TimeStamp;
                    }
                }
            }
            else if (Settings.NetworkExplorer.NeuronFootprintSource == SettingsNetworkExplorer.enNeuronFootprintSource.SpikeAmplitude)
            {
                foreach (var ID in dbSpike.Keys)
                {
                    if (dbSpike.Get(ID)[0].TimeStamp >= -200)
                    {
                        var frameDataIndex = inSensorData.CMosMeaMeta.GetFrameDataIndex(sensorFrame, ID);
                        mapData[frameDataIndex] = (int)dbSpike.Get(ID)[0].Waveform.Min();
                    }
                }
            }
            else if (Settings.NetworkExplorer.NeuronFootprintSource == SettingsNetworkExplorer.enNeuronFootprintSource.None)
            {
                // Do nothing
            }
            // The lower colour limit is half the map minimum, so an amplitude minimum of -80000
            // gives -40000; the upper limit is the map maximum.
            mapCreatorFootprint.Settings.Min = mapData.Min() / 2;
            mapCreatorFootprint.Settings.Max = mapData.Max();
            // The frame is packed as channel 0 of one packet under key 1, with a single ROI (ID 1)
            // covering the whole sensor frame, as the map creator expects.
            DataChunk<int> chunk = new DataChunk<int>(0, 0, false, mapData);
            Dictionary<int, DataChunk<int>> channels = new Dictionary<int, DataChunk<int>>() { { 0, chunk } };
            RawDataPacket<int> rdp = new RawDataPacket<int>(0, 0, channels);
            lastActivityPacketsFootprint.Clear();
            lastActivityPacketsFootprint.Add(1, rdp);
            mapCreatorFootprint.ChipRegion = sensorFrame;
            Dictionary<int, InfoFrame> rois = new Dictionary<int, InfoFrame>();
            InfoFrame roi = new InfoFrame() { ID = 1, Frame = sensorFrame };
            rois.Add(roi.ID, roi);
            mapCreatorFootprint.SensorRois = rois;
            mapCreatorFootprint.Work(lastActivityPacketsFootprint);
        }
        /// <summary>
        /// Set view to selected Sensor
        /// </summary>
        /// <param name="staBuffer">STA data of the selected unit</param>
        private void SetViewMovieControlSensorArray(Dictionary<int, DataBlock<double>> staBuffer)
        {
            // Called with sensorStdDev locked by the caller. It computes each block's time
            // standard deviation and one ROI per block region.
            View.MovieControl.SetToolbarButtonRangeLoop(Settings.NetworkExplorer.LoopMovie);
            Dictionary<int, InfoFrame> rois = new Dictionary<int, InfoFrame>();
            BranelorFilterLib.TimeAggregation.TimeStd sensorStdStaDataFilter = new BranelorFilterLib.TimeAggregation.TimeStd();
            lock (staBuffer)
            {
                sensorStdDev.Clear();
                foreach (var ID in staBuffer.Keys)
                {
                    sensorStdDev.Add(ID, sensorStdStaDataFilter.Apply(staBuffer[ID]));
                    InfoFrame roi = new InfoFrame();
                    roi.ID = ID;
                    roi.Frame = staBuffer[ID].Meta.Region;
                    rois.Add(roi.ID, roi);
                }
            }
            mapCreatorStaMovie.SensorRois = rois;
            mapCreatorStaMovie.ChipRegion = inSensorData.CMosMeaMeta.SensorFrame;
            // During playback the movie loop supplies frames, so only an idle view redraws here.
            if (task != enTask.PlayMovie)
            {
                ShowMovieFrame(viewMovieControlSensorTraceCursorTimeStamp);
            }
            // Marks the selected unit's sensor with a 1×1 ROI on the movie map, replacing earlier
            // ROIs.
            var selectedSensorInfo = inSensorData.CMosMeaMeta.GetSensorInfo(selectedUnit.SensorID);
            View.MovieControl.SensorArray.SettingsRois.RemoveRois(true);
            View.MovieControl.SensorArray.SettingsRois.AddRoi(new Roi(selectedSensorInfo.GridX, selectedSensorInfo.GridY, 1, 1), true);
        }

        /// <summary>
        /// Set sensor cursor of Sensor at X = 0 
        /// </summary>
        private void SetViewMovieControlSensorDataTraceCursor()
        {
            // The frame cursor goes to 0, the spike time; the movie range goes from
            // -PreSpikeInterval to +PostSpikeInterval.
            viewMovieControlSensorTraceCursorTimeStamp = 0;
            View.MovieControl.SensorTrace.Cursors.SetCursorX(viewMovieControlSensorTraceCursorID, viewMovieControlSensorTraceCursorTimeStamp);
            viewMovieStartCursorTimeStamp = -staCreator.Settings.PreSpikeInterval;
            View.MovieControl.SensorTrace.Cursors.SetCursorX(viewMovieControlSensorTraceMovieCursor1ID, viewMovieStartCursorTimeStamp);
            viewMovieStopCursorTimeStamp = staCreator.Settings.PostSpikeInterval;
            View.MovieControl.SensorTrace.Cursors.SetCursorX(viewMovieControlSensorTraceMovieCursor2ID, viewMovieStopCursorTimeStamp);
        }

        /// <summary>
        /// Delegate used to re-run SetViewMovieControlSensorDataTrace on the trace control's
        /// thread.
        /// </summary>
        private delegate void DelegateSetViewMovieControlSensorDataTrace(int sensorID);
        /// <summary>
        /// Set sensor trace to specific Sensor ID
        /// </summary>
        /// <param name="sensorID">Selected Sensor</param>
        private void SetViewMovieControlSensorDataTrace(int sensorID)
        {
            // ROI events may arrive off the UI thread, so the call is marshalled onto the
            // control's thread.
            if (View.MovieControl.SensorTrace.InvokeRequired)
            {
                View.MovieControl.SensorTrace.Invoke(new DelegateSetViewMovieControlSensorDataTrace(SetViewMovieControlSensorDataTrace), sensorID);
            }
            else
            {
                // A sensor ID of -1 leaves the trace untouched.
                if (sensorID != -1)
                {
                    View.MovieControl.SensorTrace.Annotations.RemoveAnnotations();
                    if (ValidSta)
                    {
                        View.MovieControl.SensorTrace.Annotations.AddAnnotation(viewMovieControlSensorTraceChannelID, inSensorData.CMosMeaMeta.GetSensorInfo(sensorID).Name);
                        bool haveData = false;
                        int gridX = inSensorData.CMosMeaMeta.GetSensorInfo(sensorID).GridX;
                        int gridY = inSensorData.CMosMeaMeta.GetSensorInfo(sensorID).GridY;
                        lock (selectedSta)
                        {
                            foreach (int ID in selectedSta.Keys)
                            {
                                // The first block whose region holds the sensor supplies the
                                // trace, read at block-local coordinates and truncated to long.
                                // Without such a block the trace is cleared.
                                if (selectedSta[ID].Meta.Region.Containes(gridX, gridY))
                                {
                                    double[] values = selectedSta[ID].Get(gridX - selectedSta[ID].Meta.Region.Left, gridY - selectedSta[ID].Meta.Region.Top);
                                    long[] converted = Array.ConvertAll(values, new Converter<double, long>(x => (long)x));
                                    View.MovieControl.SensorTrace.AddDataConverted(viewMovieControlSensorTraceChannelID, selectedSta[ID].Meta.From, converted);
                                    haveData = true;
                                    break;
                                }
                            } // End of foreach
                            if (!haveData)
                            {
                                View.MovieControl.SensorTrace.Traces.ClearData();
                            }
                        }
                        // Rescales the Y axis to the new signal.
                        View.MovieControl.SensorTrace.Zoom.YAdjustSignal();
                    }
                }
            }
        }

        /// <summary>
        /// A settings reset redraws the cached frame with the reset settings.
        /// </summary>
        private void OnMapCreatorStaMovieSettingsEvtReset()
        {
            mapCreatorStaMovie.Work(lastActivityPacketsSta);
        }

        private void OnMapCreatorFootprintSettingsEvtReset()
        {
            mapCreatorFootprint.Work(lastActivityPacketsFootprint);
        }

        /// <summary>
        /// Footprint maps are always passed to the view as added by the tool.
        /// </summary>
        private void OnMapCreatorAxonTrackerEvtData(MapCreator.DataEventArgs obj)
        {
            bool toolAddedData = true;
            View.FootprintControl.SensorArray.SetMap(obj.Map, toolAddedData);
        }

        /// <summary>
        /// Set STA movie data of map creator
        /// </summary>
        /// <param name="obj">Event arguments</param>
        private void OnMapCreatorStaMovieEvtData(MapCreator.DataEventArgs obj)
        {
            // Frames are flagged as tool-added only during processing. Legend limits are shown in
            // µV, so a MapMin of -100000 reads "-100 µV", and the video recorder gets the same
            // legend.
            bool toolAddedData = false;
            if (State == enState.ProcessData)
                toolAddedData = true;
            View.MovieControl.SensorArray.SetMap(obj.Map, toolAddedData);
            if (obj.UpdateColors)
            {
                string min = "";
                string max = "";
                min = (obj.MapMin / 1000.0).ToString() + " µV";
                max = (obj.MapMax / 1000.0).ToString() + " µV";
                View.MovieControl.SensorArray.SetLegend(min, max, obj.Colors);
                videoCreator.SetLegend(min, max, obj.Colors);
            }
            // During recording every rendered frame is added to the video with its timestamp.
            if (videoCreator.State == VideoCreator.enState.RecordingActive)
            {
                videoCreator.Add(obj.Map, obj.TimeStamp);
            }
        }

        /// <summary>
        /// Extract Raw data of STA master channel from Timestamp
        /// </summary>
        /// <param name="timeStamp">Selected TimeStamp</param>
        private Dictionary<int, RawDataPacket<int>> ExtractRawDataPackets(long timeStamp)
        {
            // Returns null without a valid STA. Otherwise each block yields a one-frame packet at
            // timeStamp, keyed by block ID, and both locks are taken in the same order as on
            // selection.
            Dictionary<int, RawDataPacket<int>> lastRawDataPackets;
            if (ValidSta)
            {
                lastRawDataPackets = new Dictionary<int, RawDataPacket<int>>();
                lock (sensorStdDev)
                lock (selectedSta)
                {
                    foreach (int ID in selectedSta.Keys)
                    {
                        Dictionary<int, DataChunk<int>> channelToUse = new Dictionary<int, DataChunk<int>>();
                        DataBlock<double> dataToLook = selectedSta[ID];

                        // Frame index from time, clamped to the block. With From -2000 and tick
                        // 50, time 0 gives 40; time -3000 gives -20 and is clamped to 0.
                        int dataIndex = (int)((timeStamp - dataToLook.Meta.From) / dataToLook.Meta.Tick);
                        if (dataIndex < 0)
                        {
                            dataIndex = 0;
                        }
                        if (!(dataIndex < dataToLook.Dims[0]))
                        {
                            dataIndex = dataToLook.Dims[0] - 1;
                        }
                        double[] values = dataToLook.Get(dataIndex);

                        int index = 0;
                        // The flat index advances with y innermost and is checked against
                        // sensorStdDev[ID][x, y]. With factor 3 and deviation 20, values whose
                        // magnitude is below 60 become 0.
                        for (int x = 0; x < dataToLook.Meta.Region.Width; x++)
                        {
                            for (int y = 0; y < dataToLook.Meta.Region.Height; y++)
                            {
                                if (Math.Abs(values[index]) < Math.Abs((Double)Settings.NetworkExplorer.ActivityThresholdFactorSta * sensorStdDev[ID][x, y]))
                                {
                                    values[index] = 0;
                                }
                                index++;
                            }
                        }
                        // Values are truncated to int for the map creator; the packet's start and
                        // end are both timeStamp.
                        DataChunk<int> chunk = new DataChunk<int>(0, timeStamp, false, Array.ConvertAll(values, new Converter<double, int>(x => (int)x)));
                        channelToUse.Add(0, chunk);
                        lastRawDataPackets.Add(ID, new RawDataPacket<int>(timeStamp, timeStamp, channelToUse));
                    } // End of each source
                }
            }
            else
                lastRawDataPackets = null;
            return lastRawDataPackets;
        }

        /// <summary>
        /// Show Raw data of Master channel
        /// </summary>
        /// <param name="timeStamp">Selected TimeStamp</param>
        private void ShowMovieFrame(long timeStamp)
        {
            // Moves the cursor and stores its time first, so stepping and threshold changes
            // continue from the frame shown.
            View.MovieControl.SensorTrace.Cursors.SetCursorX(viewMovieControlSensorTraceCursorID, timeStamp);
            viewMovieControlSensorTraceCursorTimeStamp = timeStamp;
            Dictionary<int, RawDataPacket<int>> lastRawDataPackets = ExtractRawDataPackets(timeStamp);
            if (lastRawDataPackets != null)
            {
                lastActivityPacketsSta = lastRawDataPackets;
                mapCreatorStaMovie.Work(lastActivityPacketsSta);
            }
        }

        #region Buffers
        /// <summary>
        /// Handle event states of STA data buffer
        /// </summary>
        /// <param name="obj">Event arguments from state machine</param>
        private void OnOutStaDataEvtState(DataBufferBase.StateEventArgs obj)
        {
            // Idle is ignored. Other states are marshalled to the UI thread, and Cleared empties
            // the selected STA and every view that shows STA-derived data.
            if (obj.State == DataBufferBase.enState.Idle)
            {
                return;
            }
            else if (View.InvokeRequired)
            {
                View.Invoke(new DelegateOnOutStaDataEvtState(OnOutStaDataEvtState), obj);  // Delegate with new thread
            }
            else
            {
                if (obj.State == DataBufferBase.enState.Cleared)
                {
                    lock (selectedSta)
                    {
                        selectedSta.Clear();
                    }
                    View.StaSelection.Clear();
                    View.FootprintControl.SensorArray.ClearMap();
                    View.FootprintControl.SensorArray.ClearNetworkLocations();
                    View.FootprintControl.Histogram.Clear();
                    View.MovieControl.SensorTrace.Traces.ClearData();
                    View.MovieControl.SensorArray.ClearMap();
                }
            }
        }

        private delegate void DelegateOnOutStaDataEvtState(DataBufferBase.StateEventArgs obj);

        /// <summary>
        /// STA results depend on the timestamps, so clearing the timestamps clears them too.
        /// </summary>
        private void OnInTimeStampDataEvtState(DataBufferBase.StateEventArgs obj)
        {
            if (obj.State == DataBufferBase.enState.Cleared)
            {
                OutStaData.Clear();
            }
            else if (obj.State == DataBufferBase.enState.Idle)
            {
                return;
            }
            else if (obj.State == DataBufferBase.enState.Appended)
            {
            }
        }

        /// <summary>
        /// New sensor data may carry a new tick, so the trace tick is refreshed.
        /// </summary>
        private void OnInSensorDataEvtState(DataBufferBase.StateEventArgs obj)
        {
            if (obj.State == DataBufferBase.enState.Complete)
            {
            }
            else if (obj.State == DataBufferBase.enState.Idle)
            {
                return;
            }
            else if (obj.State == DataBufferBase.enState.Appended)
            {
                View.MovieControl.SensorTrace.Settings.Tick = inSensorData.Tick;
            }
        }
        #endregion Buffers

        /// <summary>
        /// Sources from 100 to 900 and from 50 to 700 give (50, 900). With no sources the tuple
        /// stays (Int64.MaxValue, Int64.MinValue).
        /// </summary>
        private Tuple<long, long> GetRangeOfTimestamps()
        {
            var activeSources = inTimeStampData.Get();
            long min = Int64.MaxValue;
            long max = Int64.MinValue;
            foreach (TimeStampData activeSource in activeSources.Values)
            {
                min = Math.Min(min, activeSource.TimeStamps.Min());
                max = Math.Max(max, activeSource.TimeStamps.Max());
            }
            return new Tuple<long, long>(min, max);
        }


        /// <summary>
        /// Clear data of all .NET buffers
        /// </summary>
        public override void Clear()
        {
            // Empties both output buffers, the spike dictionary and the analyzer's own state.
            ClearBuffer(OutNetworkData);
            ClearBuffer(OutStaData);
            detectedStaSpikes.Clear();
            footprintAnalyzer.Clear();
        }
        #endregion Methods
    }//END OF CLASS
}

/* ----- End Of File ---------------------------------------------------------*/
