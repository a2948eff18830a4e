namespace Branelor.CMOS.SpikeExplorer
{
	partial class SpikeExplorerView
	{
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.splitContainerTopBottom = new System.Windows.Forms.SplitContainer();
			this.splitContainerLeftRight = new System.Windows.Forms.SplitContainer();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonStartStopProcess = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonExport = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSettings = new System.Windows.Forms.ToolStripButton();
			this.panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerTopBottom)).BeginInit();
			this.splitContainerTopBottom.Panel1.SuspendLayout();
			this.splitContainerTopBottom.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerLeftRight)).BeginInit();
			this.splitContainerLeftRight.SuspendLayout();
			this.toolStrip.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainerTopBottom
			// 
			this.splitContainerTopBottom.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainerTopBottom.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerTopBottom.Location = new System.Drawing.Point(0, 0);
			this.splitContainerTopBottom.Name = "splitContainerTopBottom";
			this.splitContainerTopBottom.Orientation = System.Windows.Forms.Orientation.Horizontal;
			this.splitContainerTopBottom.Panel1.Controls.Add(this.splitContainerLeftRight);
			this.splitContainerTopBottom.Panel2.SizeChanged += new System.EventHandler(this.OnSplitContainerTopBottomPanel2SizeCahnged);
			this.splitContainerTopBottom.Size = new System.Drawing.Size(728, 473);
			this.splitContainerTopBottom.SplitterDistance = 297;
			this.splitContainerTopBottom.TabIndex = 0;
			// 
			// splitContainerLeftRight
			// 
			this.splitContainerLeftRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainerLeftRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerLeftRight.Location = new System.Drawing.Point(0, 0);
			this.splitContainerLeftRight.Name = "splitContainerLeftRight";
			this.splitContainerLeftRight.Size = new System.Drawing.Size(728, 297);
			this.splitContainerLeftRight.SplitterDistance = 395;
			this.splitContainerLeftRight.TabIndex = 0;
			// 
			// toolStrip
			// 
			this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripButtonStartStopProcess,
			this.toolStripSeparator1,
			this.toolStripButtonExport,
			this.toolStripButtonSettings});
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(728, 31);
			this.toolStrip.TabIndex = 1;
			this.toolStrip.Text = "toolStrip1";
			// 
			// toolStripButtonStartStopProcess
			// 
			this.toolStripButtonStartStopProcess.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonStartStopProcess.Image = global::Branelor.CMOS.SpikeExplorer.Properties.Resources.CMOS_MEA_Control_process;
			this.toolStripButtonStartStopProcess.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonStartStopProcess.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonStartStopProcess.Name = "toolStripButtonStartStopProcess";
			this.toolStripButtonStartStopProcess.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonStartStopProcess.Text = "Start Detection";
			this.toolStripButtonStartStopProcess.ToolTipText = "Process Data";
			this.toolStripButtonStartStopProcess.Click += new System.EventHandler(this.OnToolStripButtonStartStopProcessClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
			// 
			// toolStripButtonExport
			// 
			this.toolStripButtonExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonExport.Image = global::Branelor.CMOS.SpikeExplorer.Properties.Resources.CMOS_MEA_Control_save;
			this.toolStripButtonExport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonExport.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonExport.Name = "toolStripButtonExport";
			this.toolStripButtonExport.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonExport.Text = "Save spike data";
			this.toolStripButtonExport.ToolTipText = "Export Data";
			this.toolStripButtonExport.Click += new System.EventHandler(this.OnToolStripButtonExportClick);
			// 
			// toolStripButtonSettings
			// 
			this.toolStripButtonSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSettings.Image = global::Branelor.CMOS.SpikeExplorer.Properties.Resources.CMOS_MEA_Control_settings;
			this.toolStripButtonSettings.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSettings.Name = "toolStripButtonSettings";
			this.toolStripButtonSettings.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonSettings.Text = "Edit detection settings";
			this.toolStripButtonSettings.ToolTipText = "Open Settings Dialog";
			this.toolStripButtonSettings.Click += new System.EventHandler(this.OnToolStripButtonSettingsClick);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.splitContainerTopBottom);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 31);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(728, 473);
			this.panel1.TabIndex = 2;
			// 
			// SpikeExplorerView
			// 
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolStrip);
			this.Name = "SpikeExplorerView";
			this.Size = new System.Drawing.Size(728, 504);
			this.splitContainerTopBottom.Panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerTopBottom)).EndInit();
			this.splitContainerTopBottom.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerLeftRight)).EndInit();
			this.splitContainerLeftRight.ResumeLayout(false);
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.SplitContainer splitContainerTopBottom;
		private System.Windows.Forms.SplitContainer splitContainerLeftRight;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton toolStripButtonStartStopProcess;
		private System.Windows.Forms.ToolStripButton toolStripButtonSettings;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ToolStripButton toolStripButtonExport;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
	}
}
