/*
 * Integer-valued parameter built on the shared spin box. Value reads and writes the control, using
 * Invoke to reach its UI thread when needed, and Parse loads text into it.
 */
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public class IntParameter : NumericParameter
    {
        delegate int DelegateGetControlValue();

        delegate void DelegateSetControlValue(int value);

        public int Value
        {
            get
            {
                int retValue;

                if (numericUpDown.InvokeRequired)
                {
                    DelegateGetControlValue d = new DelegateGetControlValue(GetControlValue);
                    retValue = (int)numericUpDown.Invoke(d);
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

        public IntParameter(string name, string description, int value, int min, int max, int increment = 1, string unit = null) :
            base(name, description, unit)
        {
            // The range is set before Value, so a start value outside min..max throws
            // ArgumentOutOfRangeException.
            numericUpDown.Maximum = (decimal)max;
            numericUpDown.Minimum = (decimal)min;
            numericUpDown.Value = (decimal)value;
            numericUpDown.Increment = (decimal)increment;
        }

        public override void Parse(string input)
        {
            // Parses with the current culture and accepts fractional text such as 2.7 if it lies
            // in range.
            numericUpDown.Value = decimal.Parse(input);
        }

        int GetControlValue()
        {
            // The cast truncates toward zero: a value of 2.7 stored by Parse reads back as 2.
            return (int)numericUpDown.Value;
        }

        void SetControlValue(int value)
        {
            // When called off the UI thread, the method re-runs itself there through Invoke, so
            // the assignment only ever happens on the UI thread.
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
