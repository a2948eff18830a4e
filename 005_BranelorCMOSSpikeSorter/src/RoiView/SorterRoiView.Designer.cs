namespace Branelor.CMOS.SpikeSorter.RoiView
{
    partial class SorterRoiView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SorterRoiView));
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonStartStopProcess = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonOverlay = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelOpacity = new System.Windows.Forms.ToolStripLabel();
            this.toolStripBranelorTrackbarAlpha = new Branelor.FormsTools.ToolStripBranelorTrackbar();
            this.toolStripButtonLoad = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonSaveRois = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonSettings = new System.Windows.Forms.ToolStripButton();
            this.panel = new System.Windows.Forms.Panel();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.splitContainerInner = new System.Windows.Forms.SplitContainer();
            this.splitContainerLog = new System.Windows.Forms.SplitContainer();
            this.groupBoxRoisInProgress = new System.Windows.Forms.GroupBox();
            this.panelRoiProgress = new System.Windows.Forms.Panel();
            this.groupBoxLog = new System.Windows.Forms.GroupBox();
            this.listBoxGlobalLog = new System.Windows.Forms.ListBox();
            this.listBoxRoi = new System.Windows.Forms.ListBox();
            this.toolStripLog = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonSaveLog = new System.Windows.Forms.ToolStripButton();
            this.groupBoxRemoteClients = new System.Windows.Forms.GroupBox();
            this.toolStrip.SuspendLayout();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerInner)).BeginInit();
            this.splitContainerInner.Panel1.SuspendLayout();
            this.splitContainerInner.Panel2.SuspendLayout();
            this.splitContainerInner.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerLog)).BeginInit();
            this.splitContainerLog.Panel1.SuspendLayout();
            this.splitContainerLog.Panel2.SuspendLayout();
            this.splitContainerLog.SuspendLayout();
            this.groupBoxRoisInProgress.SuspendLayout();
            this.groupBoxLog.SuspendLayout();
            this.toolStripLog.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonStartStopProcess,
            this.toolStripSeparator1,
            this.toolStripButtonOverlay,
            this.toolStripLabelOpacity,
            this.toolStripBranelorTrackbarAlpha,
            this.toolStripButtonLoad,
            this.toolStripButtonSaveRois,
            this.toolStripSeparator2,
            this.toolStripButtonSettings});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(716, 31);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip1";
            // 
            // toolStripButtonStartStopProcess
            // 
            this.toolStripButtonStartStopProcess.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStartStopProcess.Image = global::Branelor.CMOS.SpikeSorter.Properties.Resources.CMOS_MEA_Control_process;
            this.toolStripButtonStartStopProcess.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonStartStopProcess.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStartStopProcess.Name = "toolStripButtonStartStopProcess";
            this.toolStripButtonStartStopProcess.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonStartStopProcess.Text = "Start/Stop Process";
            this.toolStripButtonStartStopProcess.Click += new System.EventHandler(this.OnToolStripButtonStartStopProcessClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonOverlay
            // 
            this.toolStripButtonOverlay.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonOverlay.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonOverlay.Image")));
            this.toolStripButtonOverlay.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonOverlay.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonOverlay.Name = "toolStripButtonOverlay";
            this.toolStripButtonOverlay.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonOverlay.Text = "Show Activity Overlay";
            this.toolStripButtonOverlay.Click += new System.EventHandler(this.OnToolStripButtonOverlayClick);
            // 
            // toolStripLabelOpacity
            // 
            this.toolStripLabelOpacity.Name = "toolStripLabelOpacity";
            this.toolStripLabelOpacity.Size = new System.Drawing.Size(51, 28);
            this.toolStripLabelOpacity.Text = "Opacity:";
            this.toolStripLabelOpacity.Visible = false;
            // 
            // toolStripBranelorTrackbarAlpha
            // 
            this.toolStripBranelorTrackbarAlpha.Name = "toolStripBranelorTrackbarAlpha";
            this.toolStripBranelorTrackbarAlpha.Size = new System.Drawing.Size(104, 28);
            this.toolStripBranelorTrackbarAlpha.Text = "toolStripBranelorTrackbar1";
            this.toolStripBranelorTrackbarAlpha.Value = 70;
            this.toolStripBranelorTrackbarAlpha.Visible = false;
            this.toolStripBranelorTrackbarAlpha.ValueChanged += new System.EventHandler(this.OnToolStripBranelorTrackbarAlphaValueChanged);
            // 
            // toolStripButtonLoad
            // 
            this.toolStripButtonLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonLoad.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonLoad.Image")));
            this.toolStripButtonLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonLoad.Name = "toolStripButtonLoad";
            this.toolStripButtonLoad.Size = new System.Drawing.Size(37, 28);
            this.toolStripButtonLoad.Text = "Load";
            this.toolStripButtonLoad.Visible = false;
            this.toolStripButtonLoad.Click += new System.EventHandler(this.OnToolStripButtonLoadClick);
            // 
            // toolStripButtonSaveRois
            // 
            this.toolStripButtonSaveRois.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonSaveRois.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveRois.Image")));
            this.toolStripButtonSaveRois.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveRois.Name = "toolStripButtonSaveRois";
            this.toolStripButtonSaveRois.Size = new System.Drawing.Size(60, 28);
            this.toolStripButtonSaveRois.Text = "Save Rois";
            this.toolStripButtonSaveRois.Visible = false;
            this.toolStripButtonSaveRois.Click += new System.EventHandler(this.OnToolStripButtonSaveRoisClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonSettings
            // 
            this.toolStripButtonSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSettings.Image = global::Branelor.CMOS.SpikeSorter.Properties.Resources.CMOS_MEA_Control_settings;
            this.toolStripButtonSettings.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSettings.Name = "toolStripButtonSettings";
            this.toolStripButtonSettings.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSettings.Text = "Settings";
            this.toolStripButtonSettings.Click += new System.EventHandler(this.OnToolStripButtonSettingsClick);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.splitContainer);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 31);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(716, 493);
            this.panel.TabIndex = 1;
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.splitContainerInner);
            this.splitContainer.Size = new System.Drawing.Size(716, 493);
            this.splitContainer.SplitterDistance = 469;
            this.splitContainer.TabIndex = 1;
            // 
            // splitContainerInner
            // 
            this.splitContainerInner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerInner.Location = new System.Drawing.Point(0, 0);
            this.splitContainerInner.Name = "splitContainerInner";
            this.splitContainerInner.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerInner.Panel1
            // 
            this.splitContainerInner.Panel1.Controls.Add(this.splitContainerLog);
            this.splitContainerInner.Panel1.Controls.Add(this.toolStripLog);
            // 
            // splitContainerInner.Panel2
            // 
            this.splitContainerInner.Panel2.Controls.Add(this.groupBoxRemoteClients);
            this.splitContainerInner.Size = new System.Drawing.Size(243, 493);
            this.splitContainerInner.SplitterDistance = 397;
            this.splitContainerInner.TabIndex = 0;
            // 
            // splitContainerLog
            // 
            this.splitContainerLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerLog.Location = new System.Drawing.Point(0, 0);
            this.splitContainerLog.Name = "splitContainerLog";
            this.splitContainerLog.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainerLog.Panel1
            // 
            this.splitContainerLog.Panel1.Controls.Add(this.groupBoxRoisInProgress);
            // 
            // splitContainerLog.Panel2
            // 
            this.splitContainerLog.Panel2.Controls.Add(this.groupBoxLog);
            this.splitContainerLog.Size = new System.Drawing.Size(243, 366);
            this.splitContainerLog.SplitterDistance = 184;
            this.splitContainerLog.TabIndex = 3;
            // 
            // groupBoxRoisInProgress
            // 
            this.groupBoxRoisInProgress.Controls.Add(this.panelRoiProgress);
            this.groupBoxRoisInProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxRoisInProgress.Location = new System.Drawing.Point(0, 0);
            this.groupBoxRoisInProgress.Name = "groupBoxRoisInProgress";
            this.groupBoxRoisInProgress.Size = new System.Drawing.Size(243, 184);
            this.groupBoxRoisInProgress.TabIndex = 1;
            this.groupBoxRoisInProgress.TabStop = false;
            this.groupBoxRoisInProgress.Text = "ROIs in Progress";
            // 
            // panelRoiProgress
            // 
            this.panelRoiProgress.AutoScroll = true;
            this.panelRoiProgress.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelRoiProgress.Location = new System.Drawing.Point(3, 16);
            this.panelRoiProgress.Name = "panelRoiProgress";
            this.panelRoiProgress.Size = new System.Drawing.Size(237, 165);
            this.panelRoiProgress.TabIndex = 0;
            // 
            // groupBoxLog
            // 
            this.groupBoxLog.Controls.Add(this.listBoxGlobalLog);
            this.groupBoxLog.Controls.Add(this.listBoxRoi);
            this.groupBoxLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxLog.Location = new System.Drawing.Point(0, 0);
            this.groupBoxLog.Name = "groupBoxLog";
            this.groupBoxLog.Size = new System.Drawing.Size(243, 178);
            this.groupBoxLog.TabIndex = 0;
            this.groupBoxLog.TabStop = false;
            this.groupBoxLog.Text = "Log";
            // 
            // listBoxGlobalLog
            // 
            this.listBoxGlobalLog.FormattingEnabled = true;
            this.listBoxGlobalLog.HorizontalScrollbar = true;
            this.listBoxGlobalLog.Location = new System.Drawing.Point(141, 19);
            this.listBoxGlobalLog.Name = "listBoxGlobalLog";
            this.listBoxGlobalLog.Size = new System.Drawing.Size(120, 186);
            this.listBoxGlobalLog.TabIndex = 0;
            this.listBoxGlobalLog.Visible = false;
            // 
            // listBoxRoi
            // 
            this.listBoxRoi.FormattingEnabled = true;
            this.listBoxRoi.HorizontalScrollbar = true;
            this.listBoxRoi.Location = new System.Drawing.Point(15, 16);
            this.listBoxRoi.Name = "listBoxRoi";
            this.listBoxRoi.Size = new System.Drawing.Size(120, 186);
            this.listBoxRoi.TabIndex = 1;
            this.listBoxRoi.Visible = false;
            // 
            // toolStripLog
            // 
            this.toolStripLog.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripLog.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStripLog.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonSaveLog});
            this.toolStripLog.Location = new System.Drawing.Point(0, 366);
            this.toolStripLog.Name = "toolStripLog";
            this.toolStripLog.Size = new System.Drawing.Size(243, 31);
            this.toolStripLog.TabIndex = 2;
            this.toolStripLog.Text = "toolStrip1";
            // 
            // toolStripButtonSaveLog
            // 
            this.toolStripButtonSaveLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSaveLog.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSaveLog.Image")));
            this.toolStripButtonSaveLog.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSaveLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSaveLog.Name = "toolStripButtonSaveLog";
            this.toolStripButtonSaveLog.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSaveLog.Text = "Save Log";
            this.toolStripButtonSaveLog.Click += new System.EventHandler(this.OnToolStripButtonSaveLogClick);
            // 
            // groupBoxRemoteClients
            // 
            this.groupBoxRemoteClients.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxRemoteClients.Location = new System.Drawing.Point(0, 0);
            this.groupBoxRemoteClients.Name = "groupBoxRemoteClients";
            this.groupBoxRemoteClients.Size = new System.Drawing.Size(243, 92);
            this.groupBoxRemoteClients.TabIndex = 0;
            this.groupBoxRemoteClients.TabStop = false;
            this.groupBoxRemoteClients.Text = "Remote Sorting Clients";
            // 
            // SorterRoiView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.toolStrip);
            this.Name = "SorterRoiView";
            this.Size = new System.Drawing.Size(716, 524);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.panel.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.splitContainerInner.Panel1.ResumeLayout(false);
            this.splitContainerInner.Panel1.PerformLayout();
            this.splitContainerInner.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerInner)).EndInit();
            this.splitContainerInner.ResumeLayout(false);
            this.splitContainerLog.Panel1.ResumeLayout(false);
            this.splitContainerLog.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerLog)).EndInit();
            this.splitContainerLog.ResumeLayout(false);
            this.groupBoxRoisInProgress.ResumeLayout(false);
            this.groupBoxLog.ResumeLayout(false);
            this.toolStripLog.ResumeLayout(false);
            this.toolStripLog.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButtonSettings;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.ToolStripButton toolStripButtonStartStopProcess;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonOverlay;
        private Branelor.FormsTools.ToolStripBranelorTrackbar toolStripBranelorTrackbarAlpha;
        private System.Windows.Forms.ToolStripButton toolStripButtonLoad;
        private System.Windows.Forms.SplitContainer splitContainer;
        private System.Windows.Forms.SplitContainer splitContainerInner;
        private System.Windows.Forms.ListBox listBoxGlobalLog;
        private System.Windows.Forms.ListBox listBoxRoi;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveRois;
        private System.Windows.Forms.ToolStripLabel toolStripLabelOpacity;
        private System.Windows.Forms.ToolStrip toolStripLog;
        private System.Windows.Forms.ToolStripButton toolStripButtonSaveLog;
        private System.Windows.Forms.SplitContainer splitContainerLog;
        private System.Windows.Forms.Panel panelRoiProgress;
        private System.Windows.Forms.GroupBox groupBoxRoisInProgress;
        private System.Windows.Forms.GroupBox groupBoxLog;
        private System.Windows.Forms.GroupBox groupBoxRemoteClients;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
    }
}
