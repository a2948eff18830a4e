using System;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Edits the colour map of a sensor array map; OK writes it into the settings.
    /// </summary>
    public class DlgSettingsSensorArray : SettingsDialog
    {
        private readonly SettingsMapCreator settings;
        private readonly System.Windows.Forms.ComboBox comboColorMap;
        private readonly System.Windows.Forms.CheckBox checkInvert;

        /// <summary>
        /// Initializes the dialog with the current values.
        /// </summary>
        public DlgSettingsSensorArray(SettingsMapCreator settings)
            : base("Sensor Array Settings")
        {
            this.settings = settings;
            comboColorMap = AddComboRow("Color Map", settings.SelectableColorMaps, settings.ColorMap.ToString());
            checkInvert = AddRow("Invert", new System.Windows.Forms.CheckBox { Checked = settings.InvertMap });
        }

        /// <inheritdoc />
        protected override void Apply()
        {
            settings.ColorMap = (enColorMap)Enum.Parse(typeof(enColorMap), comboColorMap.SelectedItem.ToString());
            settings.InvertMap = checkInvert.Checked;
        }
    }
}
