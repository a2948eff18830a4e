/*
 * Explores buffered CMOS sensor data in three linked views: a color map of thresholded activity at
 * one time point, a trace grid for the sensors inside a region, and a zoomed trace of one clicked
 * sensor. Appended buffer data in Direct mode runs UpdateView, which computes per-stream standard
 * deviations and sets up the axes. ShowFrame then thresholds the frame at the cursor time and
 * passes it to the map creator, whose data event paints the map and feeds a running video
 * recording. Handlers share the cursor time stamps, the last packets and the deviation table.
 * Movies step the cursor on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.MeaTrace;
using Branelor.TChart.FastLine;
using BranelorFilterLib;
using BranelorFilterLib.TimeAggregation;


namespace Branelor.CMOS.RawDataExplorer
{
    /// <summary>
    /// Plugs into CMosToolBase by overriding On, HandleOpenFile, OnModeChanged, OnSetState and
    /// Process. The base class then drives it through processing modes and states.
    /// </summary>
    public class RawDataExplorerTool : CMosToolBase
    {
        /// <summary>
        /// Passed with TypeID into the base Identifier built in the constructor.
        /// </summary>
        public static string Type = "RawDataExplorerTool";

        /// <summary>
        /// Also used as the type ID of every dataset identifier that ExportResults writes.
        /// </summary>
        public static Guid TypeID = new Guid("70D6C3C4-2B80-4E19-A8D9-AB6DFFF19528");

        /// <summary>
        /// These delegate types let handlers and public setters call themselves again through
        /// View.Invoke when they are reached from a thread other than the view's. Each one matches
        /// the signature of the method it wraps.
        /// </summary>
        private delegate void DelegateHandleOpenFile ();

        private delegate void DelegateOnInSensorDataEvtState (DataBufferBase.StateEventArgs obj);

        private delegate void DelegateOnMapCreatorEvtData (MapCreator.DataEventArgs obj);

        private delegate void DelegateOnMapCreatorSettingsEvtMinMax (SettingsMapCreator.SettingsEventArgs obj);

        private delegate void DelegateOnSettingsRawDataExplorertoolEvtReset ();

        private delegate void DelegateSetRoi (Roi roi);

        private delegate void DelegateSetSelectedEvents (ReadOnlyDictionary<int, EventMarkerInfo> eventSelection);

        /// <summary>
        /// PlayMovie is set on StartMovie and None on StopMovie. While it is PlayMovie, moving the
        /// main zoom cursor only records the time stamp, because the movie loop renders the frames
        /// itself.
        /// </summary>
        private enum enTask
        {
            None = 0,
            PlayMovie
        }

        /// <summary>
        /// Most members use this buffer without a null check, so the InSensorData setter must run
        /// before views are updated, regions set or frames shown. Only ExportResults and
        /// ExtractRawDataPackets test it for null.
        /// </summary>
        private DataBufferSensor<double> inSensorData;

        /// <summary>
        /// Read only by SetSelectedEvents, which looks up event time stamps per stream, so it must
        /// be assigned before that method is called.
        /// </summary>
        private DataBufferEvent<uint> inEventData;

        /// <summary>
        /// The thresholded packets last sent to the map creator. Handlers for color range and color
        /// map changes re-render from them without extracting the frame again. The map starts
        /// empty.
        /// </summary>
        private Dictionary<int, RawDataPacket<int>> lastActivityPackets = new Dictionary<int, RawDataPacket<int>>();

        /// <summary>
        /// The value -1 means no sensor is chosen. Clicks carrying -1 are ignored, and
        /// SetSelectedEvents attaches its markers to whatever channel is held here.
        /// </summary>
        private int selectedZoomChannelID = -1;

        /// <summary>
        /// The one trace in the zoom view. Cursor IDs live in a separate collection, so value 1 is
        /// reused below without clashing.
        /// </summary>
        private const int viewZoomTraceChannelID = 1;

        /// <summary>
        /// The green cursor that marks the frame shown on the sensor map.
        /// </summary>
        private const int viewZoomTraceCursorID = 1;

        /// <summary>
        /// The two blue cursors bound the movie range in WithinRange mode. They are hidden in
        /// FromCursor mode.
        /// </summary>
        private const int viewZoomTraceMovieCursor1ID = 2;

        private const int viewZoomTraceMovieCursor2ID = 3;

        /// <summary>
        /// A value of -1 means not yet set. SetModeToView replaces any value outside
        /// BufferedFrom..BufferedTo with a position inside the buffer, and the movie loop and
        /// single steps move it.
        /// </summary>
        private long viewZoomTraceCursorTimeStamp = -1;

        private long viewZoomTraceMovieCursor1TimeStamp = -1;

        private long viewZoomTraceMovieCursor2TimeStamp = -1;

        /// <summary>
        /// Each StartMovie replaces this with a fresh source, so StopMovie cancels only the movie
        /// currently playing.
        /// </summary>
        private CancellationTokenSource movieCancellationSource = new CancellationTokenSource();

        private MapCreator mapCreator;

        private VideoCreator videoCreator;

        private enTask task;

        /// <summary>
        /// Standard deviation per stream ID, indexed [x, y] over the stream's region. UpdateView
        /// rebuilds it while the tool is on. ExtractRawDataPackets indexes it for every stream, so
        /// it must be filled before a frame is extracted.
        /// </summary>
        private Dictionary<int, double[,]> sensorStdDev = new Dictionary<int, double[,]>();

        public ExplorerView View { get; private set; }

        public SettingsRawDataExplorerTool Settings { get; private set; }

        /// <summary>
        /// Subscribing here is what drives refreshes: the buffer's Cleared and Appended states
        /// reach OnInSensorDataEvtState.
        /// </summary>
        public DataBufferSensor<double> InSensorData
        {
            set
            {
                inSensorData = value;
                inSensorData.EvtState += OnInSensorDataEvtState;
            }
        }

        public DataBufferEvent<uint> InEventData
        {
            set
            {
                inEventData = value;
            }
        }

        /// <summary>
        /// Backed by Settings.On and mirrored to View.Enabled. Turning the tool on also puts the
        /// base state to Idle; turning it off leaves the state unchanged.
        /// </summary>
        public override Boolean On
        {
            get
            {
                return Settings.On;
            }
            set
            {
                Settings.On = value;
                View.Enabled = value;

                if (On)
                {
                    SetState(enState.Idle);
                }
            }
        }

        /// <summary>
        /// Builds the settings, the map creator, the video creator and the view, then wires every
        /// view event. The constructor ends with On = false, so the view starts disabled.
        /// </summary>
        public RawDataExplorerTool (string name) : base(new Identifier(Type,
                                                       TypeID,
                                                       name,
                                                       Guid.NewGuid()))
        {
            Settings = new SettingsRawDataExplorerTool();
            Settings.EvtReset += OnSettingsRawDataExplorertoolEvtReset;

            mapCreator = new MapCreator("MapCreator");
            // The map range defaults to ±500000. The legend divides map limits by 1000, so this
            // shows as -500 µV to 500 µV with a blue-white-red scale.
            mapCreator.Settings.ActivityType = enActivityType.Absolute;
            mapCreator.Settings.Min = -500000;
            mapCreator.Settings.Max = 500000;
            mapCreator.Settings.ColorMap = enColorMap.BlueWhiteRed;
            mapCreator.Settings.EvtMinMax += OnMapCreatorSettingsEvtMinMax;
            mapCreator.EvtData += OnMapCreatorEvtData;

            videoCreator = new VideoCreator();

            View = new ExplorerView();
            View.EvtControl += OnViewEvtControl;
            View.EvtFramesPerSingleStep += OnViewEvtFramesPerSingleStep;
            View.EvtMovieSlowDown += OnViewEvtMovieSlowDown;

            View.SensorArray.SetToolStripThreshold(Settings.ActivityThresholdFactor);
            View.SensorArray.SetToolStripRange(mapCreator.Settings.Max);
            View.SensorArray.EvtRoiCursorAdd += OnViewSensorArrayEvtRoiCursor;
            View.SensorArray.EvtRoiCursorPos += OnViewSensorArrayEvtRoiCursorPos;
            View.SensorArray.EvtRoiCursorSize += OnViewSensorArrayEvtRoiCursor;
            View.SensorArray.EvtRoiCursorRemove += OnViewSensorArrayEvtRoiCursorRemove;
            View.SensorArray.EvtRange += OnViewSensorArrayEvtColorMapMinMax;
            View.SensorArray.EvtThreshold += OnViewSensorArrayEvtActivityThreshold;
            View.SensorArray.EvtControl += OnViewSensorArrayEvtControl;

            View.RoiTraces.EvtChannelClicked += OnViewRoiTracesEvtChannelClicked;

            View.ZoomTrace.Traces.AddTrace(viewZoomTraceChannelID);
            View.ZoomTrace.SetXAxisMinimum(0);
            // The span is one X-axis unit expressed in ticks. For example, with an XAxisUnitFactor
            // of 0.001 the span is 1000, the main cursor sits at 500 and the range cursors sit at
            // 400 and 600.
            View.ZoomTrace.Settings.XAxesSpan = (long)(1.0/View.ZoomTrace.Settings.XAxisUnitFactor);
            View.ZoomTrace.Cursors.AddCursor(viewZoomTraceCursorID, CursorTool.enCursorStyle.Vertical, DashStyle.Dash);
            View.ZoomTrace.Cursors.SetCursorColor(viewZoomTraceCursorID, Color.Green);
            View.ZoomTrace.Cursors.SetCursorX(viewZoomTraceCursorID, (long)(0.5/View.ZoomTrace.Settings.XAxisUnitFactor));
            View.ZoomTrace.Cursors.AddCursor(viewZoomTraceMovieCursor1ID, CursorTool.enCursorStyle.Vertical, DashStyle.Dash);
            View.ZoomTrace.Cursors.SetCursorColor(viewZoomTraceMovieCursor1ID, Color.Blue);
            View.ZoomTrace.Cursors.SetCursorX(viewZoomTraceMovieCursor1ID, (long)(0.4/View.ZoomTrace.Settings.XAxisUnitFactor));
            View.ZoomTrace.Cursors.AddCursor(viewZoomTraceMovieCursor2ID, CursorTool.enCursorStyle.Vertical, DashStyle.Dash);
            View.ZoomTrace.Cursors.SetCursorColor(viewZoomTraceMovieCursor2ID, Color.Blue);
            View.ZoomTrace.Cursors.SetCursorX(viewZoomTraceMovieCursor2ID, (long)(0.6/View.ZoomTrace.Settings.XAxisUnitFactor));
            View.ZoomTrace.Cursors.EvtCursorChanged += OnViewZoomTraceEvtCursorChanged;
            // Goes through the On setter, so the view is disabled but no Idle state is requested.
            On = false;
        }

        /// <summary>
        /// Resets the views for a new file. It clears traces and the map, drops event markers,
        /// places a default region through SetRoi and fixes the zoom Y axis at ±500. SetRoi reads
        /// the chip frame from inSensorData, so the buffer must already be assigned.
        /// </summary>
        public override void HandleOpenFile ()
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateHandleOpenFile(HandleOpenFile));
                return;
            }

            ClearElectrodeData();
            View.ZoomTrace.Markers.RemoveMarkerEntities();
            // SetRoi shifts this default region so that it lies within the chip's sensor frame.
            SetRoi(new Roi(1, 1, 5, 5));
            View.ZoomTrace.SetYAxisMinMax(-500, 500);
        }

        /// <summary>
        /// UpdateView and the buffer-state handler act only in Direct mode, so any other mode wipes
        /// the displayed data instead of leaving it stale.
        /// </summary>
        protected override void OnModeChanged (enProcessingMode mode)
        {
            View.SetMode(mode);

            if (mode != enProcessingMode.Direct)
            {
                ClearElectrodeData();
            }
        }

        protected override void OnRawDataAvailable (Boolean available)
        {
        }

        /// <summary>
        /// The base ProcessData state, which PlayMovie sets while it runs, is shown on the view as
        /// PlayMovie. States other than the three listed leave the view unchanged.
        /// </summary>
        protected override void OnSetState ()
        {
            if (State == enState.Idle)
            {
                View.SetState(ExplorerView.enState.Idle);
            }
            else if (State == enState.ProcessData)
            {
                View.SetState(ExplorerView.enState.PlayMovie);
            }
            else if (State == enState.Disabled)
            {
                View.SetState(ExplorerView.enState.Disabled);
            }
        }

        /// <summary>
        /// Refreshes from the buffer only while the tool is on; otherwise processing does nothing.
        /// </summary>
        protected override void Process (CancellationToken cancellationToken, IProgress<int> progressHandler)
        {
            if (On)
            {
                UpdateView();
            }
        }

        /// <summary>
        /// Buffer events can arrive from another thread, so the handler first re-enters on the
        /// view's thread. In Direct mode a cleared buffer wipes the views, and appended data
        /// rebuilds them and resets the zoom history so the new data range becomes the base zoom.
        /// </summary>
        private void OnInSensorDataEvtState (DataBufferBase.StateEventArgs obj)
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateOnInSensorDataEvtState(OnInSensorDataEvtState),
                            obj);
                return;
            }

            if (ProcessingMode == enProcessingMode.Direct)
            {
                if (obj.State == DataBufferBase.enState.Cleared)
                {
                    ClearElectrodeData();
                }
                else if (obj.State == DataBufferBase.enState.Appended)
                {
                    UpdateView();
                    View.ZoomTrace.Zoom.ResetZoomHistory(true);
                }
            }
        }

        private void ClearElectrodeData ()
        {
            View.RoiTraces.ClearData();
            View.ZoomTrace.Traces.ClearData();
            View.SensorArray.ClearMap();
        }

        /// <summary>
        /// Does nothing unless the mode is Direct and the buffer holds data. While the tool is on,
        /// it first refills sensorStdDev and the map creator's regions, because the later ShowFrame
        /// call depends on both. Axis ranges are set regardless of On. The ROI grid, the zoom
        /// channel, cursor placement and the current frame are then redrawn, in that order.
        /// </summary>
        private void UpdateView ()
        {
            if (ProcessingMode == enProcessingMode.Direct && inSensorData.HasData())
            {
                long maxZoomTraceXAxisMax;

                if (On)
                {
                    sensorStdDev.Clear();

                    mapCreator.ChipRegion = inSensorData.CMosMeaMeta.SensorFrame;

                    var sensorRois = new Dictionary<int, InfoFrame>();

                    // TimeStd.Apply turns each stream's block into a per-sensor standard deviation
                    // over time, giving the [x, y] table that the activity threshold scales.
                    TimeStd sensorActivityFilter = new TimeStd();

                    foreach (int sensorStreamID in inSensorData.Entities.Keys)
                    {
                        sensorStdDev.Add(sensorStreamID,
                                         sensorActivityFilter.Apply(inSensorData.Entities[sensorStreamID]));

                        // Each stream's region is passed to the map creator under its stream ID,
                        // so the map can place each stream's packet on the chip.
                        var infoFrame = new InfoFrame();

                        infoFrame.ID = sensorStreamID;
                        infoFrame.Frame = inSensorData.Entities[sensorStreamID].Meta.Region;

                        sensorRois.Add(infoFrame.ID,
                                       infoFrame);
                    }

                    mapCreator.SensorRois = sensorRois;
                }

                // The buffered duration in ticks of time. For example, a buffer from 2000000 to
                // 5000000 gives a span of 3000000 for both trace views.
                maxZoomTraceXAxisMax = inSensorData.BufferedTo - inSensorData.BufferedFrom;

                View.RoiTraces.SetTick(inSensorData.Tick);
                View.RoiTraces.Settings.XAxisRange.Max = maxZoomTraceXAxisMax;
                View.RoiTraces.Settings.YAxisRange = new MeaTraceSettings.AxisRange(-500000,
                                                                                    500000);
                // X-axis updates are enabled while the tick and span change, then switched off
                // again once the traces are reloaded.
                View.ZoomTrace.Settings.UpdateXAxes = true;
                View.ZoomTrace.Settings.Tick = inSensorData.Tick;
                View.ZoomTrace.Settings.XAxesSpan = maxZoomTraceXAxisMax;

                if (On)
                {
                    if (View.SensorArray.Rois.Count > 0)
                    {
                        // Only the first region on the sensor array feeds the trace grid.
                        UpdateRoiTraces(View.SensorArray.Rois[0]);
                    }

                    View.ZoomTrace.Settings.UpdateXAxes = false;
                    // Replays a left click with the remembered channel so the zoom trace reloads
                    // from the new buffer. With -1 the click is ignored and the old trace stays.
                    OnViewRoiTracesEvtChannelClicked(new object(),
                                                     new MeaTraces.ChannelClickedEventArgs(selectedZoomChannelID,
                                                                                           Branelor.MeaTrace.MeaTraces.enState.Left));
                }

                View.ZoomTrace.SetXAxisMinimum(inSensorData.BufferedFrom);

                if (On)
                {
                    // May move cursors into the new buffered range before the frame at the main
                    // cursor is rendered.
                    SetModeToView(Settings.MovieMode);
                    ShowFrame(viewZoomTraceCursorTimeStamp);

                    View.RoiTraces.YAdjustAxes();
                    View.ZoomTrace.Zoom.YAdjustSignal();
                }
            }
        }

        /// <summary>
        /// Writes the buffered raw data to a new HDF5 file: the tool's source group spans the
        /// buffered time (µs) and holds one Double dataset [frames, columns, rows] in nV per sensor
        /// stream. Nothing is written without data.
        /// </summary>
        public void ExportResults (string fileName)
        {
            if (inSensorData == null || !inSensorData.HasData())
            {
                return;
            }

            using (var writer = new Writer())
            {
                writer.Create(fileName);
                Hdf5Group group = writer.AddSourceGroup(ID, new DataSourceMeta(1, inSensorData.BufferedFrom, inSensorData.BufferedTo));

                foreach (int streamID in inSensorData.Entities.Keys)
                {
                    DataBlock<double> entity = inSensorData.Entities[streamID];
                    // Data.Length counts every element. For example, dims 100 × 4 × 8 give 3200
                    // doubles, and BlockCopy then copies 25600 bytes in the array's memory order.
                    var bytes = new byte[entity.Data.Length * sizeof(double)];
                    System.Buffer.BlockCopy(entity.Data, 0, bytes, 0, bytes.Length);
                    // The element dims are widened to ulong for the dataset shape, and each
                    // dataset gets the name SensorData plus the stream ID.
                    writer.WriteCustomDataset(group,
                                              new Identifier("SensorData", TypeID, "SensorData" + streamID, Guid.NewGuid()),
                                              1,
                                              enRawDataType.Double,
                                              Array.ConvertAll(entity.Dims, d => (ulong)d),
                                              bytes);
                }
            }
        }

        /// <summary>
        /// Moves the region, without resizing it, so that it starts no earlier than the chip's left
        /// and top edges and its far edges do not pass Right and Bottom. It then replaces all
        /// regions on the array with this one. For example, with Right at 64, Left at 62 and Width
        /// 5, Left becomes 59.
        /// </summary>
        public void SetRoi (Roi roi)
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateSetRoi(SetRoi),
                            roi);
                return;
            }

            Frame chipSize = inSensorData.CMosMeaMeta.SensorFrame;

            if (roi.Left < chipSize.Left)
            {
                roi.Left = chipSize.Left;
            }

            if(roi.Left + roi.Width > chipSize.Right)
            {
                roi.Left = chipSize.Right - roi.Width;
            }

            if(roi.Top < chipSize.Top)
            {
                roi.Top = chipSize.Top;
            }

            if(roi.Top + roi.Height > chipSize.Bottom)
            {
                roi.Top = chipSize.Bottom - roi.Height;
            }

            View.SensorArray.SettingsRois.RemoveRois(true);
            View.SensorArray.SettingsRois.AddRoi(roi,
                                                 true);
        }

        /// <summary>
        /// Pushes the reset settings back onto the toolbar and threshold control so that the view
        /// matches them.
        /// </summary>
        private void OnSettingsRawDataExplorertoolEvtReset ()
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateOnSettingsRawDataExplorertoolEvtReset(OnSettingsRawDataExplorertoolEvtReset));
                return;
            }

            View.SetToolbarFramesPerSingleStep(Settings.FramesPerSingleStep);
            View.SetToolbarMovieSlowDown(Settings.WaitBetweenMovieFrames);
            View.SetToolbarButtonMovieRange(Settings.MovieMode == SettingsRawDataExplorerTool.enMovieMode.WithinRange);
            View.SetToolbarButtonRangeLoop(Settings.LoopMovie);

            View.SensorArray.SetToolStripThreshold(Settings.ActivityThresholdFactor);
        }

        /// <summary>
        /// Keeps the range control on the sensor array in step with the map creator's maximum.
        /// </summary>
        private void OnMapCreatorSettingsEvtMinMax(SettingsMapCreator.SettingsEventArgs obj)
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateOnMapCreatorSettingsEvtMinMax(OnMapCreatorSettingsEvtMinMax),
                            obj);
                return;
            }

            View.SensorArray.SetToolStripRange(obj.Settings.Max);
        }

        /// <summary>
        /// Handles toolbar commands. StartMovie resolves a time range from the movie mode and
        /// starts playback without waiting. StopMovie cancels it. Single steps move the main
        /// cursor, and the other commands toggle modes, export data, or control video recording.
        /// </summary>
        private void OnViewEvtControl (ExplorerView.ControlEventArgs obj)
        {
            if (obj.Command == ExplorerView.enCommand.StartMovie)
            {
                task = enTask.PlayMovie;
                movieCancellationSource = new CancellationTokenSource();

                // A recording that has been prepared but not started begins here, so its frames
                // match the movie that follows.
                if(videoCreator.State == VideoCreator.enState.Prepared)
                {
                    videoCreator.Start();
                }

                // In any movie mode other than the two handled below, the range stays 0 to 0.
                long from = 0;
                long to = 0;

                if(Settings.MovieMode == SettingsRawDataExplorerTool.enMovieMode.FromCursor)
                {
                    from = viewZoomTraceCursorTimeStamp;
                    to = inSensorData.BufferedTo;
                }
                else if(Settings.MovieMode == SettingsRawDataExplorerTool.enMovieMode.WithinRange)
                {
                    from = viewZoomTraceMovieCursor1TimeStamp;
                    to = viewZoomTraceMovieCursor2TimeStamp;

                    // The range cursors may be dragged in either order. For example, cursor 1 at
                    // 600 and cursor 2 at 400 still play from 400 to 600.
                    if(viewZoomTraceMovieCursor1TimeStamp > viewZoomTraceMovieCursor2TimeStamp)
                    {
                        from = viewZoomTraceMovieCursor2TimeStamp;
                        to = viewZoomTraceMovieCursor1TimeStamp;
                    }
                }

                PlayMovieAsync(from,
                               to,
                               Settings.LoopMovie,
                               movieCancellationSource.Token);
            }
            else if (obj.Command == ExplorerView.enCommand.StopMovie)
            {
                task = enTask.None;
                // PlayMovie checks the token once per frame, so the playback stops before its next
                // frame.
                movieCancellationSource.Cancel();
            }
            else if (obj.Command == ExplorerView.enCommand.BackwardStep)
            {
                // Steps back by a whole number of frames. For example, with a tick of 50, 10
                // frames per step and the cursor at 10000, the cursor moves to 9500. A step that
                // would land at or before BufferedFrom is dropped instead of clamped.
                long newCursorTimeStamp = viewZoomTraceCursorTimeStamp - (Settings.FramesPerSingleStep * inSensorData.Tick);

                if (newCursorTimeStamp > inSensorData.BufferedFrom)
                {
                    viewZoomTraceCursorTimeStamp = newCursorTimeStamp;
                    ShowFrame(viewZoomTraceCursorTimeStamp);
                }
            }
            else if (obj.Command == ExplorerView.enCommand.ForwardStep)
            {
                // Mirrors the backward step. The new time must stay strictly below BufferedTo, or
                // the cursor does not move.
                long newCursorTimeStamp = viewZoomTraceCursorTimeStamp + (Settings.FramesPerSingleStep * inSensorData.Tick);

                if (newCursorTimeStamp < inSensorData.BufferedTo)
                {
                    viewZoomTraceCursorTimeStamp = newCursorTimeStamp;
                    ShowFrame(viewZoomTraceCursorTimeStamp);
                }
            }
            else if (obj.Command == ExplorerView.enCommand.RangeOnOff)
            {
                if (Settings.MovieMode == SettingsRawDataExplorerTool.enMovieMode.FromCursor)
                {
                    Settings.MovieMode = SettingsRawDataExplorerTool.enMovieMode.WithinRange;
                    // Applies the new mode at once, showing or hiding the range cursors and moving
                    // them into the buffer if needed.
                    SetModeToView(Settings.MovieMode);
                }
                else if(Settings.MovieMode == SettingsRawDataExplorerTool.enMovieMode.WithinRange)
                {
                    Settings.MovieMode = SettingsRawDataExplorerTool.enMovieMode.FromCursor;
                    SetModeToView(Settings.MovieMode);
                }
            }
            else if (obj.Command == ExplorerView.enCommand.LoopMovie)
            {
                Settings.LoopMovie = !Settings.LoopMovie;
                View.SetToolbarButtonRangeLoop(Settings.LoopMovie);
            }
            else if (obj.Command == ExplorerView.enCommand.Export)
            {
                SaveFileDialog sfd = new SaveFileDialog();

                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                sfd.Filter = "Export Files (*.h5)|*.h5";

                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    ExportResults(sfd.FileName);
                }
            }
            else if(obj.Command == ExplorerView.enCommand.VideoRecording)
            {
                // An idle recorder is prepared for the chosen file, and a prepared one is stopped.
                // A recording that is running is left alone here, because PlayMovie stops it when
                // playback ends.
                if(videoCreator.State == VideoCreator.enState.Idle)
                {
                    SaveFileDialog sfd = new SaveFileDialog();

                    sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    sfd.Filter = "Video files (*.mp4)|*.mp4";
                    var result = sfd.ShowDialog();

                    if(result == DialogResult.OK)
                    {
                        var tick = inSensorData.Tick;
                        // Converts the tick to frames per second, treating the tick as
                        // microseconds, and divides by the playback speed factor. For example, a
                        // tick of 50 and a factor of 4 give 1000000 / 4 / 50 = 5000.
                        videoCreator.Settings.InputFrameRate = (int)(1000000 / videoCreator.Settings.PlaybackSpeedFactor / tick);
                        videoCreator.Prepare(sfd.FileName);
                        View.SetToolbarRecordMovie(true);
                    }
                    else
                    {
                        View.SetToolbarRecordMovie(false);
                    }
                }
                else if (videoCreator.State == VideoCreator.enState.Prepared)
                {
                    videoCreator.Stop();
                    View.SetToolbarRecordMovie(false);
                }
            }
            else if(obj.Command == ExplorerView.enCommand.Settings)
            {
                // The settings dialog is told whether a recording is running.
                bool isRunning = videoCreator.State == VideoCreator.enState.Running;
                var dlg = new DlgSettingsVideoCreator(videoCreator.Settings, isRunning);
                dlg.Location = new Point(Control.MousePosition.X, Control.MousePosition.Y);
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// PlayMovie reads this setting before every frame, so changes take effect during playback.
        /// </summary>
        private void OnViewEvtMovieSlowDown (ExplorerView.MovieSlowDownEventArgs obj)
        {
            Settings.WaitBetweenMovieFrames = obj.WaitDuration;
        }

        /// <summary>
        /// Used by the backward and forward steps as a frame count that is multiplied by the tick.
        /// </summary>
        private void OnViewEvtFramesPerSingleStep (ExplorerView.FramesPerSingleStepEventArgs obj)
        {
            Settings.FramesPerSingleStep = obj.Frames;
        }

        private void OnViewSensorArrayEvtControl (SensorArrayView.ControlEventArgs obj)
        {
            if (obj.Command == SensorArrayView.enCommand.ColorMap)
            {
                DlgSettingsSensorArray dlg = new DlgSettingsSensorArray(mapCreator.Settings);
                dlg.Location = new Point(Control.MousePosition.X, Control.MousePosition.Y - dlg.Height);
                dlg.ShowDialog();
                // Re-renders the current frame with any new map settings from the dialog.
                mapCreator.Work(lastActivityPackets);
            }
        }

        /// <summary>
        /// The threshold is applied during frame extraction, not in the map creator, so an idle
        /// tool extracts the cursor frame again. During a movie, the next frame picks up the new
        /// factor.
        /// </summary>
        private void OnViewSensorArrayEvtActivityThreshold (SensorArrayView.ThresholdEventArgs obj)
        {
            Settings.ActivityThresholdFactor = obj.Factor;

            if (State == enState.Idle)
            {
                Dictionary<int, RawDataPacket<int>> packets = ExtractRawDataPackets(viewZoomTraceCursorTimeStamp);

                if (packets != null)
                {
                    lastActivityPackets = packets;
                    mapCreator.Work(lastActivityPackets);
                }
            }
        }

        private void OnViewSensorArrayEvtColorMapMinMax (SensorArrayView.RangeEventArgs obj)
        {
            // The control's range is in µV and the map works in units a thousand times smaller.
            // For example, a range of 200 becomes -200000 to 200000.
            mapCreator.Settings.Min = (long)(-obj.Range * 1000);
            mapCreator.Settings.Max = (long)(obj.Range * 1000);

            if (State == enState.Idle)
            {
                mapCreator.Work(lastActivityPackets);
            }
        }

        /// <summary>
        /// Moving, adding or resizing the region cursor rebuilds the trace grid for the new region.
        /// </summary>
        private void OnViewSensorArrayEvtRoiCursorPos (SensorArrayView.RoiCursorPosEventArgs obj)
        {
            UpdateRoiTraces(obj.NewSensorRegion);
        }

        private void OnViewSensorArrayEvtRoiCursor (MeaField.RoiCursorEventArgs obj)
        {
            UpdateRoiTraces(obj.SensorRegion);
        }

        private void OnViewSensorArrayEvtRoiCursorRemove (MeaField.RoiCursorEventArgs obj)
        {
            // Removing the region clears both the trace grid and the zoom trace.
            UpdateRoiTraces();
        }

        /// <summary>
        /// Only a left click on a real channel changes the zoom trace. The sensor's grid position
        /// is mapped into the first stream whose region contains it. For example, GridX 35 in a
        /// region with Left 32 becomes local column 3. The sensor's samples, widened to long, are
        /// then drawn from BufferedFrom.
        /// </summary>
        private void OnViewRoiTracesEvtChannelClicked (object sender,
                                                       MeaTraces.ChannelClickedEventArgs obj)
        {
            if (obj.State == Branelor.MeaTrace.MeaTraces.enState.Left && obj.ChannelID != -1)
            {
                selectedZoomChannelID = obj.ChannelID;
                View.ZoomTrace.Annotations.RemoveAnnotations();
                View.ZoomTrace.Annotations.AddAnnotation(viewZoomTraceChannelID,
                                                         inSensorData.CMosMeaMeta.GetSensorInfo(obj.ChannelID).Name,
                                                         Branelor.TChart.FastLine.AnnotationTool.enAnnotationPosition.UpperLeft);

                if (inSensorData.HasData())
                {
                    int sensorX = inSensorData.CMosMeaMeta.GetSensorInfo(obj.ChannelID).GridX;
                    int sensorY = inSensorData.CMosMeaMeta.GetSensorInfo(obj.ChannelID).GridY;

                    foreach (int streamID in inSensorData.Entities.Keys)
                    {
                        if (inSensorData.Entities[streamID].Meta.Region.Containes(sensorX, sensorY))
                        {
                            long[] data = Array.ConvertAll(inSensorData.Entities[streamID].Get(sensorX - inSensorData.Entities[streamID].Meta.Region.Left, sensorY - inSensorData.Entities[streamID].Meta.Region.Top),
                                                           x => (long)x);
                            View.ZoomTrace.AddDataConverted(viewZoomTraceChannelID,
                                                            inSensorData.BufferedFrom,
                                                            data);
                            break;
                        }
                        else
                        {
                            // Each stream checked before a match clears the zoom trace, so if no
                            // stream holds the sensor the trace ends empty.
                            View.ZoomTrace.Traces.ClearData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The main cursor updates the shown frame unless a movie is playing. The range cursors
        /// only record their time stamps for the next StartMovie.
        /// </summary>
        private void OnViewZoomTraceEvtCursorChanged (CursorTool.CursorEventArgs obj)
        {
            if (obj.ID == viewZoomTraceCursorID)
            {
                viewZoomTraceCursorTimeStamp = obj.XValue;

                if(task == enTask.PlayMovie)
                {
                    return;
                }

                Dictionary<int, RawDataPacket<int>> packets = ExtractRawDataPackets(viewZoomTraceCursorTimeStamp);

                if (packets != null)
                {
                    lastActivityPackets = packets;
                    mapCreator.Work(lastActivityPackets);
                }
            }
            else if (obj.ID == viewZoomTraceMovieCursor1ID)
            {
                viewZoomTraceMovieCursor1TimeStamp = obj.XValue;
            }
            else if (obj.ID == viewZoomTraceMovieCursor2ID)
            {
                viewZoomTraceMovieCursor2TimeStamp = obj.XValue;
            }
        }

        /// <summary>
        /// Builds one packet per stream holding that stream's frame at timeStamp, with each sample
        /// zeroed when its magnitude is below ActivityThresholdFactor times the sensor's standard
        /// deviation. It returns null when there is no buffer or no data.
        /// </summary>
        private Dictionary<int, RawDataPacket<int>> ExtractRawDataPackets (long timeStamp)
        {
            if (inSensorData != null && inSensorData.HasData())
            {
                Dictionary<int, RawDataPacket<int>> packets = new Dictionary<int, RawDataPacket<int>>();

                foreach (int streamID in inSensorData.Entities.Keys)
                {
                    Dictionary<int, DataChunk<Int32>> chunks = new Dictionary<int, DataChunk<Int32>>();
                    DataBlock<double> entity = inSensorData.Entities[streamID];
                    // Converts time to a frame index by truncating division, then clamps it to the
                    // buffer. For example, with From at 1000, a tick of 50 and a time of 1260, the
                    // index is 260 / 50 = 5. Times before From give frame 0, and times past the
                    // end give the last frame.
                    int t = (int)((timeStamp - entity.Meta.From) / entity.Meta.Tick);

                    if (t < 0)
                    {
                        t = 0;
                    }

                    if (t >= entity.Dims[0])
                    {
                        t = (int)entity.Dims[0] - 1;
                    }

                    double[] framePart = entity.Get(t);

                    int i = 0;

                    // The index i advances with y inside x, so the frame is read as i = x × Height
                    // + y, matching the [x, y] indexing of the deviation table.
                    for (int x = 0; x < entity.Meta.Region.Width; ++x)
                    {
                        for (int y = 0; y < entity.Meta.Region.Height; ++y)
                        {
                            // For example, with a factor of 5 and a deviation of 20 the cut-off is
                            // 100: a value of -80 becomes 0, and 150 is kept.
                            if (Math.Abs(framePart[i]) < Math.Abs(((double)Settings.ActivityThresholdFactor * sensorStdDev[streamID][x, y])))
                            {
                                framePart[i] = 0;
                            }

                            ++i;
                        }
                    }

                    // Surviving values are truncated to int and stored as chunk 0. The packet's
                    // start and end are both set to the frame time.
                    var chunk0 = new DataChunk<int>(0,
                                                    timeStamp,
                                                    false,
                                                    Array.ConvertAll(framePart,
                                                                     x => (int)x));
                    chunks[0] = chunk0;
                    packets.Add(streamID,
                                new RawDataPacket<int>(timeStamp,
                                                       timeStamp,
                                                       chunks));
                }

                return packets;
            }

            return null;
        }

        /// <summary>
        /// Paints each map the creator produces on the view's thread. The running flag tells the
        /// sensor array whether a movie is playing. A new color scale updates the legend on both
        /// the view and the recorder, and a running recording receives every map with its time
        /// stamp.
        /// </summary>
        private void OnMapCreatorEvtData (MapCreator.DataEventArgs obj)
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateOnMapCreatorEvtData(OnMapCreatorEvtData),
                            obj);
                return;
            }

            bool isRunning = false;

            if(State == CMosToolBase.enState.ProcessData)
            {
                isRunning = true;
            }

            View.SensorArray.SetMap(obj.Map, isRunning);

            if (obj.UpdateColors)
            {
                String legendMin = "";
                String legendMax = "";

                // Legend limits are shown in µV. For example, a map limit of -500000 is shown as
                // -500 µV.
                legendMin = (obj.MapMin / 1000.0).ToString() + " µV";
                legendMax = (obj.MapMax / 1000.0).ToString() + " µV";

                View.SensorArray.SetLegend(legendMin,
                                           legendMax,
                                           obj.Colors);
                videoCreator.SetLegend(legendMin,
                                       legendMax,
                                       obj.Colors);
            }
            
            if(videoCreator.State == VideoCreator.enState.Running)
            {
                videoCreator.Add(obj.Map, obj.TimeStamp);
            }
        }

        /// <summary>
        /// Starts PlayMovie on the thread pool and returns to the caller at once. If the token is
        /// already cancelled, Task.Run skips starting the movie.
        /// </summary>
        public async void PlayMovieAsync (long from, long to, bool loop, CancellationToken cancellationToken)
        {
            await Task.Run(() => PlayMovie(from, to, loop, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Sets ProcessData, then shows frames from `from` to `to` inclusive in steps of one tick,
        /// sleeping WaitBetweenMovieFrames milliseconds before each frame. For example, from 1000
        /// to 1200 with a tick of 50 gives five frames. With loop set, the range repeats until
        /// cancelled. Afterwards it stops a running recording and returns the state to Idle.
        /// </summary>
        private void PlayMovie (long from, long to, bool loop, CancellationToken cancellationToken)
        {
            SetState(enState.ProcessData);

            long tmin = from;
            long tmax = to;
            bool canceled = false;

            do
            {
                for (long t = tmin; t <= tmax; t += inSensorData.Tick)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        canceled = true;
                        break;
                    }

                    Thread.Sleep((int)Settings.WaitBetweenMovieFrames);
                    ShowFrame(t);
                }
            }
            while (loop && !canceled && tmin <= tmax);

            if(videoCreator.State == VideoCreator.enState.Running)
            {
                videoCreator.Stop();
                View.SetToolbarRecordMovie(false);
            }

            SetState(enState.Idle);
        }

        /// <summary>
        /// Moves the main cursor and records its time before extracting and rendering, so later
        /// steps and extractions use the frame now shown.
        /// </summary>
        void ShowFrame (long timeStamp)
        {
            View.ZoomTrace.Cursors.SetCursorX(viewZoomTraceCursorID, timeStamp);
            viewZoomTraceCursorTimeStamp = timeStamp;

            if (inSensorData.HasData())
            {
                Dictionary<int, RawDataPacket<int>> packets = ExtractRawDataPackets(timeStamp);

                if (packets != null)
                {
                    lastActivityPackets = packets;
                    mapCreator.Work(lastActivityPackets);
                }
            }
        }

        /// <summary>
        /// Without a region, both trace views are cleared. Otherwise the grid is sized to the
        /// region and gets one channel per sensor, named from the chip metadata. Each channel
        /// receives the samples of every stream whose region contains the sensor, converted to
        /// local coordinates.
        /// </summary>
        private void UpdateRoiTraces (Roi sensorRegion = null)
        {
            if (sensorRegion == null)
            {
                View.RoiTraces.RemoveChannels();
                View.ZoomTrace.Traces.ClearData();
            }
            else
            {
                View.RoiTraces.SetGridLayout(sensorRegion.Width,
                                             sensorRegion.Height,
                                             (int)(sensorRegion.Width - 1),
                                             (int)(sensorRegion.Height - 1));

                if (inSensorData.HasData())
                {
                    try
                    {
                        for (int x = 0; x < sensorRegion.Width; ++x)
                        {
                            for (int y = 0; y < sensorRegion.Height; ++y)
                            {
                                int chipXCoord = sensorRegion.Left + x;
                                int chipYCoord = sensorRegion.Top + y;
                                int chipElectrodeID = inSensorData.CMosMeaMeta.GetSensorInfo(chipXCoord,
                                                                                            chipYCoord).ID;
                                string chipElectrodeName = inSensorData.CMosMeaMeta.GetSensorInfo(chipXCoord,
                                                                                                  chipYCoord).Name;

                                View.RoiTraces.AddChannel(chipElectrodeID,
                                                          chipElectrodeName,
                                                          x,
                                                          y);

                                foreach (int streamID in inSensorData.Entities.Keys)
                                {
                                    if (inSensorData.Entities[streamID].Meta.Region.Containes(chipXCoord,
                                                                                              chipYCoord))
                                    {
                                        View.RoiTraces.AddConvertedContinuousData(chipElectrodeID,
                                                                                  inSensorData.Entities[streamID].Get(chipXCoord - inSensorData.Entities[streamID].Meta.Region.Left,
                                                                                                                      chipYCoord - inSensorData.Entities[streamID].Meta.Region.Top),
                                                                                  0);
                                    }
                                }
                            }
                        }
                    }
                    catch (OverflowException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the range cursors to match the mode. Any cursor lying outside the buffer
        /// is moved to a fixed share of it. For example, with a buffer of 2000000 to 5000000, the
        /// main cursor moves to 3500000 and the range cursors to 3350000 and 3650000.
        /// </summary>
        private void SetModeToView (SettingsRawDataExplorerTool.enMovieMode mode)
        {
            if(mode == SettingsRawDataExplorerTool.enMovieMode.FromCursor)
            {
                View.SetToolbarButtonMovieRange(false);

                View.ZoomTrace.Cursors.SetCursorVisible(viewZoomTraceMovieCursor1ID, false);
                View.ZoomTrace.Cursors.SetCursorVisible(viewZoomTraceMovieCursor2ID, false);

                if (inSensorData.HasData() == true &&
                   (viewZoomTraceCursorTimeStamp < inSensorData.BufferedFrom || viewZoomTraceCursorTimeStamp > inSensorData.BufferedTo))
                {
                    viewZoomTraceCursorTimeStamp = inSensorData.BufferedFrom + (inSensorData.BufferedTo - inSensorData.BufferedFrom) / 2;
                    View.ZoomTrace.Cursors.SetCursorX(viewZoomTraceCursorID, viewZoomTraceCursorTimeStamp);
                }
            }
            else if(mode == SettingsRawDataExplorerTool.enMovieMode.WithinRange)
            {
                View.SetToolbarButtonMovieRange(true);

                View.ZoomTrace.Cursors.SetCursorVisible(viewZoomTraceMovieCursor1ID, true);
                View.ZoomTrace.Cursors.SetCursorVisible(viewZoomTraceMovieCursor2ID, true);

                if (inSensorData.HasData())
                {
                    if (viewZoomTraceCursorTimeStamp < inSensorData.BufferedFrom || 
                        viewZoomTraceCursorTimeStamp > inSensorData.BufferedTo)
                    {
                        viewZoomTraceCursorTimeStamp = inSensorData.BufferedFrom + (long)((inSensorData.BufferedTo - inSensorData.BufferedFrom) * 0.5);
                        View.ZoomTrace.Cursors.SetCursorX(viewZoomTraceCursorID, viewZoomTraceCursorTimeStamp);
                    }

                    if (viewZoomTraceMovieCursor1TimeStamp < inSensorData.BufferedFrom ||
                        viewZoomTraceMovieCursor1TimeStamp > inSensorData.BufferedTo)
                    {
                        viewZoomTraceMovieCursor1TimeStamp = inSensorData.BufferedFrom + (long)((inSensorData.BufferedTo - inSensorData.BufferedFrom) * 0.45);
                        View.ZoomTrace.Cursors.SetCursorX(viewZoomTraceMovieCursor1ID, viewZoomTraceMovieCursor1TimeStamp);
                    }

                    if (viewZoomTraceMovieCursor2TimeStamp < inSensorData.BufferedFrom ||
                        viewZoomTraceMovieCursor2TimeStamp > inSensorData.BufferedTo)
                    {
                        viewZoomTraceMovieCursor2TimeStamp = inSensorData.BufferedFrom + (long)((inSensorData.BufferedTo - inSensorData.BufferedFrom) * 0.55);
                        View.ZoomTrace.Cursors.SetCursorX(viewZoomTraceMovieCursor2ID, viewZoomTraceMovieCursor2TimeStamp);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all zoom-trace markers with one marker entity per selected event. Each entity
        /// is tied to the zoom channel current at call time and drawn at the bottom of the trace. A
        /// marker is placed at every time stamp of that event in the matching stream.
        /// </summary>
        public void SetSelectedEvents (ReadOnlyDictionary<int, EventMarkerInfo> eventSelection)
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateSetSelectedEvents(SetSelectedEvents),
                            eventSelection);
                return;
            }

            View.ZoomTrace.Markers.RemoveMarkerEntities();

            foreach (EventMarkerInfo info in eventSelection.Values)
            {
                View.ZoomTrace.Markers.AddNewMarkerEntity(info.DisplayMarkerID,
                                                         new List<int> { selectedZoomChannelID });
                View.ZoomTrace.Markers.SetMarkerEntityColor(info.DisplayMarkerID,
                                                            info.DisplayMarkerColor);
                View.ZoomTrace.Markers.SetMarkerEntityPointer(info.DisplayMarkerID,
                                                              info.DisplayPointerStyle,
                                                              info.DisplayPointerSize);
                View.ZoomTrace.Markers.SetMarkerEntityPosition(info.DisplayMarkerID,
                                                               MarkerTool.enMarkerPos.Bottom);

                // Only the event stream whose ID equals the selection's StreamID supplies time
                // stamps. A selection with no matching stream gets an empty marker entity.
                foreach (Guid streamID in inEventData.Streams.Keys)
                {
                    if (info.StreamID == streamID)
                    {
                        foreach (DataEvent<UInt32> entity in inEventData.Streams[streamID].Entities[info.EventID].Data)
                        {
                            View.ZoomTrace.Markers.AddMarker(info.DisplayMarkerID,
                                                             entity.TimeStamp);
                        }
                    }
                }
            }
        }
    }
}
