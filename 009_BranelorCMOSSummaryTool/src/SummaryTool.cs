/*
 * Detects spikes in a CMOS sensor recording and shows them in a summary view as an activity chart
 * and as a map of spike counts per sensor. Spike detection fills an output spike buffer. That
 * buffer's state events redraw the chart and the map, and the map is built by a MapCreator. The
 * tool handles some view events itself, such as the colour range and the segment clamping, and
 * passes the rest to its host through public events. The host pushes tool states, progress,
 * connections and the current task back. The task and the base state together decide the view's
 * state. The settings of the tool, the spike detector and the map creator live in one collection,
 * which SummaryToolHdf5IO saves and loads. HandleOpenFile reads the range of the input buffers, so
 * both input setters must run before it.
 */
using Branelor.CMOS;
using Branelor.CMOS.Base;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.TChart.FastLine;
using Branelor.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Branelor.CMOS.SummaryTool
{
    /// <summary>
    /// Runs as one analysis tool. The base class supplies State, SetState, the processing mode and
    /// the calls to Process.
    /// </summary>
    public class SummaryTool : CMosAnalysisToolBase
    {
        public static string Type = "SummaryTool";
        /// <summary>
        /// LoadH5 and LoadTemplateH5 compare the type ID read from an HDF5 group with this value
        /// and accept only a matching group.
        /// </summary>
        public static Guid TypeID = new Guid("9CDCEA3F-88AA-40CF-89DB-818315A2644A");

        /// <summary>
        /// Set by the host. Process reads its entities, HandleOpenFile reads its From/To range, and
        /// its CMOS meta supplies the sensor frame that the map is drawn on.
        /// </summary>
        private DataBufferSensor<double> inSensorData;
        /// <summary>
        /// Used only to place event markers in the view when a file is opened.
        /// </summary>
        private DataBufferEvent<uint> inEventData;

        /// <summary>
        /// The job in progress. OnSetState resets it to None on Idle, Disabled or
        /// PreparingCompleted. While Busy it chooses the view state, and it gates the progress
        /// display in OnInSensorDataEvtState.
        /// </summary>
        private enTask task;

        private MapCreator mapCreator;
        private SpikeDetector spikeDetector;

        private long recordingDuration;
        private const string h5GroupNameDataSpikes = "Spikes";

        /// <summary>
        /// Holds the raw-data explorer's state while ProcessFile forces that tool to Disabled, so
        /// that SetTask can restore it when the task goes back to None.
        /// </summary>
        private enInstrumentStates rawDataStateBuffer;

        /// <summary>
        /// The last spike-count packet given to the map creator. A change of colour range can
        /// redraw the map from it without counting the spikes again.
        /// </summary>
        private Dictionary<int, RawDataPacket<Int32>> lastActivityPackets = new Dictionary<int, RawDataPacket<int>>();

        /// <summary>
        /// State of each tool in the tool tree. SetTask and the tree-selection handler read it by
        /// key, so ResetInstrumentStates has to fill it first, or those reads throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<enTool, enInstrumentStates> instrumentStates = new Dictionary<enTool, enInstrumentStates>();


        public event Action<EventSelectionEventArgs> EvtSelectedEventsChanged;
        public event Action<ToolTreeSelectionEventArgs> EvtToolTreeSelectionChanged;
        public event Action<ToolTreeConnectionEventArgs> EvtToolTreeConnectionChanged;
        public event Action<CommandEventArgs> EvtCommand;
        public event Action<SegmentChangedEventArgs> EvtSegmentChanged;


        public SettingsSummaryToolCollection Settings { get; }
        public SummaryView View { get; private set; }

        public DataBufferSensor<Double> InSensorData
        {
            set
            {
                this.inSensorData = value;
                // This subscription lets OnInSensorDataEvtState show file progress while
                // ProcessFile runs. It is made again on every assignment.
                this.inSensorData.EvtState += OnInSensorDataEvtState;
            }
        }
        public DataBufferEvent<UInt32> InEventData { set { this.inEventData = value; } }

        public DataBufferSpike OutSpikeData { get; private set; }

        /// <summary>
        /// Batch participation simply follows the On flag.
        /// </summary>
        public bool ActiveInBatchMode { get { return this.On; } }

        /// <summary>
        /// The segment bounds are the two cursor timestamps held in the settings. They are saved
        /// and loaded with the settings, and SaveH5 writes them as the group's range.
        /// </summary>
        public Int64 SegmentFrom { get { return this.Settings.SummaryToolSettings.SelectedCursor1TimeStamp; } }
        public Int64 SegmentTo { get { return this.Settings.SummaryToolSettings.SelectedCursor2TimeStamp; } }

        /// <summary>
        /// The value lives in the settings object, so anything that changes that object's flag
        /// changes On. The view enabling and the move to Idle happen only through this setter.
        /// </summary>
        public override bool On
        { 
            get
            {
                return Settings.SummaryToolSettings.On;
            }
            set
            {
                Settings.SummaryToolSettings.On = value;

                this.View.Enabled = value;

                // Switching on moves the tool to Idle. Switching off leaves the state as it is.
                if (On)
                {
                    SetState(enState.Idle);
                }
            }
        }

        /// <summary>
        /// Builds the output buffer, the detector, the map creator and the view. It then points the
        /// settings collection at the detector's and map creator's own settings objects, so the
        /// dialog and the HDF5 IO act on the live settings. On is set last because its setter
        /// writes to View.
        /// </summary>
        public SummaryTool(string name)
            : base(new Identifier(Type, TypeID, name, Guid.NewGuid()))
        {
            this.OutSpikeData = new DataBufferSpike(ID, "SpikeData");
            // All plot updates run through this handler: Process only adds spikes, and the
            // buffer's Appended event redraws.
            this.OutSpikeData.EvtState += OnOutSpikeDataEvtState;

            this.Settings = new SettingsSummaryToolCollection();

            this.spikeDetector = new SpikeDetector();
            this.spikeDetector.Settings.ExtractWaveform = false;
            this.Settings.SpikeDetectorSettings = this.spikeDetector.Settings;

            this.mapCreator = new MapCreator("MapCreator");
            // Max starts at 1, but UpdateSensorArrayView turns AutoMinMax on for every pass. Only
            // a range chosen in the view sets Max afterwards.
            this.mapCreator.Settings.ActivityType = enActivityType.SpikeRate;
            this.mapCreator.Settings.Max = 1;
            this.mapCreator.Settings.Min = 0;
            this.mapCreator.Settings.AutoMinMax = true;
            this.mapCreator.Settings.ColorMap = enColorMap.HotBlue;
            this.mapCreator.Settings.InvertMap = false;
            this.mapCreator.EvtData += OnMapCreatorEvtData;
            this.Settings.MapCreatorSettings = mapCreator.Settings;

                                      
            this.View = new SummaryView();
            this.View.SensorArray.BitMapInterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The view's colour-range control starts from the same Max of 1.
            this.View.SetSensorArrayToolStripColorMapMax(this.mapCreator.Settings.Max);
            this.View.SetActivityViewTick(this.Settings.SummaryToolSettings.SpikeCountBinning);
            this.View.SetEventViewTick(this.Settings.SummaryToolSettings.SpikeCountBinning);
            this.View.EvtControl += OnViewEvtControl;
            this.View.EvtSensorArrayColorMapMinMax += OnViewSensorArrayEvtColorMapMinMax;
            this.View.EvtActivityDisplayRoiChanged += OnViewOverallActivityEvtRoiChanged;
            this.View.EvtEventSelectionChanged += OnViewEvtEventSelectionChanged;
            this.View.EvtToolTreeSelectionChanged += OnViewEvtInstrumentSelectionChanged;
            this.View.EvtToolTreeConnectionChanged += OnViewEvtToolTreeConnectionChanged;

            On = true;
        }

        public override void Clear()
        {
            // Clearing raises the buffer's Cleared state, which empties the view's spike plots.
            this.OutSpikeData.Clear();
        }

        /// <summary>
        /// Needs both input buffers set. It resets the markers, takes the duration from the sensor
        /// buffer's range, and places the segment at the start of the recording.
        /// </summary>
        public override void HandleOpenFile()
        {
            this.View.ClearEventMarkers();
            this.View.SetEventMarkers(inEventData);
            this.recordingDuration = inSensorData.To - inSensorData.From;

            this.Settings.SummaryToolSettings.SelectedCursor1TimeStamp = 0;
            // The end is capped at the recording length. A buffer spanning 300000 gives a segment
            // of 0..300000, and any longer recording gives 0..500000.
            this.Settings.SummaryToolSettings.SelectedCursor2TimeStamp = Math.Min(500000, recordingDuration);

            this.View.SetActivityRoiSelection(this.SegmentFrom, this.SegmentTo);

            // Both charts span the whole recording, from 0 to its duration.
            this.View.ResetActivityAxes(0, recordingDuration);
            this.View.ResetEventAxes(0, recordingDuration);
        }

        /// <summary>
        /// Fills all six tool keys. Only the data source starts enabled, as Idle. The saved
        /// raw-data state is reset too, so a later change of task can't restore a state from an
        /// earlier file.
        /// </summary>
        public void ResetInstrumentStates()
        {
            this.instrumentStates[enTool.DataSource] = enInstrumentStates.Idle;
            this.instrumentStates[enTool.Filter] = enInstrumentStates.Disabled;
            this.instrumentStates[enTool.RawDataExplorer] = enInstrumentStates.Disabled;
            rawDataStateBuffer = enInstrumentStates.Disabled;
            this.instrumentStates[enTool.SpikeExplorer] = enInstrumentStates.Disabled;
            this.instrumentStates[enTool.NetworkExplorer] = enInstrumentStates.Disabled;
            this.instrumentStates[enTool.SpikeSorter] = enInstrumentStates.Disabled;
            this.View.SetInstrumentStates(this.instrumentStates);
        }

        public void SetInstrumentState(enTool instrument, enInstrumentStates state)
        {
            // Any key is accepted, and it is added if missing.
            this.instrumentStates[instrument] = state;

            // Keeping the buffer in step means a raw-data state set while ProcessFile runs is the
            // one restored when SetTask(None) ends the task.
            if (instrument == enTool.RawDataExplorer)
                rawDataStateBuffer = state;
            this.View.SetInstrumentStates(this.instrumentStates);
        }
        public void SetInstrumentProgress(enTool instrument, Int32 percentFinished)
        {
            this.View.SetInstrumentProgress(instrument, percentFinished);
        }
        public void SetInstrumentConnection(enTool source, enTool target, enInstrumentConnectionStates state, bool fixedState = false)
        {
            this.View.SetInstrumentConnection(source, target, state, fixedState);
        }

        /// <summary>
        /// Acts only when the task changes. None restores the raw-data explorer if ProcessFile was
        /// running, then syncs the view with Idle or Disabled; Busy leaves the view as it is. The
        /// other tasks update the view only while the tool isn't Disabled, but the stored task
        /// still takes the new value in every case.
        /// </summary>
        public void SetTask(enTask task)
        {
            if (this.task != task)
            {
                if (task == enTask.None)
                {
                    if (this.task == enTask.ProcessFile)
                    {
                        this.instrumentStates[enTool.RawDataExplorer] = rawDataStateBuffer;
                        this.View.SetInstrumentStates(this.instrumentStates);
                    }

                    if (State == enState.Idle)
                    {
                        View.SetState(SummaryView.enState.Idle);
                    }
                    else if (State == enState.Disabled)
                    {
                        View.SetState(SummaryView.enState.Disabled);
                    }
                }
                else if (task == enTask.CreateSummary && State != enState.Disabled)
                {
                    // Process appends to the output buffer, so clearing it first stops a new
                    // summary from mixing with the last run's spikes. The Cleared event also
                    // empties the plots.
                    this.OutSpikeData.Clear();

                    this.View.SetState(SummaryView.enState.CreateSummary);
                }
                else if (task == enTask.ProcessSegment && State != enState.Disabled)
                {
                    this.View.SetState(SummaryView.enState.ProcessSegment);
                    // Shows the segment that ProcessSegment works on.
                    this.View.SetActivityRoiSelection(this.SegmentFrom, this.SegmentTo);
                }
                else if (task == enTask.ProcessFile && State != enState.Disabled)
                {
                    this.View.SetState(SummaryView.enState.ProcessFile);

                    // Saved before the tool is disabled so that the change back to None can
                    // restore it.
                    rawDataStateBuffer = this.instrumentStates[enTool.RawDataExplorer];
                    this.instrumentStates[enTool.RawDataExplorer] = enInstrumentStates.Disabled;
                    this.View.SetInstrumentStates(this.instrumentStates);
                }

                this.task = task;
            }
        }

        //*********************************************************************************************************
        #region Methods_Base_Overrides
        protected override void OnModeChanged(enProcessingMode mode)
        {
            this.View.SetMode(mode);
            // The view applies a mode on its next SetState only, and a summary run returns to Direct
            // after this tool went idle: an idle view is refreshed so its chart takes the mode.
            if (State == enState.Idle && task == enTask.None)
            {
                View.SetState(SummaryView.enState.Idle);
            }

            // Direct shows the chosen segment. Batch and FromResult hide the selection by setting
            // it to 0..0. Any other mode leaves it as it is.
            if (mode == enProcessingMode.Direct)
            {
                this.View.SetActivityRoiSelection(this.SegmentFrom, this.SegmentTo);
            }
            else if (mode == enProcessingMode.Batch || mode == enProcessingMode.FromResult)
            {
                this.View.SetActivityRoiSelection(0, 0);
            }
        }

        protected override void OnRawDataAvailable(bool available)
        {
            View.SetRawDataAvailable(this.RawDataAvailable);
        }

        protected override void OnSetState()
        {
            // Each state sets the view state and the mouse cursor together. Idle and
            // Disabled/PreparingCompleted also end the task.
            if (State == enState.Idle)
            {
                this.task = enTask.None;

                View.SetState(SummaryView.enState.Idle);
                Cursor.Current = Cursors.Default;
            }
            else if (State == enState.Busy)
            {
                Cursor.Current = Cursors.WaitCursor;

                // With task None while Busy, only the cursor changes and the view keeps its
                // current state.
                if (this.task == enTask.CreateSummary)
                    View.SetState(SummaryView.enState.CreateSummary);
                else if (this.task == enTask.ProcessSegment)
                    View.SetState(SummaryView.enState.ProcessSegment);
                else if (this.task == enTask.ProcessFile)
                    View.SetState(SummaryView.enState.ProcessFile);
            }
            else if (State == enState.Disabled || State == enState.PreparingCompleted)
            {
                this.task = enTask.None;
                View.SetState(SummaryView.enState.Disabled);
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Runs the detector over the input buffer's entities with the caller's cancellation and
        /// progress. The result is appended, and the Appended event then redraws the chart and the
        /// map.
        /// </summary>
        protected override void Process(CancellationToken cancellationToken, IProgress<int> progressHandler)
        {
            // The chart's binning is refreshed first, so the redraw triggered by Add uses the
            // current SpikeCountBinning.
            this.View.SetActivityViewTick(Settings.SummaryToolSettings.SpikeCountBinning);

            var spikes = this.spikeDetector.Process(this.inSensorData.Entities, cancellationToken, progressHandler);
            this.OutSpikeData.Add(spikes);
        }

        public override void SaveH5(Writer writer)
        {
            // A tool that is off writes nothing. Otherwise the settings, the spikes and the
            // segment bounds are written.
            if (On)
            {
                var dataIO = new SummaryToolHdf5IO.DataIO();
                dataIO.Settings = this.Settings;
                dataIO.SpikeBuffer = this.OutSpikeData;
                dataIO.From = this.SegmentFrom;
                dataIO.To = this.SegmentTo;

                var exporter = new SummaryToolHdf5IO(this.ID, dataIO);
                exporter.Export(writer);
            }
        }

        public override void SaveTemplateH5(Writer writer)
        {
            // No spike buffer is set, and ExportTemplate writes only the settings and the segment
            // bounds. Unlike SaveH5, this runs even when the tool is off.
            var dataIO = new SummaryToolHdf5IO.DataIO();
            dataIO.Settings = this.Settings;
            dataIO.From = this.SegmentFrom;
            dataIO.To = this.SegmentTo;

            SaveTemplateH5(writer, dataIO, ID);
        }

        /// <summary>
        /// Static, so a caller can write a template from a DataIO without a tool instance.
        /// </summary>
        public static void SaveTemplateH5(Writer writer, SummaryToolHdf5IO.DataIO dataIO, Identifier id)
        {
            var exporter = new SummaryToolHdf5IO(id, dataIO);
            exporter.ExportTemplate(writer);
        }

        /// <summary>
        /// Accepts only a group whose identifier carries this tool's type ID. The import writes
        /// straight into the live Settings and OutSpikeData. The redraw happens even when the
        /// import reports an error, and that error comes back as a fail tuple carrying the message.
        /// </summary>
        public override ResultTuple LoadH5(Hdf5Group group)
        {
            var groupId = new Identifier();
            groupId.Read(group);
            if (groupId.TypeID == SummaryTool.TypeID)
            {
                var dataIO = new SummaryToolHdf5IO.DataIO();
                dataIO.Settings = this.Settings;
                dataIO.SpikeBuffer = this.OutSpikeData;

                var importer = new SummaryToolHdf5IO(this.ID, dataIO);
                importer.Import(group);

                // Binning uses the duration of the last opened file, which is 0 if none has been
                // opened.
                this.View.SetActivityViewSpikes(this.OutSpikeData.Get(), recordingDuration, Settings.SummaryToolSettings.SpikeCountBinning);
                UpdateSensorArrayView(OutSpikeData.Get());

                if (dataIO.HasError)
                {
                    return ResultTuple.CreateFailTuple("SummaryTool: " + Environment.NewLine + dataIO.ErrorMessage);
                }
                else
                {
                    return ResultTuple.CreateOkTuple();
                }
            }
            return ResultTuple.CreateFailTuple("SummaryTool: Error loading data from file.");
        }

        /// <summary>
        /// Like LoadH5 but reads settings only, and a group with another type ID is ignored without
        /// any result.
        /// </summary>
        public override void LoadTemplateH5(Hdf5Group group)
        {
            var groupId = new Identifier();
            groupId.Read(group);
            if (groupId.TypeID == SummaryTool.TypeID)
            {
                var dataIO = new SummaryToolHdf5IO.DataIO();
                dataIO.Settings = this.Settings;
                dataIO.SpikeBuffer = this.OutSpikeData;

                var importer = new SummaryToolHdf5IO(this.ID, dataIO);
                importer.ImportTemplate(group);

                // The redraw shows whatever the output buffer already holds, since a template
                // brings no spikes.
                this.View.SetActivityViewSpikes(this.OutSpikeData.Get(), recordingDuration, Settings.SummaryToolSettings.SpikeCountBinning);
                UpdateSensorArrayView(OutSpikeData.Get());
            }
        }

        #endregion

        //*********************************************************************************************************
        #region Event_Handler

        private void OnInSensorDataEvtState(DataBufferBase.StateEventArgs obj)
        {
            // Progress is shown only while a whole file is processed and the tool isn't disabled.
            if (State != enState.Disabled && task == enTask.ProcessFile)
            {
                // The combined condition reduces to Appended; the selection then grows from
                // 0 to what has been buffered so far, showing file progress.
                if (obj.State != DataBufferBase.enState.Idle && obj.State != DataBufferBase.enState.Cleared &&
                    obj.State == DataBufferBase.enState.Appended)
                {
                    View.SetActivityRoiSelection(0, this.inSensorData.BufferedTo);
                }
            }
        }

        private void OnOutSpikeDataEvtState(DataBufferBase.StateEventArgs obj)
        {
            // Cleared clears the plots; Appended redraws the activity view and map from the current
            // spike buffer.
            if (obj.State == DataBufferBase.enState.Cleared)
            {
                View.ClearSpikeData();
            }
            else if (obj.State == DataBufferBase.enState.Appended)
            {
                this.View.SetActivityViewSpikes(this.OutSpikeData.Get(), recordingDuration, Settings.SummaryToolSettings.SpikeCountBinning);
                UpdateSensorArrayView(OutSpikeData.Get());
            }
        }

        /// <summary>
        /// Counts the spikes of every well into one array sized to the sensor frame. It wraps the
        /// array as a single chunk in a packet stored under key 1, with one ROI covering the whole
        /// frame, and has the map creator render it. A 4x3 frame gives 12 counters, and two spikes
        /// on the same sensor leave that cell at 2.
        /// </summary>
        private void UpdateSensorArrayView(Dictionary<int, List<DataSpike>> spikes)
        {
            // Without an open file (a template loaded first) there is no sensor frame to draw on.
            if (inSensorData?.CMosMeaMeta == null) return;
            var chipRegion = inSensorData.CMosMeaMeta.SensorFrame;
            var data = new Int32[chipRegion.Width * chipRegion.Height];

            foreach (var wellId in spikes.Keys)
            {
                foreach (var spike in spikes[wellId])
                {
                    var index = this.inSensorData.CMosMeaMeta.GetFrameDataIndex(chipRegion, spike.SensorID);
                    data[index]++;
                }
            }

            var rawData = new DataChunk<Int32>(0, 0, false, data);

            var dataChunkDictionary = new Dictionary<Int32, DataChunk<Int32>>();
            dataChunkDictionary.Add(0, rawData);

            var packet = new RawDataPacket<Int32>(0, 0, dataChunkDictionary);

            // Replaces the cached packet so that later colour-range redraws use these counts.
            this.lastActivityPackets.Clear();
            this.lastActivityPackets.Add(1, packet);

            this.mapCreator.ChipRegion = chipRegion;

            var rois = new Dictionary<Int32, InfoFrame>();
            var roi = new InfoFrame();
            roi.ID = 1;
            roi.Frame = chipRegion;
            rois.Add(roi.ID, roi);

            this.mapCreator.SensorRois = rois;

            // AutoMinMax is on only for this pass, so the map scales to the new counts. Switching
            // it off afterwards lets a range chosen in the view stay until the next recount.
            this.mapCreator.Settings.AutoMinMax = true;
            this.mapCreator.Work(this.lastActivityPackets);
            this.mapCreator.Settings.AutoMinMax = false;
        }


        private void OnMapCreatorEvtData(MapCreator.DataEventArgs obj)
        {
            View.SetSensorArrayMap(obj);
        }

        //*********************************************************************************************************
        private void OnViewEvtControl(SummaryView.ControlEventArgs obj)
        {
            // Start sets Busy before the host receives the command. Stop only forwards the command
            // and leaves the state unchanged here.
            if (obj.Command == SummaryView.enCommand.StartCreateSummary)
            {
                SetState(enState.Busy);
                SendCommand(enCommand.StartCreateSummary);
            }
            else if (obj.Command == SummaryView.enCommand.Stop)
            {
                SendCommand(enCommand.Stop);
            }
            else if (obj.Command == SummaryView.enCommand.Settings)
            {
                // A modal dialog at the mouse position that edits the shared Settings collection
                // directly.
                DlgSettingsSummaryTool dlg = new DlgSettingsSummaryTool(this.Settings);
                dlg.Location = Control.MousePosition;
                dlg.ShowDialog();
            }
        }

        private void SendCommand(enCommand command)
        {
            this.EvtCommand?.Invoke(new CommandEventArgs(command));
        }

        /// <summary>
        /// The lower bound stays at 0 and the upper bound comes from the view's range converted to
        /// long. The cached packet is then redrawn without counting spikes again.
        /// </summary>
        private void OnViewSensorArrayEvtColorMapMinMax(SensorArrayView.RangeEventArgs obj)
        {
            this.mapCreator.Settings.Min = 0;
            this.mapCreator.Settings.Max = (long)obj.Range;
            this.mapCreator.Work(lastActivityPackets);
        }

        /// <summary>
        /// Shifts a segment that runs off either end back inside the recording and keeps its width.
        /// The corrected bounds are stored as the cursors and sent to the host.
        /// </summary>
        private void OnViewOverallActivityEvtRoiChanged(SummaryView.RoiChangedEventArgs obj)
        {
            long newFrom = (long)obj.From;
            long newTo = (long)obj.To;

            if (newFrom < 0)
            {
                // A window from -100 to 400 becomes 0..500, keeping its width of 500.
                newTo = Math.Abs(newFrom) + newTo;
                newFrom = 0;
                this.View.SetActivityRoiSelection(newFrom, newTo);
            }

            if (newTo >= recordingDuration)
            {
                // With a duration of 1000, a window from 800 to 1200 becomes 600..1000. The view
                // is given one tick before the end, while the settings and the event keep 1000.
                newFrom = recordingDuration - (newTo - newFrom);
                newTo = recordingDuration;
                this.View.SetActivityRoiSelection(newFrom, recordingDuration - this.inSensorData.Tick);
            }

            this.Settings.SummaryToolSettings.SelectedCursor1TimeStamp = newFrom;
            this.Settings.SummaryToolSettings.SelectedCursor2TimeStamp = newTo;

            this.EvtSegmentChanged?.Invoke(new SegmentChangedEventArgs(newFrom, newTo));
        }

        private void OnViewEvtEventSelectionChanged(SummaryView.EventSelectionChangedEventArgs obj)
        {
            // The selection is copied before it is wrapped read-only, so later changes in the
            // view's dictionary don't reach the host.
            this.EvtSelectedEventsChanged?.Invoke(
                new EventSelectionEventArgs(
                    new Dictionary<Int32, EventMarkerInfo>(obj.EventSelection)));
        }

        /// <summary>
        /// Mirrors the tree ticks into instrumentStates. A ticked tool that is disabled becomes
        /// Idle, and an unticked tool that isn't disabled becomes Disabled; any other state, such
        /// as Busy, is kept. Each key must already exist, and the view is not told of these changes
        /// here.
        /// </summary>
        private void OnViewEvtInstrumentSelectionChanged(SummaryView.ToolTreeSelectionChangedEventArgs obj)
        {
            foreach (var element in obj.InstrumentStates)
            {
                if (element.Value && this.instrumentStates[element.Key] == enInstrumentStates.Disabled)
                {
                    this.instrumentStates[element.Key] = enInstrumentStates.Idle;
                }
                else if (!element.Value && this.instrumentStates[element.Key] != enInstrumentStates.Disabled)
                {
                    this.instrumentStates[element.Key] = enInstrumentStates.Disabled;
                }
            }

            this.EvtToolTreeSelectionChanged?.Invoke(
                new ToolTreeSelectionEventArgs(
                    new Dictionary<enTool, bool>(obj.InstrumentStates)));
        }

        private void OnViewEvtToolTreeConnectionChanged(SummaryView.ToolTreeConnectionEventArgs obj)
        {
            this.EvtToolTreeConnectionChanged?.Invoke(
                new ToolTreeConnectionEventArgs(obj.Source, obj.Sink, obj.Connected));
        }

        #endregion

        //*********************************************************************************************************
        #region Public_Methods
        public void SetCompleteSettings(SettingsSummaryToolCollection summaryToolSettings)
        {
            this.Settings.Copy(summaryToolSettings);
            this.View.SetActivityViewTick(Settings.SummaryToolSettings.SpikeCountBinning);
            this.View.SetEventViewTick(Settings.SummaryToolSettings.SpikeCountBinning);

            View.SetActivityRoiSelection(this.SegmentFrom, this.SegmentTo);
            View.SetSensorArrayToolStripColorMapMax(this.mapCreator.Settings.Max);
        }
        #endregion

        //*********************************************************************************************************
        #region Public_Classes
        public class ToolTreeSelectionEventArgs : EventArgs
        {
            public ReadOnlyDictionary<enTool, bool> ToolStates { get; private set; }

            public ToolTreeSelectionEventArgs(Dictionary<enTool, bool> toolStates)
            {
                this.ToolStates = new ReadOnlyDictionary<enTool, bool>(toolStates);
            }
        }
        public class ToolTreeConnectionEventArgs : EventArgs
        {
            public SummaryTool.enTool Source { get; private set; }
            public SummaryTool.enTool Sink { get; private set; }
            public bool Connected { get; private set; }

            public ToolTreeConnectionEventArgs(SummaryTool.enTool source, enTool sink, bool connected)
            {
                this.Source = source;
                this.Sink = sink;
                this.Connected = connected;
            }
        }
        public class EventSelectionEventArgs : EventArgs
        {
            public ReadOnlyDictionary<Int32, EventMarkerInfo> EventSelection { get; private set; }

            public EventSelectionEventArgs(Dictionary<Int32, EventMarkerInfo> eventSelection)
            {
                this.EventSelection = new ReadOnlyDictionary<int, EventMarkerInfo>(eventSelection);
            }
        }
        public class CommandEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }

            public CommandEventArgs(enCommand command)
            {
                this.Command = command;
            }
        }
        /// <summary>
        /// The bounds are the stored cursor timestamps after clamping to the recording.
        /// </summary>
        public class SegmentChangedEventArgs : EventArgs
        {
            public Int64 From { get; private set; }
            public Int64 To { get; private set; }
            public SegmentChangedEventArgs(Int64 from, Int64 to)
            {
                this.From = from;
                this.To = to;
            }
        }
        #endregion

        //*********************************************************************************************************
        #region Public_Enums
        public enum enInstrumentStates
        {
            Idle,
            Busy,
            Disabled,
            Finished
        }

        public enum enInstrumentConnectionStates
        {
            Idle,
            Busy,
            Disabled,
            Invisible
        }

        public enum enTool
        {
            DataSource,
            Filter,
            RawDataExplorer,
            SpikeExplorer,
            NetworkExplorer,
            SpikeSorter,
        }
        /// <summary>
        /// The task set by the host through SetTask. None means no job is running and lets the view
        /// follow the base state.
        /// </summary>
        public enum enTask
        {
            None,
            CreateSummary,
            ProcessSegment,
            ProcessFile
        }
        /// <summary>
        /// Sent to the host through EvtCommand. The tool does not start or stop detection itself.
        /// </summary>
        public enum enCommand
        {
            StartCreateSummary,
            Stop
        }
        #endregion
    }
}
