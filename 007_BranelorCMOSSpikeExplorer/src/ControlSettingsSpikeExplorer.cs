/*
 * A WinForms panel that shows and edits three settings objects taken from a
 * SettingsSpikeExplorerCollection: spike detection, spike cutout and activity peak finding. The
 * constructor builds the controls, picks one of two places for the auto-extract checkbox, then
 * calls SetSettings, which stores the three objects and copies their values into the controls
 * through UpdateGUI. Each control's change handler writes its new value straight back into the
 * stored settings, so there is no separate apply step. Times are shown in milliseconds with one
 * decimal and stored as that value times 1000.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.CMOS.Tools;

namespace Branelor.CMOS.SpikeExplorer
{
  public class ControlSettingsSpikeExplorer : UserControl
  {
    /// <summary>
    /// With showActivityPeakDlg false, the Activity Peaks tab is removed and the small group box
    /// with the second checkbox is shown on the detection tab. With true, the tab stays and the
    /// group box is hidden. Either way exactly one checkbox for FindPeakActivity is visible.
    /// </summary>
    public ControlSettingsSpikeExplorer(SettingsSpikeExplorerCollection settings, bool showActivityPeakDlg = true)
    {
      InitializeComponent();
    
      if(showActivityPeakDlg == false)
      {
      tabControl.TabPages.Remove(tabPageActivityPeaks);
      groupBoxActivityPeakDetection.Visible = true;
      }
      else
      {
        groupBoxActivityPeakDetection.Visible = false;
      }

      // Must follow InitializeComponent, because UpdateGUI writes into controls created there.
      SetSettings(settings);
    }

    /// <summary>
    /// The handlers write into whatever these fields hold. Calling this again sends later edits to
    /// the new collection's objects and refreshes every control.
    /// </summary>
    public void SetSettings(SettingsSpikeExplorerCollection settings)
    {
      settingsSpikeExplorer = settings.SpikeExplorer;
      settingsSpikeDetector = settings.SpikeDetector;
      settingsSpikePeakActivity = settings.SpikePeakActivity;

      UpdateGUI();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Setting SelectedIndex or Value here fires the change handlers, which write the same values
    /// back into the settings. FindStringExact returns -1 when the current enum name is not among
    /// the selectable items, which leaves that combo box with no selection. A Value outside a
    /// control's Minimum and Maximum makes NumericUpDown throw.
    /// </summary>
    private void UpdateGUI()
    {
      comboBoxThresholdType.Items.Clear();
      for (int i = 0; i < settingsSpikeDetector.SelectableSpikePolarities.Count; i++)
        comboBoxThresholdType.Items.Add(settingsSpikeDetector.SelectableSpikePolarities[i]);
      comboBoxThresholdType.SelectedIndex = comboBoxThresholdType.FindStringExact(settingsSpikeDetector.Polarity.ToString());
      numericUpDownThreshold.Value = (decimal)settingsSpikeDetector.Threshold;
      // Scaled for display: a stored 500 shows as 0.5. This control's Minimum is 0.1, so a stored
      // value below 100 is out of range.
      numericUpDownDetectionDeadTime.Value = ((decimal)settingsSpikeDetector.DeadTime) / ((decimal)1000);

      comboBoxNoiseMeasure.Items.Clear();
      for (int i = 0; i < settingsSpikeDetector.SelectableNoiseMeasures.Count; i++)
        comboBoxNoiseMeasure.Items.Add(settingsSpikeDetector.SelectableNoiseMeasures[i]);
      comboBoxNoiseMeasure.SelectedIndex = comboBoxNoiseMeasure.FindStringExact(settingsSpikeDetector.NoiseMeasure.ToString());

      comboBoxWaveformAlignment.Items.Clear();
      for (int i = 0; i < settingsSpikeDetector.SelectableSpikeAlignments.Count; i++)
        comboBoxWaveformAlignment.Items.Add(settingsSpikeDetector.SelectableSpikeAlignments[i]);
      comboBoxWaveformAlignment.SelectedIndex = comboBoxWaveformAlignment.FindStringExact(settingsSpikeDetector.SpikeAlignment.ToString());
      numericUpDownPreInterval.Value = ((decimal)settingsSpikeDetector.PreDetectionInterval) / ((decimal)1000);
      numericUpDownPostInterval.Value = ((decimal)settingsSpikeDetector.PostDetectionInterval) / ((decimal)1000);
      
      checkBoxAutomaticSpikePeakActivity.Checked = settingsSpikeExplorer.FindPeakActivity;
      // Both checkboxes are set so that whichever one the constructor left visible is correct.
      checkBoxAutomaticSpikePeakActivity2.Checked = settingsSpikeExplorer.FindPeakActivity;

      comboBoxSpikePeakActivityMethod.Items.Clear();
      for (int i = 0; i < settingsSpikePeakActivity.SelectableExtractMethod.Count; i++)
        comboBoxSpikePeakActivityMethod.Items.Add(settingsSpikePeakActivity.SelectableExtractMethod[i]);
      comboBoxSpikePeakActivityMethod.SelectedIndex = comboBoxSpikePeakActivityMethod.FindStringExact(settingsSpikePeakActivity.ExtractMethod.ToString());
      numericUpDownSpikePeakActivitySmoothing.Value = settingsSpikePeakActivity.SpatialFilterSmoothing;
      numericUpDownSpikePeakActivityMinimumSpikes.Value = (decimal)settingsSpikePeakActivity.MinimumSpikes;
    }

    private void OnComboBoxThresholdTypeSelectedIndexChanged(object sender, System.EventArgs e)
    {
        // Enum.Parse works on the item's text because the items come from the selectable list and
        // are matched by the enum's ToString name.
        settingsSpikeDetector.Polarity = (enSpikePolarity)Enum.Parse(typeof(enSpikePolarity), ((ComboBox)sender).SelectedItem.ToString());
    }

    private void OnNumericUpDownDetectionDeadTimeValueChanged(object sender, System.EventArgs e)
    {
      // Reverses the display scaling: 0.5 shown becomes 500 stored. With one decimal place, the
      // product is always a whole number before the cast to long.
      settingsSpikeDetector.DeadTime = (long)((((decimal)1000) * ((NumericUpDown)sender).Value));
    }

    private void OnNumericUpDownThresholdValueChanged(object sender, System.EventArgs e)
    {
      settingsSpikeDetector.Threshold = (double)(((NumericUpDown)sender).Value);
    }

    private void OnComboBoxNoiseMeasureSelectedIndexChanged(object sender, System.EventArgs e)
    {
      settingsSpikeDetector.NoiseMeasure = (enNoiseMeasure)Enum.Parse(typeof(enNoiseMeasure), ((ComboBox)sender).SelectedItem.ToString());
    }

    private void OnNumericUpDownPostIntervalValueChanged(object sender, System.EventArgs e)
    {
      settingsSpikeDetector.PostDetectionInterval = (long)((((decimal)1000) * ((NumericUpDown)sender).Value));
    }

    private void OnNumericUpDownPreIntervalValueChanged(object sender, System.EventArgs e)
    {
      settingsSpikeDetector.PreDetectionInterval = (long)((((decimal)1000) * ((NumericUpDown)sender).Value));
    }

    private void OnComboBoxWaveformAlignmentSelectedIndexChanged(object sender, System.EventArgs e)
    {
      settingsSpikeDetector.SpikeAlignment = (enSpikeAlignment)Enum.Parse(typeof(enSpikeAlignment), ((ComboBox)sender).SelectedItem.ToString());
    }

    private void OnCheckBoxMultidimCheckedChanged(object sender, System.EventArgs e)
    {
    }

    private void OnComboBoxUnitExtractionMethodSelectedIndexChanged(object sender, System.EventArgs e)
    {
      settingsSpikePeakActivity.ExtractMethod = (enExtractMethod)Enum.Parse(typeof(enExtractMethod), ((ComboBox)sender).SelectedItem.ToString());
    }

    private void OnNumericUpDownUnitExtractionSmoothingValueChanged(object sender, System.EventArgs e)
    {
      settingsSpikePeakActivity.SpatialFilterSmoothing = ((NumericUpDown)sender).Value;
    }

    private void OnNumericUpDownUnitExtractionMinimumSpikesValueChanged(object sender, System.EventArgs e)
    {
      // The control has no decimals and a range of 1 to 10000, so the cast to int loses nothing.
      settingsSpikePeakActivity.MinimumSpikes = (int)((NumericUpDown)sender).Value;
    }

    /// <summary>
    /// Both checkboxes share this handler. Toggling one does not update the other; UpdateGUI is the
    /// only place that syncs them.
    /// </summary>
    private void OnFindActivityPeakAutomatic(object sender, System.EventArgs e)
    {
      settingsSpikeExplorer.FindPeakActivity = ((CheckBox)sender).Checked;
    }

    /// <summary>
    /// In the decimal(int[]) values, { 1, 0, 0, 65536 } means 0.1 (scale 1), so those controls step
    /// by 0.1. The change handlers are attached after each initial Value is set, so building the
    /// controls writes nothing into settings.
    /// </summary>
    private void InitializeComponent()
    {
      tabControl = new TabControl();
      tabPageSpikeDetector = new TabPage();
      groupBoxActivityPeakDetection = new GroupBox();
      label8 = new Label();
      checkBoxAutomaticSpikePeakActivity2 = new CheckBox();
      groupBoxSpikeDetection = new GroupBox();
      comboBoxNoiseMeasure = new ComboBox();
      label5 = new Label();
      numericUpDownThreshold = new NumericUpDown();
      labelThreshold = new Label();
      comboBoxThresholdType = new ComboBox();
      label7 = new Label();
      label3 = new Label();
      numericUpDownDetectionDeadTime = new NumericUpDown();
      groupBoxSpikeCutout = new GroupBox();
      comboBoxWaveformAlignment = new ComboBox();
      numericUpDownPreInterval = new NumericUpDown();
      numericUpDownPostInterval = new NumericUpDown();
      label4 = new Label();
      label1 = new Label();
      label2 = new Label();
      tabPageActivityPeaks = new TabPage();
      label11 = new Label();
      numericUpDownSpikePeakActivitySmoothing = new NumericUpDown();
      label9 = new Label();
      label10 = new Label();
      numericUpDownSpikePeakActivityMinimumSpikes = new NumericUpDown();
      checkBoxAutomaticSpikePeakActivity = new CheckBox();
      label6 = new Label();
      comboBoxSpikePeakActivityMethod = new ComboBox();
      tabControl.SuspendLayout();
      tabPageSpikeDetector.SuspendLayout();
      groupBoxActivityPeakDetection.SuspendLayout();
      groupBoxSpikeDetection.SuspendLayout();
      ((ISupportInitialize)numericUpDownThreshold).BeginInit();
      ((ISupportInitialize)numericUpDownDetectionDeadTime).BeginInit();
      groupBoxSpikeCutout.SuspendLayout();
      ((ISupportInitialize)numericUpDownPreInterval).BeginInit();
      ((ISupportInitialize)numericUpDownPostInterval).BeginInit();
      tabPageActivityPeaks.SuspendLayout();
      ((ISupportInitialize)numericUpDownSpikePeakActivitySmoothing).BeginInit();
      ((ISupportInitialize)numericUpDownSpikePeakActivityMinimumSpikes).BeginInit();
      SuspendLayout();

      tabControl.Controls.Add(tabPageSpikeDetector);
      tabControl.Controls.Add(tabPageActivityPeaks);
      tabControl.Dock = DockStyle.Fill;
      tabControl.Location = new Point(0, 0);
      tabControl.Name = "tabControl";
      tabControl.SelectedIndex = 0;
      tabControl.Size = new Size(404, 449);
      tabControl.TabIndex = 42;

      tabPageSpikeDetector.Controls.Add(groupBoxActivityPeakDetection);
      tabPageSpikeDetector.Controls.Add(groupBoxSpikeDetection);
      tabPageSpikeDetector.Controls.Add(groupBoxSpikeCutout);
      tabPageSpikeDetector.Location = new Point(4, 22);
      tabPageSpikeDetector.Name = "tabPageSpikeDetector";
      tabPageSpikeDetector.Padding = new Padding(3);
      tabPageSpikeDetector.Size = new Size(396, 423);
      tabPageSpikeDetector.TabIndex = 0;
      tabPageSpikeDetector.Text = "Spike Detection";
      tabPageSpikeDetector.UseVisualStyleBackColor = true;

      groupBoxActivityPeakDetection.Controls.Add(label8);
      groupBoxActivityPeakDetection.Controls.Add(checkBoxAutomaticSpikePeakActivity2);
      groupBoxActivityPeakDetection.Location = new Point(16, 303);
      groupBoxActivityPeakDetection.Name = "groupBoxActivityPeakDetection";
      groupBoxActivityPeakDetection.Size = new Size(335, 66);
      groupBoxActivityPeakDetection.TabIndex = 44;
      groupBoxActivityPeakDetection.TabStop = false;
      groupBoxActivityPeakDetection.Text = "Activity Peak Detection";

      label8.AutoSize = true;
      label8.Location = new Point(18, 31);
      label8.Name = "label8";
      label8.Size = new Size(149, 13);
      label8.TabIndex = 43;
      label8.Text = "Auto Extract while ProcessFile";

      checkBoxAutomaticSpikePeakActivity2.AutoSize = true;
      checkBoxAutomaticSpikePeakActivity2.Location = new Point(179, 30);
      checkBoxAutomaticSpikePeakActivity2.Margin = new Padding(2);
      checkBoxAutomaticSpikePeakActivity2.Name = "checkBoxAutomaticSpikePeakActivity2";
      checkBoxAutomaticSpikePeakActivity2.Size = new Size(15, 14);
      checkBoxAutomaticSpikePeakActivity2.TabIndex = 42;
      checkBoxAutomaticSpikePeakActivity2.UseVisualStyleBackColor = true;
      checkBoxAutomaticSpikePeakActivity2.CheckedChanged += new EventHandler(OnFindActivityPeakAutomatic);

      groupBoxSpikeDetection.Controls.Add(comboBoxNoiseMeasure);
      groupBoxSpikeDetection.Controls.Add(label5);
      groupBoxSpikeDetection.Controls.Add(numericUpDownThreshold);
      groupBoxSpikeDetection.Controls.Add(labelThreshold);
      groupBoxSpikeDetection.Controls.Add(comboBoxThresholdType);
      groupBoxSpikeDetection.Controls.Add(label7);
      groupBoxSpikeDetection.Controls.Add(label3);
      groupBoxSpikeDetection.Controls.Add(numericUpDownDetectionDeadTime);
      groupBoxSpikeDetection.Location = new Point(16, 16);
      groupBoxSpikeDetection.Name = "groupBoxSpikeDetection";
      groupBoxSpikeDetection.Size = new Size(335, 143);
      groupBoxSpikeDetection.TabIndex = 38;
      groupBoxSpikeDetection.TabStop = false;
      groupBoxSpikeDetection.Text = "Detection";

      comboBoxNoiseMeasure.DropDownStyle = ComboBoxStyle.DropDownList;
      comboBoxNoiseMeasure.FormattingEnabled = true;
      comboBoxNoiseMeasure.Location = new Point(155, 101);
      comboBoxNoiseMeasure.Name = "comboBoxNoiseMeasure";
      comboBoxNoiseMeasure.Size = new Size(151, 21);
      comboBoxNoiseMeasure.TabIndex = 32;
      comboBoxNoiseMeasure.SelectedIndexChanged += new EventHandler(OnComboBoxNoiseMeasureSelectedIndexChanged);

      label5.AutoSize = true;
      label5.Location = new Point(18, 105);
      label5.Name = "label5";
      label5.Size = new Size(78, 13);
      label5.TabIndex = 31;
      label5.Text = "Noise Measure";

      numericUpDownThreshold.BackColor = SystemColors.Window;
      numericUpDownThreshold.DecimalPlaces = 1;
      numericUpDownThreshold.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      numericUpDownThreshold.Location = new Point(155, 51);
      numericUpDownThreshold.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownThreshold.Name = "numericUpDownThreshold";
      numericUpDownThreshold.Size = new Size(151, 20);
      numericUpDownThreshold.TabIndex = 27;
      numericUpDownThreshold.Value = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownThreshold.ValueChanged += new EventHandler(OnNumericUpDownThresholdValueChanged);

      labelThreshold.AutoSize = true;
      labelThreshold.Location = new Point(18, 27);
      labelThreshold.Name = "labelThreshold";
      labelThreshold.Size = new Size(81, 13);
      labelThreshold.TabIndex = 25;
      labelThreshold.Text = "Threshold Type";

      comboBoxThresholdType.DropDownStyle = ComboBoxStyle.DropDownList;
      comboBoxThresholdType.FormattingEnabled = true;
      comboBoxThresholdType.Location = new Point(155, 25);
      comboBoxThresholdType.Name = "comboBoxThresholdType";
      comboBoxThresholdType.Size = new Size(151, 21);
      comboBoxThresholdType.TabIndex = 26;
      comboBoxThresholdType.SelectedIndexChanged += new EventHandler(OnComboBoxThresholdTypeSelectedIndexChanged);

      label7.AutoSize = true;
      label7.Location = new Point(18, 53);
      label7.Name = "label7";
      label7.Size = new Size(54, 13);
      label7.TabIndex = 28;
      label7.Text = "Threshold";

      label3.AutoSize = true;
      label3.Location = new Point(18, 79);
      label3.Name = "label3";
      label3.Size = new Size(130, 13);
      label3.TabIndex = 29;
      label3.Text = "Detection Dead Time [ms]";

      numericUpDownDetectionDeadTime.BackColor = SystemColors.Window;
      numericUpDownDetectionDeadTime.DecimalPlaces = 1;
      numericUpDownDetectionDeadTime.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      numericUpDownDetectionDeadTime.Location = new Point(155, 76);
      numericUpDownDetectionDeadTime.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
      numericUpDownDetectionDeadTime.Name = "numericUpDownDetectionDeadTime";
      numericUpDownDetectionDeadTime.Size = new Size(151, 20);
      numericUpDownDetectionDeadTime.TabIndex = 30;
      numericUpDownDetectionDeadTime.Value = new decimal(new int[] { 5, 0, 0, 0 });
      numericUpDownDetectionDeadTime.ValueChanged += new EventHandler(OnNumericUpDownDetectionDeadTimeValueChanged);

      groupBoxSpikeCutout.Controls.Add(comboBoxWaveformAlignment);
      groupBoxSpikeCutout.Controls.Add(numericUpDownPreInterval);
      groupBoxSpikeCutout.Controls.Add(numericUpDownPostInterval);
      groupBoxSpikeCutout.Controls.Add(label4);
      groupBoxSpikeCutout.Controls.Add(label1);
      groupBoxSpikeCutout.Controls.Add(label2);
      groupBoxSpikeCutout.Location = new Point(16, 169);
      groupBoxSpikeCutout.Name = "groupBoxSpikeCutout";
      groupBoxSpikeCutout.Size = new Size(335, 125);
      groupBoxSpikeCutout.TabIndex = 39;
      groupBoxSpikeCutout.TabStop = false;
      groupBoxSpikeCutout.Text = "Spike Cutout";

      comboBoxWaveformAlignment.DropDownStyle = ComboBoxStyle.DropDownList;
      comboBoxWaveformAlignment.FormattingEnabled = true;
      comboBoxWaveformAlignment.Location = new Point(155, 29);
      comboBoxWaveformAlignment.Name = "comboBoxWaveformAlignment";
      comboBoxWaveformAlignment.Size = new Size(151, 21);
      comboBoxWaveformAlignment.TabIndex = 37;
      comboBoxWaveformAlignment.SelectedIndexChanged += new EventHandler(OnComboBoxWaveformAlignmentSelectedIndexChanged);

      numericUpDownPreInterval.BackColor = SystemColors.Window;
      numericUpDownPreInterval.DecimalPlaces = 1;
      numericUpDownPreInterval.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      numericUpDownPreInterval.Location = new Point(155, 56);
      numericUpDownPreInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownPreInterval.Name = "numericUpDownPreInterval";
      numericUpDownPreInterval.Size = new Size(151, 20);
      numericUpDownPreInterval.TabIndex = 32;
      numericUpDownPreInterval.Value = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownPreInterval.ValueChanged += new EventHandler(OnNumericUpDownPreIntervalValueChanged);

      numericUpDownPostInterval.BackColor = SystemColors.Window;
      numericUpDownPostInterval.DecimalPlaces = 1;
      numericUpDownPostInterval.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      numericUpDownPostInterval.Location = new Point(155, 81);
      numericUpDownPostInterval.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownPostInterval.Name = "numericUpDownPostInterval";
      numericUpDownPostInterval.Size = new Size(151, 20);
      numericUpDownPostInterval.TabIndex = 33;
      numericUpDownPostInterval.Value = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownPostInterval.ValueChanged += new EventHandler(OnNumericUpDownPostIntervalValueChanged);

      label4.AutoSize = true;
      label4.Location = new Point(18, 32);
      label4.Name = "label4";
      label4.Size = new Size(105, 13);
      label4.TabIndex = 36;
      label4.Text = "Waveform Alignment";

      label1.AutoSize = true;
      label1.Location = new Point(18, 58);
      label1.Name = "label1";
      label1.Size = new Size(83, 13);
      label1.TabIndex = 34;
      label1.Text = "Pre Interval [ms]";

      label2.AutoSize = true;
      label2.Location = new Point(18, 82);
      label2.Name = "label2";
      label2.Size = new Size(88, 13);
      label2.TabIndex = 35;
      label2.Text = "Post Interval [ms]";

      tabPageActivityPeaks.Controls.Add(label11);
      tabPageActivityPeaks.Controls.Add(numericUpDownSpikePeakActivitySmoothing);
      tabPageActivityPeaks.Controls.Add(label9);
      tabPageActivityPeaks.Controls.Add(label10);
      tabPageActivityPeaks.Controls.Add(numericUpDownSpikePeakActivityMinimumSpikes);
      tabPageActivityPeaks.Controls.Add(checkBoxAutomaticSpikePeakActivity);
      tabPageActivityPeaks.Controls.Add(label6);
      tabPageActivityPeaks.Controls.Add(comboBoxSpikePeakActivityMethod);
      tabPageActivityPeaks.Location = new Point(4, 22);
      tabPageActivityPeaks.Name = "tabPageActivityPeaks";
      tabPageActivityPeaks.Padding = new Padding(3);
      tabPageActivityPeaks.Size = new Size(396, 423);
      tabPageActivityPeaks.TabIndex = 1;
      tabPageActivityPeaks.Text = "Activity Peaks";
      tabPageActivityPeaks.UseVisualStyleBackColor = true;

      label11.AutoSize = true;
      label11.Location = new Point(36, 125);
      label11.Name = "label11";
      label11.Size = new Size(149, 13);
      label11.TabIndex = 41;
      label11.Text = "Auto Extract while ProcessFile";

      numericUpDownSpikePeakActivitySmoothing.BackColor = SystemColors.Window;
      numericUpDownSpikePeakActivitySmoothing.DecimalPlaces = 1;
      numericUpDownSpikePeakActivitySmoothing.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
      numericUpDownSpikePeakActivitySmoothing.Location = new Point(197, 67);
      numericUpDownSpikePeakActivitySmoothing.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownSpikePeakActivitySmoothing.Name = "numericUpDownSpikePeakActivitySmoothing";
      numericUpDownSpikePeakActivitySmoothing.Size = new Size(151, 20);
      numericUpDownSpikePeakActivitySmoothing.TabIndex = 37;
      numericUpDownSpikePeakActivitySmoothing.Value = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownSpikePeakActivitySmoothing.ValueChanged += new EventHandler(OnNumericUpDownUnitExtractionSmoothingValueChanged);

      label9.AutoSize = true;
      label9.Location = new Point(36, 69);
      label9.Name = "label9";
      label9.Size = new Size(99, 13);
      label9.TabIndex = 38;
      label9.Text = "Smoothing [Sensor]";

      label10.AutoSize = true;
      label10.Location = new Point(36, 95);
      label10.Name = "label10";
      label10.Size = new Size(83, 13);
      label10.TabIndex = 39;
      label10.Text = "Minimum Spikes";

      numericUpDownSpikePeakActivityMinimumSpikes.BackColor = SystemColors.Window;
      numericUpDownSpikePeakActivityMinimumSpikes.Location = new Point(197, 92);
      numericUpDownSpikePeakActivityMinimumSpikes.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
      numericUpDownSpikePeakActivityMinimumSpikes.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
      numericUpDownSpikePeakActivityMinimumSpikes.Name = "numericUpDownSpikePeakActivityMinimumSpikes";
      numericUpDownSpikePeakActivityMinimumSpikes.Size = new Size(151, 20);
      numericUpDownSpikePeakActivityMinimumSpikes.TabIndex = 40;
      numericUpDownSpikePeakActivityMinimumSpikes.Value = new decimal(new int[] { 5, 0, 0, 0 });
      numericUpDownSpikePeakActivityMinimumSpikes.ValueChanged += new EventHandler(OnNumericUpDownUnitExtractionMinimumSpikesValueChanged);

      checkBoxAutomaticSpikePeakActivity.AutoSize = true;
      checkBoxAutomaticSpikePeakActivity.Location = new Point(197, 124);
      checkBoxAutomaticSpikePeakActivity.Margin = new Padding(2);
      checkBoxAutomaticSpikePeakActivity.Name = "checkBoxAutomaticSpikePeakActivity";
      checkBoxAutomaticSpikePeakActivity.Size = new Size(15, 14);
      checkBoxAutomaticSpikePeakActivity.TabIndex = 36;
      checkBoxAutomaticSpikePeakActivity.UseVisualStyleBackColor = true;
      checkBoxAutomaticSpikePeakActivity.CheckedChanged += new EventHandler(OnFindActivityPeakAutomatic);

      label6.AutoSize = true;
      label6.Location = new Point(36, 25);
      label6.Name = "label6";
      label6.Size = new Size(93, 13);
      label6.TabIndex = 27;
      label6.Text = "Extraction Method";

      comboBoxSpikePeakActivityMethod.DropDownStyle = ComboBoxStyle.DropDownList;
      comboBoxSpikePeakActivityMethod.FormattingEnabled = true;
      comboBoxSpikePeakActivityMethod.Location = new Point(197, 21);
      comboBoxSpikePeakActivityMethod.Name = "comboBoxSpikePeakActivityMethod";
      comboBoxSpikePeakActivityMethod.Size = new Size(151, 21);
      comboBoxSpikePeakActivityMethod.TabIndex = 28;
      comboBoxSpikePeakActivityMethod.SelectedIndexChanged += new EventHandler(OnComboBoxUnitExtractionMethodSelectedIndexChanged);

      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(tabControl);
      Name = "ControlSettingsSpikeExplorer";
      Size = new Size(404, 449);
      tabControl.ResumeLayout(false);
      tabPageSpikeDetector.ResumeLayout(false);
      groupBoxActivityPeakDetection.ResumeLayout(false);
      groupBoxActivityPeakDetection.PerformLayout();
      groupBoxSpikeDetection.ResumeLayout(false);
      groupBoxSpikeDetection.PerformLayout();
      ((ISupportInitialize)numericUpDownThreshold).EndInit();
      ((ISupportInitialize)numericUpDownDetectionDeadTime).EndInit();
      groupBoxSpikeCutout.ResumeLayout(false);
      groupBoxSpikeCutout.PerformLayout();
      ((ISupportInitialize)numericUpDownPreInterval).EndInit();
      ((ISupportInitialize)numericUpDownPostInterval).EndInit();
      tabPageActivityPeaks.ResumeLayout(false);
      tabPageActivityPeaks.PerformLayout();
      ((ISupportInitialize)numericUpDownSpikePeakActivitySmoothing).EndInit();
      ((ISupportInitialize)numericUpDownSpikePeakActivityMinimumSpikes).EndInit();
      ResumeLayout(false);
    }

    /// <summary>
    /// These hold null until SetSettings runs. Every change handler dereferences them.
    /// </summary>
    private SettingsSpikeExplorer settingsSpikeExplorer;
    private SettingsSpikeDetector settingsSpikeDetector;
    private SettingsPeakFinder settingsSpikePeakActivity;

    private IContainer components;
    private TabControl tabControl;
    private TabPage tabPageSpikeDetector;
    private GroupBox groupBoxSpikeDetection;
    private ComboBox comboBoxNoiseMeasure;
    private Label label5;
    private NumericUpDown numericUpDownThreshold;
    private Label labelThreshold;
    private ComboBox comboBoxThresholdType;
    private Label label7;
    private Label label3;
    private NumericUpDown numericUpDownDetectionDeadTime;
    private GroupBox groupBoxSpikeCutout;
    private ComboBox comboBoxWaveformAlignment;
    private NumericUpDown numericUpDownPreInterval;
    private NumericUpDown numericUpDownPostInterval;
    private Label label4;
    private Label label1;
    private Label label2;
    private TabPage tabPageActivityPeaks;
    private Label label11;
    private NumericUpDown numericUpDownSpikePeakActivitySmoothing;
    private Label label9;
    private Label label10;
    private NumericUpDown numericUpDownSpikePeakActivityMinimumSpikes;
    private CheckBox checkBoxAutomaticSpikePeakActivity;
    private Label label6;
    private ComboBox comboBoxSpikePeakActivityMethod;
    private GroupBox groupBoxActivityPeakDetection;
    private Label label8;
    private CheckBox checkBoxAutomaticSpikePeakActivity2;
  }
}
