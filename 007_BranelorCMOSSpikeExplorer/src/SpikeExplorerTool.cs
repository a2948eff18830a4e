/*
 * Detects spikes in a sensor data buffer and publishes them as two outputs: a spike buffer with
 * waveforms and a timestamp buffer, with a sensor-array activity map, a waveform plot and a raster
 * plot to show them. A StartProcess command from the view marks the tool busy, clears the outputs
 * and asks the predecessor for data. The detection itself runs in the Process override, and
 * appending to OutSpikeData refreshes the views through its state event.
 * Settings.SpikeExplorer.SelectedSensors is the shared selection: ROI cursors and the peak-finder
 * extraction change it, and its events keep OutTimeStampData's unit selection in step.
 * InSensorData must be assigned before most members run, because they read its chip layout and
 * tick.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;

namespace Branelor.CMOS.SpikeExplorer
{
    public class SpikeExplorerTool : Base.CMosAnalysisToolBase
    {
        /// <summary>
        /// Written into the HDF5 identifier. LoadH5 and LoadTemplateH5 accept a group only when its
        /// stored TypeID equals this value.
        /// </summary>
        public static string Type = "SpikeExplorerTool";
        public static Guid TypeID = new Guid("C6A37148-FA9E-42F2-9D38-EEA0434851E2");

        /// <summary>
        /// Turns the per-sensor spike counts built in UpdateSensorArrayView into the sensor-array
        /// map, which is returned through EvtData.
        /// </summary>
        private GuiTools.MapCreator mapCreator;
        /// <summary>
        /// Its Settings object is shared with Settings.SpikeDetector. The pre- and post-detection
        /// intervals set both the cutout size and the x offset of the waveform plot.
        /// </summary>
        private Tools.SpikeDetector spikeDetector;
        /// <summary>
        /// Picks the sensors to select from the per-sensor spike counts of OutSpikeData. The chip
        /// layout comes from the input buffer's CMosMeaMeta.
        /// </summary>
        private Tools.PeakFinder sensorSelectionPeakFinder;

        /// <summary>
        /// Null until the InSensorData setter runs. Process, the ROI handlers, GetUnitLabel and the
        /// view updates all dereference it.
        /// </summary>
        private Base.DataBufferSensor<double> inSensorData;
        /// <summary>
        /// Used only by SetSelectedEvents to read the event timestamps for markers.
        /// </summary>
        private Base.DataBufferEvent<uint> inEventData;

        /// <summary>
        /// Records which job made the tool Busy. OnSetState needs it because the base Busy state
        /// alone can't tell a detection run from a peak extraction.
        /// </summary>
        enum enTask
        {
            None,
            ProcessData,
            ExtractActivityPeaks
        }

        private enTask task = enTask.None;

        public SpikeExplorerView View { get; private set; }
        public SettingsSpikeExplorerCollection Settings { get; private set; }

        /// <summary>
        /// Write-only input. Each assignment subscribes OnInSensorDataEvtState to the new buffer's
        /// state events and gives the peak finder the buffer's chip layout.
        /// </summary>
        public Base.DataBufferSensor<double> InSensorData
        {
            set
            {
                this.inSensorData = value;
                this.inSensorData.EvtState += OnInSensorDataEvtState;

                this.sensorSelectionPeakFinder.SettingsCMosMea = this.inSensorData.CMosMeaMeta;
            }
        }

        public Base.DataBufferEvent<uint> InEventData
        {
            set
            {
                this.inEventData = value;
            }
        }

        public Base.DataBufferSpike OutSpikeData { get; private set; }
        public Base.DataBufferTimestamp OutTimeStampData { get; private set; }

        /// <summary>
        /// Backed by the settings, so the value is saved and loaded with them. Turning the tool on
        /// returns it to Idle. Turning it off empties both output buffers through Clear.
        /// </summary>
        public override bool On
        {
            get
            {
                return Settings.SpikeExplorer.On;
            }
            set
            {
                Settings.SpikeExplorer.On = value;

                this.View.Enabled = value;

                if (On)
                    SetState(Base.CMosToolBase.enState.Idle);
                else
                    Clear();
            }
        }

        /// <summary>
        /// Taken around the Add and Remove on SelectedSensors in the ROI cursor add and remove
        /// handlers.
        /// </summary>
        object selectedSensorsAccess = new object();

        /// <summary>
        /// Each instance gets a new instance Guid in its identifier, alongside the fixed Type and
        /// TypeID. The constructor wires the outputs, the settings collection, the three helper
        /// tools and the view. It ends with On = false, so the tool starts disabled with cleared
        /// outputs.
        /// </summary>
        public SpikeExplorerTool(string name) :
            base(new Hdf5.FileIO.Identifier(Type, TypeID, name, System.Guid.NewGuid()))
        {
            OutSpikeData = new Base.DataBufferSpike(ID, "SpikeData");
            // The handler refreshes or clears the views whenever spikes are appended to or removed
            // from this buffer.
            OutSpikeData.EvtState += OnOutSpikeDataEvtState;
            OutTimeStampData = new Base.DataBufferTimestamp(ID, "SpikeTimeStamps");

            Settings = new SettingsSpikeExplorerCollection();
            // These four handlers mirror every change of the selected-sensor list into the unit
            // selection of OutTimeStampData.
            this.Settings.SpikeExplorer.SelectedSensors.EvtAddedItem += OnSelectedSensorsEvtAddedItem;
            this.Settings.SpikeExplorer.SelectedSensors.EvtRemovedItem += OnSelectedSensorsEvtRemovedItem;
            this.Settings.SpikeExplorer.SelectedSensors.EvtSetItems += OnSelectedSensorsEvtSetItems;
            this.Settings.SpikeExplorer.SelectedSensors.EvtCleared += OnSelectedSensorsEvtCleared;

            // ------------------------ //
            // Initialize SpikeDetector //
            // ------------------------ //

            spikeDetector = new Tools.SpikeDetector();
            // The settings collection holds the detector's own settings object. The Settings
            // dialog later edits Settings.SpikeDetector, and the plot code reads
            // spikeDetector.Settings.
            Settings.SpikeDetector = this.spikeDetector.Settings;
            
            // ------------------------------------ //
            // Initialize Sensor Selection Algorrithm //
            // ------------------------------------ //

            sensorSelectionPeakFinder = new Tools.PeakFinder();
            // The defaults are set before the change handlers are attached on the next lines, so
            // setting them here does not start an extraction.
            sensorSelectionPeakFinder.Settings.ExtractMethod = Tools.enExtractMethod.Sum;
            sensorSelectionPeakFinder.Settings.SpatialFilterSmoothing = 1.0m;
            sensorSelectionPeakFinder.Settings.MinimumSpikes = 10;
            // From here on, each change of MinimumSpikes or SpatialFilterSmoothing reruns the
            // extraction on a worker thread. This includes a change made through the view's
            // threshold control.
            sensorSelectionPeakFinder.Settings.EvtMinimumSpikes += OnSensorSelectionPeakFinderSettingsEvtMinimumSpikes;
            sensorSelectionPeakFinder.Settings.EvtSpatialFilterSmoothing += OnSensorSelectionPeakFinderSettingsEvtSpatialFilterSmoothing;

            Settings.SpikePeakActivity = this.sensorSelectionPeakFinder.Settings;

            // -------------------------- //
            // Initialize MapCreator Tool //
            // -------------------------- //

            this.mapCreator = new GuiTools.MapCreator("MapCreator");
            // Average activity with automatic min/max. UpdateSensorArrayView switches AutoMinMax
            // off again after each full redraw.
            this.mapCreator.Settings.ActivityType = Tools.enActivityType.Average;
            this.mapCreator.Settings.AutoMinMax = true;
            this.mapCreator.Settings.ColorMap = GuiTools.enColorMap.luminance;

            this.mapCreator.EvtData += OnMapCreatorEvtData;

            Settings.MapCreator = this.mapCreator.Settings;

            // --------------------------- //
            // Initialize Spike Explorer GUI //
            // --------------------------- //

            View = new SpikeExplorerView();
            // The waveform cutout spans the detector's pre- and post-detection intervals around
            // each spike.
            View.WaveformPlot.SetCutoutSize(spikeDetector.Settings.PreDetectionInterval, spikeDetector.Settings.PostDetectionInterval);
            View.EvtControl += OnViewEvtControl;

            // The view starts with the same threshold as the peak finder's MinimumSpikes, 10 at
            // this point.
            View.SensorArray.SetSensorSelectionThreshold(sensorSelectionPeakFinder.Settings.MinimumSpikes);
            View.SensorArray.EvtControl += OnSensorArrayEvtControl;
            View.SensorArray.EvtRange += OnSensorArrayEvtColorMapMinMax;
            View.SensorArray.EvtRoiCursorAdd += OnSensorArrayEvtRoiCursorAdd;
            View.SensorArray.EvtRoiCursorRemove += OnSensorArrayEvtRoiCursorRemove;
            View.SensorArray.EvtRoiCursorPos += OnSensorArrayEvtRoiCursorPos;
            View.SensorArray.EvtSensorSelectionThreshold += OnViewSensorArrayEvtSensorSelectionThreshold;

            View.SensorArray.EvtSetRois += OnSensorArrayEvtSetRois;
            View.SensorArray.EvtRemoveRois += OnSensorArrayEvtRemoveRois;

            On = false;
        }

        /// <summary>
        /// The selection was emptied, so no unit stays selected in the timestamp output.
        /// </summary>
        private void OnSelectedSensorsEvtCleared()
        {
            OutTimeStampData.ClearUnitSelection();
        }

        /// <summary>
        /// Set replaces the whole list, so the old unit selection is dropped before the new values
        /// are selected.
        /// </summary>
        private void OnSelectedSensorsEvtSetItems(Base.NotificationList<int>.ValuesEventArgs obj)
        {
            this.OutTimeStampData.ClearUnitSelection();
            this.OutTimeStampData.SelectUnits(obj.Values);
        }

        private void OnSelectedSensorsEvtAddedItem(Base.NotificationList<int>.ValueEventArgs obj)
        {
            this.OutTimeStampData.SelectUnit(obj.Value);
        }

        private void OnSelectedSensorsEvtRemovedItem(Base.NotificationList<int>.ValueEventArgs obj)
        {
            this.OutTimeStampData.DeselectUnit(obj.Value);
        }

        /// <summary>
        /// In Direct or FromResult mode, the raster plot's time axis is fitted to the input when it
        /// has data. For example, From = 1000 and To = 61000 give an axis starting at 1000 and
        /// spanning 60000. Only the x zoom history is reset, so the y zoom is kept.
        /// </summary>
        protected override void OnModeChanged(Base.enProcessingMode mode)
        {
            View.SetMode(mode);

            if ((mode == Base.enProcessingMode.Direct) ||
                (mode == Base.enProcessingMode.FromResult))
            {
                if (this.inSensorData.HasData())
                {
                    View.RasterPlot.Settings.Tick = inSensorData.Tick;
                    View.RasterPlot.SetXAxisMinimum(this.inSensorData.From);
                    View.RasterPlot.XSpan(inSensorData.To - inSensorData.From);
                    View.RasterPlot.Zoom.ResetZoomHistory(resetXZoom: true, resetYZoom: false);
                }
            }
        }

        protected override void OnRawDataAvailable(bool available)
        {
            // Forwards the base class's RawDataAvailable value to the view.
            View.SetRawDataAvailable(RawDataAvailable);
        }

        /// <summary>
        /// Runs the extraction without SetTask, so the view state stays unchanged while it runs.
        /// </summary>
        async private void OnSensorSelectionPeakFinderSettingsEvtMinimumSpikes()
        {
            await ExtractActivityPeaksAsync();
        }

        async private void OnSensorSelectionPeakFinderSettingsEvtSpatialFilterSmoothing()
        {
            await ExtractActivityPeaksAsync();
        }

        /// <summary>
        /// Cancels the detection run started from the view (StartProcess); StopProcess cancels it.
        /// </summary>
        private CancellationTokenSource processCancellationSource = new CancellationTokenSource();

        /// <summary>
        /// The task is stored before SetState so that OnSetState, which reads it, can choose the
        /// matching view state.
        /// </summary>
        private void SetTask(enTask task)
        {
            this.task = task;

            if (task == enTask.None)
            {
                SetState(Base.CMosToolBase.enState.Idle);
            }
            else if (task == enTask.ProcessData)
            {
                // A detection run starts from empty outputs, so no spikes from an earlier run are
                // mixed with the new ones.
                OutSpikeData.Clear();
                OutTimeStampData.Clear();
                SetState(Base.CMosToolBase.enState.Busy);
            }
            else if (task == enTask.ExtractActivityPeaks)
            {
                SetState(Base.CMosToolBase.enState.Busy);
            }
        }

        /// <summary>
        /// Maps the tool state to a view state. Busy with the task None, or any state not listed
        /// here, leaves the view as it is.
        /// </summary>
        protected override void OnSetState()
        {
            if (this.State == Base.CMosToolBase.enState.Idle)
            {
                View.SetState(SpikeExplorerView.enState.Idle);
            }
            else if (this.State == Base.CMosToolBase.enState.Initializing)
            {
                View.SetState(SpikeExplorerView.enState.Disabled);
            }
            else if (this.State == Base.CMosToolBase.enState.Busy)
            {
                if (task == enTask.ProcessData)
                {
                    View.SetState(SpikeExplorerView.enState.ProcessData);
                }

                else if (task == enTask.ExtractActivityPeaks)
                {
                    View.SetState(SpikeExplorerView.enState.ExtractActivityPeaks);
                }
            }
        }

        /// <summary>
        /// When the tool is off, nothing is produced. The detector returns spike lists keyed by
        /// sensor ID.
        /// </summary>
        protected override void Process(CancellationToken cancellationToken, IProgress<int> progressHandler)
        {
            if (On)
            {
                Dictionary<int, List<Branelor.DataStream.DataSpike>> spikes =
                    spikeDetector.Process(inSensorData.Entities, cancellationToken, progressHandler);

                // A cancelled run adds nothing. Because SetTask cleared both outputs beforehand,
                // they stay empty.
                if (!cancellationToken.IsCancellationRequested)
                {
                    UpdateAnalysisTimestamps(inSensorData.BufferedTo);
                    // Adding here raises the spike buffer's state event, which redraws the map,
                    // waveforms and raster.
                    OutSpikeData.Add(spikes);

                    // One TimeStampData per sensor. The sensor ID serves as both IDs of the
                    // UnitInfo, and its spikes' timestamps are kept in detection order.
                    OutTimeStampData.Add(spikes.ToDictionary(x => x.Key,
                                                             x => new Base.TimeStampData(new Base.UnitInfo(x.Key, x.Key, GetUnitLabel(x.Key), onActiveChip: true),
                                                                                          x.Value.Select(s => s.TimeStamp).ToList())));
                    SetSpikeMeta(this.spikeDetector.Settings);
                }
            }
        }

        public void ExtractActivityPeaks()
        {
            // Runs on a worker thread when called through ExtractActivityPeaksAsync. Set replaces
            // the whole selection at once, which raises EvtSetItems and rebuilds the unit
            // selection of OutTimeStampData from the peak finder result. The chip layout is taken
            // again here: the reader gives the buffer a new one with every file.
            this.sensorSelectionPeakFinder.SettingsCMosMea = this.inSensorData.CMosMeaMeta;
            // GetCount supplies the per-sensor spike counts from which the peak finder picks
            // sensors.
            Settings.SpikeExplorer.SelectedSensors.Set(this.sensorSelectionPeakFinder.Process(this.OutSpikeData.GetCount()));
            // The ROI update touches controls, so from a worker thread it is marshalled with
            // Invoke, which waits until the UI thread has run it.
            if (View.InvokeRequired)
                View.Invoke(new Action(UpdateSensoryArrayRois));
            else
                UpdateSensoryArrayRois();
        }

        /// <summary>
        /// Moves the extraction to the thread pool. Awaiting the task lets the callers reset state
        /// only after it finishes.
        /// </summary>
        public async Task ExtractActivityPeaksAsync()
        {
            await Task.Run(() => {
                ExtractActivityPeaks();
            });
        }

        /// <summary>
        /// Marks the tool Busy with ExtractActivityPeaks for the duration, then returns it to Idle
        /// through SetTask(None).
        /// </summary>
        async private void DoExtractActivityPeaks()
        {
            SetTask(enTask.ExtractActivityPeaks);
            await this.ExtractActivityPeaksAsync();
            SetTask(enTask.None);
        }

        private string GetUnitLabel(int sensorID)
        {
            // For example, sensor 42 becomes "Sensor 42: " followed by that sensor's name from the
            // chip layout.
            return "Sensor " + sensorID.ToString() + ": " + inSensorData.CMosMeaMeta.GetSensorInfo(sensorID).Name;
        }

        /// <summary>
        /// Sets the interval timestamp and stamps both output buffers with the same time, the
        /// input's BufferedTo after a run.
        /// </summary>
        private void UpdateAnalysisTimestamps(long timeStamp)
        {
            SetIntervalTimeStamp(timeStamp);
            UpdateAnalysisTimestamps(OutTimeStampData, timeStamp);
            UpdateAnalysisTimestamps(OutSpikeData, timeStamp);
        }

        /// <summary>
        /// Writes one tab- or separator-delimited text line per spike: sensor ID, timestamp, then
        /// the waveform samples.
        /// </summary>
        public void ExportASCII(String fileName, String separator)
        {
            var textWriter = new StreamWriter(fileName);
            StringBuilder headerStr = new StringBuilder();

            headerStr.Append("SensorID" + separator);
            headerStr.Append("TimeStamp [µs]");

            // The sample columns are labelled with their time relative to detection: -PreInterval
            // + Tick * m. For example, PreInterval 1000 and Tick 50 give -1000 µs, -950 µs, -900
            // µs and so on.
            long t = - this.OutSpikeData.Meta.PreInterval;
            for (int m = 0 ; m < OutSpikeData.WaveformLength; m++)
            {
                headerStr.Append(separator);
                headerStr.Append(t + (OutSpikeData.Meta.Tick) * m);
                headerStr.Append(" µs");
            }
            textWriter.WriteLine(headerStr);

            // Data
            var spikesToExport = new Base.DataBufferSpike(ID, OutSpikeData.ID.Instance);

            // All exports the live buffer. Selected copies the selected sensors' lists into a new
            // buffer. Any other Export value leaves spikesToExport empty, so only the header is
            // written.
            if (Settings.SpikeExplorer.Export == Base.SettingsToolBase.enExport.All)
                spikesToExport = OutSpikeData;
            else if (Settings.SpikeExplorer.Export == Base.SettingsToolBase.enExport.Selected)
            {
                foreach (int sensor in Settings.SpikeExplorer.SelectedSensors)
                    spikesToExport.Add(sensor, OutSpikeData.Get(sensor));
            }

            foreach (var sensor in spikesToExport.Keys)
                foreach (Branelor.DataStream.DataSpike spike in spikesToExport.Get(sensor))
                {
                    StringBuilder frameStr = new StringBuilder();

                    frameStr.Append(spike.SensorID);
                    frameStr.Append(separator);

                    frameStr.Append(spike.TimeStamp);

                    foreach (double value in spike.Waveform)
                    {
                        frameStr.Append(separator);
                        // Samples are written rounded to whole numbers, so -12.5 is written as
                        // -13.
                        frameStr.Append(DoubleToString(value, 0));
                    }
                    textWriter.WriteLine(frameStr);
                }

            textWriter.Close();
        }

        private static string DoubleToString(double originalDouble, int decimalPlaces)
        {
            // The invariant culture keeps '.' as the decimal point whatever the system locale.
            // AwayFromZero rounds 2.5 to 3 and -2.5 to -3, where the default banker's rounding
            // would give 2 and -2.
            return System.Math.Round(originalDouble, decimalPlaces, System.MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }


        //=================//
        //===== SAVE ======//
        //=================//

        public override void SaveH5(Hdf5.FileIO.Writer writer)
        {
            // A tool that is off writes nothing, not even its settings.
            if (On)
            {
                var dataIO = new SpikeExplorerHdf5IO.DataIO();
                dataIO.Settings = Settings;

                dataIO.From = OutSpikeData.From;
                dataIO.To = OutSpikeData.To;

                if (Settings.SpikeExplorer.Export == Base.SettingsToolBase.enExport.All)
                    dataIO.SpikeBuffer = OutSpikeData;
                else if (Settings.SpikeExplorer.Export == Base.SettingsToolBase.enExport.Selected)
                {
                    // The selection buffer takes the same Meta as the full buffer, so intervals,
                    // tick and unit are saved with the selected spikes.
                    dataIO.SpikeBuffer = new Base.DataBufferSpike(ID, OutSpikeData.ID.Instance);
                    dataIO.SpikeBuffer.Meta  = OutSpikeData.Meta;
                    foreach (int sensorID in Settings.SpikeExplorer.SelectedSensors)
                    {
                        dataIO.SpikeBuffer.Add(sensorID, OutSpikeData.Get(sensorID));
                    }
                }
                new SpikeExplorerHdf5IO(ID, dataIO).Export(writer);
            }
        }

        public override void SaveTemplateH5(Hdf5.FileIO.Writer writer)
        {
            // A template holds only the settings and no spike data.
            var dataIO = new SpikeExplorerHdf5IO.DataIO();
            dataIO.Settings = Settings;
            
            SaveTemplateH5(writer, dataIO, ID);
        }

        /// <summary>
        /// Static, so a template can be written for any identifier without a tool instance.
        /// </summary>
        public static void SaveTemplateH5(Hdf5.FileIO.Writer writer, SpikeExplorerHdf5IO.DataIO dataIO, Hdf5.FileIO.Identifier id)
        {
            new SpikeExplorerHdf5IO(id, dataIO).ExportTemplate(writer);
        }


        //=================//
        //===== LOAD ======//
        //=================//

        public override Branelor.Tools.ResultTuple LoadH5(Hdf5.FileIO.Hdf5Group group)
        {
            // The identifier stored in the group is read first. A group of another tool type
            // returns a fail result and leaves the buffers and settings untouched.
            var id = new Hdf5.FileIO.Identifier();
            id.Read(group);

            if (id.TypeID == TypeID)
            {
                var dataIO = new SpikeExplorerHdf5IO.DataIO();
                dataIO.Settings = Settings;
                dataIO.SpikeBuffer = OutSpikeData;

                // Import fills Settings and OutSpikeData in place, because the DataIO holds this
                // tool's own objects.
                new SpikeExplorerHdf5IO(ID, dataIO).Import(group);

                // The timestamp output is rebuilt from the loaded spikes the same way Process
                // builds it. GetUnitLabel needs InSensorData to be set already.
                OutTimeStampData.Add(OutSpikeData.Get().ToDictionary(x => x.Key,
                                                                     x => new Base.TimeStampData(new Base.UnitInfo(x.Key, x.Key, GetUnitLabel(x.Key), onActiveChip: true),
                                                                                                 x.Value.Select(s => s.TimeStamp).ToList())));

                OutTimeStampData.ClearUnitSelection();
                // The unit selection follows the SelectedSensors list loaded with the settings.
                OutTimeStampData.SelectUnits(Settings.SpikeExplorer.SelectedSensors.GetList());

                UpdateSpikesInViews();
                UpdateSensoryArrayRois();

                // An import error is reported only after the views have been refreshed with
                // whatever was loaded.
                if (dataIO.HasError)
                {
                    return Branelor.Tools.ResultTuple.CreateFailTuple("SpikeExplorerTool: " + Environment.NewLine + dataIO.ErrorMessage);
                }
                else
                {
                    return Branelor.Tools.ResultTuple.CreateOkTuple();
                }
            }
            else
            {
                return Branelor.Tools.ResultTuple.CreateFailTuple("SpikeExplorerTool: Error loading data from file.");

            }
        }

        /// <summary>
        /// Unlike LoadH5, a type mismatch here throws instead of returning a fail result.
        /// </summary>
        public override void LoadTemplateH5(Hdf5.FileIO.Hdf5Group group)
        {
            var id = new Hdf5.FileIO.Identifier();
            id.Read(group);

            if (id.TypeID == TypeID)
            {
                var dataIO = new SpikeExplorerHdf5IO.DataIO();
                dataIO.Settings = Settings;
                dataIO.From = OutSpikeData.From;
                dataIO.To = OutSpikeData.To;
                dataIO.SpikeBuffer = OutSpikeData;

                new SpikeExplorerHdf5IO(ID, dataIO).ImportTemplate(group);
            }
            else
            {
                throw new Exception("SpikeExplorerTool: Error loading settings from file.");
            }
        }

        private void SetBufferFromTo(Base.DataBufferBase buffer, long from, long to)
        {
            buffer.From = from;
            buffer.To = to;
        }

        private void SetSpikeMeta(Tools.SettingsSpikeDetector settings)
        {
            // Fixed ID, group ID and label. The intervals come from the detector settings in use
            // for this run, and the tick comes from the input.
            OutSpikeData.Meta.ID = 1;
            OutSpikeData.Meta.GroupID = 1;
            OutSpikeData.Meta.Label = "Spike";

            OutSpikeData.Meta.PreInterval = settings.PreDetectionInterval;
            OutSpikeData.Meta.PostInterval = settings.PostDetectionInterval;
            OutSpikeData.Meta.Tick = inSensorData.Tick;
            OutSpikeData.Meta.Unit = new Branelor.DataStream.Unit(Branelor.DataStream.enUnit.Volt, -9);
        }

        //==========================================//
        //======= ON RECEIVE DATA BUFFER EVENT ======//
        //==========================================//

        public override void Clear()
        {
            // Both outputs go through the base class's ClearBuffer.
            ClearBuffer(OutTimeStampData);
            ClearBuffer(OutSpikeData);
        }

        private void OnOutSpikeDataEvtState(Base.DataBufferBase.StateEventArgs obj)
        {
            // Buffer events can arrive off the UI thread, so the handler re-enters itself on the
            // view's thread and returns.
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateOnOutSpikeDataEvtState(OnOutSpikeDataEvtState), new object[] { obj });
                return;
            }

            if (obj.State == Base.DataBufferBase.enState.Appended)
                UpdateSpikesInViews();
            else if (obj.State == Base.DataBufferBase.enState.Cleared)
            {
                View.SensorArray.ClearMap();
                View.WaveformPlot.ClearData();
                View.RasterPlot.Traces.ClearData();
            }
        }

        /// <summary>
        /// Also re-enters on the UI thread first. Outside Batch mode, input changes are ignored
        /// here, and OnModeChanged fits the raster axis instead.
        /// </summary>
        private void OnInSensorDataEvtState(Base.DataBufferBase.StateEventArgs obj)
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateOnInSensorDataEvtState(OnInSensorDataEvtState), new object[] { obj });
                return;
            }

            // ONLY IN BATCH MODE!
            if (ProcessingMode == Base.enProcessingMode.Batch)
            {
                if (obj.State == Base.DataBufferBase.enState.Cleared)
                {
                    // An input cleared in batch mode makes the detected spikes stale, so both
                    // outputs are emptied.
                    OutSpikeData.Clear();
                    OutTimeStampData.Clear();
                }
                else if (obj.State == Base.DataBufferBase.enState.Appended)
                {
                    View.RasterPlot.Settings.Tick = inSensorData.Tick;
                    View.RasterPlot.SetXAxisMinimum(this.inSensorData.From);
                    View.RasterPlot.XSpan(inSensorData.To - inSensorData.From);
                    View.RasterPlot.Zoom.ResetZoomHistory(resetXZoom: true, resetYZoom: false);
                }
            }
        }


        //==========================================//
        //============ ON VIEW REQUEST =============//
        //==========================================//

        private delegate void DelegateHandleOpenFile();
        /// <summary>
        /// Used with Invoke to re-enter the buffer state handlers on the UI thread.
        /// </summary>
        private delegate void DelegateOnInSensorDataEvtState(Base.DataBufferBase.StateEventArgs obj);
        private delegate void DelegateOnOutSpikeDataEvtState(Base.DataBufferBase.StateEventArgs obj);

        private async void OnViewEvtControl(SpikeExplorerView.ControlEventArgs obj)
        {
            if (obj.Command == SpikeExplorerView.enCommand.StartProcess)
            {
                // As in the filter tool: a fresh source for the new run, then the program is asked
                // for the data; it runs the detection once the data is there.
                SetTask(enTask.ProcessData);
                // StopProcess cancels only the source created for the latest run.
                processCancellationSource = new CancellationTokenSource();
                NotifyPredecessorDataRequired(processCancellationSource);
            }
            else if (obj.Command == SpikeExplorerView.enCommand.StopProcess)
            {
                processCancellationSource.Cancel();
            }
            else if (obj.Command == SpikeExplorerView.enCommand.Settings)
            {
                ((Form)(new Tools.DlgSettingsSpikeDetector(Settings.SpikeDetector))).ShowDialog();
                View.WaveformPlot.SetCutoutSize(spikeDetector.Settings.PreDetectionInterval, spikeDetector.Settings.PostDetectionInterval);
                UpdateWaveformPlotData(OutSpikeData.Get());
            }
            else if (obj.Command == SpikeExplorerView.enCommand.ConfigSensor)
            {
                ((Form)(new GuiTools.DlgSettingsSensorSelection(Settings.SpikePeakActivity))).ShowDialog();
                // The dialog can change MinimumSpikes, which also restarts an extraction through
                // the settings event.
                View.SensorArray.SetSensorSelectionThreshold(sensorSelectionPeakFinder.Settings.MinimumSpikes);
            }
            else if (obj.Command == SpikeExplorerView.enCommand.ExportGT)
            {
                Form form = new GuiTools.DlgExportGT();
                form.ShowDialog();
            }
            else if (obj.Command == SpikeExplorerView.enCommand.Export)
            {
                SaveFileDialog saveFile = new SaveFileDialog();
                saveFile.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                saveFile.FileName = "SpikeExplorerExport";
                saveFile.DefaultExt = ".txt";
                saveFile.Filter = "Text Files (.txt)|*.txt";

                if (saveFile.ShowDialog() == DialogResult.OK)
                {
                    // The ASCII export always uses a tab separator.
                    ExportASCII(saveFile.FileName, "\t");
                }
            }
        }
        private void OnSensorArrayEvtControl(GuiTools.SensorArrayView.ControlEventArgs obj)
        {
            if (obj.Command == GuiTools.SensorArrayView.enCommand.ExtractActivityPeaks)
            {
                // Unlike the settings-change path, this marks the tool Busy while the extraction
                // runs.
                DoExtractActivityPeaks();
            }
            else if (obj.Command == GuiTools.SensorArrayView.enCommand.ConfigSensorSelection)
            {
                Form form = new GuiTools.DlgSettingsSensorSelection(this.sensorSelectionPeakFinder.Settings);
                form.Location = Form.MousePosition;
                form.ShowDialog();
                View.SensorArray.SetSensorSelectionThreshold(sensorSelectionPeakFinder.Settings.MinimumSpikes);
            }
            else if (obj.Command == GuiTools.SensorArrayView.enCommand.SensorArrayCnf)
            {
                if (obj.Command == GuiTools.SensorArrayView.enCommand.SensorArrayCnf)
                {
                    Form form = new GuiTools.DlgSettingsSensorArray(this.mapCreator.Settings);
                    form.Location = Form.MousePosition;
                    form.ShowDialog();
                    // Redraws from the counts kept by the last UpdateSensorArrayView, so no new
                    // spike data is needed.
                    this.mapCreator.Work(this.lastActivityPackets);
                }
            }
        }
        
        private void OnSensorArrayEvtColorMapMinMax(GuiTools.SensorArrayView.RangeEventArgs obj)
        {
            // The lower limit is fixed at 0 and the upper comes from the view's range control.
            // Because AutoMinMax was left off, the map keeps this range.
            this.mapCreator.Settings.Min = 0;
            this.mapCreator.Settings.Max = (long)obj.Range;
            this.mapCreator.Work(lastActivityPackets);
        }

        /// <summary>
        /// Replaces all ROIs with one 1×1 ROI at the grid position of each selected sensor.
        /// </summary>
        private void UpdateSensoryArrayRois()
        {
            this.View.SensorArray.RemoveRois(false);

            var rois = new List<GuiTools.Roi>();
            foreach (int sensorID in Settings.SpikeExplorer.SelectedSensors)
            {
                Branelor.InstrumentBase.InfoSite info = this.inSensorData.CMosMeaMeta.GetSensorInfo(sensorID);
                rois.Add(new GuiTools.Roi { Top = info.GridY, Left = info.GridX, Width = 1, Height = 1 });
            }
            this.View.SensorArray.SetRois(rois);
        }

        private void OnSensorArrayEvtRoiCursorRemove(GuiTools.MeaField.RoiCursorEventArgs obj)
        {
            int roiID = obj.ID;

            // The sensor under the ROI is found from the top-left corner of its region.
            int sensorID = inSensorData.CMosMeaMeta.GetSensorInfo(obj.SensorRegion.Left, obj.SensorRegion.Top).ID;
            // Only a ROI over a selected sensor removes anything. Its plot and trace are found by
            // the ROI ID.
            if (Settings.SpikeExplorer.SelectedSensors.Contains(sensorID))
            {
                lock(this.selectedSensorsAccess)
                    Settings.SpikeExplorer.SelectedSensors.Remove(sensorID);

                View.WaveformPlot.RemovePlot(roiID);
                View.WaveformPlot.YAdjustAxes();

                View.RasterPlot.Traces.RemoveTrace(roiID);
            }
        }

        private void OnSensorArrayEvtRoiCursorAdd(GuiTools.MeaField.RoiCursorEventArgs obj)
        {
            int roiID = obj.ID;

            int sensorID = inSensorData.CMosMeaMeta.GetSensorInfo(obj.SensorRegion.Left, obj.SensorRegion.Top).ID;
            // A ROI placed on a sensor that is already selected gets no waveform plot or raster
            // trace.
            if (!Settings.SpikeExplorer.SelectedSensors.Contains(sensorID))
            {
                lock (this.selectedSensorsAccess)
                    Settings.SpikeExplorer.SelectedSensors.Add(sensorID);

                View.WaveformPlot.AddPlot(roiID, "Roi " + roiID.ToString());
                View.WaveformPlot.YAdjustAxes();
                UpdateWaveformPlotData(roiID, sensorID, OutSpikeData.Get());

                View.RasterPlot.Traces.AddTrace(roiID);
                View.RasterPlot.Traces.SetTraceLabel(roiID, "Roi " + roiID.ToString());
                UpdateRasterPlotData(roiID, sensorID, OutSpikeData.Get(sensorID));
            }
        }

        private void OnSensorArrayEvtRoiCursorPos(GuiTools.SensorArrayView.RoiCursorPosEventArgs obj)
        {
            // Only a move onto another sensor changes anything. Motion within the same top-left
            // sensor is ignored.
            if ((obj.PreviousSensorRegion.Left != (obj.NewSensorRegion.Left)) || 
                (obj.PreviousSensorRegion.Top != (obj.NewSensorRegion.Top)))
            {
                int roiID = obj.ID;

                int prevSensorID = inSensorData.CMosMeaMeta.GetSensorInfo(obj.PreviousSensorRegion.Left, obj.PreviousSensorRegion.Top).ID;
                // Removing the old sensor and adding the new one goes through the selection's item
                // events, so the unit selection of OutTimeStampData follows.
                Settings.SpikeExplorer.SelectedSensors.Remove(prevSensorID);

                int newSensorID = inSensorData.CMosMeaMeta.GetSensorInfo(obj.NewSensorRegion.Left, obj.NewSensorRegion.Top).ID;
                Settings.SpikeExplorer.SelectedSensors.Add(newSensorID);

                UpdateWaveformPlotData(roiID, newSensorID, OutSpikeData.Get());
                UpdateRasterPlotData(roiID, newSensorID, OutSpikeData.Get(newSensorID));
            }
        }

        private void OnSensorArrayEvtSetRois(GuiTools.SettingsRois.SetRoisEventArgs obj)
        {
            UpdateSpikeData(obj.Settings);
        }

        /// <summary>
        /// Rebuilds the waveform plots from the given ROI settings in ascending key order, and the
        /// raster traces from the view's current RoisDict.
        /// </summary>
        private void UpdateSpikeData(Dictionary<int, GuiTools.SettingsRoi> rois)
        {
            // WAVEFORM
            var sortedKeys = new List<int>(rois.Keys);
            sortedKeys.Sort();

            var roiIDs = new List<Tuple<int, string>>();

            // All plots are removed and re-added together, each labelled with its RoiID and filled
            // from the sensor under its top-left corner.
            View.WaveformPlot.RemovePlots();
            foreach (int roiID in sortedKeys)
            {
                roiIDs.Add(new Tuple<int,string>(rois[roiID].RoiID, "Roi " + rois[roiID].RoiID.ToString()));
            }
            View.WaveformPlot.AddPlots(roiIDs);

            foreach (int roiID in sortedKeys)
            {
                int sensorID = inSensorData.CMosMeaMeta.GetSensorInfo(rois[roiID].SensorRegion.Left, rois[roiID].SensorRegion.Top).ID;
                UpdateWaveformPlotData(rois[roiID].RoiID, sensorID, OutSpikeData.Get());
            }
            View.WaveformPlot.YAdjustAxes();

            // RASTER PLOT
            View.RasterPlot.Traces.RemoveTraces();
            var roisDictKeys = new List<int>(View.SensorArray.RoisDict.Keys);
            foreach (int key in roisDictKeys)
            {
                GuiTools.Roi roi = View.SensorArray.RoisDict[key];
                int sensorID = inSensorData.CMosMeaMeta.GetSensorInfo(roi.Left, roi.Top).ID;

                View.RasterPlot.Traces.AddTrace(key);
                View.RasterPlot.Traces.SetTraceLabel(key, "Roi " + key.ToString());
                UpdateRasterPlotData(key, sensorID, OutSpikeData.Get(sensorID));
            }

            // BANDSELECTION
            View.RasterPlot.Zoom.ResetZoomHistory(true);
        }

        private void OnSensorArrayEvtRemoveRois(GuiTools.SettingsRois.RemoveRoisEventArgs obj)
        {
            // Clearing raises EvtCleared, which drops the whole unit selection of the timestamp
            // output.
            Settings.SpikeExplorer.SelectedSensors.Clear();
            View.WaveformPlot.RemovePlots();
            View.RasterPlot.Traces.RemoveTraces();
        }

        private void OnViewSensorArrayEvtSensorSelectionThreshold(GuiTools.SensorArrayView.SensorSelectionThresholdEventArgs obj)
        {
            // Setting MinimumSpikes raises EvtMinimumSpikes, which reruns the extraction.
            this.sensorSelectionPeakFinder.Settings.MinimumSpikes = obj.Threshold;
        }

        // ------------------------ //
        // Handle Map Creator Event //
        // ------------------------ //
        private Dictionary<int, Branelor.DataStream.RawDataPacket<int>> lastActivityPackets = new Dictionary<int, Branelor.DataStream.RawDataPacket<int>>();

        /// <summary>
        /// The map is drawn with linear scaling. The legend and range control are updated only when
        /// the map creator reports new colours.
        /// </summary>
        void OnMapCreatorEvtData(GuiTools.MapCreator.DataEventArgs obj)
        {
            bool logarithmicScaling = false;

            View.SensorArray.SetMap(obj.Map, logarithmicScaling);
            
            if (obj.UpdateColors)
            {
                String rangeMin = obj.MapMin.ToString();
                String rangeMax = obj.MapMax.ToString();
                View.SensorArray.SetLegend(rangeMin, rangeMax, obj.Colors);
                View.SensorArray.SetToolStripRange(obj.MapMax);
            }
        }

        // ---------------------------- //
        // Update Sensor Array/Map View //
        // ---------------------------- //

        private void UpdateSpikesInViews()
        {
            // All three views are redrawn from the full current contents of OutSpikeData.
            UpdateSensorArrayView(OutSpikeData.Get());
            UpdateWaveformPlotData(OutSpikeData.Get());
            UpdateRasterPlotData(OutSpikeData.Get());
        }

        /// <summary>
        /// Builds one frame the size of the chip's sensor frame holding each sensor's spike count.
        /// </summary>
        private void UpdateSensorArrayView(Dictionary<int, List<Branelor.DataStream.DataSpike>> spikes)
        {
            Branelor.DataStream.Frame chipRegion = inSensorData.CMosMeaMeta.SensorFrame;

            int[] data = new int[chipRegion.Width * chipRegion.Height];

            foreach (int sensorID in spikes.Keys)
            {
                int frameDataIndex = inSensorData.CMosMeaMeta.GetFrameDataIndex(chipRegion, sensorID);

                // A sensor with 7 spikes gets 7 at its frame position. Sensors with no spikes keep
                // the array's default of 0.
                data[frameDataIndex] = spikes[sensorID].Count;
            }

            var meaData = new Branelor.DataStream.DataChunk<int>(0, 0, false, data);
            var sensorData = new Dictionary<int, Branelor.DataStream.DataChunk<int>>();
            sensorData.Add(0, meaData);

            Branelor.DataStream.RawDataPacket<int> activtyData = new Branelor.DataStream.RawDataPacket<int>(0, 0, sensorData);
            // The single packet is kept under key 1 so that later redraws for a new range or array
            // setting can reuse it.
            this.lastActivityPackets.Clear();
            this.lastActivityPackets.Add(1, activtyData);
            this.mapCreator.ChipRegion = chipRegion;

            // One ROI frame covering the whole chip, so the map creator renders every sensor.
            var rois = new Dictionary<int, Branelor.DataStream.InfoFrame>();
            var frame = new Branelor.DataStream.InfoFrame();
            frame.ID = 1;
            frame.Frame = chipRegion;
            rois.Add(frame.ID, frame);
            this.mapCreator.SensorRois = rois;

            // Auto range fits the colour scale to the new counts. It is switched off afterwards so
            // that a range later chosen in the view is kept.
            this.mapCreator.Settings.AutoMinMax = true;
            this.mapCreator.Work(lastActivityPackets);
            this.mapCreator.Settings.AutoMinMax = false;
        }

        private void UpdateRasterPlotData(Dictionary<int, List<Branelor.DataStream.DataSpike>> spikes)
        {
            // The keys are copied first, then each ROI's trace is filled from OutSpikeData for the
            // sensor under it.
            var roisDictKeys = new List<int>(View.SensorArray.RoisDict.Keys);
            foreach (int key in roisDictKeys)
            {
                GuiTools.Roi roi = View.SensorArray.RoisDict[key];
                int sensorID = inSensorData.CMosMeaMeta.GetSensorInfo(roi.Left, roi.Top).ID;

                UpdateRasterPlotData(key, sensorID, OutSpikeData.Get(sensorID));
            }
        }

        /// <summary>
        /// A raster trace needs only the times, so each spike adds a point at its timestamp with an
        /// empty value array. No spikes leaves the trace cleared.
        /// </summary>
        private void UpdateRasterPlotData(int roiID, int sensorID, List<Branelor.DataStream.DataSpike> spikes)
        {
            View.RasterPlot.Traces.ClearData(roiID);

            var dummyArray = new int[0];

            if (spikes.Count > 0)
            {
                for (int i = 0; i < spikes.Count; i++)
                {
                    View.RasterPlot.AddData(roiID, spikes[i].TimeStamp, dummyArray);
                }
            }
        }

        private void UpdateWaveformPlotData(Dictionary<int, List<Branelor.DataStream.DataSpike>> spikes)
        {
            foreach (KeyValuePair<int, GuiTools.Roi> roi in View.SensorArray.RoisDict)
            {
                int sensorID = inSensorData.CMosMeaMeta.GetSensorInfo(roi.Value.Left, roi.Value.Top).ID;
                UpdateWaveformPlotData(roi.Key, sensorID, spikes);
            }
        }

        private void UpdateWaveformPlotData(int roiID, int sensorID, Dictionary<int, List<Branelor.DataStream.DataSpike>> spikes)
        {
            // The ROI's old curves are cleared even when its sensor has no spikes.
            View.WaveformPlot.ClearPlotData(roiID);

            if (spikes.ContainsKey(sensorID))
            {
                // Each waveform starts PreDetectionInterval before its spike, with samples one
                // input tick apart.
                long timeOffset = -this.spikeDetector.Settings.PreDetectionInterval;

                var waveforms = new Dictionary<long, double[]>();

                foreach (Branelor.DataStream.DataSpike spike in spikes[sensorID])
                {
                    // Waveforms are keyed by timestamp, so two spikes of one sensor with the same
                    // timestamp would make Add throw.
                    waveforms.Add(spike.TimeStamp, spike.Waveform);
                }

                View.WaveformPlot.SetPlotData(roiID, timeOffset, inSensorData.Tick, waveforms);
            }
        }

        //---------------//
        // Synchronizing //
        //---------------//

        private delegate void DelegateSetSelectedEvents(ReadOnlyDictionary<int, TChart.FastLine.EventMarkerInfo> eventSelection);
        
        /// <summary>
        /// Replaces the raster plot's markers with one marker entity per selected event, placed at
        /// the top of the plot.
        /// </summary>
        public void SetSelectedEvents(ReadOnlyDictionary<int, TChart.FastLine.EventMarkerInfo> eventSelection)
        {
            // Called from outside the view, so it re-enters itself on the UI thread and returns.
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateSetSelectedEvents(SetSelectedEvents), new object[] { eventSelection });
                return;
            }

            View.RasterPlot.Markers.RemoveMarkerEntities();
            foreach (TChart.FastLine.EventMarkerInfo info in eventSelection.Values)
            {
                View.RasterPlot.Markers.AddNewMarkerEntity(info.DisplayMarkerID, new List<int>());
                View.RasterPlot.Markers.SetMarkerEntityColor(info.DisplayMarkerID, info.DisplayMarkerColor);
                View.RasterPlot.Markers.SetMarkerEntityPointer(info.DisplayMarkerID, info.DisplayPointerStyle, info.DisplayPointerSize);
                View.RasterPlot.Markers.SetMarkerEntityPosition(info.DisplayMarkerID, TChart.FastLine.MarkerTool.enMarkerPos.Up);

                // Only the stream whose Guid equals the event's StreamID contributes markers, one
                // for each timestamp of that event entity in InEventData.
                foreach (Guid key in inEventData.Streams.Keys)
                {
                    if (info.StreamID == key)
                    {
                        foreach (Branelor.DataStream.DataEvent<uint> item in inEventData.Streams[key].Entities[info.EventID].Data)
                        {
                            View.RasterPlot.Markers.AddMarker(info.DisplayMarkerID, item.TimeStamp);
                        }
                    }
                }
            }
        }
    }
}
