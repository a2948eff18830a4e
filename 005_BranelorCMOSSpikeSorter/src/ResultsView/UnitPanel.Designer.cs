namespace Branelor.CMOS.SpikeSorter.ResultsView
{
	partial class UnitPanel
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

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnitPanel));
			this.groupBoxCutouts = new System.Windows.Forms.GroupBox();
			this.groupBoxAmplitudeHistogram = new System.Windows.Forms.GroupBox();
			this.groupBoxSource = new System.Windows.Forms.GroupBox();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonShowHideSignal = new System.Windows.Forms.ToolStripButton();
			this.groupBoxUnit = new System.Windows.Forms.GroupBox();
			this.groupBoxTags = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanelTags = new System.Windows.Forms.FlowLayoutPanel();
			this.buttonAddTag = new System.Windows.Forms.Button();
			this.panelUnitInfo = new System.Windows.Forms.Panel();
			this.pictureBoxUnitBitmap = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.labelKurtosis = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.labelSkewness = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.labelSNR = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.labelRSTD = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.labelIsoINN = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.labelIsoIBg = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.labelSep = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.labelCoord = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.labelChannel = new System.Windows.Forms.Label();
			this.labelIndex = new System.Windows.Forms.Label();
			this.splitContainerOuter = new System.Windows.Forms.SplitContainer();
			this.splitContainerInner = new System.Windows.Forms.SplitContainer();
			this.groupBoxSource.SuspendLayout();
			this.toolStrip.SuspendLayout();
			this.groupBoxUnit.SuspendLayout();
			this.groupBoxTags.SuspendLayout();
			this.panelUnitInfo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxUnitBitmap)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerOuter)).BeginInit();
			this.splitContainerOuter.Panel1.SuspendLayout();
			this.splitContainerOuter.Panel2.SuspendLayout();
			this.splitContainerOuter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainerInner)).BeginInit();
			this.splitContainerInner.Panel1.SuspendLayout();
			this.splitContainerInner.Panel2.SuspendLayout();
			this.splitContainerInner.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBoxCutouts
			// 
			this.groupBoxCutouts.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxCutouts.Location = new System.Drawing.Point(0, 0);
			this.groupBoxCutouts.Name = "groupBoxCutouts";
			this.groupBoxCutouts.Size = new System.Drawing.Size(276, 434);
			this.groupBoxCutouts.TabIndex = 0;
			this.groupBoxCutouts.TabStop = false;
			this.groupBoxCutouts.Text = "Cutouts";
			// 
			// groupBoxAmplitudeHistogram
			// 
			this.groupBoxAmplitudeHistogram.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxAmplitudeHistogram.Location = new System.Drawing.Point(0, 0);
			this.groupBoxAmplitudeHistogram.Name = "groupBoxAmplitudeHistogram";
			this.groupBoxAmplitudeHistogram.Size = new System.Drawing.Size(289, 434);
			this.groupBoxAmplitudeHistogram.TabIndex = 0;
			this.groupBoxAmplitudeHistogram.TabStop = false;
			this.groupBoxAmplitudeHistogram.Text = "Peak Amplitude Histogram";
			// 
			// groupBoxSource
			// 
			this.groupBoxSource.Controls.Add(this.toolStrip);
			this.groupBoxSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxSource.Location = new System.Drawing.Point(0, 0);
			this.groupBoxSource.Name = "groupBoxSource";
			this.groupBoxSource.Size = new System.Drawing.Size(720, 342);
			this.groupBoxSource.TabIndex = 0;
			this.groupBoxSource.TabStop = false;
			this.groupBoxSource.Text = "Source Signal";
			// 
			// toolStrip
			// 
			this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
			this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.toolStripButtonShowHideSignal});
			this.toolStrip.Location = new System.Drawing.Point(3, 308);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(714, 31);
			this.toolStrip.TabIndex = 0;
			this.toolStrip.Text = "toolStrip1";
			// 
			// toolStripButtonShowHideSignal
			// 
			this.toolStripButtonShowHideSignal.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonShowHideSignal.Image = global::Branelor.CMOS.SpikeSorter.Properties.Resources.CMOS_MEA_Control_hide_signal;
			this.toolStripButtonShowHideSignal.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonShowHideSignal.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonShowHideSignal.Name = "toolStripButtonShowHideSignal";
			this.toolStripButtonShowHideSignal.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonShowHideSignal.Text = "Hide Source Signal";
			this.toolStripButtonShowHideSignal.Click += new System.EventHandler(this.OnToolStripButtonShowHideSignalClick);
			// 
			// groupBoxUnit
			// 
			this.groupBoxUnit.Controls.Add(this.groupBoxTags);
			this.groupBoxUnit.Controls.Add(this.panelUnitInfo);
			this.groupBoxUnit.Dock = System.Windows.Forms.DockStyle.Left;
			this.groupBoxUnit.Location = new System.Drawing.Point(0, 0);
			this.groupBoxUnit.Name = "groupBoxUnit";
			this.groupBoxUnit.Size = new System.Drawing.Size(151, 434);
			this.groupBoxUnit.TabIndex = 1;
			this.groupBoxUnit.TabStop = false;
			this.groupBoxUnit.Text = "Unit Information";
			// 
			// groupBoxTags
			// 
			this.groupBoxTags.Controls.Add(this.flowLayoutPanelTags);
			this.groupBoxTags.Controls.Add(this.buttonAddTag);
			this.groupBoxTags.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBoxTags.Location = new System.Drawing.Point(3, 344);
			this.groupBoxTags.Name = "groupBoxTags";
			this.groupBoxTags.Size = new System.Drawing.Size(145, 87);
			this.groupBoxTags.TabIndex = 21;
			this.groupBoxTags.TabStop = false;
			this.groupBoxTags.Text = "Tags";
			// 
			// flowLayoutPanelTags
			// 
			this.flowLayoutPanelTags.AutoScroll = true;
			this.flowLayoutPanelTags.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanelTags.Location = new System.Drawing.Point(3, 16);
			this.flowLayoutPanelTags.Name = "flowLayoutPanelTags";
			this.flowLayoutPanelTags.Size = new System.Drawing.Size(139, 68);
			this.flowLayoutPanelTags.TabIndex = 0;
			// 
			// buttonAddTag
			// 
			this.buttonAddTag.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("buttonAddTag.BackgroundImage")));
			this.buttonAddTag.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.buttonAddTag.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonAddTag.Location = new System.Drawing.Point(40, 0);
			this.buttonAddTag.Name = "buttonAddTag";
			this.buttonAddTag.Size = new System.Drawing.Size(16, 16);
			this.buttonAddTag.TabIndex = 0;
			this.buttonAddTag.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.buttonAddTag.UseVisualStyleBackColor = true;
			this.buttonAddTag.Click += new System.EventHandler(this.OnButtonAddTagClick);
			// 
			// panelUnitInfo
			// 
			this.panelUnitInfo.Controls.Add(this.pictureBoxUnitBitmap);
			this.panelUnitInfo.Controls.Add(this.label1);
			this.panelUnitInfo.Controls.Add(this.label2);
			this.panelUnitInfo.Controls.Add(this.labelKurtosis);
			this.panelUnitInfo.Controls.Add(this.label3);
			this.panelUnitInfo.Controls.Add(this.labelSkewness);
			this.panelUnitInfo.Controls.Add(this.label4);
			this.panelUnitInfo.Controls.Add(this.labelSNR);
			this.panelUnitInfo.Controls.Add(this.label5);
			this.panelUnitInfo.Controls.Add(this.labelRSTD);
			this.panelUnitInfo.Controls.Add(this.label6);
			this.panelUnitInfo.Controls.Add(this.labelIsoINN);
			this.panelUnitInfo.Controls.Add(this.label7);
			this.panelUnitInfo.Controls.Add(this.labelIsoIBg);
			this.panelUnitInfo.Controls.Add(this.label8);
			this.panelUnitInfo.Controls.Add(this.labelSep);
			this.panelUnitInfo.Controls.Add(this.label9);
			this.panelUnitInfo.Controls.Add(this.labelCoord);
			this.panelUnitInfo.Controls.Add(this.label10);
			this.panelUnitInfo.Controls.Add(this.labelChannel);
			this.panelUnitInfo.Controls.Add(this.labelIndex);
			this.panelUnitInfo.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelUnitInfo.Location = new System.Drawing.Point(3, 16);
			this.panelUnitInfo.Name = "panelUnitInfo";
			this.panelUnitInfo.Size = new System.Drawing.Size(145, 328);
			this.panelUnitInfo.TabIndex = 22;
			// 
			// pictureBoxUnitBitmap
			// 
			this.pictureBoxUnitBitmap.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pictureBoxUnitBitmap.Location = new System.Drawing.Point(30, 72);
			this.pictureBoxUnitBitmap.Name = "pictureBoxUnitBitmap";
			this.pictureBoxUnitBitmap.Size = new System.Drawing.Size(80, 80);
			this.pictureBoxUnitBitmap.TabIndex = 20;
			this.pictureBoxUnitBitmap.TabStop = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(35, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(21, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "ID:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(15, 31);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(49, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Channel:";
			// 
			// labelKurtosis
			// 
			this.labelKurtosis.AutoSize = true;
			this.labelKurtosis.Location = new System.Drawing.Point(80, 289);
			this.labelKurtosis.Name = "labelKurtosis";
			this.labelKurtosis.Size = new System.Drawing.Size(66, 13);
			this.labelKurtosis.TabIndex = 19;
			this.labelKurtosis.Text = "labelKurtosis";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(3, 51);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(61, 13);
			this.label3.TabIndex = 2;
			this.label3.Text = "Coordinate:";
			// 
			// labelSkewness
			// 
			this.labelSkewness.AutoSize = true;
			this.labelSkewness.Location = new System.Drawing.Point(80, 268);
			this.labelSkewness.Name = "labelSkewness";
			this.labelSkewness.Size = new System.Drawing.Size(78, 13);
			this.labelSkewness.TabIndex = 18;
			this.labelSkewness.Text = "labelSkewness";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(0, 184);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 13);
			this.label4.TabIndex = 3;
			this.label4.Text = "Separability:";
			// 
			// labelSNR
			// 
			this.labelSNR.AutoSize = true;
			this.labelSNR.Location = new System.Drawing.Point(80, 226);
			this.labelSNR.Name = "labelSNR";
			this.labelSNR.Size = new System.Drawing.Size(52, 13);
			this.labelSNR.TabIndex = 17;
			this.labelSNR.Text = "labelSNR";
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(24, 163);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(40, 13);
			this.label5.TabIndex = 4;
			this.label5.Text = "IsoIBg:";
			// 
			// labelRSTD
			// 
			this.labelRSTD.AutoSize = true;
			this.labelRSTD.Location = new System.Drawing.Point(80, 205);
			this.labelRSTD.Name = "labelRSTD";
			this.labelRSTD.Size = new System.Drawing.Size(59, 13);
			this.labelRSTD.TabIndex = 16;
			this.labelRSTD.Text = "labelRSTD";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(21, 247);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(43, 13);
			this.label6.TabIndex = 5;
			this.label6.Text = "IsoINN:";
			// 
			// labelIsoINN
			// 
			this.labelIsoINN.AutoSize = true;
			this.labelIsoINN.Location = new System.Drawing.Point(80, 247);
			this.labelIsoINN.Name = "labelIsoINN";
			this.labelIsoINN.Size = new System.Drawing.Size(62, 13);
			this.labelIsoINN.TabIndex = 15;
			this.labelIsoINN.Text = "labelIsoINN";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(24, 205);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(40, 13);
			this.label7.TabIndex = 6;
			this.label7.Text = "RSTD:";
			// 
			// labelIsoIBg
			// 
			this.labelIsoIBg.AutoSize = true;
			this.labelIsoIBg.Location = new System.Drawing.Point(80, 163);
			this.labelIsoIBg.Name = "labelIsoIBg";
			this.labelIsoIBg.Size = new System.Drawing.Size(59, 13);
			this.labelIsoIBg.TabIndex = 14;
			this.labelIsoIBg.Text = "labelIsoIBg";
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(31, 226);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(33, 13);
			this.label8.TabIndex = 7;
			this.label8.Text = "SNR:";
			// 
			// labelSep
			// 
			this.labelSep.AutoSize = true;
			this.labelSep.Location = new System.Drawing.Point(80, 184);
			this.labelSep.Name = "labelSep";
			this.labelSep.Size = new System.Drawing.Size(48, 13);
			this.labelSep.TabIndex = 13;
			this.labelSep.Text = "labelSep";
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(5, 268);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(59, 13);
			this.label9.TabIndex = 8;
			this.label9.Text = "Skewness:";
			// 
			// labelCoord
			// 
			this.labelCoord.AutoSize = true;
			this.labelCoord.Location = new System.Drawing.Point(80, 51);
			this.labelCoord.Name = "labelCoord";
			this.labelCoord.Size = new System.Drawing.Size(57, 13);
			this.labelCoord.TabIndex = 12;
			this.labelCoord.Text = "labelCoord";
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(17, 289);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(47, 13);
			this.label10.TabIndex = 9;
			this.label10.Text = "Kurtosis:";
			// 
			// labelChannel
			// 
			this.labelChannel.AutoSize = true;
			this.labelChannel.Location = new System.Drawing.Point(80, 31);
			this.labelChannel.Name = "labelChannel";
			this.labelChannel.Size = new System.Drawing.Size(68, 13);
			this.labelChannel.TabIndex = 11;
			this.labelChannel.Text = "labelChannel";
			// 
			// labelIndex
			// 
			this.labelIndex.AutoSize = true;
			this.labelIndex.Location = new System.Drawing.Point(80, 12);
			this.labelIndex.Name = "labelIndex";
			this.labelIndex.Size = new System.Drawing.Size(55, 13);
			this.labelIndex.TabIndex = 10;
			this.labelIndex.Text = "labelIndex";
			// 
			// splitContainerOuter
			// 
			this.splitContainerOuter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerOuter.Location = new System.Drawing.Point(0, 0);
			this.splitContainerOuter.Name = "splitContainerOuter";
			this.splitContainerOuter.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainerOuter.Panel1
			// 
			this.splitContainerOuter.Panel1.Controls.Add(this.splitContainerInner);
			this.splitContainerOuter.Panel1.Controls.Add(this.groupBoxUnit);
			// 
			// splitContainerOuter.Panel2
			// 
			this.splitContainerOuter.Panel2.Controls.Add(this.groupBoxSource);
			this.splitContainerOuter.Size = new System.Drawing.Size(720, 780);
			this.splitContainerOuter.SplitterDistance = 434;
			this.splitContainerOuter.TabIndex = 2;
			// 
			// splitContainerInner
			// 
			this.splitContainerInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainerInner.Location = new System.Drawing.Point(151, 0);
			this.splitContainerInner.Name = "splitContainerInner";
			// 
			// splitContainerInner.Panel1
			// 
			this.splitContainerInner.Panel1.Controls.Add(this.groupBoxCutouts);
			// 
			// splitContainerInner.Panel2
			// 
			this.splitContainerInner.Panel2.Controls.Add(this.groupBoxAmplitudeHistogram);
			this.splitContainerInner.Size = new System.Drawing.Size(569, 434);
			this.splitContainerInner.SplitterDistance = 276;
			this.splitContainerInner.TabIndex = 0;
			// 
			// UnitPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainerOuter);
			this.Name = "UnitPanel";
			this.Size = new System.Drawing.Size(720, 780);
			this.groupBoxSource.ResumeLayout(false);
			this.groupBoxSource.PerformLayout();
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.groupBoxUnit.ResumeLayout(false);
			this.groupBoxTags.ResumeLayout(false);
			this.panelUnitInfo.ResumeLayout(false);
			this.panelUnitInfo.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxUnitBitmap)).EndInit();
			this.splitContainerOuter.Panel1.ResumeLayout(false);
			this.splitContainerOuter.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerOuter)).EndInit();
			this.splitContainerOuter.ResumeLayout(false);
			this.splitContainerInner.Panel1.ResumeLayout(false);
			this.splitContainerInner.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainerInner)).EndInit();
			this.splitContainerInner.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.GroupBox groupBoxUnit;
		private System.Windows.Forms.Label labelIndex;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelKurtosis;
		private System.Windows.Forms.Label labelSkewness;
		private System.Windows.Forms.Label labelSNR;
		private System.Windows.Forms.Label labelRSTD;
		private System.Windows.Forms.Label labelIsoINN;
		private System.Windows.Forms.Label labelIsoIBg;
		private System.Windows.Forms.Label labelSep;
		private System.Windows.Forms.Label labelCoord;
		private System.Windows.Forms.Label labelChannel;
		private System.Windows.Forms.PictureBox pictureBoxUnitBitmap;
		private System.Windows.Forms.GroupBox groupBoxCutouts;
		private System.Windows.Forms.GroupBox groupBoxAmplitudeHistogram;
		private System.Windows.Forms.GroupBox groupBoxSource;
		private System.Windows.Forms.GroupBox groupBoxTags;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelTags;
		private System.Windows.Forms.Panel panelUnitInfo;
		private System.Windows.Forms.Button buttonAddTag;
		private System.Windows.Forms.SplitContainer splitContainerOuter;
		private System.Windows.Forms.SplitContainer splitContainerInner;
		private System.Windows.Forms.ToolStrip toolStrip;
		private System.Windows.Forms.ToolStripButton toolStripButtonShowHideSignal;
	}
}
