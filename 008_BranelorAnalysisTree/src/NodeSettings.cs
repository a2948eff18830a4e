using System.Drawing;

namespace Branelor.AnalysisTree
{
    /// <summary>
    /// Node settings class
    /// </summary>
    public class NodeSettings
    {
        /// <summary>
        /// Node states
        /// </summary>
        public enum enState
        {
            /// <summary>
            /// Node is idle
            /// </summary>
            Idle,

            /// <summary>
            /// Node is actively analysing
            /// </summary>
            Busy,

            /// <summary>
            /// Background of a busy node showing progress (the part not yet done)
            /// </summary>
            BusyBack,

            /// <summary>
            /// Node was modified and does not 100% represent the analysis node
            /// </summary>
            Modified,

            /// <summary>
            /// Node is diabled and cannoit be selected
            /// </summary>
            Disabled,

            /// <summary>
            /// Node has finished its analysis
            /// </summary>
            Finished
        }

        /// <summary>
        /// Color of the node
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Constructor of the node settings
        /// </summary>
        public NodeSettings()
        {
        }
    }
}
