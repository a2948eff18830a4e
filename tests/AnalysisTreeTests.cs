/*
 * Checks the analysis tree control in one pass: a child placed one step right of the root is laid
 * out, found again by a simulated left click, and the edge between the two takes its state from
 * the states of its end nodes.
 */
using System.Drawing;
using System.Windows.Forms;
using Branelor.AnalysisTree;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class AnalysisTreeTests
    {
        /// <summary>
        /// The tree as the program sees it, with a way to click it as a user would
        /// </summary>
        private class ClickableTree : AnalysisTree
        {
            /// <summary>
            /// OnMouseClick is protected, so the subclass exposes it; the event carries a single
            /// left click at the given point.
            /// </summary>
            public void ClickAt(Point p) => OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
        }

        [Fact]
        public void TreeLaysOutNodesRaisesClicksAndDerivesEdgeStates()
        {
            using (var tree = new ClickableTree { Size = new Size(605, 205) })
            {
                var child = new AnalysisNode(1) { RelativePosition = new Point(1, 0) };
                tree.Root.Children.Add(child);
                // Locations are computed here, before the click, so the hit test at (590, 20) can
                // reach the child.
                tree.RefreshNodeLocations();

                AnalysisNode clicked = null;
                tree.EvtNodeClicked += (s, e) => clicked = e.Node;
                tree.ClickAt(new Point(590, 20));
                Assert.Same(child, clicked);

                AnalysisEdge edge = tree.GetEdge(tree.Root, child);
                Assert.Equal(EdgeSettings.enState.Active, tree.GetEdgeState(edge));
                tree.Root.NodeState = NodeSettings.enState.Busy;
                Assert.Equal(EdgeSettings.enState.Busy, tree.GetEdgeState(edge));
                tree.Root.NodeState = NodeSettings.enState.Idle;
                child.NodeState = NodeSettings.enState.Disabled;
                child.Blocking = true;
                Assert.Equal(EdgeSettings.enState.Disabled, tree.GetEdgeState(edge));
            }
        }
    }
}
