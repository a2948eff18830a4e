using System;
using System.Windows.Forms;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Asks for the file that ground-truth spike data are exported to; OK keeps the chosen path in
    /// <see cref="FilePath"/>.
    /// </summary>
    public class DlgExportGT : SettingsDialog
    {
        private readonly TextBox textPath;

        /// <summary>
        /// Initializes the dialog with a file on the desktop.
        /// </summary>
        public DlgExportGT()
            : base("Export Ground Truth")
        {
            textPath = AddRow("File", new TextBox
            {
                Width = 300,
                Text = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "GroundTruth.h5")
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
        }

        /// <summary>
        /// Gets the chosen file (set when OK was clicked).
        /// </summary>
        public string FilePath { get; private set; }

        /// <inheritdoc />
        protected override void Apply()
        {
            FilePath = textPath.Text;
        }
    }
}
