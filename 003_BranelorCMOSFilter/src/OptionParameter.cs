/*
 * Wraps a combo box as a typed parameter whose value is one of a fixed set of options, by default
 * every member of the enum T. Reads and writes of Value are marshalled onto the combo box's UI
 * thread when called from another thread. Only a selection the user commits raises
 * ParameterChanged, and Parse selects the option whose text matches its input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public class OptionParameter<T> : Parameter
        where T : IConvertible
    {
        public T Value
        {
            get
            {
                if (comboBox.InvokeRequired)
                {
                    return (T)comboBox.Invoke(new DelegateGetControlValue(GetControlValue));
                }

                return GetControlValue();
            }

            set => SetControlValue(value);
        }

        private ComboBox comboBox;
        private IEnumerable<T> _options;

        /// <summary>
        /// Enum.GetValues throws when T is not an enum type, so other types need the overload that
        /// takes an explicit option list.
        /// </summary>
        public OptionParameter(string name, string description) : this(name, description, Enum.GetValues(typeof(T)).Cast<T>())
        {
        }

        public OptionParameter(string name, string description, IEnumerable<T> options) : base(name, description)
        {
            comboBox = new ComboBox
            {
                Width = 100,
                Dock = DockStyle.Right
            };

            _options = options;
            foreach (T option in _options)
            {
                comboBox.Items.Add(option);
            }

            comboBox.SelectionChangeCommitted += OnComboBoxChanged;

            // An empty option list makes this throw. A selection set in code does not raise
            // SelectionChangeCommitted, so no ParameterChanged fires here.
            comboBox.SelectedIndex = 0;
        }

        private delegate T DelegateGetControlValue();

        private delegate void DelegateSetControlValue(T value);

        private T GetControlValue()
        {
            return (T)comboBox.SelectedItem;
        }

        private void SetControlValue(T value)
        {
            if (comboBox.InvokeRequired)
            {
                comboBox.Invoke(new DelegateSetControlValue(SetControlValue), value);
                return;
            }

            comboBox.SelectedItem = value;
        }

        private void OnComboBoxChanged(object sender, EventArgs e)
        {
            ParameterChanged?.Invoke();
        }

        public override event Action ParameterChanged;

        public override Control Control => comboBox;

        public override void Parse(string input)
        {
            foreach (T option in _options)
            {
                // Compares each option's text form with the input and stops at the first match, so
                // an enum member matches only its exact, case-sensitive name. Unlike the Value
                // setter, this does not marshal to the UI thread.
                if (Convert.ToString(option) == input)
                {
                    comboBox.SelectedItem = option;
                    return;
                }
            }

            throw new InvalidCastException("Could not convert Input");
        }

        public override string ToString()
        {
            return comboBox.SelectedItem.ToString();
        }
    }
}
