using System;
using System.Collections.Generic;

namespace Branelor.AnalysisTree
{
    /// <summary>
    /// Draw settings for the analysis tree
    /// </summary>
    public class AnalysisTreeSettings
    {
        /// <summary>
        /// Draw settings for edges
        /// </summary>
        public Dictionary<EdgeSettings.enState, EdgeSettings> EdgeSettings { get; private set; }

        /// <summary>
        /// Draw settings for nodes
        /// </summary>
        public Dictionary<NodeSettings.enState, NodeSettings> NodeSettings { get; private set; }

        /// <summary>
        /// Factor for the edge width in relation to the node height
        /// </summary>
        public double EdgeWidth { get; set; }

        /// <summary>
        /// Factor for the node height in relation to the analysistree widget height
        /// </summary>
        public double NodeHeight { get; set; } 

        /// <summary>
        /// Factor for the edge height in relation to the node width
        /// </summary>
        public double NodeAspectRatio { get; set; }

        /// <summary>
        /// Constructor for the analysis tree settings
        /// </summary>
        public AnalysisTreeSettings()
        {
            // One entry per enum value, so drawing code can index by any state without a missing
            // key. The dictionaries cannot be replaced, only their entries changed.
            EdgeSettings = new Dictionary<EdgeSettings.enState, Branelor.AnalysisTree.EdgeSettings>();
            foreach (var val in Enum.GetValues(typeof(EdgeSettings.enState)))
                EdgeSettings.Add((EdgeSettings.enState)val, new Branelor.AnalysisTree.EdgeSettings());

            NodeSettings = new Dictionary<NodeSettings.enState, Branelor.AnalysisTree.NodeSettings>();
            foreach (var val in Enum.GetValues(typeof(NodeSettings.enState)))
                NodeSettings.Add((NodeSettings.enState)val, new Branelor.AnalysisTree.NodeSettings());

            // EdgeWidth 1 makes edge lines as thick as the node height and arrows as tall.
            // NodeHeight 0.5 makes each extra row or column cost two node sizes.
            EdgeWidth = 1;
            NodeHeight = 0.5;
            NodeAspectRatio = 1;
        }
    }
}
