/*
 * Abstract base for a named, described setting that supplies its own edit control, signals edits
 * through ParameterChanged, and round-trips its value as text through ToString and Parse.
 */
using System;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public abstract class Parameter
    {
        public string Name { get; set; }

        public string Description { get; set; }

        protected Parameter(string name, string description)
        {
            Name = name;
            Description = description;
        }

        public abstract event Action ParameterChanged;

        public abstract Control Control { get; }

        public abstract void Parse(string input);

        public abstract override string ToString();
    }
}
