/*
 * Lets the user edit three settings objects at once: spike polarity, threshold and dead time in
 * the spike-detector settings, bin size in the summary-tool settings, and color map and inversion
 * in the map-creator settings. SetSettings keeps references to the objects from the collection,
 * and UpdateGUI copies their values into the controls. Every change handler then writes its
 * control's new value straight back into the same object, so edits take effect at once with no
 * apply step. Dead time and bin size are shown in milliseconds and stored as integers 1000 times
 * larger.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.Tools;

namespace Branelor.CMOS.SummaryTool
{
    /// <summary />
    public class ControlSettingsSummaryTool : UserControl
    {
        /// <summary />
        private SettingsSummaryTool settings;

        /// <summary />
        private SettingsSpikeDetector settingsSpikeDetector;

        /// <summary />
        private SettingsMapCreator settingsMapCreator;

        /// <summary />
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Child controls created by InitializeComponent; they are null until it runs, which is why
        /// the constructor calls it before anything else.
        /// </summary>
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxColorMap;
        private System.Windows.Forms.CheckBox checkBoxColorMapInvert;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.NumericUpDown numericUpDownThreshold;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown numericUpDownDetectionDeadTime;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox comboBoxThresholdType;
        private System.Windows.Forms.Label labelThreshold;
        private System.Windows.Forms.NumericUpDown numericUpDownBinSize;
        private System.Windows.Forms.Label label2;

        /// <summary />
        /// <param name="collection" />
        /// <param name="showClosebutton" />
        public ControlSettingsSummaryTool(SettingsSummaryToolCollection collection, bool showClosebutton)
        {
            InitializeComponent();
            // When the control sits in a form shown modally, the button's DialogResult of OK
            // closes that form.
            buttonClose.Visible = showClosebutton;
            SetSettings(collection);
        }

        /// <summary />
        /// <param name="collection" />
        public void SetSettings(SettingsSummaryToolCollection collection)
        {
            // References are stored, not copies, so a later SetSettings call repoints the control
            // and refills every field.
            settings = collection.SummaryToolSettings;
            settingsSpikeDetector = collection.SpikeDetectorSettings;
            settingsMapCreator = collection.MapCreatorSettings;
            // The handlers are already wired, so assigning control values here may run them, which
            // writes the values back into the same objects.
            UpdateGUI();
        }

        /// <summary />
        private void UpdateGUI()
        {
            // The polarity list is rebuilt from the spike-detector settings on each call, so the
            // choices match the object in use.
            comboBoxThresholdType.Items.Clear();
            for (int i = 0; i < settingsSpikeDetector.SelectableSpikePolarities.Count; i++)
            {
                comboBoxThresholdType.Items.Add(settingsSpikeDetector.SelectableSpikePolarities[i]);
            }

            // FindStringExact returns -1 when the current polarity's name is not in the list,
            // which leaves nothing selected.
            comboBoxThresholdType.SelectedIndex =
                comboBoxThresholdType.FindStringExact(settingsSpikeDetector.Polarity.ToString());

            // Assigning a NumericUpDown value outside its Minimum and Maximum throws; this box
            // accepts 1 up to the default maximum of 100.
            numericUpDownThreshold.Value = (decimal)(settingsSpikeDetector.Threshold);
            // Example: a stored dead time of 500 shows as 0.5; the box range of 0.1 to 100 covers
            // stored values 100 to 100000.
            numericUpDownDetectionDeadTime.Value = (decimal)(settingsSpikeDetector.DeadTime) / 1000;
            // The default binning of 10000 shows as 10; the box accepts 1 to 1000, so stored
            // values must lie between 1000 and 1000000.
            numericUpDownBinSize.Value = (decimal)(settings.SpikeCountBinning) / 1000;

            comboBoxColorMap.Items.Clear();
            for (int i = 0; i < settingsMapCreator.SelectableColorMaps.Count; i++)
            {
                comboBoxColorMap.Items.Add(settingsMapCreator.SelectableColorMaps[i]);
            }

            // Same lookup as for polarity: the selection follows the enum name of the stored color
            // map, or -1 if absent.
            comboBoxColorMap.SelectedIndex = comboBoxColorMap.FindStringExact(settingsMapCreator.ColorMap.ToString());
            checkBoxColorMapInvert.Checked = settingsMapCreator.InvertMap;
        }

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnComboBoxThresholdTypeSelectedIndexChanged(object sender, EventArgs e)
        {
            // Turns the selected item's text back into the enum by name, so list entries must
            // spell enSpikePolarity member names exactly.
            settingsSpikeDetector.Polarity = (enSpikePolarity)Enum.Parse(typeof(enSpikePolarity),
                ((ComboBox)sender).SelectedItem.ToString());
        }

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnComboBoxColorMapSelectedIndexChanged(object sender, EventArgs e)
        {
            settingsMapCreator.ColorMap = (enColorMap)Enum.Parse(typeof(enColorMap), ((ComboBox)sender).SelectedItem.ToString());
        }

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnColorMapInvertCheckedChanged(object sender, EventArgs e)
        {
            settingsMapCreator.InvertMap = ((CheckBox)sender).Checked;
        }

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNumericUpDownDetectionDeadTimeValueChanged(object sender, EventArgs e)
        {
            // The cast truncates toward zero; with one decimal place, a display of 12.3 becomes
            // exactly 12300.
            settingsSpikeDetector.DeadTime = (int)((decimal)1000 * ((NumericUpDown)sender).Value);
        }

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNumericUpDownThresholdValueChanged(object sender, EventArgs e)
        {
            settingsSpikeDetector.Threshold = (double)((NumericUpDown)sender).Value;
        }

        /// <summary />
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNumericUpDownBinSizeValueChanged(object sender, EventArgs e)
        {
            // The bin box has no decimal places, so 25 becomes 25000.
            settings.SpikeCountBinning = (int)((decimal)1000 * ((NumericUpDown)sender).Value);
        }

        /// <summary>
        /// Free resources.
        /// </summary>
        /// <param name="disposing">true: dispose resources
        ///   false: do not dispose resources</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on an explicit Dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize all child elements 
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlSettingsSummaryTool));
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxColorMap = new System.Windows.Forms.ComboBox();
            this.checkBoxColorMapInvert = new System.Windows.Forms.CheckBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.numericUpDownThreshold = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.numericUpDownDetectionDeadTime = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.comboBoxThresholdType = new System.Windows.Forms.ComboBox();
            this.labelThreshold = new System.Windows.Forms.Label();
            this.numericUpDownBinSize = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize) (this.numericUpDownThreshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.numericUpDownDetectionDeadTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize) (this.numericUpDownBinSize)).BeginInit();
            this.SuspendLayout();

            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 152);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Color Map";

            // 
            // comboBoxColorMap
            // 
            this.comboBoxColorMap.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxColorMap.FormattingEnabled = true;
            this.comboBoxColorMap.Location = new System.Drawing.Point(157, 148);
            this.comboBoxColorMap.Name = "comboBoxColorMap";
            this.comboBoxColorMap.Size = new System.Drawing.Size(104, 21);
            this.comboBoxColorMap.TabIndex = 1;
            this.comboBoxColorMap.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxColorMapSelectedIndexChanged);

            // 
            // checkBoxColorMapInvert
            // 
            this.checkBoxColorMapInvert.AutoSize = true;
            this.checkBoxColorMapInvert.Location = new System.Drawing.Point(273, 150);
            this.checkBoxColorMapInvert.Name = "checkBoxColorMapInvert";
            this.checkBoxColorMapInvert.Size = new System.Drawing.Size(53, 17);
            this.checkBoxColorMapInvert.TabIndex = 2;
            this.checkBoxColorMapInvert.Text = "Invert";
            this.checkBoxColorMapInvert.UseVisualStyleBackColor = true;
            this.checkBoxColorMapInvert.CheckedChanged += new System.EventHandler(this.OnColorMapInvertCheckedChanged);

            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(132, 213);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 11;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;

            // 
            // numericUpDownThreshold
            // 
            this.numericUpDownThreshold.BackColor = System.Drawing.SystemColors.Window;
            this.numericUpDownThreshold.DecimalPlaces = 1;
            this.numericUpDownThreshold.Increment = new decimal(new int[] {1, 0, 0, 65536});
            this.numericUpDownThreshold.Location = new System.Drawing.Point(157, 43);
            this.numericUpDownThreshold.Minimum = new decimal(new int[] {1, 0, 0, 0});
            this.numericUpDownThreshold.Name = "numericUpDownThreshold";
            this.numericUpDownThreshold.Size = new System.Drawing.Size(104, 20);
            this.numericUpDownThreshold.TabIndex = 18;
            this.numericUpDownThreshold.Value = new decimal(new int[] {1, 0, 0, 0});
            this.numericUpDownThreshold.ValueChanged += new System.EventHandler(this.OnNumericUpDownThresholdValueChanged);

            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(20, 48);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(54, 13);
            this.label7.TabIndex = 21;
            this.label7.Text = "Threshold";

            // 
            // numericUpDownDetectionDeadTime
            // 
            this.numericUpDownDetectionDeadTime.BackColor = System.Drawing.SystemColors.Window;
            this.numericUpDownDetectionDeadTime.DecimalPlaces = 1;
            this.numericUpDownDetectionDeadTime.Increment = new decimal(new int[] {1, 0, 0, 65536});
            this.numericUpDownDetectionDeadTime.Location = new System.Drawing.Point(157, 71);
            this.numericUpDownDetectionDeadTime.Minimum = new decimal(new int[] {1, 0, 0, 65536});
            this.numericUpDownDetectionDeadTime.Name = "numericUpDownDetectionDeadTime";
            this.numericUpDownDetectionDeadTime.Size = new System.Drawing.Size(104, 20);
            this.numericUpDownDetectionDeadTime.TabIndex = 24;
            this.numericUpDownDetectionDeadTime.Value = new decimal(new int[] {5, 0, 0, 0});
            this.numericUpDownDetectionDeadTime.ValueChanged += new System.EventHandler(this.OnNumericUpDownDetectionDeadTimeValueChanged);

            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(20, 75);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(130, 13);
            this.label3.TabIndex = 23;
            this.label3.Text = "Detection Dead Time [ms]";

            // 
            // comboBoxThresholdType
            // 
            this.comboBoxThresholdType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxThresholdType.FormattingEnabled = true;
            this.comboBoxThresholdType.Location = new System.Drawing.Point(157, 16);
            this.comboBoxThresholdType.Name = "comboBoxThresholdType";
            this.comboBoxThresholdType.Size = new System.Drawing.Size(104, 21);
            this.comboBoxThresholdType.TabIndex = 13;
            this.comboBoxThresholdType.SelectedIndexChanged += new System.EventHandler(this.OnComboBoxThresholdTypeSelectedIndexChanged);

            // 
            // labelThreshold
            // 
            this.labelThreshold.AutoSize = true;
            this.labelThreshold.Location = new System.Drawing.Point(20, 23);
            this.labelThreshold.Name = "labelThreshold";
            this.labelThreshold.Size = new System.Drawing.Size(81, 13);
            this.labelThreshold.TabIndex = 12;
            this.labelThreshold.Text = "Threshold Type";

            // 
            // numericUpDownBinSize
            // 
            this.numericUpDownBinSize.BackColor = System.Drawing.SystemColors.Window;
            this.numericUpDownBinSize.Location = new System.Drawing.Point(157, 120);
            this.numericUpDownBinSize.Maximum = new decimal(new int[] {1000, 0, 0, 0});
            this.numericUpDownBinSize.Minimum = new decimal(new int[] {1, 0, 0, 0});
            this.numericUpDownBinSize.Name = "numericUpDownBinSize";
            this.numericUpDownBinSize.Size = new System.Drawing.Size(104, 20);
            this.numericUpDownBinSize.TabIndex = 22;
            this.numericUpDownBinSize.Value = new decimal(new int[] {10, 0, 0, 0});
            this.numericUpDownBinSize.ValueChanged += new System.EventHandler(this.OnNumericUpDownBinSizeValueChanged);

            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(20, 125);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 13);
            this.label2.TabIndex = 16;
            this.label2.Text = "Bin Size [ms]";

            // 
            // ControlSettingsSummaryTool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(338, 247);
            this.Controls.Add(this.numericUpDownDetectionDeadTime);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numericUpDownBinSize);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.numericUpDownThreshold);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.comboBoxThresholdType);
            this.Controls.Add(this.labelThreshold);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.checkBoxColorMapInvert);
            this.Controls.Add(this.comboBoxColorMap);
            this.Controls.Add(this.label1);
            this.Name = "ControlSettingsSummaryTool";
            this.Text = "Summary Tool Settings";
            ((System.ComponentModel.ISupportInitialize) (this.numericUpDownThreshold)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.numericUpDownDetectionDeadTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.numericUpDownBinSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
