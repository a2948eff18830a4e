namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The view of a tool.
    /// </summary>
    public interface ICMosToolView
    {
        /// <summary>
        /// Tells the view the processing mode, so it can offer the commands that mode allows.
        /// </summary>
        void SetMode(enProcessingMode mode);
    }
}
