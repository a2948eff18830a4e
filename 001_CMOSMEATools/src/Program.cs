using System;
using System.Windows.Forms;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// The program's start. "-o &lt;file&gt;" on the command line opens that file once the main
    /// window is loaded (Control.CheckLoadFileFromCommandLine).
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Runs the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
