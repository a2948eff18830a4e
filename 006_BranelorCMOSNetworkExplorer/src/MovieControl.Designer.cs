namespace Branelor.CMOS.NetworkExplorer
{
    partial class MovieControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonStepBackward = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStepForward = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelFrames = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownFramesPerStep = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.toolStripSeparatorPlay = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonMovieStartPause = new System.Windows.Forms.ToolStripButton();
            this.toolStripLabelSlowDown = new System.Windows.Forms.ToolStripLabel();
            this.toolStripNumericUpDownMovieSlowDown = new Branelor.FormsTools.ToolStripNumericUpDown();
            this.toolStripSeparatorRange = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonMovieLoop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonMovieRecord = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.toolStripButtonStepBackward,
            this.toolStripButtonStepForward,
            this.toolStripLabelFrames,
            this.toolStripNumericUpDownFramesPerStep,
            this.toolStripSeparatorPlay,
            this.toolStripButtonMovieStartPause,
            this.toolStripLabelSlowDown,
            this.toolStripNumericUpDownMovieSlowDown,
            this.toolStripSeparatorRange,
            this.toolStripButtonMovieLoop,
            this.toolStripSeparator2,
            this.toolStripButtonMovieRecord});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(481, 31);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonStepBackward
            // 
            this.toolStripButtonStepBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStepBackward.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_step_backward_24;
            this.toolStripButtonStepBackward.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonStepBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStepBackward.Name = "toolStripButtonStepBackward";
            this.toolStripButtonStepBackward.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonStepBackward.Text = "Step Backward";
            this.toolStripButtonStepBackward.Click += new System.EventHandler(this.OnToolStripButtonStepBackwardClick);
            // 
            // toolStripButtonStepForward
            // 
            this.toolStripButtonStepForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStepForward.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_step_forward_24;
            this.toolStripButtonStepForward.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonStepForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStepForward.Name = "toolStripButtonStepForward";
            this.toolStripButtonStepForward.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonStepForward.Text = "Step Forward";
            this.toolStripButtonStepForward.Click += new System.EventHandler(this.OnToolStripButtonStepForwardClick);
            // 
            // toolStripLabelFrames
            // 
            this.toolStripLabelFrames.Name = "toolStripLabelFrames";
            this.toolStripLabelFrames.Size = new System.Drawing.Size(45, 28);
            this.toolStripLabelFrames.Text = "Frames";
            // 
            // toolStripNumericUpDownFramesPerStep
            // 
            this.toolStripNumericUpDownFramesPerStep.AutoSize = false;
            this.toolStripNumericUpDownFramesPerStep.DecimalPlaces = 0;
            this.toolStripNumericUpDownFramesPerStep.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNumericUpDownFramesPerStep.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNumericUpDownFramesPerStep.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownFramesPerStep.Name = "toolStripNumericUpDownFramesPerStep";
            this.toolStripNumericUpDownFramesPerStep.Size = new System.Drawing.Size(50, 20);
            this.toolStripNumericUpDownFramesPerStep.Text = "0";
            this.toolStripNumericUpDownFramesPerStep.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownFramesPerStep.ValueChanged += new System.EventHandler(this.OnToolStripNumericUpDownFramesPerStepValueChanged);
            // 
            // toolStripSeparatorPlay
            // 
            this.toolStripSeparatorPlay.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.toolStripSeparatorPlay.Name = "toolStripSeparatorPlay";
            this.toolStripSeparatorPlay.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonMovieStartPause
            // 
            this.toolStripButtonMovieStartPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonMovieStartPause.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_play_24;
            this.toolStripButtonMovieStartPause.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonMovieStartPause.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMovieStartPause.Name = "toolStripButtonMovieStartPause";
            this.toolStripButtonMovieStartPause.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonMovieStartPause.Text = "Start/Pause Movie";
            this.toolStripButtonMovieStartPause.Click += new System.EventHandler(this.OnToolStripButtonStartStopMovieClick);
            // 
            // toolStripLabelSlowDown
            // 
            this.toolStripLabelSlowDown.Name = "toolStripLabelSlowDown";
            this.toolStripLabelSlowDown.Size = new System.Drawing.Size(66, 28);
            this.toolStripLabelSlowDown.Text = "Slow Down";
            // 
            // toolStripNumericUpDownMovieSlowDown
            // 
            this.toolStripNumericUpDownMovieSlowDown.AutoSize = false;
            this.toolStripNumericUpDownMovieSlowDown.DecimalPlaces = 0;
            this.toolStripNumericUpDownMovieSlowDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.toolStripNumericUpDownMovieSlowDown.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNumericUpDownMovieSlowDown.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownMovieSlowDown.Name = "toolStripNumericUpDownMovieSlowDown";
            this.toolStripNumericUpDownMovieSlowDown.Size = new System.Drawing.Size(50, 20);
            this.toolStripNumericUpDownMovieSlowDown.Text = "0";
            this.toolStripNumericUpDownMovieSlowDown.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this.toolStripNumericUpDownMovieSlowDown.ValueChanged += new System.EventHandler(this.OnToolStripNumericUpDownMovieSlowDownValueChanged);
            // 
            // toolStripSeparatorRange
            // 
            this.toolStripSeparatorRange.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.toolStripSeparatorRange.Name = "toolStripSeparatorRange";
            this.toolStripSeparatorRange.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonMovieLoop
            // 
            this.toolStripButtonMovieLoop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonMovieLoop.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_restart_24;
            this.toolStripButtonMovieLoop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonMovieLoop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMovieLoop.Name = "toolStripButtonMovieLoop";
            this.toolStripButtonMovieLoop.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonMovieLoop.Text = "Loop Movie";
            this.toolStripButtonMovieLoop.Click += new System.EventHandler(this.OnToolStripButtonMovieLoopClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonMovieRecord
            // 
            this.toolStripButtonMovieRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonMovieRecord.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_record_24;
            this.toolStripButtonMovieRecord.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonMovieRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMovieRecord.Name = "toolStripButtonMovieRecord";
            this.toolStripButtonMovieRecord.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonMovieRecord.Text = "Record Video";
            this.toolStripButtonMovieRecord.Click += new System.EventHandler(this.OnToolStripButtonMovieRecordClick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 31);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Size = new System.Drawing.Size(481, 369);
            this.splitContainer1.SplitterDistance = 246;
            this.splitContainer1.TabIndex = 1;
            // 
            // MovieControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "MovieControl";
            this.Size = new System.Drawing.Size(481, 400);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonStepBackward;
        private System.Windows.Forms.ToolStripButton toolStripButtonStepForward;
        private System.Windows.Forms.ToolStripLabel toolStripLabelFrames;
        private Branelor.FormsTools.ToolStripNumericUpDown toolStripNumericUpDownFramesPerStep;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorPlay;
        private System.Windows.Forms.ToolStripButton toolStripButtonMovieStartPause;
        private System.Windows.Forms.ToolStripLabel toolStripLabelSlowDown;
        private Branelor.FormsTools.ToolStripNumericUpDown toolStripNumericUpDownMovieSlowDown;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorRange;
        private System.Windows.Forms.ToolStripButton toolStripButtonMovieLoop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolStripButtonMovieRecord;
    }
}
