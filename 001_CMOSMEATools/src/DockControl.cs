using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Host of the control views (the activity summary) at the left of the main window (and the
    /// base of DockData at the right); its docking manager docks the views into it.
    /// </summary>
    public class DockControl : UserControl
    {
        /// <summary>
        /// The docking manager that docks views into this host.
        /// </summary>
        public DockingManager DockingManager { get; }

        /// <summary>
        /// Creates an empty host.
        /// </summary>
        public DockControl()
        {
            DockingManager = new DockingManager();
            DockingManager.HostControl = this;
        }

        /// <summary>
        /// Disposes the docking manager with the host.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DockingManager.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
