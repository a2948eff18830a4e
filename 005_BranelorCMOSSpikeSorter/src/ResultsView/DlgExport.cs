/*
 * Modal dialog where the user picks the export format, the export kind and, for CSV, which data to
 * export. The choices are written back into the shared spike-sorter settings. The constructor
 * fills each drop-down from the settings' selectable lists and preselects the entry whose text
 * equals the current enum value. Picking a format shows the data row only for CSV. Export calls
 * ReadOut, which parses each drop-down's text back into its enum on the caller's settings object;
 * Cancel closes without touching it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter.Settings;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    public class DlgExport : Form
    {
        /// <summary>
        /// Held by reference and changed in place by ReadOut, so the caller sees the new choices
        /// after the dialog closes.
        /// </summary>
        readonly SettingsSpikeSorterCollection settings;

        private System.ComponentModel.IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private ComboBox comboBoxExportType;
        private Label labelExport;
        private ComboBox comboBoxExportFormat;
        private Label labelFormat;
        private ComboBox comboBoxExportData;
        private Label labelData;

        public DlgExport(SettingsSpikeSorterCollection settings)
        {
            this.settings = settings;
            InitializeComponent();

            //---------------------------------------------------------------------------
            // Assign control properties based on settings
            //
            foreach (var item in settings.SpikeSorter.SelectableExportFormats)
                comboBoxExportFormat.Items.Add(item);

            foreach (var item in settings.SpikeSorter.SelectableExport)
                comboBoxExportType.Items.Add(item);

            foreach (var item in settings.SpikeSorter.SelectableExportData)
                comboBoxExportData.Items.Add(item);

            // FindStringExact returns -1 when no item matches the current value, which leaves that
            // drop-down with no selection.
            comboBoxExportType.SelectedIndex = comboBoxExportType.FindStringExact(this.settings.SpikeSorter.Export.ToString());
            comboBoxExportData.SelectedIndex = comboBoxExportData.FindStringExact(this.settings.SpikeSorter.ExportData.ToString());
            // Set last, so its SelectedIndexChanged handler shows or hides the data row to match
            // the preselected format.
            comboBoxExportFormat.SelectedIndex = comboBoxExportFormat.FindStringExact(this.settings.SpikeSorter.ExportFormat.ToString());
        }

        /// <summary>
        /// Each drop-down must hold text naming an enum member, since Enum.Parse throws on empty or
        /// unknown text. ExportData is written even while its row is hidden for a non-CSV format.
        /// </summary>
        private void ReadOut()
        {
            settings.SpikeSorter.Export = (SettingsToolBase.enExport)Enum.Parse(typeof(SettingsToolBase.enExport), comboBoxExportType.Text);
            settings.SpikeSorter.ExportData = (SettingsSpikeSorter.enExportData)Enum.Parse(typeof(SettingsSpikeSorter.enExportData), comboBoxExportData.Text);
            settings.SpikeSorter.ExportFormat = (SettingsToolBase.enExportFormat)Enum.Parse(typeof(SettingsToolBase.enExportFormat), comboBoxExportFormat.Text);
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            ReadOut();
            Close();
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnComboBoxExportFormatSelectedIndexChanged(object sender, EventArgs e)
        {
            bool isCSV = (comboBoxExportFormat.Text == SettingsToolBase.enExportFormat.CSV.ToString());
            labelData.Visible = isCSV;
            comboBoxExportData.Visible = isCSV;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgExport));
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.comboBoxExportType = new ComboBox();
            this.labelExport = new Label();
            this.comboBoxExportFormat = new ComboBox();
            this.labelFormat = new Label();
            this.comboBoxExportData = new ComboBox();
            this.labelData = new Label();
            this.SuspendLayout();
            //
            // buttonOK
            //
            this.buttonOK.Anchor = AnchorStyles.Bottom;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(113, 126);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "Export";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.OnButtonOKClick);
            //
            // buttonCancel
            //
            this.buttonCancel.Anchor = AnchorStyles.Bottom;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(195, 126);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.OnButtonCancelClick);
            //
            // comboBoxExportType
            //
            this.comboBoxExportType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxExportType.FormattingEnabled = true;
            this.comboBoxExportType.Location = new Point(113, 49);
            this.comboBoxExportType.Name = "comboBoxExportType";
            this.comboBoxExportType.Size = new Size(158, 21);
            this.comboBoxExportType.TabIndex = 24;
            //
            // labelExport
            //
            this.labelExport.AutoSize = true;
            this.labelExport.Location = new Point(32, 52);
            this.labelExport.Name = "labelExport";
            this.labelExport.Size = new Size(37, 13);
            this.labelExport.TabIndex = 23;
            this.labelExport.Text = "Export";
            //
            // comboBoxExportFormat
            //
            this.comboBoxExportFormat.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxExportFormat.FormattingEnabled = true;
            this.comboBoxExportFormat.Location = new Point(113, 22);
            this.comboBoxExportFormat.Name = "comboBoxExportFormat";
            this.comboBoxExportFormat.Size = new Size(158, 21);
            this.comboBoxExportFormat.TabIndex = 22;
            this.comboBoxExportFormat.SelectedIndexChanged += new EventHandler(this.OnComboBoxExportFormatSelectedIndexChanged);
            //
            // labelFormat
            //
            this.labelFormat.AutoSize = true;
            this.labelFormat.Location = new Point(32, 25);
            this.labelFormat.Name = "labelFormat";
            this.labelFormat.Size = new Size(39, 13);
            this.labelFormat.TabIndex = 21;
            this.labelFormat.Text = "Format";
            //
            // comboBoxExportData
            //
            this.comboBoxExportData.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxExportData.FormattingEnabled = true;
            this.comboBoxExportData.Location = new Point(113, 77);
            this.comboBoxExportData.Name = "comboBoxExportData";
            this.comboBoxExportData.Size = new Size(158, 21);
            this.comboBoxExportData.TabIndex = 26;
            //
            // labelData
            //
            this.labelData.AutoSize = true;
            this.labelData.Location = new Point(32, 80);
            this.labelData.Name = "labelData";
            this.labelData.Size = new Size(30, 13);
            this.labelData.TabIndex = 25;
            this.labelData.Text = "Data";
            //
            // DlgExport
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(325, 161);
            this.Controls.Add(this.comboBoxExportData);
            this.Controls.Add(this.labelData);
            this.Controls.Add(this.comboBoxExportType);
            this.Controls.Add(this.labelExport);
            this.Controls.Add(this.comboBoxExportFormat);
            this.Controls.Add(this.labelFormat);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgExport";
            this.Text = "Export Spike Sorter Data";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
