using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.FormsTools
{
    /// <summary>
    /// A NumericUpDown that can be placed on a ToolStrip.
    /// </summary>
    public class ToolStripNumericUpDown : ToolStripControlHost
    {
        /// <summary>
        /// Creates the item with a new NumericUpDown.
        /// </summary>
        public ToolStripNumericUpDown()
            : base(new NumericUpDown())
        {
        }

        /// <summary>
        /// The hosted control.
        /// </summary>
        public NumericUpDown NumericUpDownControl => (NumericUpDown)Control;

        /// <summary>
        /// Raised when Value changes, by the user or in code.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// The value; it is kept within Minimum and Maximum (setting one outside throws, as on
        /// NumericUpDown).
        /// </summary>
        public decimal Value
        {
            get => NumericUpDownControl.Value;
            set => NumericUpDownControl.Value = value;
        }

        /// <summary>
        /// Smallest allowed value.
        /// </summary>
        public decimal Minimum
        {
            get => NumericUpDownControl.Minimum;
            set => NumericUpDownControl.Minimum = value;
        }

        /// <summary>
        /// Largest allowed value.
        /// </summary>
        public decimal Maximum
        {
            get => NumericUpDownControl.Maximum;
            set => NumericUpDownControl.Maximum = value;
        }

        /// <summary>
        /// Step of the up and down buttons.
        /// </summary>
        public decimal Increment
        {
            get => NumericUpDownControl.Increment;
            set => NumericUpDownControl.Increment = value;
        }

        /// <summary>
        /// Number of decimal places shown.
        /// </summary>
        public int DecimalPlaces
        {
            get => NumericUpDownControl.DecimalPlaces;
            set => NumericUpDownControl.DecimalPlaces = value;
        }

        /// <summary>
        /// With AutoSize off, the size set on the item; with it on, at least the width set on the
        /// item (Mono's tool strip would otherwise shrink the control to its buttons and hide the
        /// number).
        /// </summary>
        public override Size GetPreferredSize(Size constrainingSize)
        {
            if (!AutoSize)
            {
                return Size;
            }
            Size preferred = base.GetPreferredSize(constrainingSize);
            return new Size(Math.Max(preferred.Width, Width), preferred.Height);
        }

        /// <summary>
        /// Forwards the control's ValueChanged event.
        /// </summary>
        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);
            ((NumericUpDown)control).ValueChanged += OnControlValueChanged;
        }

        /// <summary>
        /// Stops forwarding the control's ValueChanged event.
        /// </summary>
        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);
            ((NumericUpDown)control).ValueChanged -= OnControlValueChanged;
        }

        private void OnControlValueChanged(object sender, EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }
    }
}
