using System.Drawing;

namespace Branelor.AnalysisTree
{
    /// <summary>
    /// Edge settings class
    /// </summary>
    public class EdgeSettings
    {
        /// <summary>
        /// Edge states
        /// </summary>
        public enum enState
        {
            /// <summary>
            /// Edge is connected but idle (not connected to or by an active analysis)
            /// </summary>
            Active,

            /// <summary>
            /// Edge is busy (active analysis or depending on an active analysis)
            /// </summary>
            Busy,

            /// <summary>
            /// Edge is invalid (selecting the edge is not possible)
            /// </summary>
            Disabled,

            /// <summary>
            /// Edge is invisible (selecting the edge is not possible and it cannot be rendered)
            /// </summary>
            Invisible
        }

        /// <summary>
        /// Indicates if the arrows of the edge should be animated
        /// </summary>
        public bool Animate { get; set; }

        /// <summary>
        /// Color of the edge
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Color of the arrows of the edge
        /// </summary>
        public Color ArrowColor { get; set; }

        /// <summary>
        /// Number of arrows for the edge
        /// </summary>
        public int ArrowCount { get; set; }

        /// <summary>
        /// Width of the arrows for the edge
        /// </summary>
        public double ArrowWidth { get; set; }

        /// <summary>
        /// Constructor of the edge settings
        /// </summary>
        public EdgeSettings()
        {
            // Defaults are no animation and one white arrow per column on a black line. ArrowCount
            // 0 turns arrows off, and ArrowWidth is a fraction of the control width.
            Animate = false;
            Color = Color.Black;
            ArrowColor = Color.White;
            ArrowCount = 1;
            ArrowWidth = 0.005;
        }
    }
}
