/*
 * Hosts a toolbar above two nested split containers that hold a selection list, a footprint view
 * and a movie view, and turns toolbar clicks into enCommand values raised through EvtControl. The
 * owner drives the view with SetState, SetMode and SetRawDataAvailable. SetState and SetMode
 * re-run themselves on the UI thread through Invoke when called from another thread. Each of these
 * setters ends by recomputing whether the start/stop button is enabled, because that depends on
 * raw-data availability, state and mode together. SetState also forwards the new state to the
 * three child controls.
 */
using Branelor.CMOS.Base;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.NetworkExplorer
{
    public class NetworkExplorerView : UserControl, ICMosToolView
    {
        /// <summary>
        /// These delegates let SetMode and SetState pass themselves to Invoke when called off the
        /// UI thread.
        /// </summary>
        private delegate void DelegateSetMode(enProcessingMode mode);
        private delegate void DelegateSetState(enState state);

        public enum enState
        {
            Idle,
            ProcessData,
            PlayMovie,
            ExtractFootprints,
            Disabled
        }

        public enum enCommand
        {
            StartProcess,
            StopProcess,
            Export,
            Settings,
            RemoveSelectedUnit
        }

        public class ControlEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }

            public ControlEventArgs(enCommand command)
            {
                this.Command = command;
            }
        }

        private ToolStrip toolStrip1;
        private ToolStripButton toolStripButtonStartStopProcess;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton toolStripButtonSettings;
        private ToolStripButton toolStripButtonSave;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private ToolStripButton toolStripButtonRemoveSelectedUnit;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The state starts as Disabled, which the start/stop enable rule never treats as runnable.
        /// </summary>
        private enState state = enState.Disabled;
        private enProcessingMode mode = enProcessingMode.Direct;
        /// <summary>
        /// This stays false until SetRawDataAvailable is called, so the start/stop button cannot be
        /// enabled before then.
        /// </summary>
        private bool isRawDataAvailable = false;
        /// <summary>
        /// Every toolbar command goes out through this event; SendCommand null-checks it, so clicks
        /// with no subscriber are dropped.
        /// </summary>
        public event Action<ControlEventArgs> EvtControl;
        public SelectionListControl StaSelection { get; }
        public FootprintControl FootprintControl { get; }
        public MovieControl MovieControl { get; }

        /// <summary>
        /// The child controls are added only after InitializeComponent, because their
        /// split-container panels must exist first.
        /// </summary>
        public NetworkExplorerView()
        {
            this.InitializeComponent();
            this.StaSelection = new SelectionListControl { Dock = DockStyle.Fill };            
            this.FootprintControl = new FootprintControl { Dock = DockStyle.Fill };            
            this.MovieControl = new MovieControl { Dock = DockStyle.Fill };

            this.splitContainer1.Panel1.Controls.Add(this.StaSelection);
            this.splitContainer2.Panel1.Controls.Add(this.FootprintControl);
            this.splitContainer2.Panel2.Controls.Add(this.MovieControl);
        }

        public void SetMode(enProcessingMode newMode)
        {
            if (this.InvokeRequired)
                this.Invoke(new DelegateSetMode(this.SetMode), new object[] { newMode });
            else
            {
                this.mode = newMode;
                this.EnableStartStopProcessButton();
            }
        }

        public void SetRawDataAvailable(bool rawDataAvailable)
        {
            this.isRawDataAvailable = rawDataAvailable;
            this.EnableStartStopProcessButton();
        }

        private void EnableStartStopProcessButton()
        {
            // For example, with raw data present, Idle with Direct gives true, and ProcessData
            // gives true in any mode so a run can be stopped. Idle with any mode other than Direct
            // or FromResult gives false, as do PlayMovie, ExtractFootprints, Disabled and any
            // state without raw data.
            this.toolStripButtonStartStopProcess.Enabled = isRawDataAvailable && ((state == enState.ProcessData) || (state == enState.Idle && (mode == enProcessingMode.Direct || mode == enProcessingMode.FromResult)));
        }

        public void SetState(enState state)
        {
            if (this.InvokeRequired)
                this.Invoke(new DelegateSetState(this.SetState), new object[] { state });
            else
            {
                this.state = state;

                if (state == enState.ProcessData)
                {
                    this.toolStripButtonSave.Enabled = false;
                    this.toolStripButtonRemoveSelectedUnit.Enabled = false;
                    this.toolStripButtonSettings.Enabled = false;
                    // The stop icon shows that the next click sends StopProcess, since the click
                    // handler branches on ProcessData.
                    this.toolStripButtonStartStopProcess.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_stop_24;
                    this.MovieControl.SetState(MovieControl.enState.Disabled);
                }
                else if (state == enState.ExtractFootprints)
                {
                    this.toolStripButtonSave.Enabled = false;
                    this.toolStripButtonRemoveSelectedUnit.Enabled = false;
                    this.toolStripButtonSettings.Enabled = false;
                    // The recompute at the end of SetState also yields false for
                    // ExtractFootprints, so this stays off.
                    this.toolStripButtonStartStopProcess.Enabled = false;
                    this.MovieControl.SetState(MovieControl.enState.Disabled);
                }
                else if (state == enState.PlayMovie)
                {
                    // PlayMovie keeps the start/stop icon and leaves its enabled flag to the
                    // shared rule, which turns it off.
                    this.toolStripButtonSettings.Enabled = false;
                    this.toolStripButtonRemoveSelectedUnit.Enabled = false;
                    this.toolStripButtonSave.Enabled = false;
                    this.MovieControl.SetState(MovieControl.enState.PlayMovie);
                }
                else if (state == enState.Idle)
                {
                    this.toolStripButtonSettings.Enabled = true;
                    this.toolStripButtonRemoveSelectedUnit.Enabled = true;
                    this.toolStripButtonSave.Enabled = true;
                    // Restores the process icon set by the designer, so a click from Idle sends
                    // StartProcess.
                    this.toolStripButtonStartStopProcess.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_process;
                    this.MovieControl.SetState(MovieControl.enState.Idle);
                }
                else if (state == enState.Disabled)
                {
                    // Disabled does not reset the icon; the shared rule below turns the button
                    // off.
                    this.toolStripButtonSave.Enabled = false;
                    this.toolStripButtonRemoveSelectedUnit.Enabled = false;
                    this.toolStripButtonSettings.Enabled = false;
                    this.MovieControl.SetState(MovieControl.enState.Disabled);
                }

                // This runs after every branch, so the shared rule always has the final say on the
                // start/stop button.
                this.EnableStartStopProcessButton();
                // The children receive this view's own enState value, not a translated one.
                this.StaSelection.SetState(state);
                this.FootprintControl.SetState(state);
            }
        }

        private void SendCommand(enCommand command)
        {
            if (this.EvtControl != null)
                this.EvtControl(new ControlEventArgs(command));
        }

        /// <summary>
        /// A click in any state other than ProcessData or Idle sends nothing.
        /// </summary>
        private void OnToolStripButtonStartStopProcessClick(object sender, EventArgs e)
        {
            if (this.state == enState.ProcessData)
                this.SendCommand(enCommand.StopProcess);
            else if (this.state == enState.Idle)
                this.SendCommand(enCommand.StartProcess);
        }

        private void OnToolStripButtonOpenSettingsDialogClick(object sender, EventArgs e)
        {
            this.SendCommand(enCommand.Settings);
        }

        private void OnToolStripButtonExportClick(object sender, EventArgs e)
        {
            this.SendCommand(enCommand.Export);
        }

        private void OnToolStripButtonRemoveSelectedUnitClick(object sender, EventArgs e)
        {
            this.SendCommand(enCommand.RemoveSelectedUnit);
        }

        /// <summary>
        /// Disposes the designer container when disposing, then lets the base class release the
        /// control and its children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and two split containers, with splitContainer2 nested in Panel2 of
        /// splitContainer1; the constructor then fills the remaining panels.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new ToolStrip();
            this.toolStripButtonStartStopProcess = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripButtonRemoveSelectedUnit = new ToolStripButton();
            this.toolStripButtonSave = new ToolStripButton();
            this.toolStripButtonSettings = new ToolStripButton();
            this.splitContainer1 = new SplitContainer();
            this.splitContainer2 = new SplitContainer();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = SystemColors.Control;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
                this.toolStripButtonStartStopProcess,
                this.toolStripSeparator1,
                this.toolStripButtonRemoveSelectedUnit,
                this.toolStripButtonSave,
                this.toolStripButtonSettings});
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(885, 31);
            this.toolStrip1.TabIndex = 3;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonStartStopProcess
            // 
            this.toolStripButtonStartStopProcess.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStartStopProcess.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_process;
            this.toolStripButtonStartStopProcess.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonStartStopProcess.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonStartStopProcess.Name = "toolStripButtonStartStopProcess";
            this.toolStripButtonStartStopProcess.Size = new Size(28, 28);
            this.toolStripButtonStartStopProcess.Text = "toolStripButton1";
            this.toolStripButtonStartStopProcess.ToolTipText = "Reanalyze Data";
            this.toolStripButtonStartStopProcess.Click += new EventHandler(this.OnToolStripButtonStartStopProcessClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 31);
            // 
            // toolStripButtonRemoveSelectedUnit
            // 
            this.toolStripButtonRemoveSelectedUnit.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRemoveSelectedUnit.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_ClearAll;
            this.toolStripButtonRemoveSelectedUnit.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonRemoveSelectedUnit.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonRemoveSelectedUnit.Name = "toolStripButtonRemoveSelectedUnit";
            this.toolStripButtonRemoveSelectedUnit.Size = new Size(28, 28);
            this.toolStripButtonRemoveSelectedUnit.Text = "Remove Unit";
            this.toolStripButtonRemoveSelectedUnit.ToolTipText = "Remove selected Unit";
            this.toolStripButtonRemoveSelectedUnit.Click += new EventHandler(this.OnToolStripButtonRemoveSelectedUnitClick);
            // 
            // toolStripButtonSave
            // 
            this.toolStripButtonSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSave.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_save;
            this.toolStripButtonSave.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSave.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonSave.Name = "toolStripButtonSave";
            this.toolStripButtonSave.Size = new Size(28, 28);
            this.toolStripButtonSave.Text = "toolStripButton1";
            this.toolStripButtonSave.ToolTipText = "Export Data";
            this.toolStripButtonSave.Click += new EventHandler(this.OnToolStripButtonExportClick);
            // 
            // toolStripButtonSettings
            // 
            this.toolStripButtonSettings.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSettings.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_settings;
            this.toolStripButtonSettings.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonSettings.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonSettings.Name = "toolStripButtonSettings";
            this.toolStripButtonSettings.Size = new Size(28, 28);
            this.toolStripButtonSettings.Text = "toolStripButton2";
            this.toolStripButtonSettings.ToolTipText = "Open Settings Dialog";
            this.toolStripButtonSettings.Click += new EventHandler(this.OnToolStripButtonOpenSettingsDialogClick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = BorderStyle.FixedSingle;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new Point(0, 31);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new Size(885, 476);
            this.splitContainer1.SplitterDistance = 104;
            this.splitContainer1.TabIndex = 4;
            // 
            // splitContainer2
            // 
            this.splitContainer2.BorderStyle = BorderStyle.FixedSingle;
            this.splitContainer2.Dock = DockStyle.Fill;
            this.splitContainer2.Location = new Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Size = new Size(777, 476);
            this.splitContainer2.SplitterDistance = 388;
            this.splitContainer2.TabIndex = 0;
            // 
            // NetworkExplorerView
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "NetworkExplorerView";
            this.Size = new Size(885, 507);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
