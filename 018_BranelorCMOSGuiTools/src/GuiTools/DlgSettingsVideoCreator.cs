namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Edits the video settings; while a recording runs they are only shown.
    /// </summary>
    public class DlgSettingsVideoCreator : SettingsDialog
    {
        private readonly SettingsVideoCreator settings;
        private readonly System.Windows.Forms.ComboBox comboSize;
        private readonly System.Windows.Forms.ComboBox comboRate;
        private readonly System.Windows.Forms.NumericUpDown numericSpeed;
        private readonly System.Windows.Forms.CheckBox checkTimestamp;

        /// <summary>
        /// Initializes the dialog with the current values.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="running">True while recording: nothing can be changed.</param>
        public DlgSettingsVideoCreator(SettingsVideoCreator settings, bool running)
            : base("Video Settings")
        {
            this.settings = settings;
            comboSize = AddComboRow("Frame size", settings.SelectableFrameSizes.Keys, settings.MakeFrameSizeString(settings.FrameSize));
            comboRate = AddComboRow("Frame rate", settings.SelectableFrameRates.Keys, settings.MakeFrameRateString(settings.OutputFrameRate));
            numericSpeed = AddNumericRow("Slow motion factor", 1m, 1000000m, 0, settings.PlaybackSpeedFactor);
            checkTimestamp = AddRow("Show time stamp", new System.Windows.Forms.CheckBox { Checked = settings.ShowTimestamp });
            SetEditable(!running);
        }

        /// <inheritdoc />
        protected override void Apply()
        {
            settings.FrameSize = settings.SelectableFrameSizes[comboSize.SelectedItem.ToString()];
            settings.OutputFrameRate = settings.SelectableFrameRates[comboRate.SelectedItem.ToString()];
            settings.PlaybackSpeedFactor = (int)numericSpeed.Value;
            settings.ShowTimestamp = checkTimestamp.Checked;
        }
    }
}
