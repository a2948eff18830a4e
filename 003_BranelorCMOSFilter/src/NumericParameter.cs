/*
 * Base class for numeric parameters: a spin box beside a unit label in a one-row table, exposed
 * through Control. Subclasses set the range and value on numericUpDown. Any value change raises
 * ParameterChanged, and ToString returns the current value as text.
 */
using System;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public abstract class NumericParameter : Parameter
    {
        protected NumericUpDown numericUpDown;
        protected Label unitLabel;
        protected Panel ControlPanel;

        public string Unit { get; private set; }

        protected NumericParameter(string name, string description, string unit) : base(name, description)
        {
            unitLabel = new Label()
            {
                Text = unit,
                Dock = DockStyle.Fill,
                AutoSize = true,
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft
            };

            numericUpDown = new NumericUpDown()
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                // Mono sizes a lone spin box (Notch) to its buttons only without a minimum width.
                MinimumSize = new System.Drawing.Size(70, 0),
            };
            // ValueChanged fires for changes made by code as well as by the user.
            numericUpDown.ValueChanged += OnNumericUpDownChanged;

            var tableLayout = new TableLayoutPanel()
            {
                RowCount = 1,
                ColumnCount = 2,
            };
            tableLayout.BackColor = System.Drawing.Color.Transparent;

            tableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // Column 0 stretches to hold the spin box, and column 1 auto-sizes to the unit label.
            tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            tableLayout.Controls.Add(unitLabel, 1, 0);
            tableLayout.Controls.Add(numericUpDown, 0, 0);

            ControlPanel = tableLayout;
            ControlPanel.AutoSize = true;
        }

        public override Control Control => ControlPanel;

        public override event Action ParameterChanged;

        void OnNumericUpDownChanged(object sender, EventArgs e)
        {
            // The null check is needed because subclass constructors set the value before anyone
            // can subscribe.
            if (ParameterChanged != null)
            {
                ParameterChanged();
            }
        }

        public override string ToString()
        {
            // Formatted with the current culture, matching decimal.Parse in the subclasses' Parse,
            // so the text round-trips.
            return numericUpDown.Value.ToString();
        }
    }
}
