using System;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// A time range [From, To] in µs.
    /// </summary>
    public class ValueRange
    {
        /// <summary>
        /// Initializes the range.
        /// </summary>
        public ValueRange(long from, long to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// Gets the start (µs).
        /// </summary>
        public long From { get; private set; }

        /// <summary>
        /// Gets the end (µs).
        /// </summary>
        public long To { get; private set; }
    }

    /// <summary>
    /// Asks for the HDF5 file and the part of <see cref="TotalRange"/> (edited in ms) to export; OK
    /// keeps them in <see cref="FilePath"/> and <see cref="Range"/>.
    /// </summary>
    public class DlgExport : SettingsDialog
    {
        private readonly TextBox textPath;
        private readonly NumericUpDown numericFrom;
        private readonly NumericUpDown numericTo;

        /// <summary>
        /// Initializes the dialog with a file on the desktop and an empty range.
        /// </summary>
        public DlgExport()
            : base("Export")
        {
            textPath = AddRow("File", new TextBox
            {
                Width = 300,
                Text = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Export.h5")
            });
            var browse = AddRow("", new Button { Text = "Browse..." });
            browse.Click += (s, e) =>
            {
                using (var dialog = new SaveFileDialog { Filter = "HDF5 files (*.h5)|*.h5", FileName = textPath.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        textPath.Text = dialog.FileName;
                    }
                }
            };
            numericFrom = AddNumericRow("From [ms]", 0m, 0m, 3, 0m);
            numericTo = AddNumericRow("To [ms]", 0m, 0m, 3, 0m);
        }

        /// <summary>
        /// Sets the range that can be exported; the dialog starts with all of it.
        /// </summary>
        public ValueRange TotalRange
        {
            set
            {
                decimal from = value.From / 1000m;
                decimal to = Math.Max(value.From, value.To) / 1000m;
                foreach (NumericUpDown numeric in new[] { numericFrom, numericTo })
                {
                    numeric.Minimum = from;
                    numeric.Maximum = to;
                }
                numericFrom.Value = from;
                numericTo.Value = to;
                Range = new ValueRange(value.From, value.To);
            }
        }

        /// <summary>
        /// Gets the chosen file.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// Gets the chosen range (µs).
        /// </summary>
        public ValueRange Range { get; private set; }

        /// <inheritdoc />
        protected override void Apply()
        {
            FilePath = textPath.Text;
            decimal from = Math.Min(numericFrom.Value, numericTo.Value);
            decimal to = Math.Max(numericFrom.Value, numericTo.Value);
            Range = new ValueRange((long)(from * 1000m), (long)(to * 1000m));
        }
    }
}
