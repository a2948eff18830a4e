namespace CMOS_MEA_Tools
{
    partial class DlgSaveResults
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBoxSpikeExplorer;
        private System.Windows.Forms.CheckBox checkBoxIncludeUnitWaveforms;
        private System.Windows.Forms.Label labellabelUnitsIncludeWaveforms;
        private System.Windows.Forms.Label labelUnits;
        private System.Windows.Forms.CheckBox checkBoxExportUnits;
        private System.Windows.Forms.CheckBox checkBoxIncludeSpikeWaveforms;
        private System.Windows.Forms.Label labelSpikesIncludeWaveforms;
        private System.Windows.Forms.Label labelSpikes;
        private System.Windows.Forms.CheckBox checkBoxExportSpikes;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label labelAllStas;
        private System.Windows.Forms.CheckBox checkBoxExportAllSTAs;
        private System.Windows.Forms.Label labelSelectedSta;
        private System.Windows.Forms.CheckBox checkBoxExportSelectedSTA;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonExport;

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

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgSaveResults));
            this.groupBoxSpikeExplorer = new System.Windows.Forms.GroupBox();
            this.checkBoxIncludeUnitWaveforms = new System.Windows.Forms.CheckBox();
            this.labellabelUnitsIncludeWaveforms = new System.Windows.Forms.Label();
            this.labelUnits = new System.Windows.Forms.Label();
            this.checkBoxExportUnits = new System.Windows.Forms.CheckBox();
            this.checkBoxIncludeSpikeWaveforms = new System.Windows.Forms.CheckBox();
            this.labelSpikesIncludeWaveforms = new System.Windows.Forms.Label();
            this.labelSpikes = new System.Windows.Forms.Label();
            this.checkBoxExportSpikes = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelAllStas = new System.Windows.Forms.Label();
            this.checkBoxExportAllSTAs = new System.Windows.Forms.CheckBox();
            this.labelSelectedSta = new System.Windows.Forms.Label();
            this.checkBoxExportSelectedSTA = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonExport = new System.Windows.Forms.Button();
            this.groupBoxSpikeExplorer.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxSpikeExplorer
            // 
            this.groupBoxSpikeExplorer.Controls.Add(this.checkBoxIncludeUnitWaveforms);
            this.groupBoxSpikeExplorer.Controls.Add(this.labellabelUnitsIncludeWaveforms);
            this.groupBoxSpikeExplorer.Controls.Add(this.labelUnits);
            this.groupBoxSpikeExplorer.Controls.Add(this.checkBoxExportUnits);
            this.groupBoxSpikeExplorer.Controls.Add(this.checkBoxIncludeSpikeWaveforms);
            this.groupBoxSpikeExplorer.Controls.Add(this.labelSpikesIncludeWaveforms);
            this.groupBoxSpikeExplorer.Controls.Add(this.labelSpikes);
            this.groupBoxSpikeExplorer.Controls.Add(this.checkBoxExportSpikes);
            this.groupBoxSpikeExplorer.Location = new System.Drawing.Point(23, 100);
            this.groupBoxSpikeExplorer.Name = "groupBoxSpikeExplorer";
            this.groupBoxSpikeExplorer.Size = new System.Drawing.Size(264, 106);
            this.groupBoxSpikeExplorer.TabIndex = 0;
            this.groupBoxSpikeExplorer.TabStop = false;
            this.groupBoxSpikeExplorer.Text = "Spike Explorer";
            // 
            // checkBoxIncludeUnitWaveforms
            // 
            this.checkBoxIncludeUnitWaveforms.AutoSize = true;
            this.checkBoxIncludeUnitWaveforms.Location = new System.Drawing.Point(226, 63);
            this.checkBoxIncludeUnitWaveforms.Name = "checkBoxIncludeUnitWaveforms";
            this.checkBoxIncludeUnitWaveforms.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxIncludeUnitWaveforms.Size = new System.Drawing.Size(15, 14);
            this.checkBoxIncludeUnitWaveforms.TabIndex = 17;
            this.checkBoxIncludeUnitWaveforms.UseVisualStyleBackColor = true;
            // 
            // labellabelUnitsIncludeWaveforms
            // 
            this.labellabelUnitsIncludeWaveforms.AutoSize = true;
            this.labellabelUnitsIncludeWaveforms.Location = new System.Drawing.Point(112, 64);
            this.labellabelUnitsIncludeWaveforms.Name = "labellabelUnitsIncludeWaveforms";
            this.labellabelUnitsIncludeWaveforms.Size = new System.Drawing.Size(99, 13);
            this.labellabelUnitsIncludeWaveforms.TabIndex = 16;
            this.labellabelUnitsIncludeWaveforms.Text = "Include Waveforms";
            // 
            // labelUnits
            // 
            this.labelUnits.AutoSize = true;
            this.labelUnits.Location = new System.Drawing.Point(23, 64);
            this.labelUnits.Name = "labelUnits";
            this.labelUnits.Size = new System.Drawing.Size(31, 13);
            this.labelUnits.TabIndex = 15;
            this.labelUnits.Text = "Units";
            // 
            // checkBoxExportUnits
            // 
            this.checkBoxExportUnits.AutoSize = true;
            this.checkBoxExportUnits.Location = new System.Drawing.Point(83, 63);
            this.checkBoxExportUnits.Name = "checkBoxExportUnits";
            this.checkBoxExportUnits.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxExportUnits.Size = new System.Drawing.Size(15, 14);
            this.checkBoxExportUnits.TabIndex = 14;
            this.checkBoxExportUnits.UseVisualStyleBackColor = true;
            // 
            // checkBoxIncludeSpikeWaveforms
            // 
            this.checkBoxIncludeSpikeWaveforms.AutoSize = true;
            this.checkBoxIncludeSpikeWaveforms.Location = new System.Drawing.Point(226, 36);
            this.checkBoxIncludeSpikeWaveforms.Name = "checkBoxIncludeSpikeWaveforms";
            this.checkBoxIncludeSpikeWaveforms.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxIncludeSpikeWaveforms.Size = new System.Drawing.Size(15, 14);
            this.checkBoxIncludeSpikeWaveforms.TabIndex = 13;
            this.checkBoxIncludeSpikeWaveforms.UseVisualStyleBackColor = true;
            // 
            // labelSpikesIncludeWaveforms
            // 
            this.labelSpikesIncludeWaveforms.AutoSize = true;
            this.labelSpikesIncludeWaveforms.Location = new System.Drawing.Point(112, 37);
            this.labelSpikesIncludeWaveforms.Name = "labelSpikesIncludeWaveforms";
            this.labelSpikesIncludeWaveforms.Size = new System.Drawing.Size(99, 13);
            this.labelSpikesIncludeWaveforms.TabIndex = 12;
            this.labelSpikesIncludeWaveforms.Text = "Include Waveforms";
            // 
            // labelSpikes
            // 
            this.labelSpikes.AutoSize = true;
            this.labelSpikes.Location = new System.Drawing.Point(23, 37);
            this.labelSpikes.Name = "labelSpikes";
            this.labelSpikes.Size = new System.Drawing.Size(39, 13);
            this.labelSpikes.TabIndex = 11;
            this.labelSpikes.Text = "Spikes";
            // 
            // checkBoxExportSpikes
            // 
            this.checkBoxExportSpikes.AutoSize = true;
            this.checkBoxExportSpikes.Location = new System.Drawing.Point(83, 36);
            this.checkBoxExportSpikes.Name = "checkBoxExportSpikes";
            this.checkBoxExportSpikes.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxExportSpikes.Size = new System.Drawing.Size(15, 14);
            this.checkBoxExportSpikes.TabIndex = 10;
            this.checkBoxExportSpikes.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.labelAllStas);
            this.groupBox1.Controls.Add(this.checkBoxExportAllSTAs);
            this.groupBox1.Controls.Add(this.labelSelectedSta);
            this.groupBox1.Controls.Add(this.checkBoxExportSelectedSTA);
            this.groupBox1.Location = new System.Drawing.Point(23, 213);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(263, 92);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "STA Explorer";
            // 
            // labelAllStas
            // 
            this.labelAllStas.AutoSize = true;
            this.labelAllStas.Location = new System.Drawing.Point(22, 58);
            this.labelAllStas.Name = "labelAllStas";
            this.labelAllStas.Size = new System.Drawing.Size(47, 13);
            this.labelAllStas.TabIndex = 21;
            this.labelAllStas.Text = "All STAs";
            // 
            // checkBoxExportAllSTAs
            // 
            this.checkBoxExportAllSTAs.AutoSize = true;
            this.checkBoxExportAllSTAs.Location = new System.Drawing.Point(103, 57);
            this.checkBoxExportAllSTAs.Name = "checkBoxExportAllSTAs";
            this.checkBoxExportAllSTAs.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxExportAllSTAs.Size = new System.Drawing.Size(15, 14);
            this.checkBoxExportAllSTAs.TabIndex = 20;
            this.checkBoxExportAllSTAs.UseVisualStyleBackColor = true;
            // 
            // labelSelectedSta
            // 
            this.labelSelectedSta.AutoSize = true;
            this.labelSelectedSta.Location = new System.Drawing.Point(22, 31);
            this.labelSelectedSta.Name = "labelSelectedSta";
            this.labelSelectedSta.Size = new System.Drawing.Size(73, 13);
            this.labelSelectedSta.TabIndex = 19;
            this.labelSelectedSta.Text = "Selected STA";
            // 
            // checkBoxExportSelectedSTA
            // 
            this.checkBoxExportSelectedSTA.AutoSize = true;
            this.checkBoxExportSelectedSTA.Location = new System.Drawing.Point(103, 30);
            this.checkBoxExportSelectedSTA.Name = "checkBoxExportSelectedSTA";
            this.checkBoxExportSelectedSTA.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBoxExportSelectedSTA.Size = new System.Drawing.Size(15, 14);
            this.checkBoxExportSelectedSTA.TabIndex = 18;
            this.checkBoxExportSelectedSTA.UseVisualStyleBackColor = true;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.checkBox1);
            this.groupBox2.Location = new System.Drawing.Point(23, 25);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(263, 69);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Summary Tool";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(39, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Spikes";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(82, 28);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.checkBox1.Size = new System.Drawing.Size(15, 14);
            this.checkBox1.TabIndex = 12;
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(211, 338);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 13;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonExport
            // 
            this.buttonExport.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonExport.Location = new System.Drawing.Point(130, 338);
            this.buttonExport.Name = "buttonExport";
            this.buttonExport.Size = new System.Drawing.Size(75, 23);
            this.buttonExport.TabIndex = 12;
            this.buttonExport.Text = "Save";
            this.buttonExport.UseVisualStyleBackColor = true;
            // 
            // DlgSaveResults
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(308, 377);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonExport);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBoxSpikeExplorer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgSaveResults";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Results";
            this.groupBoxSpikeExplorer.ResumeLayout(false);
            this.groupBoxSpikeExplorer.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
