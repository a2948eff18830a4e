/*
 * Hosts the spike sorter's two tabbed child views, one for processing regions of interest and one
 * for sorting results, and acts as the single relay for their commands. Each child's EvtControl is
 * translated into this control's own enCommand and raised again through EvtControl, so an owner
 * handles one event type for both views. State, mode and raw-data availability calls from the
 * owner are forwarded to both children, while Finish reaches only the processing view. Tab
 * switches move themselves onto the UI thread, and disposing the control disposes both children.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter.Distributed;
using Branelor.CMOS.SpikeSorter.ResultsView;
using Branelor.CMOS.SpikeSorter.RoiView;
using Branelor.CMOS.SpikeSorter.Settings;

namespace Branelor.CMOS.SpikeSorter
{
    public class SpikeSorterView : UserControl
    {
        #region constructor/destructor

        /// <summary>
        /// The designer layout must exist before the child views are added to its tab pages. The
        /// client manager goes only to the processing view, and the settings go only to the results
        /// view.
        /// </summary>
        public SpikeSorterView(SettingsSpikeSorterCollection settings, SorterClientManager clientManager)
        {
            InitializeComponent();
            Settings = settings;
                              
            ProcessingView = new SorterRoiView(clientManager) {Dock = DockStyle.Fill};
            tabPageProcessing.Controls.Add(ProcessingView);
            ProcessingView.EvtControl += OnRoiViewEvtControl;

            ResultsView = new SorterResultsView(Settings) { Dock = DockStyle.Fill };
            tabPageResults.Controls.Add(ResultsView);
            ResultsView.EvtControl += OnResultsViewEvtControl;

            // set to processing view before data playback
            tabControl.SelectedIndex = 0;

        }

        #endregion
      
        #region properties and events

        /// <summary>
        /// Shared with the results view and read again on each Export command, so a change to
        /// ExportFormat takes effect on the next export.
        /// </summary>
        public SettingsSpikeSorterCollection Settings { get;  }

        public SorterRoiView ProcessingView { get;  }

        public SorterResultsView ResultsView { get;  }

        #endregion

        #region events

        /// <summary>
        /// Commands raised again to the owner; several child commands map onto one value, as both
        /// views' load commands become LoadUnitsFromXml.
        /// </summary>
        public enum enCommand
        {
            StartSortingProcess,
            StopSortingProcess,
            StartRoiProcess,
            StopRoiProcess,
            MergeRois,
            Settings,
            ToggleRoiOverlay,
            LoadUnitsFromXml,
            SaveUnitsToXml,
            SaveRoisToXml,
            LoadFromHdf5,
            SaveToHdf5,
            SaveToCsv,
            GetSpikeCountMap,
            RunConsistencyUpdate,
            RunRedundancyRemoval
        }
        public class ControlEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }
            public ControlEventArgs(enCommand command)
            {
                Command = command;
            }
        }
        /// <summary>
        /// Raised synchronously on whichever thread the child view raised its own event; with no
        /// subscriber, commands are dropped.
        /// </summary>
        public event EventHandler<ControlEventArgs> EvtControl;
        /// <summary>
        /// Translates results-view commands one to one, except Export, which picks SaveToHdf5 or
        /// SaveToCsv from the current export format and sends nothing for any other format. A
        /// results command with no case here throws ArgumentOutOfRangeException back into the
        /// results view's raise call.
        /// </summary>
        private void OnResultsViewEvtControl(object sender, SorterResultsView.ControlEventArgs e)
        {
            switch (e.Command)
            {
                case SorterResultsView.enCommand.StartProcess:
                    SendCommand(enCommand.StartSortingProcess);
                    break;
                case SorterResultsView.enCommand.StopProcess:
                    SendCommand(enCommand.StopSortingProcess);
                    break;
                case SorterResultsView.enCommand.Settings:
                    SendCommand(enCommand.Settings);
                    break;
                case SorterResultsView.enCommand.LoadFromXml:
                    SendCommand(enCommand.LoadUnitsFromXml);
                    break;
                case SorterResultsView.enCommand.SaveToXml:
                    SendCommand(enCommand.SaveUnitsToXml);
                    break;
                case SorterResultsView.enCommand.LoadFromHdf5:
                    SendCommand(enCommand.LoadFromHdf5);
                    break;
                case SorterResultsView.enCommand.Export:
                    if (Settings.SpikeSorter.ExportFormat == SettingsToolBase.enExportFormat.Hdf5)
                        SendCommand(enCommand.SaveToHdf5);
                    else if (Settings.SpikeSorter.ExportFormat == SettingsToolBase.enExportFormat.CSV)
                        SendCommand(enCommand.SaveToCsv);
                    break;
                case SorterResultsView.enCommand.GetSpikeCountMap:
                    SendCommand(enCommand.GetSpikeCountMap);
                    break;
                case SorterResultsView.enCommand.RunConsistencyUpdate:
                    SendCommand(enCommand.RunConsistencyUpdate);
                    break;
                case SorterResultsView.enCommand.RunRedundancyRemoval:
                    SendCommand(enCommand.RunRedundancyRemoval);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Unlike the results handler, a processing-view command not listed here is ignored rather
        /// than thrown. Load and Settings share their outgoing values with the results view, so the
        /// owner cannot tell which tab sent them.
        /// </summary>
        private void OnRoiViewEvtControl(object sender, SorterRoiView.ControlEventArgs e)
        {
            if( e.Command == SorterRoiView.enCommand.Settings)
                SendCommand(enCommand.Settings);
            else if (e.Command == SorterRoiView.enCommand.StartProcess )
                SendCommand(enCommand.StartRoiProcess);
            else if(e.Command == SorterRoiView.enCommand.StopProcess )
                SendCommand(enCommand.StopRoiProcess);
            else if (e.Command == SorterRoiView.enCommand.SetOverlay)
                SendCommand(enCommand.ToggleRoiOverlay);
            else if (e.Command == SorterRoiView.enCommand.Load)
                SendCommand(enCommand.LoadUnitsFromXml);
            else if (e.Command == SorterRoiView.enCommand.SaveRois)
                SendCommand(enCommand.SaveRoisToXml);
            else if (e.Command == SorterRoiView.enCommand.MergeRois)
                SendCommand(enCommand.MergeRois);
        }

        private void SendCommand(enCommand command)
        {
            // The sender is always this control, not the child view that raised the original
            // command.
            EvtControl?.Invoke(this, new ControlEventArgs(command));
        }

        #endregion

        #region public functions

        /// <summary>
        /// Only the processing view is finished; the results view is left as is.
        /// </summary>
        public void Finish()
        {
            ProcessingView.Finish();
        }

        public enum enState
        {
            Idle,
            ProcessData,
            Disabled
        }

        /// <summary>
        /// Each state is mapped to the same-named state of both child views, processing view first;
        /// a value outside the three listed does nothing.
        /// </summary>
        public void SetState(enState state)
        {
            if (state == enState.Idle)
            {
                ProcessingView.SetState(SorterRoiView.enState.Idle);
                ResultsView.SetState(SorterResultsView.enState.Idle);
            }
            else if (state == enState.ProcessData)
            {
                ProcessingView.SetState(SorterRoiView.enState.ProcessData);
                ResultsView.SetState(SorterResultsView.enState.ProcessData);
            }
            else if (state == enState.Disabled)
            {
                ProcessingView.SetState(SorterRoiView.enState.Disabled);
                ResultsView.SetState(SorterResultsView.enState.Disabled);
            }
        }        

        /// <summary>
        /// Both children receive the same mode, processing view first.
        /// </summary>
        public void SetMode(enProcessingMode mode)
        {
            ProcessingView.SetMode(mode);
            ResultsView.SetMode(mode);
        }

        /// <summary>
        /// Both views get the same flag, so they agree on whether raw data is present.
        /// </summary>
        public void SetRawDataAvailable(bool rawDataAvailable)
        {
            ProcessingView.SetRawDataAvailable(rawDataAvailable);
            ResultsView.SetRawDataAvailable(rawDataAvailable);
        }
        
        /// <summary>
        /// force switch to processing view
        /// </summary>
        public void ShowProcessingView()
        {
            // When called from a worker thread, the switch is queued onto the UI thread with
            // BeginInvoke, and this call returns at once without waiting for the tab to change.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowView(ShowProcessingView));
                return;
            }

            // Index 0 is the Processing tab because tabPageProcessing is added to tabControl first
            // in InitializeComponent.
            tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// force switch to results view
        /// </summary>
        public void ShowResultsView()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowView(ShowResultsView));
                return;
            }

            // Index 1 is the Results tab, added second.
            tabControl.SelectedIndex = 1;
        }

        #endregion        

        #region destructor and disposing

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The child views are disposed only when disposing: from the finalizer their images,
            // sockets and window handles may be finalized already. The null checks cover a failure
            // in the constructor before they were created.
            if (disposing)
            {
                ProcessingView?.Dispose();
                ResultsView?.Dispose();
            }
            
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Matches the parameterless signature of both Show methods, so either can be passed to
        /// BeginInvoke.
        /// </summary>
        private delegate void DelegateShowView();

        #endregion        

        #region Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tabControl = new TabControl();
            tabPageProcessing = new TabPage();
            tabPageResults = new TabPage();
            tabControl.SuspendLayout();
            SuspendLayout();
            tabControl.Controls.Add(tabPageProcessing);
            tabControl.Controls.Add(tabPageResults);
            tabControl.Dock = DockStyle.Fill;
            tabControl.Location = new System.Drawing.Point(0, 0);
            tabControl.Name = "tabControl";
            tabControl.SelectedIndex = 0;
            tabControl.Size = new System.Drawing.Size(447, 606);
            tabControl.TabIndex = 0;
            tabPageProcessing.BackColor = System.Drawing.SystemColors.Control;
            tabPageProcessing.Location = new System.Drawing.Point(4, 22);
            tabPageProcessing.Name = "tabPageProcessing";
            tabPageProcessing.Padding = new Padding(3);
            tabPageProcessing.Size = new System.Drawing.Size(439, 580);
            tabPageProcessing.TabIndex = 0;
            tabPageProcessing.Text = "Processing";
            tabPageResults.BackColor = System.Drawing.SystemColors.Control;
            tabPageResults.Location = new System.Drawing.Point(4, 22);
            tabPageResults.Name = "tabPageResults";
            tabPageResults.Padding = new Padding(3);
            tabPageResults.Size = new System.Drawing.Size(439, 580);
            tabPageResults.TabIndex = 1;
            tabPageResults.Text = "Results";
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tabControl);
            Name = "SpikeSorterView";
            Size = new System.Drawing.Size(447, 606);
            tabControl.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Created by InitializeComponent, which the constructor calls before anything uses these
        /// fields.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageProcessing;
        private System.Windows.Forms.TabPage tabPageResults;
    }
}
