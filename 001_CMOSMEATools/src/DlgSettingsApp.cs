/*
 * Builds the settings form in code: three folder rows, each with a label, a text box and a browse
 * button, then two check boxes and OK and Cancel. Each browse button opens a folder picker that
 * starts at its row's current path when that path exists, and fills the box only if the picker is
 * confirmed. The OK handler checks the raw data and result folders before it writes anything. A
 * failed check therefore leaves both the settings and the dialog as they were. The export folder
 * is stored without any check, even when it is empty.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Edits the application settings: the default raw data, result and export folders, whether
    /// folders are searched recursively and whether the reader corrects the sensor offsets. OK
    /// writes the entries into the settings (the caller saves them) once the raw data and result
    /// folders exist; Cancel leaves the settings unchanged.
    /// </summary>
    public class DlgSettingsApp : Form
    {
        /// <summary>
        /// The settings object is changed in place by OK; the form keeps no copy of the old values.
        /// </summary>
        private readonly SettingsApp settings;
        private readonly TextBox textBoxRawDataFolder;
        private readonly TextBox textBoxResultFolder;
        private readonly TextBox textBoxExportFolder;
        private readonly CheckBox checkBoxRecursive;
        private readonly CheckBox checkBoxCorrectOffsets;

        /// <summary>
        /// Creates the dialog showing the given settings.
        /// </summary>
        /// <param name="settings">The settings to edit; changed only by OK.</param>
        public DlgSettingsApp(SettingsApp settings)
        {
            this.settings = settings;

            Text = "Application Settings";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(560, 230);

            // Rows sit 32 pixels apart; a null folder shows as empty text.
            textBoxRawDataFolder = AddFolderRow("Default raw data folder:", settings.DefaultRawDataFolder, 12);
            textBoxResultFolder = AddFolderRow("Default result folder:", settings.DefaultResultFolder, 44);
            textBoxExportFolder = AddFolderRow("Default export folder:", settings.DefaultExportFolder, 76);

            checkBoxRecursive = new CheckBox { Text = "Search folders recursively", Checked = settings.SearchInputPathRecursively, Location = new Point(12, 112), AutoSize = true };
            checkBoxCorrectOffsets = new CheckBox { Text = "Reader corrects sensor offsets", Checked = settings.ReaderCorrectsSensorOffsets, Location = new Point(12, 140), AutoSize = true };

            // OK has no DialogResult, so the form stays open until the handler sets one after the
            // checks pass. Cancel's DialogResult closes the form directly.
            Button buttonOK = new Button { Text = "OK", Location = new Point(392, 192), Size = new Size(75, 25) };
            Button buttonCancel = new Button { Text = "Cancel", Location = new Point(473, 192), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
            buttonOK.Click += OnButtonOKClick;
            // The folder rows add their own controls in AddFolderRow, so only these four are added
            // here.
            Controls.AddRange(new System.Windows.Forms.Control[] { checkBoxRecursive, checkBoxCorrectOffsets, buttonOK, buttonCancel });
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        private TextBox AddFolderRow(string label, string folder, int top)
        {
            Label labelFolder = new Label { Text = label, Location = new Point(12, top + 3), Size = new Size(150, 20) };
            TextBox textBox = new TextBox { Text = folder ?? "", Location = new Point(165, top), Size = new Size(340, 22) };
            // The top is one pixel higher and the height 24, so the button lines up with the
            // 22-pixel text box.
            Button buttonBrowse = new Button { Text = "...", Location = new Point(511, top - 1), Size = new Size(37, 24) };
            // The handler captures its own row's label and text box, so each browse button fills
            // only its own row.
            buttonBrowse.Click += (sender, e) =>
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    // The picker's description is the row label without its colon: "Default raw
                    // data folder:" becomes "Default raw data folder".
                    dlg.Description = label.TrimEnd(':');
                    // Only an existing path is preselected; otherwise the picker opens at its
                    // default location.
                    if (Directory.Exists(textBox.Text))
                    {
                        dlg.SelectedPath = textBox.Text;
                    }
                    // The picker is owned by this form; cancelling it leaves the text unchanged.
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        textBox.Text = dlg.SelectedPath;
                    }
                }
            };
            Controls.AddRange(new System.Windows.Forms.Control[] { labelFolder, textBox, buttonBrowse });
            return textBox;
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            // Control opens this dialog again at start when one of these two folders is missing.
            foreach (TextBox textBox in new[] { textBoxRawDataFolder, textBoxResultFolder })
            {
                // Directory.Exists is false for empty text, so a blank raw data or result box also
                // blocks OK.
                if (!Directory.Exists(textBox.Text))
                {
                    MessageBox.Show(this, "The folder \"" + textBox.Text + "\" does not exist.", "Application Settings", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Checks run raw data first, then result, so only the first missing folder is
                    // reported and focused.
                    textBox.Focus();
                    return;
                }
            }

            // The settings are assigned only after both checks have passed.
            settings.DefaultRawDataFolder = textBoxRawDataFolder.Text;
            settings.DefaultResultFolder = textBoxResultFolder.Text;
            settings.DefaultExportFolder = textBoxExportFolder.Text;
            settings.SearchInputPathRecursively = checkBoxRecursive.Checked;
            settings.ReaderCorrectsSensorOffsets = checkBoxCorrectOffsets.Checked;
            // Setting DialogResult closes the modal form with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
