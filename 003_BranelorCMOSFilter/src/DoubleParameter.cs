/*
 * Double-valued parameter built on the base class's spin box. Value reads and writes the control,
 * switching to the control's UI thread through Invoke when called from another thread, and Parse
 * loads text into it.
 */
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public class DoubleParameter : NumericParameter
    {
        delegate double DelegateGetControlValue();

        delegate void DelegateSetControlValue(double value);

        public double Value
        {
            get
            {
                double retValue;

                // Invoke blocks until the UI thread has run GetControlValue, then returns that
                // result boxed, so it is cast back to double.
                if (numericUpDown.InvokeRequired)
                {
                    DelegateGetControlValue d = new DelegateGetControlValue(GetControlValue);

                    retValue = (double)numericUpDown.Invoke(d);
                }
                else
                {
                    retValue = GetControlValue();
                }
                return retValue;
            }

            set
            {
                SetControlValue(value);
            }
        }

        public DoubleParameter(string name, string description, double value, double min, double max, double increment = 1, string unit = null) :
            base(name, description, unit)
        {
            // The bounds are set before Value, so the start value is checked against the new
            // range; a value outside min..max throws ArgumentOutOfRangeException.
            numericUpDown.Maximum = (decimal)max;
            numericUpDown.Minimum = (decimal)min;
            numericUpDown.Value = (decimal)value;
            numericUpDown.Increment = (decimal)increment;
            numericUpDown.DecimalPlaces = 1;
        }

        public  override void Parse(string input)
        {
            // decimal.Parse uses the current culture and throws on malformed text; a number
            // outside the range throws when it is assigned to Value.
            numericUpDown.Value = decimal.Parse(input);
        }

        double GetControlValue()
        {
            return (double)numericUpDown.Value;
        }

        void SetControlValue(double value)
        {
            // When called off the UI thread, the method queues itself through Invoke and returns,
            // so the assignment below only ever runs on the UI thread.
            if (numericUpDown.InvokeRequired)
            {
                DelegateSetControlValue d = new DelegateSetControlValue(SetControlValue);
                numericUpDown.Invoke(d, new object[] { value });
                return;
            }
            numericUpDown.Value = (decimal)value;
        }
    }
}
