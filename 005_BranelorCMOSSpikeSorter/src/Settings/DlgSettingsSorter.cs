/*
 * Builds a settings dialog that edits a private working copy of the collection. One PropertyGrid
 * page is created per settings group, and two combo boxes list the preset levels plus "Custom".
 * Choosing a level applies that preset to the working copy and refreshes every grid. Editing a
 * grid value re-matches both combo boxes against the working copy. The updatingPresets flag keeps
 * that matching from applying a preset back onto the values. OK copies the working copy into the
 * caller's collection, and Cancel leaves the caller's collection untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.Settings
{
    /// <summary>
    /// Edits the spike sorter settings: a preset for the ROI detection and one for the noise
    /// rejection, and every parameter of the settings groups on its own page. The changes are made
    /// on a copy and written back to the collection only on OK.
    /// </summary>
    public class DlgSettingsSorter : Form
    {
        /// <summary>
        /// Added after the levels, so its combo index equals the preset count;
        /// UpdatePresetSelection and both change handlers rely on that position.
        /// </summary>
        private const string customPreset = "Custom";

        private readonly SettingsSpikeSorterCollection settings;
        /// <summary>
        /// The grids are bound to this instance's group objects, and preset Apply calls write into
        /// it.
        /// </summary>
        private readonly SettingsSpikeSorterCollection edited = new SettingsSpikeSorterCollection();
        private readonly ComboBox comboBoxRoiPreset = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly ComboBox comboBoxSorterPreset = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
        private readonly TabControl tabControl = new TabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// True only while UpdatePresetSelection sets SelectedIndex, so the handlers ignore the
        /// SelectedIndexChanged events it causes.
        /// </summary>
        private bool updatingPresets;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The settings to edit; they change only when OK is clicked.</param>
        public DlgSettingsSorter(SettingsSpikeSorterCollection settings)
        {
            this.settings = settings;
            // Copied before the pages are built, so the grids open on the caller's current values.
            edited.Copy(settings);

            Text = "Spike Sorter Settings";
            StartPosition = FormStartPosition.Manual;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ClientSize = new Size(460, 520);
            MinimizeBox = false;
            MaximizeBox = false;

            var presets = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(6) };
            presets.Controls.Add(new Label { Text = "ROI detection:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            presets.Controls.Add(comboBoxRoiPreset, 1, 0);
            presets.Controls.Add(new Label { Text = "Noise rejection:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            presets.Controls.Add(comboBoxSorterPreset, 1, 1);

            // Item i is the label of RoiDetectionPresets[i], so a combo index doubles as a preset
            // index; index 0 reads "Level 1".
            for (int i = 0; i < SettingsPresets.RoiDetectionPresets.Count; i++)
            {
                var preset = SettingsPresets.RoiDetectionPresets[i];
                comboBoxRoiPreset.Items.Add($"Level {i + 1} ({preset.EventsPerSec} events/s, rejection {preset.RejectionThreshold})");
            }
            comboBoxRoiPreset.Items.Add(customPreset);
            for (int i = 0; i < SettingsPresets.SpikeSorterPreset.Count; i++)
            {
                // With three presets the items are "Level 1 (permissive)", "Level 2" and "Level 3
                // (strict)".
                comboBoxSorterPreset.Items.Add($"Level {i + 1}" + (i == 0 ? " (permissive)" : i == SettingsPresets.SpikeSorterPreset.Count - 1 ? " (strict)" : ""));
            }
            comboBoxSorterPreset.Items.Add(customPreset);
            // Wired before the initial selection at the end of the constructor, which is why that
            // selection runs under the updatingPresets flag.
            comboBoxRoiPreset.SelectedIndexChanged += OnRoiPresetChanged;
            comboBoxSorterPreset.SelectedIndexChanged += OnSorterPresetChanged;

            AddPage("ROI Detection", edited.RoiDetection);
            AddPage("Sorter", edited.SorterGeneral);
            AddPage("Peak Detection", edited.PeakDetection);
            AddPage("Post Processing", edited.PostProcessing);
            AddPage("Computing", edited.SorterComputing);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttonOk.Click += OnButtonOkClick;
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOk);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;

            Controls.Add(tabControl);
            Controls.Add(presets);
            Controls.Add(buttons);

            UpdatePresetSelection();
        }

        private void AddPage(string title, object settingsGroup)
        {
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settingsGroup, ToolbarVisible = false, HelpVisible = false };
            // Any edit can move the values on or off a preset, so both combo boxes are matched
            // again.
            grid.PropertyValueChanged += (s, e) => UpdatePresetSelection();
            var page = new TabPage(title);
            page.Controls.Add(grid);
            tabControl.TabPages.Add(page);
        }

        private void OnRoiPresetChanged(object sender, EventArgs e)
        {
            // Selecting "Custom" (index equal to Count) returns here, so the current values are
            // kept as they are.
            if (updatingPresets || comboBoxRoiPreset.SelectedIndex < 0 || comboBoxRoiPreset.SelectedIndex >= SettingsPresets.RoiDetectionPresets.Count)
            {
                return;
            }
            SettingsPresets.RoiDetectionPresets[comboBoxRoiPreset.SelectedIndex].Apply(edited);
            // Apply changed the objects behind the grids without the grids noticing, so they are
            // redrawn.
            RefreshPages();
        }

        private void OnSorterPresetChanged(object sender, EventArgs e)
        {
            if (updatingPresets || comboBoxSorterPreset.SelectedIndex < 0 || comboBoxSorterPreset.SelectedIndex >= SettingsPresets.SpikeSorterPreset.Count)
            {
                return;
            }
            SettingsPresets.SpikeSorterPreset[comboBoxSorterPreset.SelectedIndex].Apply(edited);
            RefreshPages();
        }

        /// <summary>
        /// Selects the presets that match the edited values, or "Custom".
        /// </summary>
        private void UpdatePresetSelection()
        {
            updatingPresets = true;
            // FindIndex takes the first matching preset; -1 maps to the "Custom" index, e.g. 3
            // when there are three presets.
            int roi = SettingsPresets.RoiDetectionPresets.FindIndex(x => x.IsPresetOf(edited));
            comboBoxRoiPreset.SelectedIndex = roi >= 0 ? roi : SettingsPresets.RoiDetectionPresets.Count;
            int sorter = SettingsPresets.SpikeSorterPreset.FindIndex(x => x.IsPresetOf(edited));
            comboBoxSorterPreset.SelectedIndex = sorter >= 0 ? sorter : SettingsPresets.SpikeSorterPreset.Count;
            updatingPresets = false;
        }

        private void RefreshPages()
        {
            // Each page holds just its PropertyGrid; any other control is skipped by the cast.
            foreach (TabPage page in tabControl.TabPages)
            {
                foreach (Control control in page.Controls)
                {
                    (control as PropertyGrid)?.Refresh();
                }
            }
        }

        private void OnButtonOkClick(object sender, EventArgs e)
        {
            // Runs before the OK button's DialogResult closes the form, writing the edited values
            // into the caller's collection.
            settings.Copy(edited);
        }
    }
}
