/*
 * Builds a fixed-size About box entirely in code: a zoomed picture, a label and one OK button. The
 * label text is assembled from the program name, the assembly version and one indented line per
 * tool, taking each tool's instance name from the given control in a fixed order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.Tools;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Shows the program's name and version, and the tools it runs.
    /// </summary>
    public class DialogAbout : Form
    {
        /// <summary>
        /// Creates the dialog for the program whose tools <paramref name="control"/> holds.
        /// </summary>
        public DialogAbout(Control control)
        {
            Text = "About CMOS-MEA-Tools";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(400, 250);

            PictureBox picture = new PictureBox { Image = Properties.Resources.CMOS_MEA_Tools_About_Dialog, SizeMode = PictureBoxSizeMode.Zoom, Location = new Point(12, 12), Size = new Size(64, 64) };

            string text = "CMOS-MEA-Tools" + Environment.NewLine + "Version " + InfoAssembly.Version + Environment.NewLine + Environment.NewLine + "Tools:";
            // All six tool properties of the control must be set before the dialog is created,
            // since each one is dereferenced for its ID.
            foreach (CMosToolBase tool in new CMosToolBase[] { control.SummaryTool, control.RawDataExplorerTool, control.FilterTool, control.SpikeExplorerTool, control.SpikeSorterTool, control.NetworkExplorerTool })
            {
                text += Environment.NewLine + "  " + tool.ID.Instance;
            }
            // The label has a fixed size and no AutoSize, so the whole text must fit in 300 by 190
            // pixels.
            Label label = new Label { Text = text, Location = new Point(88, 12), Size = new Size(300, 190) };

            Button buttonOK = new Button { Text = "OK", Location = new Point(313, 213), Size = new Size(75, 25), DialogResult = DialogResult.OK };
            Controls.AddRange(new System.Windows.Forms.Control[] { picture, label, buttonOK });
            AcceptButton = buttonOK;
            // Making OK both the accept and the cancel button means Enter and Escape both close
            // the dialog with OK.
            CancelButton = buttonOK;
        }
    }
}
