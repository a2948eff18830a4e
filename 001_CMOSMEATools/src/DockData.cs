using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Host of the data views (explorers, spike sorter, filter pipeline) at the right of the main
    /// window; its docking manager docks the views into it as tabs.
    /// </summary>
    public class DockData : UserControl
    {
        /// <summary>
        /// The docking manager that docks views into this host.
        /// </summary>
        public DockingManager DockingManager { get; }

        /// <summary>
        /// Creates an empty host.
        /// </summary>
        public DockData()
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
