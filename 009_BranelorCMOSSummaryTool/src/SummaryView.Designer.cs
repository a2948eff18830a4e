using System;
using System.ComponentModel;
using System.Windows.Forms;
using Branelor.CMOS.SummaryTool.Properties;
using Branelor.FormsTools;
namespace Branelor.CMOS.SummaryTool
{
	partial class SummaryView
	{
		private IContainer components = null;
        private SplitContainer splitContainerBack;
        private ToolStrip toolStrip;
        private SplitContainer splitContainerFront;
        private ToolStrip toolStripActivity;
        private ToolStripButton toolStripButtonPreviousEvent;
        private ToolStripButton toolStripButtonNextEvent;
        private ToolStripLabel toolStripLabelPreInterval1;
        private ToolStripNumericUpDown toolStripNumericUpDownPreInterval;
        private ToolStripLabel toolStripLabelPostInterval1;
        private ToolStripNumericUpDown toolStripNumericUpDownPostInterval;	   
		private TabControl tabControl;
        private TabPage tabPageActivityDisplay;
		private TabPage tabPageEventDisplay;
		
        private ToolStripButton toolStripButtonNavigateManual;
		private ToolStripButton toolStripButtonNavigateEvents;
		private ToolStripSeparator toolStripSeparator2;         
        private ToolStripButton toolStripButtonCreateSummary;
	    private ToolStripButton toolStripButtonOpenSettingsDialog;
	    private ToolStripLabel toolStripLabelPostInterval2;
	    private ToolStripLabel toolStripLabelPreInterval2;

	    protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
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
		    this.splitContainerBack = new System.Windows.Forms.SplitContainer();
		    this.splitContainerFront = new System.Windows.Forms.SplitContainer();
            this.tabControl = new System.Windows.Forms.TabControl();
		    this.tabPageActivityDisplay = new System.Windows.Forms.TabPage();
		    this.toolStripActivity = new System.Windows.Forms.ToolStrip();
		    this.toolStripButtonNavigateManual = new System.Windows.Forms.ToolStripButton();
		    this.toolStripButtonNavigateEvents = new System.Windows.Forms.ToolStripButton();
		    this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
		    this.toolStripButtonPreviousEvent = new System.Windows.Forms.ToolStripButton();
		    this.toolStripButtonNextEvent = new System.Windows.Forms.ToolStripButton();
		    this.toolStripLabelPreInterval1 = new System.Windows.Forms.ToolStripLabel();
		    this.toolStripNumericUpDownPreInterval = new Branelor.FormsTools.ToolStripNumericUpDown();
		    this.toolStripLabelPreInterval2 = new System.Windows.Forms.ToolStripLabel();
		    this.toolStripLabelPostInterval1 = new System.Windows.Forms.ToolStripLabel();
		    this.toolStripNumericUpDownPostInterval = new Branelor.FormsTools.ToolStripNumericUpDown();
		    this.toolStripLabelPostInterval2 = new System.Windows.Forms.ToolStripLabel();
		    this.tabPageEventDisplay = new System.Windows.Forms.TabPage();
		    this.toolStrip = new System.Windows.Forms.ToolStrip();
		    this.toolStripButtonCreateSummary = new System.Windows.Forms.ToolStripButton();
		    this.toolStripButtonOpenSettingsDialog = new System.Windows.Forms.ToolStripButton();
		    ((System.ComponentModel.ISupportInitialize)(this.splitContainerBack)).BeginInit();
		    this.splitContainerBack.Panel2.SuspendLayout();
		    this.splitContainerBack.SuspendLayout();
		    ((System.ComponentModel.ISupportInitialize)(this.splitContainerFront)).BeginInit();
		    this.splitContainerFront.Panel1.SuspendLayout();
		    this.splitContainerFront.SuspendLayout();
		    this.tabControl.SuspendLayout();
		    this.tabPageActivityDisplay.SuspendLayout();
		    this.toolStripActivity.SuspendLayout();
		    this.toolStrip.SuspendLayout();
		    this.SuspendLayout();
		    // 
		    // splitContainerBack
		    // 
		    this.splitContainerBack.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		    this.splitContainerBack.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.splitContainerBack.Location = new System.Drawing.Point(0, 31);
		    this.splitContainerBack.Name = "splitContainerBack";
		    this.splitContainerBack.Orientation = System.Windows.Forms.Orientation.Horizontal;
		    // 
		    // splitContainerBack.Panel2
		    // 
		    this.splitContainerBack.Panel2.Controls.Add(this.splitContainerFront);
		    this.splitContainerBack.Size = new System.Drawing.Size(579, 462);
		    this.splitContainerBack.SplitterDistance = 104;
		    this.splitContainerBack.TabIndex = 1;
		    // 
		    // splitContainerFront
		    // 
		    this.splitContainerFront.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		    this.splitContainerFront.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.splitContainerFront.Location = new System.Drawing.Point(0, 0);
		    this.splitContainerFront.Name = "splitContainerFront";
		    this.splitContainerFront.Orientation = System.Windows.Forms.Orientation.Horizontal;
		    // 
		    // splitContainerFront.Panel1
		    // 
		    this.splitContainerFront.Panel1.Controls.Add(this.tabControl);
		    this.splitContainerFront.Size = new System.Drawing.Size(579, 354);
		    this.splitContainerFront.SplitterDistance = 196;
		    this.splitContainerFront.TabIndex = 0;
		    // 
		    // tabControl
		    // 
		    this.tabControl.Controls.Add(this.tabPageActivityDisplay);
		    this.tabControl.Controls.Add(this.tabPageEventDisplay);
		    this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
		    this.tabControl.Location = new System.Drawing.Point(0, 0);
		    this.tabControl.Name = "tabControl";
		    this.tabControl.SelectedIndex = 0;
		    this.tabControl.Size = new System.Drawing.Size(577, 194);
		    this.tabControl.TabIndex = 0;
		    // 
		    // tabPageActivityDisplay
		    // 
		    this.tabPageActivityDisplay.BackColor = System.Drawing.SystemColors.Control;
		    this.tabPageActivityDisplay.Controls.Add(this.toolStripActivity);
		    this.tabPageActivityDisplay.Location = new System.Drawing.Point(4, 22);
		    this.tabPageActivityDisplay.Name = "tabPageActivityDisplay";
		    this.tabPageActivityDisplay.Padding = new System.Windows.Forms.Padding(3);
		    this.tabPageActivityDisplay.Size = new System.Drawing.Size(569, 168);
		    this.tabPageActivityDisplay.TabIndex = 0;
		    this.tabPageActivityDisplay.Text = "Explore Activity";
		    // 
		    // toolStripActivity
		    // 
		    this.toolStripActivity.BackColor = System.Drawing.SystemColors.Control;
		    this.toolStripActivity.Dock = System.Windows.Forms.DockStyle.Bottom;
		    this.toolStripActivity.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonNavigateManual,
            this.toolStripButtonNavigateEvents,
            this.toolStripSeparator2,
            this.toolStripButtonPreviousEvent,
            this.toolStripButtonNextEvent,
            this.toolStripLabelPreInterval1,
            this.toolStripNumericUpDownPreInterval,
            this.toolStripLabelPreInterval2,
            this.toolStripLabelPostInterval1,
            this.toolStripNumericUpDownPostInterval,
            this.toolStripLabelPostInterval2});
		    this.toolStripActivity.Location = new System.Drawing.Point(3, 134);
		    this.toolStripActivity.Name = "toolStripActivity";
		    this.toolStripActivity.Size = new System.Drawing.Size(563, 31);
		    this.toolStripActivity.TabIndex = 0;
		    this.toolStripActivity.Text = "toolStrip1";
		    // 
		    // toolStripButtonNavigateManual
		    // 
		    this.toolStripButtonNavigateManual.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.toolStripButtonNavigateManual.Image = global::Branelor.CMOS.SummaryTool.Properties.Resources.CMOS_MEA_Control_interval_manual_24;
		    this.toolStripButtonNavigateManual.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.toolStripButtonNavigateManual.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.toolStripButtonNavigateManual.Name = "toolStripButtonNavigateManual";
		    this.toolStripButtonNavigateManual.Size = new System.Drawing.Size(28, 28);
		    this.toolStripButtonNavigateManual.ToolTipText = "Explore manually defined Interval";
		    this.toolStripButtonNavigateManual.Click += new System.EventHandler(this.OnToolStripButtonNavigateManualClick);
		    // 
		    // toolStripButtonNavigateEvents
		    // 
		    this.toolStripButtonNavigateEvents.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.toolStripButtonNavigateEvents.Image = global::Branelor.CMOS.SummaryTool.Properties.Resources.CMOS_MEA_Control_interval_auto_24;
		    this.toolStripButtonNavigateEvents.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.toolStripButtonNavigateEvents.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.toolStripButtonNavigateEvents.Name = "toolStripButtonNavigateEvents";
		    this.toolStripButtonNavigateEvents.Size = new System.Drawing.Size(28, 28);
		    this.toolStripButtonNavigateEvents.ToolTipText = "Explore event based";
            this.toolStripButtonNavigateEvents.Click += new System.EventHandler(this.OnToolStripButtonNavigateEventsClick);
		    // 
		    // toolStripSeparator2
		    // 
		    this.toolStripSeparator2.Name = "toolStripSeparator2";
		    this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
		    // 
		    // toolStripButtonPreviousEvent
		    // 
		    this.toolStripButtonPreviousEvent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.toolStripButtonPreviousEvent.Image = global::Branelor.CMOS.SummaryTool.Properties.Resources.CMOS_MEA_Control_step_backward_24;
		    this.toolStripButtonPreviousEvent.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.toolStripButtonPreviousEvent.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.toolStripButtonPreviousEvent.Name = "toolStripButtonPreviousEvent";
		    this.toolStripButtonPreviousEvent.Size = new System.Drawing.Size(28, 28);
		    this.toolStripButtonPreviousEvent.ToolTipText = "Go to previous Event";
		    this.toolStripButtonPreviousEvent.Click += new System.EventHandler(this.OnToolStripButtonPreviousEventClick);
		    // 
		    // toolStripButtonNextEvent
		    // 
		    this.toolStripButtonNextEvent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.toolStripButtonNextEvent.Image = global::Branelor.CMOS.SummaryTool.Properties.Resources.CMOS_MEA_Control_step_forward_24;
		    this.toolStripButtonNextEvent.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.toolStripButtonNextEvent.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.toolStripButtonNextEvent.Name = "toolStripButtonNextEvent";
		    this.toolStripButtonNextEvent.Size = new System.Drawing.Size(28, 28);
		    this.toolStripButtonNextEvent.ToolTipText = "Go to next Event";
		    this.toolStripButtonNextEvent.Click += new System.EventHandler(this.OnToolStripButtonNextEventClick);
		    // 
		    // toolStripLabelPreInterval1
		    // 
		    this.toolStripLabelPreInterval1.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
		    this.toolStripLabelPreInterval1.Name = "toolStripLabelPreInterval1";
		    this.toolStripLabelPreInterval1.Size = new System.Drawing.Size(24, 31);
		    this.toolStripLabelPreInterval1.Text = "Pre";
		    // 
		    // toolStripNumericUpDownPreInterval
		    // 
		    this.toolStripNumericUpDownPreInterval.DecimalPlaces = 0;
		    this.toolStripNumericUpDownPreInterval.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
		    this.toolStripNumericUpDownPreInterval.Margin = new System.Windows.Forms.Padding(0);
		    this.toolStripNumericUpDownPreInterval.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
		    this.toolStripNumericUpDownPreInterval.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
		    this.toolStripNumericUpDownPreInterval.Name = "toolStripNumericUpDownPreInterval";
		    this.toolStripNumericUpDownPreInterval.Size = new System.Drawing.Size(41, 31);
		    this.toolStripNumericUpDownPreInterval.Text = "5";
		    this.toolStripNumericUpDownPreInterval.ToolTipText = "Define Pre Event Interval";
		    this.toolStripNumericUpDownPreInterval.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
		    this.toolStripNumericUpDownPreInterval.ValueChanged += new System.EventHandler(this.OnToolStripNumericUpDownIntervalValueChanged);
		    // 
		    // toolStripLabelPreInterval2
		    // 
		    this.toolStripLabelPreInterval2.Margin = new System.Windows.Forms.Padding(0);
		    this.toolStripLabelPreInterval2.Name = "toolStripLabelPreInterval2";
		    this.toolStripLabelPreInterval2.Size = new System.Drawing.Size(23, 31);
		    this.toolStripLabelPreInterval2.Text = "ms";
		    // 
		    // toolStripLabelPostInterval1
		    // 
		    this.toolStripLabelPostInterval1.Margin = new System.Windows.Forms.Padding(5, 0, 0, 0);
		    this.toolStripLabelPostInterval1.Name = "toolStripLabelPostInterval1";
		    this.toolStripLabelPostInterval1.Size = new System.Drawing.Size(30, 31);
		    this.toolStripLabelPostInterval1.Text = "Post";
		    // 
		    // toolStripNumericUpDownPostInterval
		    // 
		    this.toolStripNumericUpDownPostInterval.DecimalPlaces = 0;
		    this.toolStripNumericUpDownPostInterval.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
		    this.toolStripNumericUpDownPostInterval.Margin = new System.Windows.Forms.Padding(0);
		    this.toolStripNumericUpDownPostInterval.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
		    this.toolStripNumericUpDownPostInterval.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
		    this.toolStripNumericUpDownPostInterval.Name = "toolStripNumericUpDownPostInterval";
		    this.toolStripNumericUpDownPostInterval.Size = new System.Drawing.Size(41, 31);
		    this.toolStripNumericUpDownPostInterval.Text = "50";
		    this.toolStripNumericUpDownPostInterval.ToolTipText = "Define Post Event Interval";
		    this.toolStripNumericUpDownPostInterval.Value = new decimal(new int[] {
            50,
            0,
            0,
            0});
		    this.toolStripNumericUpDownPostInterval.ValueChanged += new System.EventHandler(this.OnToolStripNumericUpDownIntervalValueChanged);
		    // 
		    // toolStripLabelPostInterval2
		    // 
		    this.toolStripLabelPostInterval2.Margin = new System.Windows.Forms.Padding(0);
		    this.toolStripLabelPostInterval2.Name = "toolStripLabelPostInterval2";
		    this.toolStripLabelPostInterval2.Size = new System.Drawing.Size(23, 31);
		    this.toolStripLabelPostInterval2.Text = "ms";
		    // 
		    // tabPageEventDisplay
		    // 
		    this.tabPageEventDisplay.Location = new System.Drawing.Point(4, 22);
		    this.tabPageEventDisplay.Name = "tabPageEventDisplay";
		    this.tabPageEventDisplay.Padding = new System.Windows.Forms.Padding(3);
		    this.tabPageEventDisplay.Size = new System.Drawing.Size(569, 168);
		    this.tabPageEventDisplay.TabIndex = 1;
		    this.tabPageEventDisplay.Text = "Events";
		    this.tabPageEventDisplay.UseVisualStyleBackColor = true;
		    // 
		    // toolStrip
		    // 
		    this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
		    this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonCreateSummary,
            this.toolStripButtonOpenSettingsDialog});
		    this.toolStrip.Location = new System.Drawing.Point(0, 0);
		    this.toolStrip.Name = "toolStrip";
		    this.toolStrip.Size = new System.Drawing.Size(579, 31);
		    this.toolStrip.TabIndex = 0;
		    this.toolStrip.Text = "toolStrip";
		    // 
		    // toolStripButtonCreateSummary
		    // 
		    this.toolStripButtonCreateSummary.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.toolStripButtonCreateSummary.Image = global::Branelor.CMOS.SummaryTool.Properties.Resources.CMOS_MEA_Control_process;
		    this.toolStripButtonCreateSummary.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.toolStripButtonCreateSummary.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.toolStripButtonCreateSummary.Name = "toolStripButtonCreateSummary";
		    this.toolStripButtonCreateSummary.Size = new System.Drawing.Size(28, 28);
		    this.toolStripButtonCreateSummary.Text = "Create Summary";
		    this.toolStripButtonCreateSummary.ToolTipText = "Create Summary";
		    this.toolStripButtonCreateSummary.Click += new System.EventHandler(this.OnToolStripButtonCreateSummaryClick);
		    // 
		    // toolStripButtonOpenSettingsDialog
		    // 
		    this.toolStripButtonOpenSettingsDialog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
		    this.toolStripButtonOpenSettingsDialog.Image = global::Branelor.CMOS.SummaryTool.Properties.Resources.CMOS_MEA_Control_settings;
		    this.toolStripButtonOpenSettingsDialog.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
		    this.toolStripButtonOpenSettingsDialog.ImageTransparentColor = System.Drawing.Color.Magenta;
		    this.toolStripButtonOpenSettingsDialog.Name = "toolStripButtonOpenSettingsDialog";
		    this.toolStripButtonOpenSettingsDialog.Size = new System.Drawing.Size(28, 28);
		    this.toolStripButtonOpenSettingsDialog.Text = "Open Settings Dialog";
		    this.toolStripButtonOpenSettingsDialog.Click += new System.EventHandler(this.OnToolStripOpenSettingsDialogClick);
		    // 
		    // SummaryView
		    // 
		    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.Controls.Add(this.splitContainerBack);
		    this.Controls.Add(this.toolStrip);
		    this.Name = "SummaryView";
		    this.Size = new System.Drawing.Size(579, 493);
		    this.splitContainerBack.Panel2.ResumeLayout(false);
		    ((System.ComponentModel.ISupportInitialize)(this.splitContainerBack)).EndInit();
		    this.splitContainerBack.ResumeLayout(false);
		    this.splitContainerFront.Panel1.ResumeLayout(false);
		    ((System.ComponentModel.ISupportInitialize)(this.splitContainerFront)).EndInit();
		    this.splitContainerFront.ResumeLayout(false);
		    this.tabControl.ResumeLayout(false);
		    this.tabPageActivityDisplay.ResumeLayout(false);
		    this.tabPageActivityDisplay.PerformLayout();
		    this.toolStripActivity.ResumeLayout(false);
		    this.toolStripActivity.PerformLayout();
		    this.toolStrip.ResumeLayout(false);
		    this.toolStrip.PerformLayout();
		    this.ResumeLayout(false);
		    this.PerformLayout();

		}

        #endregion
    }
}
