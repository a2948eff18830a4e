using System;
using Branelor.CMOS.Tools;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Edits the settings of the sensor selection at activity peaks; OK writes them (the setters
    /// raise the peak finder's change events).
    /// </summary>
    public class DlgSettingsSensorSelection : SettingsDialog
    {
        private readonly SettingsPeakFinder settings;
        private readonly System.Windows.Forms.ComboBox comboMethod;
        private readonly System.Windows.Forms.NumericUpDown numericSmoothing;
        private readonly System.Windows.Forms.NumericUpDown numericMinimumSpikes;

        /// <summary>
        /// Initializes the dialog with the current values.
        /// </summary>
        public DlgSettingsSensorSelection(SettingsPeakFinder settings)
            : base("Sensor Selection Settings")
        {
            this.settings = settings;
            comboMethod = AddComboRow("Method", settings.SelectableExtractMethod, settings.ExtractMethod.ToString());
            numericSmoothing = AddNumericRow("Smoothing [sensors]", 0m, 20m, 1, settings.SpatialFilterSmoothing);
            numericMinimumSpikes = AddNumericRow("Minimum spikes", 0m, 1000000m, 0, settings.MinimumSpikes);
        }

        /// <inheritdoc />
        protected override void Apply()
        {
            settings.ExtractMethod = (enExtractMethod)Enum.Parse(typeof(enExtractMethod), comboMethod.SelectedItem.ToString());
            settings.SpatialFilterSmoothing = numericSmoothing.Value;
            settings.MinimumSpikes = (int)numericMinimumSpikes.Value;
        }
    }
}
