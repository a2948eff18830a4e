namespace CMOS_MEA_Tools
{
    /// <summary>
    /// Host of the data views (explorers, spike sorter, filter pipeline) at the right of the main
    /// window; its docking manager docks the views into it as tabs.
    /// </summary>
    public class DockData : DockControl
    {
    }
}
