using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Base of the small settings dialogs: labelled rows of controls above OK and Cancel; OK calls
    /// <see cref="Apply"/> and closes with DialogResult.OK.
    /// </summary>
    public abstract class SettingsDialog : Form
    {
        private readonly TableLayoutPanel table;
        private readonly Button buttonOK;

        /// <summary>
        /// Initializes an empty dialog with a title.
        /// </summary>
        protected SettingsDialog(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(8);

            table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Bottom };
            var buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            buttonOK = new Button { Text = "OK" };
            buttonOK.Click += (s, e) =>
            {
                Apply();
                DialogResult = DialogResult.OK;
                Close();
            };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOK);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.Add(table);
            Controls.Add(buttons);
        }

        /// <summary>
        /// Adds a labelled control as the next row.
        /// </summary>
        protected T AddRow<T>(string label, T control) where T : Control
        {
            table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 3) });
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            table.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Adds a combo box listing <paramref name="items"/> with <paramref name="selected"/> chosen.
        /// </summary>
        protected ComboBox AddComboRow(string label, System.Collections.Generic.IEnumerable<string> items, string selected)
        {
            var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 160 };
            foreach (string item in items)
            {
                combo.Items.Add(item);
            }
            combo.SelectedIndex = Math.Max(0, combo.FindStringExact(selected));
            return AddRow(label, combo);
        }

        /// <summary>
        /// Adds a number box; the value is clamped to its limits.
        /// </summary>
        protected NumericUpDown AddNumericRow(string label, decimal min, decimal max, int decimals, decimal value)
        {
            var numeric = new NumericUpDown { Minimum = min, Maximum = max, DecimalPlaces = decimals, Width = 160 };
            numeric.Increment = decimals > 0 ? 0.1m : 1m;
            numeric.Value = Math.Max(min, Math.Min(max, value));
            return AddRow(label, numeric);
        }

        /// <summary>
        /// Enables or disables the OK button and all rows (read-only display).
        /// </summary>
        protected void SetEditable(bool editable)
        {
            table.Enabled = editable;
            buttonOK.Enabled = editable;
        }

        /// <summary>
        /// Writes the dialog's values into the settings.
        /// </summary>
        protected abstract void Apply();
    }
}
