/*
 * Shows spatial ROIs in an embedded RoiProcessingControl, tracks per-ROI progress and log lines,
 * and turns toolbar clicks into commands raised through EvtControl for a subscriber to act on.
 * Most public methods can be called from worker threads: they re-enter on the UI thread with
 * Invoke, or with BeginInvoke for log and progress updates so the caller does not wait. The
 * dictionary roiProgressInfos, keyed by 0-based ROI index, is the shared state: ShowRois fills it,
 * the log and progress methods update its entries, and a one-second timer refreshes elapsed times.
 * Per-ROI log and progress calls only act on indices already in it, so ShowRois has to run first,
 * and again after SetState(ProcessData) or ClearLogs empties it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Drawing = System.Drawing;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.BitmapLayerStack;
using Branelor.CMOS.SpikeSorter.Distributed;
using Branelor.CMOS.SpikeSorter.Properties;

namespace Branelor.CMOS.SpikeSorter.RoiView
{
    public partial class SorterRoiView : UserControl
    {
        #region Enums
        /// <summary>
        /// Drives which toolbar buttons are enabled and whether the start/stop button starts or
        /// stops a run.
        /// </summary>
        public enum enState
        {
            Idle,
            ProcessData,
            Disabled
        }

        /// <summary>
        /// Commands carried by ControlEventArgs; the view only raises them and leaves all handling
        /// to EvtControl subscribers.
        /// </summary>
        public enum enCommand
        {
            StartProcess,
            StopProcess,
            Settings,
            SetOverlay,
            Load,
            SaveRois,
            MergeRois
        }

        #endregion

        #region Fields

        /// <summary>
        /// Read by the start/stop click handler to pick StartProcess or StopProcess, and by
        /// EnableStartStopProcessButton.
        /// </summary>
        private enState state;
        /// <summary>
        /// Index whose lines AddRoiLogEntry appends live to listBoxRoi. It starts at 0 and is not
        /// reset when the global log is shown, so lines for that ROI keep going into the hidden
        /// list, which ShowRoiLog clears before refilling.
        /// </summary>
        private int selectedRoiIndex;
        /// <summary>
        /// One entry per ROI of the last ShowRois, holding its state, timing, unit count and stored
        /// log lines.
        /// </summary>
        private ConcurrentDictionary<int, RoiProgressInfo> roiProgressInfos;
        /// <summary>
        /// Progress controls shown in panelRoiProgress, one per ROI that has started and not yet
        /// finished or been cancelled.
        /// </summary>
        private ConcurrentDictionary<int, RoiProgressControl> activeControls;

        /// <summary>
        /// At most one extra progress control, shown inside the log group while a single ROI's log
        /// is displayed; replaced or disposed by ClearRoiLogProgressControl.
        /// </summary>
        private RoiProgressControl roiLogProgressControl;

        private RoiProcessingControl roiControl;
        private RemoteSortingControl remoteSortingControl;
        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread alongside the other updates of
        /// roiProgressInfos.
        /// </summary>
        private System.Windows.Forms.Timer timer;

        /// <summary>
        /// Copied into ShowClientName of every progress entry created later by
        /// CreateRoiProgressInfos.
        /// </summary>
        private bool isRemoteProcessingActive;
        private enProcessingMode mode;
        private bool isRawDataAvailable;

        #endregion
        #region ctor
        /// <summary>
        /// Puts the ROI display in the left split panel and the remote-client control in its group
        /// box, keeping the side column hidden until ShowRois has ROIs to show.
        /// </summary>
        public SorterRoiView(SorterClientManager clientManager)
        {
            InitializeComponent();
            this.roiProgressInfos = new ConcurrentDictionary<int, RoiProgressInfo>();
            this.activeControls = new ConcurrentDictionary<int, RoiProgressControl>();

            roiControl = new RoiProcessingControl();
            roiControl.Dock = DockStyle.Fill;
            roiControl.EvtRoiSelected += OnRoiControlRoiSelected;
            splitContainer.Panel1.Controls.Add(roiControl);
            remoteSortingControl = new RemoteSortingControl(clientManager);
            remoteSortingControl.Dock = DockStyle.Fill;
            remoteSortingControl.Visible = false;
            groupBoxRemoteClients.Controls.Add(remoteSortingControl);
            splitContainerInner.Visible = false; // just visible if necessary
            this.timer = new System.Windows.Forms.Timer();
            // A period of 1000 ms makes elapsed times of running ROIs advance once per second.
            this.timer.Interval = 1000;
            this.timer.Tick += OnTimerTick;
            this.timer.Enabled = true;
            this.timer.Start();
        }

        #endregion

        #region ROI Progress Info 
        /// <summary>
        /// Only entries still in progress refresh their time; finished and failed entries keep the
        /// TotalElapsedTime fixed in RemoveRoiProgressControl.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            foreach (var info in this.roiProgressInfos.Values)
            {
                if (info.State == RoiProgressInfo.enState.InProgress)
                {
                    info.UpdateTime();
                }
            }
        }

        /// <summary>
        /// Selecting an ROI switches the log area to that ROI's stored lines; deselecting returns
        /// to the global log.
        /// </summary>
        private void OnRoiControlRoiSelected(object sender, RoiProcessingControl.RoiSelectEventArgs e)
        {
            if (e.RoiSelected)
            {
                this.selectedRoiIndex = e.RoiIndex;
                ShowRoiLog(e.RoiIndex);
            }
            else
            {
                ShowGlobalLog();
            }
        }

        public void Finish()
        {
            roiControl.Finish();
            remoteSortingControl.Finish();
        }

        #endregion

        #region Control

        /// <summary>
        /// Each Delegate type matches its method's signature so the method can pass itself to
        /// Invoke or BeginInvoke and run again on the UI thread.
        /// </summary>
        private delegate void DelegateShowRois(List<SpatialRoi> rois, SettingsCMOSMea meaSettings);
        /// <summary>
        /// SetRois returns one RoiInfo per ROI, and its list position becomes the key used by every
        /// later per-ROI call.
        /// </summary>
        public void ShowRois(List<SpatialRoi> rois, SettingsCMOSMea meaSettings)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateShowRois(this.ShowRois), rois, meaSettings);
                return;
            }

            List<RoiInfo> roiInfos = roiControl.SetRois(rois, meaSettings);
            CreateRoiProgressInfos(roiInfos);

            remoteSortingControl.Visible = true;
            ShowGlobalLog();
            splitContainerInner.Visible = true;
        }


        /// <summary>
        /// Clearing first drops keys of an earlier, larger ROI set: with five ROIs before and three
        /// now, keys 3 and 4 are gone and only 0, 1 and 2 remain, shown in logs as ROI 1 to ROI 3.
        /// </summary>
        private void CreateRoiProgressInfos(List<RoiInfo> roiInfos)
        {
            this.roiProgressInfos.Clear();

            for (int index = 0; index < roiInfos.Count; index++)
            {
                // The sensor count of each ROI is passed to its progress entry.
                int numSensor = roiInfos[index].Roi.GetSensors().Count;
                RoiProgressInfo info = new RoiProgressInfo(index, numSensor, roiInfos[index].Color);
                info.ShowClientName = this.isRemoteProcessingActive;
                this.roiProgressInfos.AddOrUpdate(index, info, (key, val) => info);
            }
        }

        private delegate void DelegateClear();
        /// <summary>
        /// Also empties roiProgressInfos, so per-ROI log and progress calls are dropped until
        /// ShowRois runs again.
        /// </summary>
        public void ClearLogs()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateClear(ClearLogs));
                return;
            }

            this.roiProgressInfos.Clear();
            this.listBoxRoi.Items.Clear();
            this.listBoxGlobalLog.Items.Clear();
            ShowGlobalLog();
        }


        private delegate void DelegateSetOverlay(Bitmap overlay);
        /// <summary>
        /// The opacity label and trackbar are hidden by default and appear only once an overlay
        /// bitmap is set.
        /// </summary>
        public void SetOverlay(Drawing.Bitmap overlay)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetOverlay(SetOverlay), overlay);
                return;
            }

            this.roiControl.SetOverlayBitmap(overlay);
            this.roiControl.EnableOverlay(true);
            this.toolStripLabelOpacity.Visible = true;
            this.toolStripBranelorTrackbarAlpha.Visible = true;
        }

        /// <summary>
        /// Runs the overlay, log, ROI and progress-control clearing in one UI-thread call; the
        /// nested methods find InvokeRequired false and run directly.
        /// </summary>
        public void Clear()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateClear(Clear));
                return;
            }

            ClearOverlay();
            ClearLogs();
            roiControl.ClearRois();
            ClearActiveControls();
        }

        /// <summary>
        /// Each control is unsubscribed from both click events before it is disposed, then the
        /// whole map is emptied after the loop.
        /// </summary>
        private void ClearActiveControls()
        {
            foreach (var kv in this.activeControls)
            {
                panelRoiProgress.Controls.Remove(kv.Value);
                kv.Value.EvtClick -= OnRoiProgressClick;
                kv.Value.Click -= OnRoiProgressClick;
                kv.Value.Dispose();
            }

            activeControls.Clear();
        }

        public void ClearOverlay()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateClear(ClearOverlay));
                return;
            }

            this.toolStripLabelOpacity.Visible = false;
            this.toolStripBranelorTrackbarAlpha.Visible = false;
            roiControl.ClearOverlay();

        }


        private delegate void DelegateSetState(enState state);
        /// <summary>
        /// Entering ProcessData clears the global log and roiProgressInfos, so progress entries for
        /// the new run exist only after ShowRois is called again.
        /// </summary>
        public void SetState(enState newState)
        {

            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetState(SetState), newState);
                return;
            }

            this.state = newState;

            switch (newState)
            {
                // Disabled only turns off Settings and leaves the start/stop image as it was;
                // EnableStartStopProcessButton then disables that button too.
                case enState.Disabled:
                    this.toolStripButtonSettings.Enabled = false;
                    break;
                case enState.Idle:
                    this.toolStripButtonSettings.Enabled = true;
                    this.toolStripButtonStartStopProcess.Image = global::Branelor.CMOS.SpikeSorter.Properties.Resources.CMOS_MEA_Control_process;
                    break;
                case enState.ProcessData:
                    this.toolStripButtonSettings.Enabled = false;
                    this.toolStripButtonStartStopProcess.Image = global::Branelor.CMOS.SpikeSorter.Properties.Resources.CMOS_MEA_Control_stop_24;
                    this.listBoxGlobalLog.Items.Clear();
                    this.roiProgressInfos.Clear();
                    break;
                default:
                    break;
            }

            // Runs after every state change, because the start/stop button depends on state, mode
            // and raw-data availability together.
            EnableStartStopProcessButton();
        }

        private delegate void DelegateSetMode(enProcessingMode mode);
        public void SetMode(enProcessingMode mode)
        {

            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetMode(SetMode), mode);
                return;
            }

            this.mode = mode;
            EnableStartStopProcessButton();
        }

        private void EnableStartStopProcessButton()
        {
            // Stop stays enabled in any mode while a run is in progress. Start is enabled only
            // when idle, in Direct mode and with raw data available. Disabled never enables the
            // button.
            toolStripButtonStartStopProcess.Enabled = this.isRawDataAvailable &&
                                                      ((state == enState.ProcessData) ||
                                                       (state == enState.Idle && (mode == enProcessingMode.Direct)));
        }

        /// <summary>
        /// Has no InvokeRequired check, so it touches the button on the calling thread and has to
        /// be called on the UI thread.
        /// </summary>
        public void SetRawDataAvailable(bool rawDataAvailable)
        {
            this.isRawDataAvailable = rawDataAvailable;
            EnableStartStopProcessButton();
        }

        private delegate void DelegateShowOverlay(bool show);
        /// <summary>
        /// Only colours the overlay button as on or off; the overlay itself is set through
        /// SetOverlay and ClearOverlay.
        /// </summary>
        public void SetToolbarShowOverlay(bool show)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateShowOverlay(this.SetToolbarShowOverlay), show);
                return;
            }

            if (show)
            {
                toolStripButtonOverlay.BackColor = Color.LightGreen;
            }
            else
            {
                this.toolStripButtonOverlay.BackColor = SystemColors.Control;
            }
        }

        /// <summary>
        /// Carries the single command raised through EvtControl; it cannot be changed after
        /// construction.
        /// </summary>
        public class ControlEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }

            public ControlEventArgs(enCommand command)
            {
                this.Command = command;
            }
        }

        public event EventHandler<ControlEventArgs> EvtControl;

        private void OnToolStripButtonSettingsClick(object sender, EventArgs e)
        {
            SendCommand(SorterRoiView.enCommand.Settings);

        }

        /// <summary>
        /// With no subscriber the null-conditional call does nothing and the command is lost.
        /// </summary>
        private void SendCommand(enCommand command)
        {
            this.EvtControl?.Invoke(this, new ControlEventArgs(command));
        }

        /// <summary>
        /// In Disabled state the click sends nothing.
        /// </summary>
        private void OnToolStripButtonStartStopProcessClick(object sender, EventArgs e)
        {
            if (state == enState.ProcessData)
            {

                SendCommand(SorterRoiView.enCommand.StopProcess);
            }
            else if (state == enState.Idle)
            {
                SendCommand(SorterRoiView.enCommand.StartProcess);
            }
        }

        private void OnToolStripButtonOverlayClick(object sender, EventArgs e)
        {
            SendCommand(SorterRoiView.enCommand.SetOverlay);
        }


        private void OnToolStripBranelorTrackbarAlphaValueChanged(object sender, EventArgs e)
        {
            // The trackbar value is read as a percentage: the default 70 gives an opacity of 0.7.
            float alpha = this.toolStripBranelorTrackbarAlpha.Value / 100f;
            this.roiControl.SetOverlayOpacity(alpha);
        }


        #endregion

        #region Log

        /// <summary>
        /// Only one of the two log lists is visible and docked Fill at a time; the other is hidden
        /// and undocked.
        /// </summary>
        private void ShowRoiLog(int roiIndex)
        {
            this.listBoxGlobalLog.Visible = false;
            this.listBoxGlobalLog.Dock = DockStyle.None;
            listBoxRoi.Items.Clear();
            RoiProgressInfo info;
            bool contains = this.roiProgressInfos.TryGetValue(roiIndex, out info);
            if (contains)
            {
                foreach (var entry in info.LogEntries)
                {
                    listBoxRoi.Items.Add(entry);
                }
            }
            else
            {
                // An ROI index with no progress entry shows this placeholder and gets no progress
                // control.
                listBoxRoi.Items.Add("Analysis pending...");
            }

            listBoxRoi.Dock = DockStyle.Fill;
            listBoxRoi.Visible = true;
            if (contains)
            {
                // The previous control is removed and disposed first, so at most one stays in the
                // log group.
                ClearRoiLogProgressControl();
                this.roiLogProgressControl = new RoiProgressControl(info);
                this.roiLogProgressControl.Dock = DockStyle.Top;
                groupBoxLog.Controls.Add(this.roiLogProgressControl);
            }
        }

        private void ShowGlobalLog()
        {
            this.listBoxRoi.Visible = false;
            this.listBoxRoi.Dock = DockStyle.None;
            this.listBoxGlobalLog.Dock = DockStyle.Fill;
            this.listBoxGlobalLog.Visible = true;

            ClearRoiLogProgressControl();
        }
        private void ClearRoiLogProgressControl()
        {
            if (this.roiLogProgressControl != null)
            {
                groupBoxLog.Controls.Remove(this.roiLogProgressControl);
                this.roiLogProgressControl.Dispose();
                this.roiLogProgressControl = null;
            }
        }

        private void OnToolStripButtonLoadClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.Load);
        }

        private void OnToolStripButtonSaveRoisClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.SaveRois);
        }


        private delegate void DelegateAddLogEntry(string entry, LogEventArgs.enMessageType type, int roiIndex);
        /// <summary>
        /// Returns before the entry is added when called off the UI thread. The entry is split on
        /// '\n' and each piece gets its own time-stamped line; non-Global types add an ROI prefix,
        /// so the default roiIndex -1 prints as ROI 0.
        /// </summary>
        public void AddGlobalLogEntry(string entry, LogEventArgs.enMessageType type, int roiIndex = -1)
        {

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateAddLogEntry(AddGlobalLogEntry), entry, type, roiIndex);
                return;
            }

            var lines = entry.Split('\n');
            foreach (var line in lines)
            {
                if (type == LogEventArgs.enMessageType.Global)
                {
                    listBoxGlobalLog.Items.Add(CreateLine(line));
                }
                else
                {
                    listBoxGlobalLog.Items.Add(CreateLine(line, roiIndex));
                }

                // Scrolls so the newest line is visible.
                listBoxGlobalLog.TopIndex = listBoxGlobalLog.Items.Count - 1;
            }


            // The whole entry, not the split lines, is echoed to the console once.
            Console.WriteLine(entry);
        }

        private delegate void DelegateAddRoiLogEntry(int roiIndex, string entry, RoiProgressInfo.enCurrentAction action);
        /// <summary>
        /// Entries for an index missing from roiProgressInfos are dropped entirely, not stored for
        /// later. Lines are stored in the entry and, if that ROI is the selected one, also shown at
        /// once.
        /// </summary>
        public void AddRoiLogEntry(int roiIndex, string entry, RoiProgressInfo.enCurrentAction action)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateAddRoiLogEntry(AddRoiLogEntry), roiIndex, entry, action);
                return;
            }

            var lines = entry.Split('\n');
            RoiProgressInfo info;
            if (this.roiProgressInfos.TryGetValue(roiIndex, out info))
            {
                foreach (var line in lines)
                {
                    string text = CreateLine(line, roiIndex);
                    info.LogEntries.Add(text); // always log
                    // NoChange keeps the current action; any other value replaces it.
                    if (action != RoiProgressInfo.enCurrentAction.NoChange)
                    {
                        info.CurrentAction = action;
                    }

                    if (this.selectedRoiIndex == roiIndex)
                    {
                        listBoxRoi.Items.Add(text);
                        listBoxRoi.TopIndex = listBoxRoi.Items.Count - 1;
                    }
                }
            }
        }

        private string CreateLine(string entry)
        {
            // The time uses the current culture's short time format.
            return "<" + DateTime.Now.ToShortTimeString() + "> " + entry;
        }

        private string CreateLine(string entry, int roiIndex)
        {
            // The 0-based index is shown 1-based with a tab before the text: index 0 and "done"
            // give "<time> ROI 1:\tdone".
            return "<" + DateTime.Now.ToShortTimeString() + "> ROI " + (roiIndex + 1) + ":\t" + entry;
        }

        #endregion

        #region Notifications


        private delegate void DelegateAddRoiControl(int index, string clientName);
        /// <summary>
        /// The ROI display is told directly; the progress-panel work goes through
        /// AddRoiProgressControl, which posts itself to the UI thread.
        /// </summary>
        public void ShowRoiProcessingStarted(int index, string clientName)
        {
            roiControl.ShowRoiProcessingStarted(index);
            AddRoiProgressControl(index, clientName);
        }

        /// <summary>
        /// Resets the entry's timing and state for a fresh start, then adds a 64-pixel control at
        /// the top of the progress panel that routes both Click and EvtClick to the same handler.
        /// </summary>
        private void AddRoiProgressControl(int index, string clientName)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateAddRoiControl(AddRoiProgressControl), index, clientName);
                return;
            }

            RoiProgressInfo info;
            if (this.roiProgressInfos.TryGetValue(index, out info))
            {

                info.StartTime = DateTime.Now;
                info.State = RoiProgressInfo.enState.InProgress;
                info.ClientName = clientName;
                info.TotalElapsedTime = TimeSpan.Zero;
                RoiProgressControl control = new RoiProgressControl(info);
                control.Height = 64;
                control.Dock = DockStyle.Top;
                control.Click += OnRoiProgressClick;
                control.EvtClick += OnRoiProgressClick;
                panelRoiProgress.Controls.Add(control);

                this.activeControls.AddOrUpdate(index, control, (key, val) => control);
            }

        }

        /// <summary>
        /// Senders that are not a RoiProgressControl are ignored; otherwise its ROI is selected in
        /// the ROI display.
        /// </summary>
        private void OnRoiProgressClick(object sender, EventArgs e)
        {
            RoiProgressControl control = sender as RoiProgressControl;
            if (control != null)
            {
                roiControl.SelectRoi(control.Index, true);
            }
        }

        private delegate void DelegateRemoveRoiControl(int index, bool hasError, int numUnits);
        /// <summary>
        /// A null unit list marks an error: null gives hasError true and 0 units, a list of 4 units
        /// gives false and 4.
        /// </summary>
        public void ShowRoiProcessingFinished(int index, List<NeuronUnit> detectedUnits)
        {
            roiControl.ShowRoiProcessingFinished(index, detectedUnits);
            RemoveRoiProgressControl(index, detectedUnits == null, detectedUnits != null ? detectedUnits.Count : 0);
        }


        /// <summary>
        /// Updating the entry and removing the control are independent: an index without a progress
        /// entry still has its control removed, and one without a control still records its final
        /// state.
        /// </summary>
        private void RemoveRoiProgressControl(int index, bool hasError, int numUnits)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateRemoveRoiControl(RemoveRoiProgressControl), index, hasError, numUnits);
                return;
            }

            RoiProgressInfo info;
            if (this.roiProgressInfos.TryGetValue(index, out info))
            {
                info.State = hasError ? RoiProgressInfo.enState.Error : RoiProgressInfo.enState.Finished;
                if (!hasError)
                {
                    info.NumUnits = numUnits;
                }
                // Elapsed time runs from the StartTime set in AddRoiProgressControl.
                info.TotalElapsedTime = DateTime.Now - info.StartTime;
            }

            RoiProgressControl control;
            if (this.activeControls.TryGetValue(index, out control))
            {
                panelRoiProgress.Controls.Remove(control);
                control.EvtClick -= OnRoiProgressClick;
                control.Click -= OnRoiProgressClick;
                control.Dispose();
                this.activeControls.TryRemove(index, out RoiProgressControl c);
            }
        }


        /// <summary>
        /// A cancelled ROI is recorded with the Error state and no unit count.
        /// </summary>
        public void ShowRoiProcessingCancelled(int index)
        {
            roiControl.ShowRoiProcessingCancelled(index);
            RemoveRoiProgressControl(index, true, 0);
        }

        public void ShowSortingStarted()
        {
            roiControl.ShowSortingStarted();
        }

        /// <summary>
        /// Counts units per ROI key: units with RoiIndex 0, 0 and 2 give ROI 0 two units, ROI 1
        /// none and ROI 2 one. It has no thread check and expects a non-null list.
        /// </summary>
        public void ShowSortingFinished(List<NeuronUnit> detectedUnits)
        {
            roiControl.ShowSortingFinished(detectedUnits);

            foreach (var info in this.roiProgressInfos)
            {
                int numUnits = detectedUnits.Count(x => x.RoiIndex == info.Key);
                info.Value.NumUnits = numUnits;
            }
        }

        private delegate void DelegateSetVisibility(bool visible);
        /// <summary>
        /// Updates the entries that exist now and the flag that new entries copy from.
        /// </summary>
        public void ShowRemoteProcessing(bool visible)
        {

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetVisibility(ShowRemoteProcessing), visible);
                return;
            }
            remoteSortingControl.Visible = visible;

            isRemoteProcessingActive = visible;
            foreach (var info in this.roiProgressInfos.Values)
            {
                info.ShowClientName = visible;
            }
        }
        #endregion

        #region Save log
        /// <summary>
        /// Saves whichever log list is visible, overwriting any existing file. The try block also
        /// covers the awaited writes, so write errors are shown in the message box.
        /// </summary>
        private async void OnToolStripButtonSaveLogClick(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Select location for log file";
            dialog.Filter = "Text file (*.txt)|*.txt";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    using (var file = System.IO.File.Open(dialog.FileName, System.IO.FileMode.Create))
                    {
                        using (var writer = new System.IO.StreamWriter(file))
                        {
                            ListBox log = this.listBoxGlobalLog.Visible ? this.listBoxGlobalLog : this.listBoxRoi;
                            // The await returns to the UI thread, where further entries can be
                            // added to the list while it is being written, so the entries are
                            // copied first and the file holds those of the moment of saving.
                            foreach (var entry in log.Items.Cast<string>().ToList())
                            {
                                await writer.WriteLineAsync(entry);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    MessageBox.Show("Error writing log file: " + exception.Message, "Error writing log file", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion

    }
}
