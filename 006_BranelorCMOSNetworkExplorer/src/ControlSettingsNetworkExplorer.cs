/*
 * Provides a tabbed settings panel that edits a SettingsNetworkExplorerCollection in place. The
 * constructor fills the option lists, SetSettings pushes stored values into the controls, and each
 * control's change handler writes its value straight back into the collection. A flag chosen at
 * construction picks between two layouts. Batch mode shows a timestamp-source list and drops the
 * video tab; single mode fills the resolution and frame-rate lists instead. Handlers are attached
 * inside InitializeComponent, so any assignment in SetSettings that changes a control also fires
 * its handler and writes the value back.
 */
namespace Branelor.CMOS.NetworkExplorer
{
    using Branelor.CMOS.NetworkExplorer;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    public class ControlSettingsNetworkExplorer : UserControl
    {
        /// <summary>
        /// Collection every handler writes to. SetSettings reads from its argument, but the
        /// handlers always write here.
        /// </summary>
        private SettingsNetworkExplorerCollection settings;
        /// <summary>
        /// Built by SetSettings in batch mode only and keyed by source Instance; stays null in
        /// single mode.
        /// </summary>
        private Dictionary<string, Hdf5.FileIO.Identifier> possibleTimestampSources;
        /// <summary>
        /// Set only outside batch mode. Maps list text to the Size stored when that entry is
        /// picked.
        /// </summary>
        private Dictionary<string, Size> frameSizeDict;
        /// <summary>
        /// Set only outside batch mode. Maps list text to the frame rate stored when that entry is
        /// picked.
        /// </summary>
        private Dictionary<string, int> frameRateDict;
        private NumericUpDown numericUpDownPreSpikeInterval;
        private NumericUpDown numericUpDownPostSpikeInterval;
        private Label label1;
        private Label label2;
        private NumericUpDown numericUpDownMinimumSpikes;
        private Label label4;
        private Label labelTimestampSource;
        private ComboBox comboBoxTimestampSource;
        private Label label3;
        private CheckBox checkBoxApplyGaussFilter;
        private Label labelKernelSigma;
        private NumericUpDown numericUpDownKernelSigma;
        private GroupBox groupBoxPreProcessing;
        private TabControl tabControl1;
        private TabPage tabPageAveraging;
        private TabPage tabPageFootprint;
        private GroupBox groupBoxAxonTraceExtraction;
        private NumericUpDown numericUpDownSmoothingPolygonOrder;
        private NumericUpDown numericUpDownSmoothingFrameLength;
        private Label label5;
        private NumericUpDown numericUpDownMinimumAxonLength;
        private Label label6;
        private Label label7;
        private NumericUpDown numericUpDownSpikeThreshold;
        private Label label8;
        private TabPage tabPageVideo;
        private CheckBox checkBoxShowTimestamp;
        private ComboBox comboBoxFrameRate;
        private Label labelFrameRate;
        private ComboBox comboBoxResolution;
        private Label labelResolution;
        /// <summary>
        /// Fixed at construction; decides which controls exist and which branches SetSettings runs.
        /// </summary>
        private bool forBatchAnalysis = false;
        private System.ComponentModel.IContainer components = null;

        public ControlSettingsNetworkExplorer(SettingsNetworkExplorerCollection settingsCollection, bool forBatchAnalysis)
        {
            this.forBatchAnalysis = forBatchAnalysis;
            this.settings = settingsCollection;
            InitializeComponent();

            if (forBatchAnalysis)
            {
                this.labelTimestampSource.Visible = true;
                this.comboBoxTimestampSource.Visible = true;

                // Items are Instance strings sorted ascending, so index 0 later means the lowest
                // instance. Adding items selects nothing, so the selection handler cannot run
                // before possibleTimestampSources exists.
                foreach (Hdf5.FileIO.Identifier source in settings.NetworkExplorer.SelectableTimeStampSources.OrderBy(x => x.Instance))
                {
                    this.comboBoxTimestampSource.Items.Add(source.Instance);
                }

                // With the video tab removed, its handlers never run and frameSizeDict and
                // frameRateDict stay null.
                this.tabControl1.TabPages.Remove(this.tabPageVideo);
            }
            else
            {
                this.labelTimestampSource.Visible = false;
                this.comboBoxTimestampSource.Visible = false;

                this.frameSizeDict = this.settings.VideoCreator.SelectableFrameSizes;
                foreach (string frameSize in this.frameSizeDict.Keys)
                {
                    this.comboBoxResolution.Items.Add(frameSize);
                }

                this.frameRateDict = this.settings.VideoCreator.SelectableFrameRates;
                foreach (string frameRate in this.frameRateDict.Keys)
                {
                    this.comboBoxFrameRate.Items.Add(frameRate);
                }
            }

            // Must follow the list filling above, because SetSettings selects entries by their
            // text.
            this.SetSettings(this.settings);
        }

        /// <summary>
        /// NumericUpDown.Value throws ArgumentOutOfRangeException outside its Minimum and Maximum,
        /// so stored values must fit each control. For example, MinimumEventCount 0 fails against a
        /// minimum of 1, and a pre-spike value above 100 fails against the default Maximum.
        /// </summary>
        public void SetSettings(SettingsNetworkExplorerCollection settings)
        {
            #region WaveletParameters
            this.checkBoxApplyGaussFilter.Checked = settings.NetworkExplorer.ApplyGaussianFilter;
            this.numericUpDownKernelSigma.Enabled = settings.NetworkExplorer.ApplyGaussianFilter;
            this.labelKernelSigma.Enabled = settings.NetworkExplorer.ApplyGaussianFilter;
            // Set after the checkbox. The control accepts only 0.1 to 10.
            this.numericUpDownKernelSigma.Value = (decimal)settings.NetworkExplorer.GaussianKernelSigma;
            #endregion
            // The displayed value is the stored one divided by 1000: a stored 2500 shows as 2.5,
            // and the handler multiplies it back to 2500.
            this.numericUpDownPreSpikeInterval.Value = (decimal)settings.StaCreator.PreSpikeInterval / 1e3m;
            this.numericUpDownPostSpikeInterval.Value = (decimal)settings.StaCreator.PostSpikeInterval / 1e3m;
            this.numericUpDownMinimumSpikes.Value = (decimal)settings.StaCreator.MinimumEventCount;

            if (this.forBatchAnalysis)
            {
                // Rebuilt on each call. ToDictionary throws if two selectable sources share an
                // Instance.
                this.possibleTimestampSources = settings.NetworkExplorer.SelectableTimeStampSources.ToDictionary(x => x.Instance, x => x);
                if (this.possibleTimestampSources.ContainsKey(settings.NetworkExplorer.InTimeStampDataSource.Instance))
                {
                    this.comboBoxTimestampSource.SelectedItem = settings.NetworkExplorer.InTimeStampDataSource.Instance;
                }
                else
                {
                    // Falls back to the first sorted entry, and that selection makes the handler
                    // pass it to InTimeStampDataSource. With no sources, nothing is selected and
                    // nothing is passed.
                    if (settings.NetworkExplorer.SelectableTimeStampSources.Count > 0)
                    {
                        this.comboBoxTimestampSource.SelectedIndex = 0;
                    }
                }
            }

            #region Footprint
            this.numericUpDownSpikeThreshold.Value = (decimal)settings.FootprintAnalyzer.SpikeDetector.Threshold;
            this.numericUpDownMinimumAxonLength.Value = (decimal)settings.FootprintAnalyzer.MinAxonLength;
            this.numericUpDownSmoothingFrameLength.Value = (decimal)settings.FootprintAnalyzer.SmoothingFilterFrameLength;
            this.numericUpDownSmoothingPolygonOrder.Value = (decimal)settings.FootprintAnalyzer.SmoothingFilterOrder;
            #endregion
            if (!this.forBatchAnalysis)
            {
                // Converted to the same string form used as dictionary keys, so the entry can be
                // found by text.
                string selectedFrameSize = settings.VideoCreator.MakeFrameSizeString(settings.VideoCreator.FrameSize);
                this.SetComboBoxSelection<Size>(this.comboBoxResolution, this.frameSizeDict, selectedFrameSize);

                string selectedFrameRate = settings.VideoCreator.MakeFrameRateString(settings.VideoCreator.OutputFrameRate);
                this.SetComboBoxSelection<int>(this.comboBoxFrameRate, this.frameRateDict, selectedFrameRate);

                this.checkBoxShowTimestamp.Checked = settings.VideoCreator.ShowTimestamp;
            }
        }

        /// <summary>
        /// Selects the entry whose text exactly equals item, but only when item is a key in dict.
        /// Otherwise the current selection, possibly none, is kept and no handler fires.
        /// </summary>
        private void SetComboBoxSelection<T>(ComboBox comboBox, IDictionary<string, T> dict, string item)
        {
            if (dict.ContainsKey(item))
            {
                comboBox.SelectedIndex = comboBox.FindStringExact(item);
            }
        }

        private void OnNumericUpDownPreSpikeIntervalValueChanged(object sender, EventArgs e)
        {
            // Multiplies by 1000 and truncates toward zero through int, so 2.5 becomes 2500.
            this.settings.StaCreator.PreSpikeInterval = (long)(int)(1E3m * ((NumericUpDown)sender).Value);
        }

        private void OnNumericUpDownPostSpikeIntervalValueChanged(object sender, EventArgs e)
        {
            this.settings.StaCreator.PostSpikeInterval = (long)(int)(1E3m * ((NumericUpDown)sender).Value);
        }

        private void OnNumericUpDownMinimumSpikesValueChanged(object sender, EventArgs e)
        {
            this.settings.StaCreator.MinimumEventCount = (int)((NumericUpDown)sender).Value;
        }

        private void OnComboBoxTimestampSourceSelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is chosen. The key check skips any text missing
            // from the dictionary.
            if (this.comboBoxTimestampSource.SelectedIndex >= 0)
            { 
                if (this.possibleTimestampSources.ContainsKey((string)this.comboBoxTimestampSource.SelectedItem))
                {
                    // Calls Copy on the existing InTimeStampDataSource object with the chosen
                    // identifier rather than assigning a new reference.
                    this.settings.NetworkExplorer.InTimeStampDataSource.Copy(this.possibleTimestampSources[(string)this.comboBoxTimestampSource.SelectedItem]);
                }
            }
        }

        private void OnCheckBoxApplyGaussFilterCheckedChanged(object sender, EventArgs e)
        {
            this.settings.NetworkExplorer.ApplyGaussianFilter = ((CheckBox)sender).Checked;
            // Enables the sigma input and its label only while filtering is on, as SetSettings
            // does on load.
            this.numericUpDownKernelSigma.Enabled = this.settings.NetworkExplorer.ApplyGaussianFilter;
            this.labelKernelSigma.Enabled = this.settings.NetworkExplorer.ApplyGaussianFilter;
        }

        private void OnNumericUpDownKernelSigmaValueChanged(object sender, EventArgs e)
        {
            this.settings.NetworkExplorer.GaussianKernelSigma = (double)((NumericUpDown)sender).Value;
        }

        private void OnNumericUpDownSpikeThresholdValueChanged(object sender, EventArgs e)
        {
            // Reads the control field rather than sender; both refer to the same control here.
            this.settings.FootprintAnalyzer.SpikeDetector.Threshold = (double)this.numericUpDownSpikeThreshold.Value;
        }

        private void OnNumericUpDownMinimumAxonLengthValueChanged(object sender, EventArgs e)
        {
            this.settings.FootprintAnalyzer.MinAxonLength = (int)this.numericUpDownMinimumAxonLength.Value;
        }

        private void OnNumericUpDownSmoothingFrameLengthValueChanged(object sender, EventArgs e)
        {
            // The arrows step by 2 from a minimum of 7, keeping the length odd, but a typed even
            // value is still accepted.
            this.settings.FootprintAnalyzer.SmoothingFilterFrameLength = (int)this.numericUpDownSmoothingFrameLength.Value;
        }

        private void OnNumericUpDownSmoothingPolygonOrderValueChanged(object sender, EventArgs e)
        {
            this.settings.FootprintAnalyzer.SmoothingFilterOrder = (int)this.numericUpDownSmoothingPolygonOrder.Value;
        }

        private void OnComboBoxResolutionSelectedIndexChanged(object sender, EventArgs e)
        {
            // In DropDownList style, Text is the selected entry, which came from the dictionary
            // keys, so the lookup finds it.
            this.settings.VideoCreator.FrameSize = this.frameSizeDict[this.comboBoxResolution.Text];
        }

        private void OnComboBoxFrameRateSelectedIndexChanged(object sender, EventArgs e)
        {
            // Same lookup as the resolution handler, against the frame-rate dictionary.
            this.settings.VideoCreator.OutputFrameRate = this.frameRateDict[this.comboBoxFrameRate.Text];
        }

        private void OnCheckBoxShowTimestampCheckedChanged(object sender, EventArgs e)
        {
            this.settings.VideoCreator.ShowTimestamp = this.checkBoxShowTimestamp.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes components only on an explicit dispose, not during finalization.
            if ((disposing && (this.components != null)))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and attaches every change handler. The tabs are
        /// Averaging, Footprint and Video in that order, and the constructor removes Video in batch
        /// mode.
        /// </summary>
        private void InitializeComponent()
        {
            this.numericUpDownPreSpikeInterval = new NumericUpDown();
            this.numericUpDownPostSpikeInterval = new NumericUpDown();
            this.label1 = new Label();
            this.label2 = new Label();
            this.numericUpDownMinimumSpikes = new NumericUpDown();
            this.label4 = new Label();
            this.labelTimestampSource = new Label();
            this.comboBoxTimestampSource = new ComboBox();
            this.label3 = new Label();
            this.checkBoxApplyGaussFilter = new CheckBox();
            this.labelKernelSigma = new Label();
            this.numericUpDownKernelSigma = new NumericUpDown();
            this.groupBoxPreProcessing = new GroupBox();
            this.tabControl1 = new TabControl();
            this.tabPageAveraging = new TabPage();
            this.tabPageFootprint = new TabPage();
            this.groupBoxAxonTraceExtraction = new GroupBox();
            this.numericUpDownSmoothingPolygonOrder = new NumericUpDown();
            this.numericUpDownSmoothingFrameLength = new NumericUpDown();
            this.label5 = new Label();
            this.numericUpDownMinimumAxonLength = new NumericUpDown();
            this.label6 = new Label();
            this.label7 = new Label();
            this.numericUpDownSpikeThreshold = new NumericUpDown();
            this.label8 = new Label();
            this.tabPageVideo = new TabPage();
            this.checkBoxShowTimestamp = new CheckBox();
            this.comboBoxFrameRate = new ComboBox();
            this.labelFrameRate = new Label();
            this.comboBoxResolution = new ComboBox();
            this.labelResolution = new Label();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPreSpikeInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPostSpikeInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumSpikes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKernelSigma)).BeginInit();
            this.groupBoxPreProcessing.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageAveraging.SuspendLayout();
            this.tabPageFootprint.SuspendLayout();
            this.groupBoxAxonTraceExtraction.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSmoothingPolygonOrder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSmoothingFrameLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumAxonLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpikeThreshold)).BeginInit();
            this.tabPageVideo.SuspendLayout();
            this.SuspendLayout();
            // 
            // numericUpDownPreSpikeInterval
            //
            this.numericUpDownPreSpikeInterval.BackColor = SystemColors.Window;
            this.numericUpDownPreSpikeInterval.DecimalPlaces = 1;
            this.numericUpDownPreSpikeInterval.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownPreSpikeInterval.Location = new Point(165, 168);
            this.numericUpDownPreSpikeInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownPreSpikeInterval.Name = "numericUpDownPreSpikeInterval";
            this.numericUpDownPreSpikeInterval.Size = new Size(103, 20);
            this.numericUpDownPreSpikeInterval.TabIndex = 36;
            this.numericUpDownPreSpikeInterval.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownPreSpikeInterval.ValueChanged += this.OnNumericUpDownPreSpikeIntervalValueChanged;
            // 
            // numericUpDownPostSpikeInterval
            // 
            this.numericUpDownPostSpikeInterval.BackColor = SystemColors.Window;
            this.numericUpDownPostSpikeInterval.DecimalPlaces = 1;
            this.numericUpDownPostSpikeInterval.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownPostSpikeInterval.Location = new Point(165, 194);
            this.numericUpDownPostSpikeInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownPostSpikeInterval.Name = "numericUpDownPostSpikeInterval";
            this.numericUpDownPostSpikeInterval.Size = new Size(103, 20);
            this.numericUpDownPostSpikeInterval.TabIndex = 37;
            this.numericUpDownPostSpikeInterval.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownPostSpikeInterval.ValueChanged += this.OnNumericUpDownPostSpikeIntervalValueChanged;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(31, 170);
            this.label1.Name = "label1";
            this.label1.Size = new Size(75, 13);
            this.label1.TabIndex = 38;
            this.label1.Text = "Pre Spike [ms]";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(31, 196);
            this.label2.Name = "label2";
            this.label2.Size = new Size(80, 13);
            this.label2.TabIndex = 39;
            this.label2.Text = "Post Spike [ms]";
            // 
            // numericUpDownMinimumSpikes
            // 
            this.numericUpDownMinimumSpikes.BackColor = SystemColors.Window;
            this.numericUpDownMinimumSpikes.Location = new Point(165, 142);
            this.numericUpDownMinimumSpikes.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownMinimumSpikes.Name = "numericUpDownMinimumSpikes";
            this.numericUpDownMinimumSpikes.Size = new Size(103, 20);
            this.numericUpDownMinimumSpikes.TabIndex = 39;
            this.numericUpDownMinimumSpikes.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownMinimumSpikes.ValueChanged += this.OnNumericUpDownMinimumSpikesValueChanged;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(31, 144);
            this.label4.Name = "label4";
            this.label4.Size = new Size(83, 13);
            this.label4.TabIndex = 40;
            this.label4.Text = "Minimum Spikes";
            // 
            // labelTimestampSource
            // 
            this.labelTimestampSource.AutoSize = true;
            this.labelTimestampSource.Location = new Point(31, 224);
            this.labelTimestampSource.Name = "labelTimestampSource";
            this.labelTimestampSource.Size = new Size(95, 13);
            this.labelTimestampSource.TabIndex = 41;
            this.labelTimestampSource.Text = "Timestamp Source";
            // 
            // comboBoxTimestampSource
            //
            this.comboBoxTimestampSource.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxTimestampSource.FormattingEnabled = true;
            this.comboBoxTimestampSource.Location = new Point(165, 221);
            this.comboBoxTimestampSource.Name = "comboBoxTimestampSource";
            this.comboBoxTimestampSource.Size = new Size(103, 21);
            this.comboBoxTimestampSource.TabIndex = 42;
            this.comboBoxTimestampSource.SelectedIndexChanged += this.OnComboBoxTimestampSourceSelectedIndexChanged;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(17, 29);
            this.label3.Name = "label3";
            this.label3.Size = new Size(105, 13);
            this.label3.TabIndex = 43;
            this.label3.Text = "Apply Gaussian Filter";
            // 
            // checkBoxApplyGaussFilter
            // 
            this.checkBoxApplyGaussFilter.AutoSize = true;
            this.checkBoxApplyGaussFilter.Location = new Point(151, 29);
            this.checkBoxApplyGaussFilter.Name = "checkBoxApplyGaussFilter";
            this.checkBoxApplyGaussFilter.Size = new Size(15, 14);
            this.checkBoxApplyGaussFilter.TabIndex = 44;
            this.checkBoxApplyGaussFilter.UseVisualStyleBackColor = true;
            this.checkBoxApplyGaussFilter.CheckedChanged += this.OnCheckBoxApplyGaussFilterCheckedChanged;
            // 
            // labelKernelSigma
            // 
            this.labelKernelSigma.AutoSize = true;
            this.labelKernelSigma.Location = new Point(17, 52);
            this.labelKernelSigma.Name = "labelKernelSigma";
            this.labelKernelSigma.Size = new Size(69, 13);
            this.labelKernelSigma.TabIndex = 45;
            this.labelKernelSigma.Text = "Kernel Sigma";
            // 
            // numericUpDownKernelSigma
            // 
            this.numericUpDownKernelSigma.DecimalPlaces = 1;
            this.numericUpDownKernelSigma.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownKernelSigma.Location = new Point(151, 50);
            this.numericUpDownKernelSigma.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.numericUpDownKernelSigma.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownKernelSigma.Name = "numericUpDownKernelSigma";
            this.numericUpDownKernelSigma.Size = new Size(103, 20);
            this.numericUpDownKernelSigma.TabIndex = 46;
            this.numericUpDownKernelSigma.Value = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownKernelSigma.ValueChanged += this.OnNumericUpDownKernelSigmaValueChanged;
            // 
            // groupBoxPreProcessing
            // 
            this.groupBoxPreProcessing.Controls.Add(this.label3);
            this.groupBoxPreProcessing.Controls.Add(this.numericUpDownKernelSigma);
            this.groupBoxPreProcessing.Controls.Add(this.checkBoxApplyGaussFilter);
            this.groupBoxPreProcessing.Controls.Add(this.labelKernelSigma);
            this.groupBoxPreProcessing.Location = new Point(14, 32);
            this.groupBoxPreProcessing.Name = "groupBoxPreProcessing";
            this.groupBoxPreProcessing.Size = new Size(270, 90);
            this.groupBoxPreProcessing.TabIndex = 47;
            this.groupBoxPreProcessing.TabStop = false;
            this.groupBoxPreProcessing.Text = "Pre Processing";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageAveraging);
            this.tabControl1.Controls.Add(this.tabPageFootprint);
            this.tabControl1.Controls.Add(this.tabPageVideo);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(309, 333);
            this.tabControl1.TabIndex = 48;
            // 
            // tabPageAveraging
            //
            this.tabPageAveraging.Controls.Add(this.numericUpDownMinimumSpikes);
            this.tabPageAveraging.Controls.Add(this.groupBoxPreProcessing);
            this.tabPageAveraging.Controls.Add(this.label2);
            this.tabPageAveraging.Controls.Add(this.comboBoxTimestampSource);
            this.tabPageAveraging.Controls.Add(this.label4);
            this.tabPageAveraging.Controls.Add(this.labelTimestampSource);
            this.tabPageAveraging.Controls.Add(this.label1);
            this.tabPageAveraging.Controls.Add(this.numericUpDownPreSpikeInterval);
            this.tabPageAveraging.Controls.Add(this.numericUpDownPostSpikeInterval);
            this.tabPageAveraging.Location = new Point(4, 22);
            this.tabPageAveraging.Name = "tabPageAveraging";
            this.tabPageAveraging.Padding = new Padding(3);
            this.tabPageAveraging.Size = new Size(301, 307);
            this.tabPageAveraging.TabIndex = 0;
            this.tabPageAveraging.Text = "Averaging";
            this.tabPageAveraging.UseVisualStyleBackColor = true;
            // 
            // tabPageFootprint
            // 
            this.tabPageFootprint.Controls.Add(this.groupBoxAxonTraceExtraction);
            this.tabPageFootprint.Controls.Add(this.numericUpDownSpikeThreshold);
            this.tabPageFootprint.Controls.Add(this.label8);
            this.tabPageFootprint.Location = new Point(4, 22);
            this.tabPageFootprint.Name = "tabPageFootprint";
            this.tabPageFootprint.Padding = new Padding(3);
            this.tabPageFootprint.Size = new Size(301, 307);
            this.tabPageFootprint.TabIndex = 1;
            this.tabPageFootprint.Text = "Footprint";
            this.tabPageFootprint.UseVisualStyleBackColor = true;
            // 
            // groupBoxAxonTraceExtraction
            // 
            this.groupBoxAxonTraceExtraction.Controls.Add(this.numericUpDownSmoothingPolygonOrder);
            this.groupBoxAxonTraceExtraction.Controls.Add(this.numericUpDownSmoothingFrameLength);
            this.groupBoxAxonTraceExtraction.Controls.Add(this.label5);
            this.groupBoxAxonTraceExtraction.Controls.Add(this.numericUpDownMinimumAxonLength);
            this.groupBoxAxonTraceExtraction.Controls.Add(this.label6);
            this.groupBoxAxonTraceExtraction.Controls.Add(this.label7);
            this.groupBoxAxonTraceExtraction.Location = new Point(13, 57);
            this.groupBoxAxonTraceExtraction.Name = "groupBoxAxonTraceExtraction";
            this.groupBoxAxonTraceExtraction.Size = new Size(270, 125);
            this.groupBoxAxonTraceExtraction.TabIndex = 58;
            this.groupBoxAxonTraceExtraction.TabStop = false;
            this.groupBoxAxonTraceExtraction.Text = "Axon Path";
            // 
            // numericUpDownSmoothingPolygonOrder
            // 
            this.numericUpDownSmoothingPolygonOrder.BackColor = SystemColors.Window;
            this.numericUpDownSmoothingPolygonOrder.Location = new Point(151, 84);
            this.numericUpDownSmoothingPolygonOrder.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.numericUpDownSmoothingPolygonOrder.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownSmoothingPolygonOrder.Name = "numericUpDownSmoothingPolygonOrder";
            this.numericUpDownSmoothingPolygonOrder.Size = new Size(103, 20);
            this.numericUpDownSmoothingPolygonOrder.TabIndex = 60;
            this.numericUpDownSmoothingPolygonOrder.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownSmoothingPolygonOrder.ValueChanged += this.OnNumericUpDownSmoothingPolygonOrderValueChanged;
            // 
            // numericUpDownSmoothingFrameLength
            // 
            this.numericUpDownSmoothingFrameLength.BackColor = SystemColors.Window;
            this.numericUpDownSmoothingFrameLength.Increment = new decimal(new int[] { 2, 0, 0, 0 });
            this.numericUpDownSmoothingFrameLength.Location = new Point(151, 58);
            this.numericUpDownSmoothingFrameLength.Minimum = new decimal(new int[] { 7, 0, 0, 0 });
            this.numericUpDownSmoothingFrameLength.Name = "numericUpDownSmoothingFrameLength";
            this.numericUpDownSmoothingFrameLength.Size = new Size(103, 20);
            this.numericUpDownSmoothingFrameLength.TabIndex = 59;
            this.numericUpDownSmoothingFrameLength.Value = new decimal(new int[] { 7, 0, 0, 0 });
            this.numericUpDownSmoothingFrameLength.ValueChanged += this.OnNumericUpDownSmoothingFrameLengthValueChanged;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(17, 86);
            this.label5.Name = "label5";
            this.label5.Size = new Size(111, 13);
            this.label5.TabIndex = 58;
            this.label5.Text = "Smoothing Filter Order";
            // 
            // numericUpDownMinimumAxonLength
            // 
            this.numericUpDownMinimumAxonLength.BackColor = SystemColors.Window;
            this.numericUpDownMinimumAxonLength.Location = new Point(151, 32);
            this.numericUpDownMinimumAxonLength.Minimum = new decimal(new int[] { 5, 0, 0, 0 });
            this.numericUpDownMinimumAxonLength.Name = "numericUpDownMinimumAxonLength";
            this.numericUpDownMinimumAxonLength.Size = new Size(103, 20);
            this.numericUpDownMinimumAxonLength.TabIndex = 56;
            this.numericUpDownMinimumAxonLength.Value = new decimal(new int[] { 7, 0, 0, 0 });
            this.numericUpDownMinimumAxonLength.ValueChanged += this.OnNumericUpDownMinimumAxonLengthValueChanged;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(17, 60);
            this.label6.Name = "label6";
            this.label6.Size = new Size(125, 13);
            this.label6.TabIndex = 55;
            this.label6.Text = "Smoothing Frame Length";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(17, 34);
            this.label7.Name = "label7";
            this.label7.Size = new Size(109, 13);
            this.label7.TabIndex = 57;
            this.label7.Text = "Minimum Path Length";
            // 
            // numericUpDownSpikeThreshold
            // 
            this.numericUpDownSpikeThreshold.BackColor = SystemColors.Window;
            this.numericUpDownSpikeThreshold.DecimalPlaces = 1;
            this.numericUpDownSpikeThreshold.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numericUpDownSpikeThreshold.Location = new Point(164, 25);
            this.numericUpDownSpikeThreshold.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownSpikeThreshold.Name = "numericUpDownSpikeThreshold";
            this.numericUpDownSpikeThreshold.Size = new Size(103, 20);
            this.numericUpDownSpikeThreshold.TabIndex = 56;
            this.numericUpDownSpikeThreshold.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDownSpikeThreshold.ValueChanged += this.OnNumericUpDownSpikeThresholdValueChanged;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(30, 27);
            this.label8.Name = "label8";
            this.label8.Size = new Size(84, 13);
            this.label8.TabIndex = 57;
            this.label8.Text = "Spike Threshold";
            // 
            // tabPageVideo
            // 
            this.tabPageVideo.Controls.Add(this.checkBoxShowTimestamp);
            this.tabPageVideo.Controls.Add(this.comboBoxFrameRate);
            this.tabPageVideo.Controls.Add(this.labelFrameRate);
            this.tabPageVideo.Controls.Add(this.comboBoxResolution);
            this.tabPageVideo.Controls.Add(this.labelResolution);
            this.tabPageVideo.Location = new Point(4, 22);
            this.tabPageVideo.Name = "tabPageVideo";
            this.tabPageVideo.Padding = new Padding(3);
            this.tabPageVideo.Size = new Size(301, 307);
            this.tabPageVideo.TabIndex = 2;
            this.tabPageVideo.Text = "Video";
            this.tabPageVideo.UseVisualStyleBackColor = true;
            // 
            // checkBoxShowTimestamp
            // 
            this.checkBoxShowTimestamp.AutoSize = true;
            this.checkBoxShowTimestamp.Checked = true;
            this.checkBoxShowTimestamp.CheckState = CheckState.Checked;
            this.checkBoxShowTimestamp.Location = new Point(30, 111);
            this.checkBoxShowTimestamp.Name = "checkBoxShowTimestamp";
            this.checkBoxShowTimestamp.RightToLeft = RightToLeft.Yes;
            this.checkBoxShowTimestamp.Size = new Size(115, 17);
            this.checkBoxShowTimestamp.TabIndex = 26;
            this.checkBoxShowTimestamp.Text = "Include Timestamp";
            this.checkBoxShowTimestamp.UseVisualStyleBackColor = true;
            this.checkBoxShowTimestamp.CheckedChanged += this.OnCheckBoxShowTimestampCheckedChanged;
            // 
            // comboBoxFrameRate
            // 
            this.comboBoxFrameRate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxFrameRate.FormattingEnabled = true;
            this.comboBoxFrameRate.Location = new Point(115, 57);
            this.comboBoxFrameRate.Name = "comboBoxFrameRate";
            this.comboBoxFrameRate.Size = new Size(155, 21);
            this.comboBoxFrameRate.TabIndex = 25;
            this.comboBoxFrameRate.SelectedIndexChanged += this.OnComboBoxFrameRateSelectedIndexChanged;
            // 
            // labelFrameRate
            // 
            this.labelFrameRate.AutoSize = true;
            this.labelFrameRate.Location = new Point(30, 60);
            this.labelFrameRate.Name = "labelFrameRate";
            this.labelFrameRate.Size = new Size(62, 13);
            this.labelFrameRate.TabIndex = 24;
            this.labelFrameRate.Text = "Frame Rate";
            // 
            // comboBoxResolution
            // 
            this.comboBoxResolution.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxResolution.FormattingEnabled = true;
            this.comboBoxResolution.Location = new Point(115, 30);
            this.comboBoxResolution.Name = "comboBoxResolution";
            this.comboBoxResolution.Size = new Size(155, 21);
            this.comboBoxResolution.TabIndex = 23;
            this.comboBoxResolution.SelectedIndexChanged += this.OnComboBoxResolutionSelectedIndexChanged;
            // 
            // labelResolution
            // 
            this.labelResolution.AutoSize = true;
            this.labelResolution.Location = new Point(30, 33);
            this.labelResolution.Name = "labelResolution";
            this.labelResolution.Size = new Size(57, 13);
            this.labelResolution.TabIndex = 22;
            this.labelResolution.Text = "Resolution";
            // 
            // ControlSettingsNetworkExplorer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.Controls.Add(this.tabControl1);
            this.Name = "ControlSettingsNetworkExplorer";
            this.Size = new Size(309, 333);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPreSpikeInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownPostSpikeInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumSpikes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownKernelSigma)).EndInit();
            this.groupBoxPreProcessing.ResumeLayout(false);
            this.groupBoxPreProcessing.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPageAveraging.ResumeLayout(false);
            this.tabPageAveraging.PerformLayout();
            this.tabPageFootprint.ResumeLayout(false);
            this.tabPageFootprint.PerformLayout();
            this.groupBoxAxonTraceExtraction.ResumeLayout(false);
            this.groupBoxAxonTraceExtraction.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSmoothingPolygonOrder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSmoothingFrameLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownMinimumAxonLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpikeThreshold)).EndInit();
            this.tabPageVideo.ResumeLayout(false);
            this.tabPageVideo.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
