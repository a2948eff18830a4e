/*
 * A WinForms control that places a filter library list on the left of a split container and a
 * pipeline strip, framed by start and end pictures, above it. On the right is a settings panel
 * that both models use for detail panels. Toolbar clicks for start/stop, save and load become
 * enCommand values raised through EvtControl, while clearing the pipeline is done directly on the
 * PipeModel. SetState, SetMode and SetRawDataAvailable each hop onto the UI thread and then
 * recompute whether the start/stop button may be pressed. SetSettings swaps both models after
 * construction.
 */
using Branelor.CMOS.Base;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.CMOS.Filter.Properties;

namespace Branelor.CMOS.Filter
{
    public class FilterView : UserControl, ICMosToolView
    {
        /// <summary>
        /// The state decides which toolbar buttons and views are enabled and which image the
        /// start/stop button shows; see SetState.
        /// </summary>
        public enum enState { Idle, ProcessData, Disabled };
        public enum enCommand { StartProcess, StopProcess, ExportPipeline, ImportPipeline};

        /// <summary>
        /// Starts as Disabled, but the controls keep their designer defaults until SetState,
        /// SetMode or SetRawDataAvailable first runs.
        /// </summary>
        enState state = enState.Disabled;

        /// <summary>
        /// Only compared against enProcessingMode.Direct: starting from Idle is allowed only in
        /// that mode.
        /// </summary>
        enProcessingMode mode;

        public class ControlEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }

            public ControlEventArgs(enCommand command)
            {
                Command = command;
            }
        }

        /// <summary>
        /// Raised by SendCommand; this control only reports the request, and subscribers carry out
        /// start, stop, export and import.
        /// </summary>
        public event Action<ControlEventArgs> EvtControl;

        PipeModel _pipeModel;
        LibView _libView;
        PipeView _pipe;

        /// <summary>
        /// While false, the start/stop button stays disabled in every state.
        /// </summary>
        bool isRawDataAvailable = false;

        IContainer components;
        ImageList imageListNormal;
        Panel panelConfig;
        ImageList imageListFocus;
        ToolStrip pipelineToolStrip;
        ToolStripButton toolStripButtonDeletePipeline;
        ToolStripButton toolStripButtonSavePipeline;
        ToolStripButton toolStripButtonLoadPipeline;
        ToolStripButton toolStripButtonStartStopProcess;
        ImageList imageListNormalSmall;
        Panel panelPipe;
        PictureBox pictureBoxPipeStart;
        PictureBox pictureBoxPipeEnd;
        SplitContainer splitContainer;

        #region Constructor, Dispose, Initializer
        /// <summary>
        /// InitializeComponent must run before the settings below because it creates the image
        /// lists, splitContainer and panelPipe they use. SetPipeModel must run before the
        /// EvtItemDroped subscription because that binds _pipeModel.RemoveAt.
        /// </summary>
        public FilterView(PipeModel pipeModel, LibModel libModel)
        {
            _pipe = new PipeView();
            _libView = new LibView();
            InitializeComponent();

            ListViewGroup controlGroup = new ListViewGroup("Other Filter", HorizontalAlignment.Left);
            ListViewGroup timeGroup = new ListViewGroup("Time Filter", HorizontalAlignment.Left);
            ListViewGroup spaceGroup = new ListViewGroup("Space Filter", HorizontalAlignment.Left);
            ListViewGroup artefactGroup = new ListViewGroup("Artefact Filter", HorizontalAlignment.Left);
            ListViewGroup additionalGroup = new ListViewGroup("Other Filter", HorizontalAlignment.Left);
            
            _libView.AllowColumnReorder = true;
            _libView.AllowDrop = true;
            _libView.BackColor = System.Drawing.SystemColors.Window;
            _libView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _libView.Dock = System.Windows.Forms.DockStyle.Fill;
            _libView.Groups.AddRange(new ListViewGroup[] { controlGroup,timeGroup, spaceGroup, artefactGroup, additionalGroup });
            _libView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            _libView.LargeImageList = imageListNormal;
            _libView.Location = new System.Drawing.Point(0, 0);
            _libView.Margin = new System.Windows.Forms.Padding(0);
            _libView.MultiSelect = false;
            _libView.Name = "_libView";
            _libView.ShowItemToolTips = true;
            _libView.Size = new System.Drawing.Size(215, 498);
            _libView.SmallImageList = imageListNormalSmall;
            _libView.TabIndex = 0;
            _libView.UseCompatibleStateImageBehavior = false;
            _libView.View = System.Windows.Forms.View.SmallIcon;
            splitContainer.Panel1.Controls.Add(_libView);
                                    
            _pipe.Activation = System.Windows.Forms.ItemActivation.OneClick;
            _pipe.AllowDrop = true;
            _pipe.BackColor = System.Drawing.SystemColors.Window;
            _pipe.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _pipe.Dock = System.Windows.Forms.DockStyle.Left;
            _pipe.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            _pipe.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            _pipe.LargeImageList = imageListNormal;
            _pipe.Location = new System.Drawing.Point(16, 5);
            _pipe.Margin = new System.Windows.Forms.Padding(0);
            _pipe.MultiSelect = false;
            _pipe.Name = "_pipe";
            _pipe.OwnerDraw = true;
            _pipe.Scrollable = false;
            _pipe.ShowGroups = false;
            _pipe.ShowItemToolTips = true;
            _pipe.Size = new System.Drawing.Size(68, 34);
            _pipe.SmallImageList = imageListNormal;
            _pipe.TabIndex = 1;
            _pipe.TileSize = new System.Drawing.Size(58, 34);
            _pipe.UseCompatibleStateImageBehavior = false;
            _pipe.View = System.Windows.Forms.View.Tile;
            // WinForms docks the last-added control first, so with this order the start picture
            // docks leftmost, the pipe docks beside it and the end picture fills what remains.
            panelPipe.Controls.Add(pictureBoxPipeEnd);
            panelPipe.Controls.Add(_pipe);
            panelPipe.Controls.Add(pictureBoxPipeStart);

            // All three lists hold the same ten filters in the same order, so one image index
            // picks the matching normal, small and focused icon.
            imageListNormal.Images.AddRange(new[] { Resources.CMOS_MEA_Control_Custom_Filter_en, Resources.CMOS_MEA_Control_Gauss_Filter_en, Resources.CMOS_MEA_Control_HP_Filter_en, Resources.CMOS_MEA_Control_LP_Filter_en, Resources.CMOS_MEA_Control_Outlier_Filter_en, Resources.CMOS_MEA_Control_Scaling_Filter_en, Resources.CMOS_MEA_Control_Sharpen_Filter_en, Resources.CMOS_MEA_Control_Band_Filter_en, Resources.CMOS_MEA_Control_Notch_Filter_en, Resources.CMOS_MEA_Control_Detrend_Filter_en });
            imageListNormalSmall.Images.AddRange(new[] { Resources.CMOS_MEA_Control_Custom_Filter_en, Resources.CMOS_MEA_Control_Gauss_Filter_en, Resources.CMOS_MEA_Control_HP_Filter_en, Resources.CMOS_MEA_Control_LP_Filter_en, Resources.CMOS_MEA_Control_Outlier_Filter_en, Resources.CMOS_MEA_Control_Scaling_Filter_en, Resources.CMOS_MEA_Control_Sharpen_Filter_en, Resources.CMOS_MEA_Control_Band_Filter_en, Resources.CMOS_MEA_Control_Notch_Filter_en, Resources.CMOS_MEA_Control_Detrend_Filter_en });
            imageListFocus.Images.AddRange(new[] { Resources.CMOS_MEA_Control_Custom_Filter_active, Resources.CMOS_MEA_Control_Gauss_Filter_active, Resources.CMOS_MEA_Control_HP_Filter_active, Resources.CMOS_MEA_Control_LP_Filter_active, Resources.CMOS_MEA_Control_Outlier_Filter_active, Resources.CMOS_MEA_Control_Scaling_Filter_active, Resources.CMOS_MEA_Control_Sharpen_Filter_active, Resources.CMOS_MEA_Control_Band_Filter_active, Resources.CMOS_MEA_Control_Notch_Filter_active, Resources.CMOS_MEA_Control_Detrend_Filter_active });
            _pipe.NormalImageList = imageListNormal;
            _pipe.FocusImageList = imageListFocus;

            SetPipeModel(pipeModel);
            
            _libView.InfoPanel = panelConfig; // Set where the detail panels of the filters will be placed when created.
            // Drops reported by the library view go to the current pipe model's RemoveAt;
            // SetSettings moves this subscription when the model is replaced.
            _libView.EvtItemDroped += _pipeModel.RemoveAt;
            _libView.SetModel(libModel);

            DoubleBuffered = true;
        }

        /// <summary>
        /// The components container owns the three image lists created with it; child controls are
        /// disposed by the base class through the Controls collection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout with layout suspended until every property is set and wires each
        /// toolbar button's Click handler. Controls are added as splitContainer, panelPipe,
        /// pipelineToolStrip, so docking puts the tool strip at the top, panelPipe under it and
        /// lets splitContainer fill the rest.
        /// </summary>
        void InitializeComponent()
        {
            components = new Container();
            imageListNormal = new ImageList(components);
            imageListFocus = new ImageList(components);
            pipelineToolStrip = new ToolStrip();
            toolStripButtonStartStopProcess = new ToolStripButton();
            toolStripButtonDeletePipeline = new ToolStripButton();
            toolStripButtonSavePipeline = new ToolStripButton();
            toolStripButtonLoadPipeline = new ToolStripButton();
            imageListNormalSmall = new ImageList(components);
            panelPipe = new Panel();
            pictureBoxPipeEnd = new PictureBox();
            pictureBoxPipeStart = new PictureBox();
            splitContainer = new SplitContainer();
            panelConfig = new Panel();
            pipelineToolStrip.SuspendLayout();
            ((ISupportInitialize)pictureBoxPipeEnd).BeginInit();
            ((ISupportInitialize)pictureBoxPipeStart).BeginInit();
            ((ISupportInitialize)splitContainer).BeginInit();
            splitContainer.Panel2.SuspendLayout();
            splitContainer.SuspendLayout();
            SuspendLayout();

            // imageListNormal
            imageListNormal.ColorDepth = ColorDepth.Depth16Bit;
            imageListNormal.ImageSize = new Size(64, 32);
            imageListNormal.TransparentColor = Color.Transparent;

            // imageListFocus
            imageListFocus.ColorDepth = ColorDepth.Depth16Bit;
            imageListFocus.ImageSize = new Size(64, 32);
            imageListFocus.TransparentColor = Color.Transparent;

            // pipelineToolStrip
            pipelineToolStrip.AllowDrop = true;
            pipelineToolStrip.BackColor = SystemColors.Control;
            pipelineToolStrip.Items.AddRange(new ToolStripItem[] { toolStripButtonStartStopProcess, toolStripButtonDeletePipeline, toolStripButtonSavePipeline, toolStripButtonLoadPipeline });
            pipelineToolStrip.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            pipelineToolStrip.Location = new Point(0, 0);
            pipelineToolStrip.Name = "pipelineToolStrip";
            pipelineToolStrip.Size = new Size(535, 31);
            pipelineToolStrip.TabIndex = 2;
            pipelineToolStrip.Text = "pipelineToolStrip";

            // toolStripButtonStartStopProcess
            toolStripButtonStartStopProcess.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonStartStopProcess.Image = Resources.CMOS_MEA_Control_process;
            toolStripButtonStartStopProcess.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonStartStopProcess.ImageTransparentColor = Color.Magenta;
            toolStripButtonStartStopProcess.Name = "toolStripButtonStartStopProcess";
            toolStripButtonStartStopProcess.Size = new Size(28, 28);
            toolStripButtonStartStopProcess.Text = "Start Processing";
            toolStripButtonStartStopProcess.ToolTipText = "Process Data";
            toolStripButtonStartStopProcess.Click += OnToolStripButtonStartStopProcessClick;

            // toolStripButtonDeletePipeline
            toolStripButtonDeletePipeline.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonDeletePipeline.Image = Resources.CMOS_MEA_Control_trash;
            toolStripButtonDeletePipeline.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonDeletePipeline.ImageTransparentColor = Color.Magenta;
            toolStripButtonDeletePipeline.Name = "toolStripButtonDeletePipeline";
            toolStripButtonDeletePipeline.Size = new Size(28, 28);
            toolStripButtonDeletePipeline.Text = "Clear Filter Pipeline";
            toolStripButtonDeletePipeline.Click += OnToolStripButtonDeletePipelineClick;

            // toolStripButtonSavePipeline
            toolStripButtonSavePipeline.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonSavePipeline.Image = Resources.CMOS_MEA_Control_save;
            toolStripButtonSavePipeline.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonSavePipeline.ImageTransparentColor = Color.Magenta;
            toolStripButtonSavePipeline.Name = "toolStripButtonSavePipeline";
            toolStripButtonSavePipeline.Size = new Size(28, 28);
            toolStripButtonSavePipeline.Text = "Save Filter Pipeline";
            toolStripButtonSavePipeline.Click += OnToolStripButtonSavePipelineClick;

            // toolStripButtonLoadPipeline
            toolStripButtonLoadPipeline.DisplayStyle = ToolStripItemDisplayStyle.Image;
            toolStripButtonLoadPipeline.Image = Resources.CMOS_MEA_Control_open_file;
            toolStripButtonLoadPipeline.ImageScaling = ToolStripItemImageScaling.None;
            toolStripButtonLoadPipeline.ImageTransparentColor = Color.Magenta;
            toolStripButtonLoadPipeline.Name = "toolStripButtonLoadPipeline";
            toolStripButtonLoadPipeline.Size = new Size(28, 28);
            toolStripButtonLoadPipeline.Text = "Load Filter Pipeline";
            toolStripButtonLoadPipeline.Click += OnToolStripButtonLoadPipelineClick;

            // imageListNormalSmall
            imageListNormalSmall.ColorDepth = ColorDepth.Depth16Bit;
            imageListNormalSmall.ImageSize = new Size(48, 24);
            imageListNormalSmall.TransparentColor = Color.Transparent;

            // panelPipe
            panelPipe.AutoScroll = true;
            panelPipe.AutoScrollMargin = new Size(10, 10);
            panelPipe.BackColor = SystemColors.Window;
            panelPipe.Dock = DockStyle.Top;
            panelPipe.Location = new Point(0, 31);
            panelPipe.Margin = new Padding(10);
            panelPipe.Name = "panelPipe";
            panelPipe.Padding = new Padding(0, 5, 1, 5);
            panelPipe.Size = new Size(535, 42);
            panelPipe.TabIndex = 4;

            // pictureBoxPipeEnd
            pictureBoxPipeEnd.BackColor = Color.Gray;
            pictureBoxPipeEnd.Dock = DockStyle.Fill;
            pictureBoxPipeEnd.Image = Resources.CMOS_MEA_Control_End_Filter;
            pictureBoxPipeEnd.Location = new Point(16, 5);
            pictureBoxPipeEnd.Margin = new Padding(0);
            pictureBoxPipeEnd.Name = "pictureBoxPipeEnd";
            pictureBoxPipeEnd.Size = new Size(32, 32);
            pictureBoxPipeEnd.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBoxPipeEnd.TabIndex = 3;
            pictureBoxPipeEnd.TabStop = false;

            // pictureBoxPipeStart
            pictureBoxPipeStart.Dock = DockStyle.Left;
            pictureBoxPipeStart.Image = Resources.CMOS_MEA_Control_Start_Filter;
            pictureBoxPipeStart.InitialImage = Resources.CMOS_MEA_Control_Start_Filter;
            pictureBoxPipeStart.Location = new Point(0, 5);
            pictureBoxPipeStart.Margin = new Padding(0);
            pictureBoxPipeStart.Name = "pictureBoxPipeStart";
            pictureBoxPipeStart.Size = new Size(16, 32);
            pictureBoxPipeStart.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureBoxPipeStart.TabIndex = 2;
            pictureBoxPipeStart.TabStop = false;

            // splitContainer
            splitContainer.Dock = DockStyle.Fill;
            splitContainer.Location = new Point(0, 73);
            splitContainer.Name = "splitContainer";
            splitContainer.Panel2.Controls.Add(panelConfig);
            splitContainer.Size = new Size(535, 503);
            splitContainer.SplitterDistance = 215;
            splitContainer.TabIndex = 5;

            // panelConfig
            panelConfig.AutoScroll = true;
            panelConfig.BackColor = SystemColors.Window;
            panelConfig.BackgroundImage = Resources.CMOS_MEA_settings_background;
            panelConfig.BackgroundImageLayout = ImageLayout.None;
            panelConfig.Dock = DockStyle.Fill;
            panelConfig.Location = new Point(0, 0);
            panelConfig.Name = "panelConfig";
            panelConfig.Size = new Size(316, 503);
            panelConfig.TabIndex = 3;

            // FilterView
            Controls.Add(splitContainer);
            Controls.Add(panelPipe);
            Controls.Add(pipelineToolStrip);
            Margin = new Padding(2);
            Name = "FilterView";
            Size = new Size(535, 576);
            pipelineToolStrip.ResumeLayout(false);
            pipelineToolStrip.PerformLayout();
            ((ISupportInitialize)pictureBoxPipeEnd).EndInit();
            ((ISupportInitialize)pictureBoxPipeStart).EndInit();
            splitContainer.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainer).EndInit();
            splitContainer.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Points the new model at panelConfig for its detail panels and binds the pipe view to it;
        /// the EvtItemDroped subscription is left to the caller.
        /// </summary>
        void SetPipeModel(PipeModel pipeModel)
        {
            _pipeModel = pipeModel;
            _pipeModel.ConfigPanel = panelConfig;
            _pipe.SetModel(_pipeModel);
        }

        #endregion

        #region Dynamic Icons

        /// <summary>
        /// Invoke blocks until the call has run on the UI thread, so the mode is stored and the
        /// button updated before this returns.
        /// </summary>
        public void SetMode(enProcessingMode mode)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetMode(SetMode), new object[] { mode });
                return;
            }

            this.mode = mode;
            EnableStartStopProcessButton();
        }

        public void SetRawDataAvailable(bool rawDataAvailable)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(SetRawDataAvailable), rawDataAvailable);
                return;
            }

            this.isRawDataAvailable = rawDataAvailable;
            EnableStartStopProcessButton();
        }

        /// <summary>
        /// Enabled only when raw data is present and either processing is running (so it can be
        /// stopped) or the view is idle in Direct mode. Example: raw data present, Idle, mode not
        /// Direct gives false; Disabled gives false whatever the mode.
        /// </summary>
        private void EnableStartStopProcessButton()
        {
            toolStripButtonStartStopProcess.Enabled = isRawDataAvailable && ((state == enState.ProcessData) || (state == enState.Idle && mode == enProcessingMode.Direct));
        }

        /// <summary>
        /// Sets each button and both views for the new state; the start/stop button's Enabled is
        /// left to the recomputation at the end.
        /// </summary>
        public void SetState(enState state)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetState(SetState), new object[] { state });
                return;
            }

            this.state = state;
            switch (state)
            {
                case enState.ProcessData:
                    toolStripButtonDeletePipeline.Enabled = false;
                    toolStripButtonLoadPipeline.Enabled = false;
                    toolStripButtonSavePipeline.Enabled = false;
                    // The stop icon matches the click handler, which sends StopProcess while in
                    // ProcessData.
                    toolStripButtonStartStopProcess.Image = Resources.CMOS_MEA_Control_stop_24;
                    _pipe.Enabled = false;
                    _libView.Enabled = false;
                    break;
                case enState.Idle:
                    toolStripButtonDeletePipeline.Enabled = true;
                    toolStripButtonLoadPipeline.Enabled = true;
                    toolStripButtonSavePipeline.Enabled = true;
                    toolStripButtonStartStopProcess.Image = Resources.CMOS_MEA_Control_process;
                    _pipe.Enabled = true;
                    _libView.Enabled = true;
                    break;
                // The start/stop image keeps whatever the previous state set, and the call below
                // disables the button since neither Idle nor ProcessData holds.
                case enState.Disabled:
                    toolStripButtonDeletePipeline.Enabled = false;
                    toolStripButtonLoadPipeline.Enabled = false;
                    toolStripButtonSavePipeline.Enabled = false;
                    _pipe.Enabled = false;
                    _libView.Enabled = false;
                    break;
                default:
                    break;
            }

            // Runs after this.state is stored so the new state is what gets checked.
            EnableStartStopProcessButton();
        }

        #endregion

        #region Controls Event Handling

        /// <summary>
        /// With no subscriber the command is dropped without notice.
        /// </summary>
        void SendCommand(enCommand command)
        {
            if (EvtControl != null)
            {
                EvtControl(new ControlEventArgs(command));
            }
        }

        /// <summary>
        /// An empty pipeline skips the prompt; only a Yes clears the model, and no command is
        /// raised for this.
        /// </summary>
        void OnToolStripButtonDeletePipelineClick(object sender, EventArgs e)
        {
            if (_pipe.Items.Count > 0 && MessageBox.Show("Remove all items from filter-pipeline ?", "Clear Filter Pipeline", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                _pipeModel.Clear();
            }
        }

        /// <summary>
        /// Export and import are left entirely to the EvtControl subscriber.
        /// </summary>
        void OnToolStripButtonSavePipelineClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.ExportPipeline);
        }

        void OnToolStripButtonLoadPipelineClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.ImportPipeline);
        }

        /// <summary>
        /// The command follows the stored state rather than the button image; a click while
        /// Disabled sends nothing.
        /// </summary>
        void OnToolStripButtonStartStopProcessClick(object sender, EventArgs e)
        {
            switch (state)
            {
                case enState.Idle:
                        SendCommand(enCommand.StartProcess);
                    break;
                case enState.ProcessData:
                        SendCommand(enCommand.StopProcess);
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Delegate types let SetMode, SetSettings and SetState re-enter themselves through Invoke.
        /// </summary>
        private delegate void DelegateSetMode(enProcessingMode mode);

        private delegate void DelegateSetSettings(PipeModel pipeModel, LibModel libModel);

        /// <summary>
        /// Replaces both models on the UI thread. The drop handler is removed while _pipeModel
        /// still refers to the old model and added again for the new one, so a replaced model stops
        /// receiving drops. HideConfig is called on the new model right after it is attached.
        /// </summary>
        public void SetSettings(PipeModel pipeModel, LibModel libModel)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetSettings(SetSettings), new object[] { pipeModel, libModel });
                return;
            }

            _libView.EvtItemDroped -= _pipeModel.RemoveAt;
            SetPipeModel(pipeModel);
            pipeModel.HideConfig();
            _libView.SetModel(libModel);
            _libView.EvtItemDroped += _pipeModel.RemoveAt;
        }

        private delegate void DelegateSetState(enState state);
       
        #endregion
    }
}
