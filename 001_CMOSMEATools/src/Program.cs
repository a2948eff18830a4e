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
            MainForm form = new MainForm();
            // Mono answers InvokeRequired with false for a control whose window does not exist yet
            // (a tool view on a tab not shown so far), so a tool updating its view from a worker
            // thread would draw and build controls there. The windows are made here, on the UI
            // thread, once the views are docked (the form's own Load handler runs first), and for
            // every control added to them later.
            form.Load += (sender, e) => CreateHandles(form);
            Application.Run(form);
        }

        /// <summary>
        /// Creates the window of the control and of all controls in it, now and when added.
        /// </summary>
        private static void CreateHandles(System.Windows.Forms.Control control)
        {
            IntPtr handle = control.Handle;
            // Removed first, so that a control added again is not handled twice.
            control.ControlAdded -= OnControlAdded;
            control.ControlAdded += OnControlAdded;
            foreach (System.Windows.Forms.Control child in control.Controls)
            {
                CreateHandles(child);
            }
        }

        private static void OnControlAdded(object sender, ControlEventArgs e)
        {
            CreateHandles(e.Control);
        }
    }
}
