/*
 * Drives the main window: menu and toolbar commands are passed to one shared Control object, and
 * Control's events are turned back into enabled commands, start/stop icons and status-bar
 * progress. Control reports task state, file state, processing mode, allowed actions and errors;
 * each handler first moves to the UI thread, then updates the fields task, isFileOpen,
 * canProcessFile, canProcessSegment and mode, which SetCurrentState and SetModeInGUI read back. On
 * load the tool views are docked into the two halves of the split container, and a command-line
 * file load and an update check start without being awaited. Batch analysis runs in a modeless
 * dialog whose opening and closing switch the processing mode.
 */
using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools;
using Branelor.Tools;
using Branelor.WebUpdate;
using Branelor.WebUpdate.Dialog;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CMOS_MEA_Tools
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Shared controller created once in the constructor; it supplies the docked tool views,
        /// settings, data reader and all processing, and is finished in OnMainFormFormClosed.
        /// </summary>
        private Control control;
        /// <summary>
        /// Docking host in the left panel of splitControlData; it holds only the summary view, set
        /// up in InitializeDocking.
        /// </summary>
        private DockControl dockControl;
        /// <summary>
        /// Docking host in the right panel; it holds the five data tool views as one tab group.
        /// </summary>
        private DockData dockData;
        /// <summary>
        /// Modeless batch dialog, or null when none is shown; OnDlgBatchAnalysisClosed sets it back
        /// to null so ShowDlgBatchAnalysis builds a fresh one next time.
        /// </summary>
        private DlgBatchAnalysis dlgBatchAnalysis;

        /// <summary>
        /// Last state applied by SetCurrentState. Handlers that only change flags call
        /// SetCurrentState(task) to reapply it, and the batch handlers test it to decide between
        /// starting, cancelling or doing nothing.
        /// </summary>
        private Control.enState task;
        /// <summary>
        /// Set from the file-state event; gates Save Result and the two processing commands in the
        /// Idle layout, and Labbook in SetModeInGUI.
        /// </summary>
        private bool isFileOpen;
        /// <summary>
        /// Permission from the possible-actions event; combined with isFileOpen only in the Idle
        /// case of SetCurrentState.
        /// </summary>
        private bool canProcessSegment;
        private bool canProcessFile;
        /// <summary>
        /// Written only by OnControlEvtMode, so until Control reports a mode it holds the enum's
        /// default value.
        /// </summary>
        private enProcessingMode mode;

        public MainForm ()
        {
            InitializeComponent();
            this.WindowState = FormWindowState.Maximized;
            isFileOpen = false;
            canProcessFile = true;
            canProcessSegment = true;

            // Runs before control exists, which works because SetCurrentState touches only form
            // controls; with isFileOpen false the save and processing commands start disabled
            // while open, load and batch are enabled.
            SetCurrentState(Control.enState.Idle);

            // Handlers are attached here in the constructor, before OnMainFormLoad asks Control to
            // load a file, so file and state changes from that load already reach the form.
            control = new Control();
            control.EvtTaskState += OnControlEvtTaskState;
            control.EvtRawDataFileState += OnControlRawDataEvtFileState;
            control.EvtProcessingMode += OnControlEvtMode;
            control.EvtPossibleActions += OnControlEvtPossibleActions;
            control.EvtError += OnControlEvtError;

            // 800 ms per tick, so the progress label is shown for 0.8 s and hidden for 0.8 s while
            // the timer runs.
            timerProgressBarBlinking.Interval = 800;
            timerProgressBarBlinking.Tick += OnTimerProgressBarBlinkingTick;
        }

        /// <summary>
        /// Blinks the progress label; the timer is started only by the LoadFile, SaveFile and
        /// ProcessBatch branches of SetCurrentState and stopped for every other state.
        /// </summary>
        private void OnTimerProgressBarBlinkingTick(object sender, EventArgs e)
        {
            statusStripLabelProgress.Visible = !statusStripLabelProgress.Visible;
        }

        private void OnMainFormLoad(object sender, EventArgs e)
        {
            try
            {
                // A docking failure is reported in the error dialog but does not stop loading, so
                // the command-line load and the update check below still run.
                InitializeDocking();
            }
            catch (Exception ex)
            {
                ShowErrorDialog("Initialize Docking failed",
                    "Initialize Docking failed: " + ex.Message, ex.ToString());
            }

            // Both returned tasks are discarded, so Load returns at once and the window appears
            // while the file loads and the update check runs; CheckForUpdate catches its own
            // exceptions.
            _ = control.CheckLoadFileFromCommandLine();
            _ = CheckForUpdate();
        }

		#region Menu Handling

		/// <summary>
		/// async void event handler: the dialog is modal, then the open is awaited on the UI
		/// thread, so the settings below are written only after OpenDataFile completes.
		/// </summary>
		private async void OnMenuStripFileOpenRawDataFile(object sender, System.EventArgs e)
        {
            DlgOpenFile.OpenFileSettings settings = control.SettingsOpenRawDataFiles;

            DlgOpenFile dlg = new DlgOpenFile(settings);
            dlg.Text = "Select CMOS-MEA Raw Data File";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                await control.OpenDataFile(dlg.FileInfo);
                // Stores the folder and the recursive-search flag chosen in the dialog and writes
                // them to the settings file, so the next Open dialog starts from them.
                control.SettingsApp.DefaultRawDataFolder = dlg.Settings.InputPath;
                control.SettingsApp.SearchInputPathRecursively = dlg.Settings.SearchInputPathRecursively;
                control.SettingsApp.Write(control.ApplicationSettingsFile);
            }
            else
            {
                // On Cancel the form still awaits ReopenFile on the controller.
                await control.ReopenFile();
            }
        }

        private async void OnMenuStripFileSaveResultFile(object sender, System.EventArgs e)
        {
            SaveFileDialog dlgSaveFile = new SaveFileDialog();
            dlgSaveFile.InitialDirectory = control.SettingsApp.DefaultResultFolder;
            // Filter built from the result extension; with an extension abc it reads "Result files
            // (*.abc)| *.abc".
            dlgSaveFile.Filter = "Result files (*." + FileExtensions.ToolResults + ")| *." + FileExtensions.ToolResults;
            // Suggested name is the raw data file's name without folder or extension, so data1.xyz
            // proposes data1 plus the result extension.
            dlgSaveFile.FileName = Path.GetFileNameWithoutExtension(control.DataReader.RawDataFile);
            if (dlgSaveFile.ShowDialog() == DialogResult.OK)
            {
                await control.SaveResults(dlgSaveFile.FileName);
            }
        }

        /// <summary>
        /// Result files go through the same OpenDataFile call as raw files; only the dialog
        /// settings and the remembered folder (DefaultResultFolder) differ, and Cancel does nothing
        /// here.
        /// </summary>
        private async void OnMenuStripFileLoadResultFile(object sender, System.EventArgs e)
        {
            DlgOpenFile.OpenFileSettings settings = control.SettingsOpenResultFiles;

            DlgOpenFile dlg = new DlgOpenFile(settings);
            dlg.Text = "Select CMOS-MEA Results File";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                await control.OpenDataFile(dlg.FileInfo);
                control.SettingsApp.DefaultResultFolder = dlg.Settings.InputPath;
                control.SettingsApp.SearchInputPathRecursively = dlg.Settings.SearchInputPathRecursively;
                control.SettingsApp.Write(control.ApplicationSettingsFile);
            }
        }

        private void OnMenuStripFileExit(object sender, System.EventArgs e)
        {
            // Closing the form raises FormClosed, whose handler calls control.Finish.
            Close();
        }

        private async void OnToolStripMenuItemProcessSegmentClick(object sender, EventArgs e)
        {
            // The controller decides whether this call starts or stops; the form only swaps the
            // icon to the stop image while the state is ProcessSegment.
            await control.StartStopProcessSegment();
        }

        private async void OnToolStripMenuItemProcessFileClick(object sender, EventArgs e)
        {
            // Same start/stop toggle for the whole file; the stop icon appears while the state is
            // ProcessFile.
            await control.StartStopProcessFile();
        }

        private void OnToolStripButtonStartStopBatchAnalysisClick(object sender, EventArgs e)
        {
            // Shares HandleBatchAnalysis with the menu item, so both open the dialog when idle and
            // cancel when a batch runs.
            HandleBatchAnalysis();
        }

        /// <summary>
        /// Manual update check: unlike the startup check the WebUpdate is built with true as third
        /// argument and its dialog runs the check itself. A finished download goes to
        /// OnDownloadUpdateFinished; any exception is shown in the error dialog.
        /// </summary>
        private void OnMenuHelpCheckForUpdate(object sender, EventArgs e)
        {
            try
            {
                WebUpdateSettings settings = new WebUpdateSettings(SoftwareName.enSoftwareName.CMOS_MEA_Tools);
                settings.DialogStyle = WebUpdateSettings.enDialogStyle.Always;
                WebUpdate update = new WebUpdate(settings, GetVersionString(), true);
                update.EvtDownloadFinished += OnDownloadUpdateFinished;
                update.ShowDialogAndCheck();
            }
            catch (Exception ex)
            {
                ShowErrorDialog("Error checking for update", "Error checking for update!\r\n\r\n" + ex.Message, ex.ToString());
            }
        }

        private string GetVersionString()
        {
            // Version of the running assembly, passed to WebUpdate by both the manual and the
            // startup check.
            return InfoAssembly.Version;
        }

        private void OnDownloadUpdateFinished(object sender, FileDownloadFinishedEventArgs e)
        {
            // Does nothing unless the downloaded file exists; if the user answers No the file
            // stays and the program keeps running.
            if (File.Exists(e.FileName))
            {
                DialogResult dlgResult = MessageBox.Show("Close Software and install update?", "Update Available", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dlgResult == DialogResult.Yes)
                {
                    ((IUpdateCheckDialog)sender).EvtFileDownloadFinished -= OnDownloadUpdateFinished;
                    ((IUpdateCheckDialog)sender).Close();

                    // Starts the downloaded file with a hidden window and then closes the main
                    // form, which also runs control.Finish through FormClosed.
                    Process.Start(new ProcessStartInfo() { FileName = e.FileName, WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true });
                    Close();
                }
            }
        }

        /// <summary>
        /// Startup check. A Critical update shows a warning and the download dialog, and the
        /// application exits if that dialog reports no finished download. A Recommended update
        /// shows the dialog. Exceptions are only written to the console so a failed check never
        /// interrupts startup.
        /// </summary>
        private async Task CheckForUpdate()
        {
            try
            {
                WebUpdateSettings settings = new WebUpdateSettings(SoftwareName.enSoftwareName.CMOS_MEA_Tools);
                settings.DialogStyle = WebUpdateSettings.enDialogStyle.Always;
                string currentVersion = GetVersionString();

                WebUpdate update = new WebUpdate(settings, currentVersion, false);

                // Awaited, so the code after it runs when the check result arrives;
                // ShowUpdateAvailable marshals to the UI thread in case this continues elsewhere.
                UpdateInfo updateInfo = await update.CheckForUpdate();
                if (updateInfo.HasNewerVersion())
                {
                    VersionInfo.enUpdateLevel updateLevel = updateInfo.GetHighestUpdateLevel();
                    if (updateLevel == VersionInfo.enUpdateLevel.Critical)
                    {
                        MessageBox.Show("A critical update was found for CMOS-MEA-Tools! Please download and install the update.", "Critical Software Update", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        update.EvtDownloadFinished += OnDownloadUpdateFinished;
                        bool downloadFinished = update.ShowDialogWithCheckResult(updateInfo, true);
                        if (!downloadFinished)
                        {
                            ForceShutdown();
                        }
                    }
                    else if (updateLevel == VersionInfo.enUpdateLevel.Recommended)
                    {
                        update.EvtDownloadFinished += OnDownloadUpdateFinished;
                        update.ShowDialogWithCheckResult(updateInfo, true);
                    }

                    // Runs for every newer version whatever its level, after any dialog above
                    // closed, and when the user kept the program open after a critical update.
                    ShowUpdateAvailable(updateInfo.NewestVersion.Version.ToString());
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error checking for update! " + ex.Message);
            }
        }

        private void ForceShutdown()
        {
            // Application.Exit asks all message loops to end, closing every open form including
            // the batch dialog.
            System.Windows.Forms.Application.Exit();
        }

        private void ShowUpdateAvailable(string newVersion)
        {
            // Uses BeginInvoke, so a caller on another thread posts the call and continues without
            // waiting for the balloon.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateShowUpdateAvailable(ShowUpdateAvailable), newVersion);
                return;
            }

            ToolTip tooltip = new ToolTip()
            {
                ToolTipIcon = ToolTipIcon.Info,
                IsBalloon = true,
                ToolTipTitle = "Software Update Available",
            };
            // The first Show with empty text and zero duration precedes the real one; the second
            // places the balloon at (200, 15) relative to the menu strip for 10000 ms.
            tooltip.Show(String.Empty, menuStrip, 0);
            tooltip.Show("An update to version " + newVersion + " is available.", menuStrip, new System.Drawing.Point(200, 15), 10000);

            // Only text and image change; the click handler stays OnMenuHelpCheckForUpdate, which
            // opens the update dialog.
            menuHelpCheckForUpdate.Text = "Download Update...";
            menuHelpCheckForUpdate.Image = Properties.Resources.DownArrow;
        }

        private void OnMenuHelpAbout(object sender, System.EventArgs e)
        {
            DialogAbout dlg = new DialogAbout(control);
            // Places the modal About dialog's top-left corner at the current mouse position in
            // screen coordinates.
            dlg.Location = System.Windows.Forms.Control.MousePosition;
            dlg.ShowDialog();
        }
        #endregion

        #region Toolbar Button Handling

        /// <summary>
        /// Toolbar buttons reuse the menu handlers; since those are async void, these return before
        /// the awaited work finishes.
        /// </summary>
        private void OnToolStripButtonOpenRawDataFileClick(object sender, System.EventArgs e)
        {
            OnMenuStripFileOpenRawDataFile(sender, e);
        }

        private void OnToolStripButtonSaveResults(object sender, System.EventArgs e)
        {
            OnMenuStripFileSaveResultFile(sender, e);
        }

        private void OnToolStripButtonLoadResults(object sender, System.EventArgs e)
        {
            OnMenuStripFileLoadResultFile(sender, e);
        }

        /// <summary>
        /// Same call as the Process Segment menu item; SetCurrentState keeps the button and menu
        /// item in step.
        /// </summary>
        private async void OnToolStripButtonStartStopProcessSegmentClick(object sender, System.EventArgs e)
        {
            await control.StartStopProcessSegment();
        }

        private async void OnToolStripButtonStartStopProcessFileClick(object sender, EventArgs e)
        {
            await control.StartStopProcessFile();
        }

        /// <summary>
        /// Menu twin of the batch toolbar button.
        /// </summary>
        private void OnToolStripMenuItemBatchAnalysisClick(object sender, EventArgs e)
        {
            HandleBatchAnalysis();
        }
        #endregion

        #region Control Event Handling

        private void OnControlRawDataEvtFileState(object sender, Control.RawDataFileStateEventArgs e)
        {
            // Invoke blocks the raising thread until the UI update below has run, so Control
            // continues only after the form shows the new file state.
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateOnControlRawDataReaderEvtFileState(OnControlRawDataEvtFileState), sender, e);
                return;
            }

            isFileOpen = e.Open;
            statusStripLabelFileName.Text = e.FileName;
            // Reapplying mode and state makes Save Result, Labbook and the processing commands
            // follow the new isFileOpen; e.g. after a file closes in Idle, Save Result and both
            // processing commands turn off.
            SetModeInGUI();
            SetCurrentState(task);
        }

        /// <summary>
        /// Highlights the one toolbar button matching the mode in light green and resets the other
        /// two; a mode not listed keeps the previous colours. Labbook is usable only with an open
        /// file.
        /// </summary>
        private void SetModeInGUI()
        {
            switch (mode)
            {
                case enProcessingMode.Direct:
                    toolStripButtonStartStopProcessSegment.BackColor = System.Drawing.Color.LightGreen;
                    toolStripButtonStartStopProcessFile.BackColor = System.Drawing.SystemColors.Control;
                    toolStripButtonStartStopBatchAnalysis.BackColor = System.Drawing.SystemColors.Control;
                    break;
                case enProcessingMode.FromResult:
                    toolStripButtonStartStopProcessSegment.BackColor = System.Drawing.SystemColors.Control;
                    toolStripButtonStartStopProcessFile.BackColor = System.Drawing.Color.LightGreen;
                    toolStripButtonStartStopBatchAnalysis.BackColor = System.Drawing.SystemColors.Control;
                    break;
                case enProcessingMode.Batch:
                    toolStripButtonStartStopProcessSegment.BackColor = System.Drawing.SystemColors.Control;
                    toolStripButtonStartStopProcessFile.BackColor = System.Drawing.SystemColors.Control;
                    toolStripButtonStartStopBatchAnalysis.BackColor = System.Drawing.Color.LightGreen;
                    break;
            }

            toolStripSettingsLabbook.Enabled = isFileOpen;

            // Repaints the form now instead of waiting for the next paint message.
            this.Refresh();
        }

        private void OnControlEvtTaskState(Control.StateEventArgs obj)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateOnControlEvtTaskState(OnControlEvtTaskState), obj);
                return;
            }

            // Handlers that only change flags call SetCurrentState(task) with the stored field;
            // this one passes the new state from Control.
            SetCurrentState(obj.State);
        }

        private void OnControlEvtMode(Control.ModeEventArgs obj)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateOnControlEvtMode(OnControlEvtMode), obj);
                return;
            }

            // Storing the mode first matters: SetModeInGUI and later file-state events read this
            // field.
            mode = obj.Mode;
            SetModeInGUI();
        }

        private void OnControlEvtPossibleActions(Control.PossibleActionEventArgs obj)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateOnControlEvtPossibleActions(OnControlEvtPossibleActions), obj);
                return;
            }

            // New permissions only show up in Idle; in other states they are stored and used by
            // the next Idle layout, which SetCurrentState(task) applies right away if the form is
            // idle.
            canProcessFile = obj.AllowProcessFile;
            canProcessSegment = obj.AllowProcessSegment;
            SetCurrentState(task);
        }

        /// <summary>
        /// The parameter hides the field of the same name, so this.task below is the stored copy
        /// that later handlers reuse.
        /// </summary>
        private void SetCurrentState(Control.enState task)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetCurrentTask(SetCurrentState), task);
                return;
            }

            this.task = task;

            // Progress indicators are hidden and the timer stopped for every state but LoadFile
            // and SaveFile; ProcessBatch turns them on again in its own branch, and ToolBusy keeps
            // them hidden.
            if (task != Control.enState.LoadFile && task != Control.enState.SaveFile)
            {
                timerProgressBarBlinking.Stop();
                statusStripSpacerProgress.Visible = false;
                statusStripLabelProgress.Visible = false;
                statusStripProgressBar.Visible = false;
            }

            switch (task)
            {
                // Idle: file commands, settings and batch are always available; Save Result needs
                // an open file, and each processing command needs an open file plus Control's
                // permission.
                case Control.enState.Idle:
                    {
                        menuStripFileOpenRawDataFile.Enabled = true;
                        menuStripFileLoadResultFile.Enabled = true;
                        menuStripFileSaveResultFile.Enabled = isFileOpen;
                        menuStripFileExit.Enabled = true;
                        toolStripButtonOpenRawDataFile.Enabled = true;
                        toolStripButtonLoadResults.Enabled = true;
                        toolStripButtonSaveResults.Enabled = isFileOpen;

                        // E.g. isFileOpen true, canProcessSegment true, canProcessFile false:
                        // Process Segment on, Process File off, both with their start icons.
                        toolStripMenuItemStartStopSegmentProcess.Enabled = isFileOpen && canProcessSegment;
                        toolStripMenuItemStartStopSegmentProcess.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                        toolStripMenuItemStartStopFileProcess.Enabled = isFileOpen && canProcessFile;
                        toolStripMenuItemStartStopFileProcess.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                        // Batch stays enabled in Idle with no file open, since
                        // ShowDlgBatchAnalysis closes any open file anyway.
                        toolStripMenuItemBatchAnalysis.Enabled = true;
                        toolStripMenuItemBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;

                        toolStripButtonStartStopProcessSegment.Enabled = isFileOpen && canProcessSegment;
                        toolStripButtonStartStopProcessSegment.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                        toolStripButtonStartStopProcessFile.Enabled = isFileOpen && canProcessFile;
                        toolStripButtonStartStopProcessFile.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                        toolStripButtonStartStopBatchAnalysis.Enabled = true;
                        toolStripButtonStartStopBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;

                        toolStripApplicationSettings.Enabled = true;
                        toolStripSettingsLoadTemplate.Enabled = true;
                        toolStripSettingsSaveTemplate.Enabled = true;
                    }
                    break;
                // Any non-Idle state disables opening, loading, saving, Exit in the menu and all
                // settings; the inner switch then picks which processing command stays usable.
                default:
                    {
                        menuStripFileOpenRawDataFile.Enabled = false;
                        menuStripFileLoadResultFile.Enabled = false;
                        menuStripFileSaveResultFile.Enabled = false;
                        menuStripFileExit.Enabled = false;
                        toolStripButtonOpenRawDataFile.Enabled = false;
                        toolStripButtonLoadResults.Enabled = false;
                        toolStripButtonSaveResults.Enabled = false;

                        toolStripApplicationSettings.Enabled = false;
                        toolStripSettingsLoadTemplate.Enabled = false;
                        toolStripSettingsSaveTemplate.Enabled = false;

                        // A state not matched here leaves the processing commands as the previous
                        // call set them.
                        switch (task)
                        {
                            // While the summary is built no processing command is available.
                            case Control.enState.CreateSummary:
                                toolStripMenuItemStartStopSegmentProcess.Enabled = false;
                                toolStripMenuItemStartStopSegmentProcess.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                                toolStripMenuItemStartStopFileProcess.Enabled = false;
                                toolStripMenuItemStartStopFileProcess.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                                toolStripMenuItemBatchAnalysis.Enabled = false;
                                toolStripMenuItemBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;

                                toolStripButtonStartStopProcessSegment.Enabled = false;
                                toolStripButtonStartStopProcessSegment.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                                toolStripButtonStartStopProcessFile.Enabled = false;
                                toolStripButtonStartStopProcessFile.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                                toolStripButtonStartStopBatchAnalysis.Enabled = false;
                                toolStripButtonStartStopBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;
                                break;
                            // Only the segment command stays enabled and shows the stop icon, so
                            // clicking it again reaches StartStopProcessSegment to stop.
                            case Control.enState.ProcessSegment:
                                toolStripMenuItemStartStopSegmentProcess.Enabled = true;
                                toolStripMenuItemStartStopSegmentProcess.Image = Properties.Resources.CMOS_MEA_Control_stop_24;
                                toolStripMenuItemStartStopFileProcess.Enabled = false;
                                toolStripMenuItemStartStopFileProcess.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                                toolStripMenuItemBatchAnalysis.Enabled = false;
                                toolStripMenuItemBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;

                                toolStripButtonStartStopProcessSegment.Enabled = true;
                                toolStripButtonStartStopProcessSegment.Image = Properties.Resources.CMOS_MEA_Control_stop_24;
                                toolStripButtonStartStopProcessFile.Enabled = false;
                                toolStripButtonStartStopProcessFile.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                                toolStripButtonStartStopBatchAnalysis.Enabled = false;
                                toolStripButtonStartStopBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;
                                break;
                            // Only the file command stays enabled with the stop icon; its click
                            // reaches StartStopProcessFile to stop.
                            case Control.enState.ProcessFile:
                                toolStripMenuItemStartStopSegmentProcess.Enabled = false;
                                toolStripMenuItemStartStopSegmentProcess.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                                toolStripMenuItemStartStopFileProcess.Enabled = true;
                                toolStripMenuItemStartStopFileProcess.Image = Properties.Resources.CMOS_MEA_Control_stop_24;
                                toolStripMenuItemBatchAnalysis.Enabled = false;
                                toolStripMenuItemBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;

                                toolStripButtonStartStopProcessSegment.Enabled = false;
                                toolStripButtonStartStopProcessSegment.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                                toolStripButtonStartStopProcessFile.Enabled = true;
                                toolStripButtonStartStopProcessFile.Image = Properties.Resources.CMOS_MEA_Control_stop_24;
                                toolStripButtonStartStopBatchAnalysis.Enabled = false;
                                toolStripButtonStartStopBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;
                                break;
                            // Three states share the all-disabled layout; LoadFile and SaveFile
                            // add the progress bar and blinking label with their own text,
                            // ToolBusy shows no progress.
                            case Control.enState.ToolBusy:
                            case Control.enState.LoadFile:
                            case Control.enState.SaveFile:
                                toolStripMenuItemStartStopSegmentProcess.Enabled = false;
                                toolStripMenuItemStartStopSegmentProcess.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                                toolStripMenuItemStartStopFileProcess.Enabled = false;
                                toolStripMenuItemStartStopFileProcess.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                                toolStripMenuItemBatchAnalysis.Enabled = false;
                                toolStripMenuItemBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;

                                toolStripButtonStartStopProcessSegment.Enabled = false;
                                toolStripButtonStartStopProcessSegment.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                                toolStripButtonStartStopProcessFile.Enabled = false;
                                toolStripButtonStartStopProcessFile.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                                toolStripButtonStartStopBatchAnalysis.Enabled = false;
                                toolStripButtonStartStopBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_doubleplay;
                                if (task == Control.enState.LoadFile)
                                {
                                    statusStripSpacerProgress.Visible = true;
                                    statusStripProgressBar.Visible = true;
                                    statusStripLabelProgress.Visible = true;
                                    statusStripLabelProgress.Text = "Loading from File ...";
                                    timerProgressBarBlinking.Start();
                                }
                                else if (task == Control.enState.SaveFile)
                                {
                                    statusStripSpacerProgress.Visible = true;
                                    statusStripProgressBar.Visible = true;
                                    statusStripLabelProgress.Visible = true;
                                    statusStripLabelProgress.Text = "Writing to File ...";
                                    timerProgressBarBlinking.Start();
                                }
                                break;
                            // Only the batch commands stay enabled, with the stop icon, so a click
                            // goes through HandleBatchAnalysis to CancelProcessing; progress shows
                            // for the whole run.
                            case Control.enState.ProcessBatch:
                                toolStripMenuItemStartStopSegmentProcess.Enabled = false;
                                toolStripMenuItemStartStopSegmentProcess.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                                toolStripMenuItemStartStopFileProcess.Enabled = false;
                                toolStripMenuItemStartStopFileProcess.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                                toolStripMenuItemBatchAnalysis.Enabled = true;
                                toolStripMenuItemBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_stop_24;

                                toolStripButtonStartStopProcessSegment.Enabled = false;
                                toolStripButtonStartStopProcessSegment.Image = Properties.Resources.CMOS_MEA_Control_load_selected_data;
                                toolStripButtonStartStopProcessFile.Enabled = false;
                                toolStripButtonStartStopProcessFile.Image = Properties.Resources.CMOS_MEA_Control_play_24;
                                toolStripButtonStartStopBatchAnalysis.Enabled = true;
                                toolStripButtonStartStopBatchAnalysis.Image = Properties.Resources.CMOS_MEA_Control_stop_24;

                                statusStripSpacerProgress.Visible = true;
                                statusStripProgressBar.Visible = true;
                                statusStripLabelProgress.Visible = true;
                                statusStripLabelProgress.Text = "Batch Analysis is running ...";
                                timerProgressBarBlinking.Start();
                                break;
                        }
                    }
                    break;
            }
        }
        #endregion

        #region Form Handling

        private void InitializeDocking()
        {
            // The split container is hidden while views are docked and shown again at the end, so
            // the half-built layout is never drawn; an exception in between leaves it hidden and
            // reaches the caller in OnMainFormLoad.
            splitControlData.Visible = false;

            dockControl = new DockControl();
            dockControl.Dock = DockStyle.Fill;
            splitControlData.Panel1.Controls.Add(dockControl);
            dockControl.DockingManager.DockTabAlignment = Syncfusion.Windows.Forms.Tools.DockTabAlignmentStyle.Top;
            dockControl.DockingManager.ShowCaption = false;
            dockControl.DockingManager.DockTabFont = new System.Drawing.Font(dockControl.DockingManager.DockTabFont, System.Drawing.FontStyle.Bold);
            dockControl.DockingManager.SetEnableDocking(control.SummaryTool.View, true);
            dockControl.DockingManager.SetOuterDockAbility(control.SummaryTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockControl.DockingManager.SetDockAbility(control.SummaryTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockControl.DockingManager.SetDockLabel(control.SummaryTool.View, "Activity Summary");
            dockControl.DockingManager.SetCloseButtonVisibility(control.SummaryTool.View, false);
            // The summary view is the only view in the left host: a tabbed document docked on the
            // left with size 500 and no close button.
            dockControl.DockingManager.DockControl(
                control.SummaryTool.View,
                dockControl,
                Syncfusion.Windows.Forms.Tools.DockingStyle.Left, 500);

            dockData = new DockData();
            dockData.Dock = DockStyle.Fill;
            splitControlData.Panel2.Controls.Add(dockData);
            dockData.DockingManager.DockTabAlignment = Syncfusion.Windows.Forms.Tools.DockTabAlignmentStyle.Top;
            dockData.DockingManager.ShowCaption = false;
            dockData.DockingManager.DockTabFont = new System.Drawing.Font(dockControl.DockingManager.DockTabFont, System.Drawing.FontStyle.Bold);

            dockData.DockingManager.SetEnableDocking(control.NetworkExplorerTool.View, true);
            dockData.DockingManager.SetOuterDockAbility(control.NetworkExplorerTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockAbility(control.NetworkExplorerTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockLabel(control.NetworkExplorerTool.View, "Network Explorer");
            // Network Explorer is docked first, straight onto the host; every later view is tabbed
            // onto one already docked, so a view must be docked before another uses it as target.
            dockData.DockingManager.DockControl(
                control.NetworkExplorerTool.View,
                dockData,
                Syncfusion.Windows.Forms.Tools.DockingStyle.Left, 100);
            dockData.DockingManager.SetCloseButtonVisibility(control.NetworkExplorerTool.View, false);

            dockData.DockingManager.SetEnableDocking(control.SpikeSorterTool.View, true);
            dockData.DockingManager.SetOuterDockAbility(control.SpikeSorterTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockAbility(control.SpikeSorterTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockLabel(control.SpikeSorterTool.View, "Spike Sorter");
            // Spike Sorter and Spike Explorer tab onto Network Explorer, Raw Data Explorer onto
            // Spike Explorer and Filter Pipeline onto Raw Data Explorer, giving one group of five
            // tabs.
            dockData.DockingManager.DockControl(
                control.SpikeSorterTool.View,
                control.NetworkExplorerTool.View,
                Syncfusion.Windows.Forms.Tools.DockingStyle.Tabbed, 100);
            dockData.DockingManager.SetCloseButtonVisibility(control.SpikeSorterTool.View, false);

            dockData.DockingManager.SetEnableDocking(control.SpikeExplorerTool.View, true);
            dockData.DockingManager.SetOuterDockAbility(control.SpikeExplorerTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockAbility(control.SpikeExplorerTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockLabel(control.SpikeExplorerTool.View, "Spike Explorer");
            dockData.DockingManager.DockControl(
                control.SpikeExplorerTool.View,
                control.NetworkExplorerTool.View,
                Syncfusion.Windows.Forms.Tools.DockingStyle.Tabbed, 100);
            dockData.DockingManager.SetCloseButtonVisibility(control.SpikeExplorerTool.View, false);

            dockData.DockingManager.SetEnableDocking(control.RawDataExplorerTool.View, true);
            dockData.DockingManager.SetOuterDockAbility(control.RawDataExplorerTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockAbility(control.RawDataExplorerTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockLabel(control.RawDataExplorerTool.View, "Raw Data Explorer");
            dockData.DockingManager.DockControl(
                control.RawDataExplorerTool.View,
                control.SpikeExplorerTool.View,
                Syncfusion.Windows.Forms.Tools.DockingStyle.Tabbed, 100);
            dockData.DockingManager.SetCloseButtonVisibility(control.RawDataExplorerTool.View, false);

            dockData.DockingManager.SetEnableDocking(control.FilterTool.View, true);
            dockData.DockingManager.SetOuterDockAbility(control.FilterTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockAbility(control.FilterTool.View, Syncfusion.Windows.Forms.Tools.DockAbility.TabbedDocument);
            dockData.DockingManager.SetDockLabel(control.FilterTool.View, "Filter Pipeline");
            dockData.DockingManager.DockControl(
                control.FilterTool.View,
                control.RawDataExplorerTool.View,
                Syncfusion.Windows.Forms.Tools.DockingStyle.Tabbed, 100);
            dockData.DockingManager.SetCloseButtonVisibility(control.FilterTool.View, false);

            // Makes Raw Data Explorer the visible tab at startup.
            dockData.DockingManager.ActivateControl(control.RawDataExplorerTool.View);

            splitControlData.Visible = true;
        }

        /// <summary>
        /// In Idle opens or raises the batch dialog, during ProcessBatch cancels it; any other
        /// state does nothing.
        /// </summary>
        private void HandleBatchAnalysis()
        {
            if (task == Control.enState.Idle)
            {
                ShowDlgBatchAnalysis();
            }
            else if (task == Control.enState.ProcessBatch)
            {
                control.CancelProcessing();
            }
        }

        private void ShowDlgBatchAnalysis()
        {
            // A new dialog is built only when none exists or the old one is being disposed;
            // otherwise the open one is brought forward.
            if (dlgBatchAnalysis == null || dlgBatchAnalysis.Disposing)
            {
                // Before the dialog opens, the open data file is closed, the mode is switched to
                // Batch, the summary view is set idle and the raw data explorer's UI is disabled.
                control.CloseDataFile();
                control.SetProcessingMode(enProcessingMode.Batch);
                control.SummaryTool.View.SetState(Branelor.CMOS.SummaryTool.SummaryView.enState.Idle);
                control.RawDataExplorerTool.EnableUI(false);
                dlgBatchAnalysis = new DlgBatchAnalysis(control.BatchAnalysisOrganizer);
                dlgBatchAnalysis.StartPosition = FormStartPosition.CenterParent;
                dlgBatchAnalysis.EvtStartBatchAnalysis += OnDlgBatchAnalysisEvtStart;
                dlgBatchAnalysis.EvtStopBatchAnalysis += OnDlgBatchAnalysisEvtStop;
                dlgBatchAnalysis.Closed += OnDlgBatchAnalysisClosed;
                // Show is modeless, so the main window stays usable while the dialog is open.
                dlgBatchAnalysis.Show();
                dlgBatchAnalysis.BringToFront();
            }
            else
            {
                dlgBatchAnalysis.BringToFront();
            }
        }

        /// <summary>
        /// Detaches all three handlers before Dispose and clears the field, so a later
        /// ShowDlgBatchAnalysis builds a fresh dialog; then the file is closed and the mode returns
        /// to Direct.
        /// </summary>
        private void OnDlgBatchAnalysisClosed(object sender, EventArgs e)
        {
            dlgBatchAnalysis.EvtStartBatchAnalysis -= OnDlgBatchAnalysisEvtStart;
            dlgBatchAnalysis.EvtStopBatchAnalysis -= OnDlgBatchAnalysisEvtStop;
            dlgBatchAnalysis.Closed -= OnDlgBatchAnalysisClosed;
            dlgBatchAnalysis.Dispose();
            dlgBatchAnalysis = null;

            control.CloseDataFile();
            control.SetProcessingMode(enProcessingMode.Direct);
        }

        private async void OnDlgBatchAnalysisEvtStart()
        {
            // Starts only when idle and the dialog is alive, so a start event during a running
            // batch or after closing is ignored.
            if (task == Control.enState.Idle && dlgBatchAnalysis != null && !dlgBatchAnalysis.Disposing)
            {
                await control.ProcessBatchAsync();
            }
        }

        private void OnDlgBatchAnalysisEvtStop()
        {
            // Stop events are ignored unless a batch is running.
            if (task == Control.enState.ProcessBatch)
            {
                control.CancelProcessing();
            }
        }

        private void OnToolStripApplicationSettingsClick(object sender, EventArgs e)
        {
            control.UpdateAppSettings();
        }

        private void OnToolStripSettingsLabbookClick(object sender, EventArgs e)
        {
            control.SetLabbookEntries();
        }

        private void OnMainFormFormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs after every close path, including Exit, installing an update and
            // Application.Exit.
            control.Finish();
        }

        #endregion

        #region Error Handling

        private void OnControlEvtError(object sender, Control.ErrorEventArgs e)
        {
            // Control may raise this off the UI thread; ShowErrorDialog moves it there.
            ShowErrorDialog(e.Caption, e.ErrorMessage, e.FullException);
        }

        private void ShowErrorDialog(string caption, string message, string exceptionInfo = "")
        {
            if (this.InvokeRequired)
            {
                // Invoke runs the dialog on the UI thread and the calling thread waits for it to
                // return.
                this.Invoke(new DelegateShowError(ShowErrorDialog), caption, message, exceptionInfo);
                return;
            }

            Branelor.CMOS.GuiTools.DlgError.Show(caption, message, exceptionInfo);
        }

        private async void OnToolStripLoadTemplateClick(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select Template File";
            // Templates use their own extension; the load is awaited on the UI thread after the
            // modal dialog closes.
            dlg.Filter = "Template File (*." + FileExtensions.ToolsTemplate + ")| *." + FileExtensions.ToolsTemplate;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                await control.LoadTemplate(dlg.FileName);
            }
        }

        private async void OnToolStripSaveTemplateClick(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "Save Template File";
            dlg.Filter = "Template File (*." + FileExtensions.ToolsTemplate + ")| *." + FileExtensions.ToolsTemplate;
            // DefaultExt adds the template extension when the user types a name without one.
            dlg.DefaultExt = FileExtensions.ToolsTemplate;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                await control.SaveTemplate(dlg.FileName);
            }
        }
        #endregion

        private async void OnMenuHelpOnlineHelp(object sender, EventArgs e)
        {
            // The URL comes from the OnlineHelpUrl application setting, falling back to a built-in
            // address when the key is missing.
            string helpFileUrl = System.Configuration.ConfigurationManager.AppSettings["OnlineHelpUrl"] ?? "http://www.vendor.example/documents/manuals/CMOS-MEA5000-System_Manual.pdf";
            // The HEAD probe runs on a thread pool thread so the window stays responsive while the
            // network request waits.
            ResultTuple uriExists = await Task.Run(() => CheckRemoteHelpExists(helpFileUrl));
            string defaultBrowserPath = GetDefaultBrowserPath();

            string message = uriExists.Message;
            if (uriExists.IsOK())
            {
                try
                {
                    // The URL is quoted so spaces in it reach the browser as one argument; on
                    // success the method returns and skips every fallback below.
                    Process.Start(defaultBrowserPath, "\"" + helpFileUrl + "\"");
                    return;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                }
            }

            // Reached when the probe failed or the browser could not start; the message is the
            // probe's error or the start exception's text.
            MessageBox.Show("Error opening online manual! " + System.Environment.NewLine + message, "Error showing help", MessageBoxButtons.OK);

            string localManualFile = System.IO.Path.GetDirectoryName(Application.ExecutablePath) + "\\Manual\\CMOS-MEA5000-System_Manual.pdf";
            if (System.IO.File.Exists(localManualFile))
            {
                try
                {
                    Process.Start(GetDefaultBrowserPath(), "\"file:///" + localManualFile + "\"");
                }
                catch (Exception)
                {
                    MessageBox.Show("Error opening local manual!", "Error showing help", MessageBoxButtons.OK);
                }
            }
            else
            {
                MessageBox.Show("Help file at location " + localManualFile + " not found!", "Error showing help", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Sends a HEAD request so only headers are fetched; any response counts as found, while a
        /// WebException, which HttpWebRequest also raises for error status codes, gives a failed
        /// tuple carrying its message.
        /// </summary>
        private ResultTuple CheckRemoteHelpExists(string url)
        {
            HttpWebResponse response = null;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "HEAD";

            try
            {
                response = (HttpWebResponse)request.GetResponse();
                return ResultTuple.CreateOkTuple();
            }
            catch (WebException ex)
            {
                System.Console.WriteLine("Error getting online help: " + ex.Message);
                return ResultTuple.CreateFailTuple(ex.Message);
            }
            finally
            {
                // Closing the response releases the connection on both the success and the failure
                // path.
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Finds the browser executable: first the command registered for opening http, then, if
        /// present, the per-user default browser's ProgId and its open command, whose result
        /// overrides the first.
        /// </summary>
        private static string GetDefaultBrowserPath()
        {
            string urlAssociation = "";
            string mappedClass = string.Empty;
            using (RegistryKey sk = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false))
            {
                if (sk == null)
                {
                    // No browser in the registry (Mono on Linux): the desktop's opener.
                    return "xdg-open";
                }
                // The key's default value is the command line; a missing value becomes an empty
                // command.
                string command = sk.GetValue(null, null) as string ?? string.Empty;
                string[] parts = command.Split('"');
                // A quoted command such as "c:\b\web.exe" -url "%1" splits on quotes into ["",
                // c:\b\web.exe, " -url ", "%1", ""], so parts[1] is the path; an unquoted
                // c:\b\web.exe %1 falls back to the first space-separated token.
                urlAssociation = parts.Length > 1 ? parts[1] : command.Trim().Split(' ')[0];
            }

            string userChoiceLocation = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
            using (RegistryKey userChoiceKey = Registry.CurrentUser.OpenSubKey(userChoiceLocation))
            {
                // Without a per-user choice the path from the http command is the answer.
                if (userChoiceKey == null)
                    return urlAssociation;

                mappedClass = userChoiceKey.GetValue("Progid").ToString();

                // retrieve the path to default browser's executable
                string browserKeyName = mappedClass + @"\shell\open\command";
                using (RegistryKey browserKey = Registry.ClassesRoot.OpenSubKey(browserKeyName))
                {
                    if (browserKey == null)
                    {
                        return urlAssociation;
                    }

                    try
                    {
                        // Quotes are removed and the text lowercased: "C:\B\Web.exe" --single "%1"
                        // becomes c:\b\web.exe --single %1, which does not end in .exe, so it is
                        // cut after the last .exe to c:\b\web.exe.
                        string browserPath = browserKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                        if (!browserPath.EndsWith(".exe"))
                        {
                            browserPath = browserPath.Substring(0, browserPath.LastIndexOf(".exe", StringComparison.Ordinal) + ".exe".Length);
                        }

                        return browserPath;
                    }
                    catch
                    {
                        // Any failure reading or trimming the command falls back to the path from
                        // the http command.
                        return urlAssociation;
                    }
                }
            }
        }

        #region Event Method Definition

        /// <summary>
        /// Delegate types for Invoke and BeginInvoke; each matches the signature of the method it
        /// re-enters on the UI thread.
        /// </summary>
        private delegate void DelegateOnControlRawDataReaderEvtFileState(object sender, Control.RawDataFileStateEventArgs e);
        private delegate void DelegateSetCurrentTask(Control.enState task);
        private delegate void DelegateOnControlEvtMode(Control.ModeEventArgs obj);
        private delegate void DelegateOnControlEvtTaskState(Control.StateEventArgs obj);
        private delegate void DelegateOnControlEvtPossibleActions(Control.PossibleActionEventArgs obj);
        private delegate void DelegateShowError(string caption, string message, string exceptionInfo);
        private delegate void DelegateShowUpdateAvailable(string newVersion);

        #endregion
    }
}
