/*
 * Shows a modal form for editing spike detection settings and writes the edits back only when OK
 * is clicked. The constructor lays the controls out top to bottom with AddCombo and AddNumeric,
 * which share the row counter through AddLabel and Place. Times are stored as thousandths of the
 * millisecond values shown, so they are divided by 1000 for display and multiplied by 1000 on OK.
 * OnButtonOkClick fills a new settings object from the controls and hands it to Copy, so Cancel
 * leaves the settings unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// Dialog that edits a <see cref="SettingsSpikeDetector"/>. The changes go into the settings only when
    /// the dialog is closed with OK (through Copy, which raises the settings' reset event).
    /// </summary>
    public class DlgSettingsSpikeDetector : Form
    {
        private readonly SettingsSpikeDetector settings;
        private readonly ComboBox comboBoxPolarity = new ComboBox();
        private readonly ComboBox comboBoxNoiseMeasure = new ComboBox();
        private readonly ComboBox comboBoxAlignment = new ComboBox();
        private readonly NumericUpDown numericUpDownThreshold = new NumericUpDown();
        private readonly NumericUpDown numericUpDownDeadTime = new NumericUpDown();
        private readonly NumericUpDown numericUpDownPreInterval = new NumericUpDown();
        private readonly NumericUpDown numericUpDownPostInterval = new NumericUpDown();
        private readonly CheckBox checkBoxExtractWaveform = new CheckBox();
        /// <summary>
        /// Index of the next free row; Place increments it after each control, and rows are 28
        /// pixels apart.
        /// </summary>
        private int row;

        /// <summary>
        /// Initializes the dialog with the values of the settings.
        /// </summary>
        /// <param name="settings">The settings to edit.</param>
        public DlgSettingsSpikeDetector(SettingsSpikeDetector settings)
        {
            this.settings = settings;

            Text = "Spike Detection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(330, 290);

            // The order of these calls fixes the order of the rows; the checkbox after them lands
            // on row 7, at y = 12 + 7 * 28 = 208, above the buttons at 252.
            AddCombo("Threshold Type", comboBoxPolarity, settings.SelectableSpikePolarities, settings.Polarity.ToString());
            AddNumeric("Threshold [x Noise]", numericUpDownThreshold, 0.1m, 100m, (decimal)settings.Threshold);
            AddCombo("Noise Measure", comboBoxNoiseMeasure, settings.SelectableNoiseMeasures, settings.NoiseMeasure.ToString());
            // Decimal division gives the value in ms; for example, 2500 becomes 2.5.
            AddNumeric("Dead Time [ms]", numericUpDownDeadTime, 0.1m, 100m, settings.DeadTime / 1000m);
            AddCombo("Waveform Alignment", comboBoxAlignment, settings.SelectableSpikeAlignments, settings.SpikeAlignment.ToString());
            AddNumeric("Pre Interval [ms]", numericUpDownPreInterval, 0m, 100m, settings.PreDetectionInterval / 1000m);
            AddNumeric("Post Interval [ms]", numericUpDownPostInterval, 0m, 100m, settings.PostDetectionInterval / 1000m);

            checkBoxExtractWaveform.Text = "Extract Waveforms";
            checkBoxExtractWaveform.Checked = settings.ExtractWaveform;
            checkBoxExtractWaveform.Location = new Point(12, 12 + row * 28);
            checkBoxExtractWaveform.AutoSize = true;
            Controls.Add(checkBoxExtractWaveform);

            // With DialogResult set, the button closes the dialog after OnButtonOkClick has run.
            var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(162, 252), Size = new Size(75, 25) };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(243, 252), Size = new Size(75, 25) };
            buttonOk.Click += OnButtonOkClick;
            Controls.Add(buttonOk);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        private void AddCombo(string label, ComboBox comboBox, System.Collections.Generic.List<string> items, string selected)
        {
            AddLabel(label);
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox.Items.AddRange(items.ToArray());
            // FindStringExact returns -1 when the current value is not in the list, and Math.Max
            // then selects the first item, so some item is always selected.
            comboBox.SelectedIndex = Math.Max(0, comboBox.FindStringExact(selected));
            Place(comboBox);
        }

        private void AddNumeric(string label, NumericUpDown numeric, decimal minimum, decimal maximum, decimal value)
        {
            AddLabel(label);
            numeric.DecimalPlaces = 1;
            numeric.Increment = 0.1m;
            numeric.Minimum = minimum;
            numeric.Maximum = maximum;
            // Value must lie within Minimum and Maximum, so the stored value is clamped first; a
            // threshold of 150 shows as 100 and is saved as 100 if OK is clicked.
            numeric.Value = Math.Min(maximum, Math.Max(minimum, value));
            Place(numeric);
        }

        private void AddLabel(string text)
        {
            // The label sits 3 pixels lower than its control (15 against 12) so the text lines up
            // with the control's text.
            Controls.Add(new Label { Text = text, Location = new Point(12, 15 + row * 28), AutoSize = true });
        }

        private void Place(Control control)
        {
            control.Location = new Point(160, 12 + row * 28);
            control.Size = new Size(158, 21);
            Controls.Add(control);
            row++;
        }

        private void OnButtonOkClick(object sender, EventArgs e)
        {
            // Building a separate object keeps the settings' instance and passes every edited
            // value to Copy in one call.
            var edited = new SettingsSpikeDetector(settings.ID.Instance);
            // Enum.Parse needs the list's strings to match the enum names; a text that matches
            // none throws.
            edited.Polarity = (enSpikePolarity)Enum.Parse(typeof(enSpikePolarity), comboBoxPolarity.SelectedItem.ToString());
            edited.NoiseMeasure = (enNoiseMeasure)Enum.Parse(typeof(enNoiseMeasure), comboBoxNoiseMeasure.SelectedItem.ToString());
            edited.SpikeAlignment = (enSpikeAlignment)Enum.Parse(typeof(enSpikeAlignment), comboBoxAlignment.SelectedItem.ToString());
            edited.Threshold = (double)numericUpDownThreshold.Value;
            // The cast truncates, but the control allows only one decimal place, so 1.5 ms becomes
            // exactly 1500.
            edited.DeadTime = (long)(1000m * numericUpDownDeadTime.Value);
            edited.PreDetectionInterval = (long)(1000m * numericUpDownPreInterval.Value);
            edited.PostDetectionInterval = (long)(1000m * numericUpDownPostInterval.Value);
            edited.ExtractWaveform = checkBoxExtractWaveform.Checked;
            settings.Copy(edited);
        }
    }
}
