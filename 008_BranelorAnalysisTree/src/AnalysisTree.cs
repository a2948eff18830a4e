using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Svg;

namespace Branelor.AnalysisTree
{
    /// <summary>
    /// Control class for the analysis tree view
    /// </summary>
    public partial class AnalysisTree : UserControl
    {
        /// <summary>
        /// Tree settings which will be current at the start of the drawing operation
        /// </summary>
        public AnalysisTreeSettings Settings { get; set; }

        /// <summary>
        /// The root node which has no parents, and connects to all other nodes
        /// </summary>
        public AnalysisNode Root { get; set; }

        /// <summary>
        /// Emits event with arguments, specifing node and mouse button used on node click
        /// </summary>
        public event EventHandler<NodeClickedEventArgs> EvtNodeClicked;

        /// <summary>
        /// Argument class for the node clicked event
        /// </summary>
        public class NodeClickedEventArgs : EventArgs
        {
            /// <summary>
            /// Reference to the node
            /// </summary>
            public AnalysisNode Node { get; private set; }

            /// <summary>
            /// Mouse button state of the event
            /// </summary>
            public MouseButtons Button { get; private set; }

            /// <summary>
            /// Constructure of the node clicked event args
            /// </summary>
            /// <param name="node">reference to the node</param>
            /// <param name="button">used mouse button</param>
            public NodeClickedEventArgs(AnalysisNode node, MouseButtons button)
            {
                Node = node;
                Button = button;
            }
        }

        /// <summary>
        /// Timer used for animating arrows
        /// </summary>
        private Timer animationTimer;

        /// <summary>
        /// Counter needed for arrow animation
        /// </summary>
        private int currentAnimation;

        /// <summary>
        /// Max animation value
        /// </summary>
        private int animationMax = 25;

        /// <summary>
        /// Constructor of the analysis tree control
        /// </summary>
        public AnalysisTree()
        {
            // Required for winforms designer support
            InitializeComponent();

            // Double buffered drawing is needed for constant animations
            DoubleBuffered = true;

            // Standard settings
            Settings = new AnalysisTreeSettings();

            // Standard root element
            Root = new AnalysisNode(0);

            // Start the timer for the animated drawing loop
            animationTimer = new Timer
            {
                Interval = 40
            };
            animationTimer.Start();
            animationTimer.Tick += OnAnimationTick;
        }

        /// <summary>
        /// Callback function for the animation interval timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAnimationTick(object sender, EventArgs e)
        {
            // Counts 0 to 24. At the 40 ms interval, one full arrow sweep takes 25 × 40 = 1000 ms.
            // The whole control repaints on every tick.
            currentAnimation++;
            currentAnimation %= animationMax;
            Invalidate();
        }

        /// <summary>
        /// Function is called, when the size of the window changes
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // Root and Settings are only assigned after InitializeComponent, and both public
            // setters accept null.
            if (Root == null || Settings == null)
            {
                return;
            }

            RefreshNodeLocations();
        }

        /// <summary>
        /// Refresh the location of all nodes. Is called on window resizing.
        /// </summary>
        public void RefreshNodeLocations()
        {
            // Compute the pixel locations for the tree nodes
            // Normalize the node positon indices
            int minX = Root.Map(n => n.RelativePosition.X, false, false).Min();
            // Relative positions may start anywhere or be negative; subtracting the minimum puts
            // the first row and column at pixel 0. Map always includes Root, so Min and Max never
            // see an empty list.
            int minY = Root.Map(n => n.RelativePosition.Y, false, false).Min();

            // Create an array of levels of nodes
            int height = Root.Map(n => n.RelativePosition.Y, false, false).Max() - minY + 1;
            int width = Root.Map(n => n.RelativePosition.X, false, false).Max() - minX + 1;

            // The work area is computed from the control width and height
            int workHeight = Math.Max(1, Height - 5);
            // The 5 px keeps the right and bottom borders inside the control. Math.Max keeps the
            // work area positive on a tiny control.
            int workWidth = Math.Max(1, Width - 5);

            // Determine the minimal size of a node, so that all nodes fit into the area.
            // According to the minLevels parameters, the node height / node width ratio plus one empty row is used for the computation
            int nodeHeight = Math.Min((int)(workHeight / (1 + (height - 1) / Settings.NodeHeight)), (int)(workWidth / (1 + (width - 1) / Settings.NodeHeight)));
            // Each extra row or column costs 1 / NodeHeight node sizes, and NodeHeight is used for
            // both axes. Example: 3 rows, 3 columns, NodeHeight 0.5 and a 595 × 495 work area give
            // 1 + 2 / 0.5 = 5, so min(495 / 5, 595 / 5) = 99 px. The node width is then 99 ×
            // NodeAspectRatio.
            int nodeWidth = (int)(nodeHeight * Settings.NodeAspectRatio);

            // Compute the distance between two nodes (no distance counts once => do not divide by 0)
            int nodeDistanceX = 0;
            if (width > 1)
            {
                // The remaining width is spread so the last column's node ends at the work width:
                // (595 − 99) / 2 = 248.
                nodeDistanceX = (workWidth - nodeWidth) / (width - 1);
            }
            int nodeDistanceY = 0;
            if (height > 1)
            {
                // Same rule vertically: (495 − 99) / 2 = 198.
                nodeDistanceY = (workHeight - nodeHeight) / (height - 1);
            }

            // Upate the nodes sizes
            Root.Traverse(n =>
            {
                // Nodes reached only through invisible edges still get a position and size,
                // because drawing also visits them.
                n.Location = new Point(nodeDistanceX * (n.RelativePosition.X - minX), nodeDistanceY * (n.RelativePosition.Y - minY));
                n.Width = nodeWidth;
                n.Height = nodeHeight;
            }, false, false);
        }

        /// <summary>
        /// Draw the analysis tree control
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.HighQuality;

            // Edges go first so node boxes cover curve ends and any arrow parts inside them.
            DrawEdges(g);
            DrawNodes(g);
        }

        /// <summary>
        /// Draws all edges of the analysis tree
        /// </summary>
        /// <param name="g"></param>
        private void DrawEdges(Graphics g)
        {
            Root.Traverse(node =>
                {
                    DrawOutgoingEdges(g, node);
                }, false, false
            );
        }

        /// <summary>
        /// Draws the outgoing edges of the given node
        /// </summary>
        /// <param name="g"></param>
        /// <param name="parent"></param>
        private void DrawOutgoingEdges(Graphics g, AnalysisNode parent)
        {
            foreach (AnalysisEdge edge in parent.OutgoingEdges)
            {
                // This check comes before GetEdgeColor, which would recompute a non-fixed state
                // and replace Invisible.
                if (edge.State == EdgeSettings.enState.Invisible)
                {
                    continue;
                }

                // Line thickness scales with node height: EdgeWidth 1 makes the line as thick as
                // the node is tall.
                Pen pen = new Pen(GetEdgeColor(edge), (int)(Settings.EdgeWidth * parent.Height));
                if (edge.FromLocation.Y != edge.ToLocation.Y)
                {
                    Point[] pts = edge.MakeBezierPoints();
                    g.DrawBeziers(pen, pts);
                }
                else
                {
                    // Straight case: from 10 px inside the start node's right edge to the middle
                    // of the end node's left side.
                    Point offset = edge.FromLocation + new Size(parent.Width - 10, parent.Height / 2);
                    Point offset2 = edge.ToLocation + new Size(0, parent.Height / 2);
                    g.DrawLine(pen, offset, offset2);
                }

                DrawArrows(g, edge);

                pen.Dispose();
            }
        }

        /// <summary>
        /// Indicates if an edge is an active edge.
        /// An edge is an active edge if one of its lowest parent nodes is an active node and one of
        /// its highest child nodes is an active node. This allows multiple pipes to be selected for
        /// an edge selection.
        /// </summary>
        /// <param name="edge">edge to check</param>
        /// <returns></returns>
        public bool IsEdgeActive(AnalysisEdge edge)
        {
            // Covers the start node and every ancestor reached over visible edges. This runs
            // nested inside the drawing traversal.
            List<bool> upper = edge.StartNode.Map(x => x.NodeState == NodeSettings.enState.Busy, towardsRoot: true);
            // Covers the end node and every descendant reached over visible edges.
            List<bool> lower = edge.EndNode.Map(x => x.NodeState == NodeSettings.enState.Busy);

            // An active start node alone does not pass this test. The state switch in
            // UpdateEdgeState still marks its outgoing edges active.
            return upper.Any(x => x) && lower.Any(x => x);
        }

        /// <summary>
        /// Get the current color of an edge from the setting
        /// </summary>
        /// <param name="edge">edge</param>
        /// <returns>color of the edge</returns>
        public Color GetEdgeColor(AnalysisEdge edge)
        {
            return Settings.EdgeSettings[GetEdgeState(edge)].Color;
        }

        /// <summary>
        /// Get the current color of an edge from the setting
        /// </summary>
        /// <param name="edge">edge</param>
        /// <returns>state of the edge</returns>
        public EdgeSettings.enState GetEdgeState(AnalysisEdge edge)
        {
            // Fixed edges keep whatever State the caller set. For other edges the state is
            // recomputed on every call, overwriting any value set from outside, Invisible
            // included.
            if (!edge.FixedState)
            {
                UpdateEdgeState(edge);
            }

            return edge.State;
        }

        /// <summary>
        /// Updates the current edge state for the given edge
        /// </summary>
        /// <param name="edge">edge</param>
        private void UpdateEdgeState(AnalysisEdge edge)
        {
            // Order of checks: coverage by active nodes wins over a disabled blocking end node,
            // which wins over the start node's own state.
            AnalysisNode start = edge.StartNode;
            AnalysisNode end = edge.EndNode;

            // If an edge is covered by an active analysis it is marked as active
            if (IsEdgeActive(edge))
            {
                edge.State = EdgeSettings.enState.Busy;
                return;
            }

            // If the edge ends on a blocking node with an disabled state, it is marked as disabled
            if (end.Blocking && end.NodeState == NodeSettings.enState.Disabled)
            {
                edge.State = EdgeSettings.enState.Disabled;
                return;
            }

            // Otherwise the edge is epeding on the analysis node state

            switch (start.NodeState)
            {
                case NodeSettings.enState.Idle:
                case NodeSettings.enState.Modified:
                case NodeSettings.enState.Finished:
                    edge.State = EdgeSettings.enState.Active;
                    break;
                case NodeSettings.enState.Busy:
                case NodeSettings.enState.BusyBack:
                    edge.State = EdgeSettings.enState.Busy;
                    break;
                case NodeSettings.enState.Disabled:
                    // A disabled start node disables its outgoing edges only when it is blocking.
                    if (start.Blocking)
                    {
                        edge.State = EdgeSettings.enState.Disabled;
                    } else
                    {
                        edge.State = EdgeSettings.enState.Active;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the edge connecting to two nodes
        /// </summary>
        /// <param name="from">start node</param>
        /// <param name="to">end node</param>
        /// <returns>edge from "from" to "to"</returns>
        public AnalysisEdge GetEdge(AnalysisNode from, AnalysisNode to)
        {
            return from.GetEdgeTo(to);
        }

        /// <summary>
        /// Draws the arrows on the given edge using the current setttings
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        /// <param name="edge">edge to draw arrows on</param>
        private void DrawArrows(Graphics g, AnalysisEdge edge)
        {
            EdgeSettings edgeSettings = Settings.EdgeSettings[GetEdgeState(edge)];

            // Computes the number of arrows for a single edge
            if (edgeSettings.ArrowCount == 0)
            {
                return;
            }
            // One set of arrows per column spanned: ArrowCount 2 over 3 columns gives 6 arrows,
            // with t in {0, 0.5} at xoffset 0, 1 and 2. The arrow pen scales with the control
            // width: the default 0.005 × 600 px gives 3 px.
            int arrowCount = edgeSettings.ArrowCount * (edge.ToRelative.X - edge.FromRelative.X);

            // Makes an arrow pen
            using (Pen pen = new Pen(edgeSettings.ArrowColor, (int)(edgeSettings.ArrowWidth * Width)))
            {
                // Completely unpack arrow count for an edge
                for (int i = 0; i < arrowCount; i++)
                {
                    // Linear offset (adjust animation)
                    float t = (float)(i % edgeSettings.ArrowCount) / edgeSettings.ArrowCount;
                    
                    // Animation offset
                    if (edgeSettings.Animate)
                    {
                        // Every arrow moves by the same fraction of a column step; at
                        // currentAnimation 12, t = 0.5 becomes 0.98. Values above 1 wrap back, but
                        // exactly 1 is kept.
                        t += (float)currentAnimation / animationMax;
                        t = t > 1 ? t - 1 : t;
                    }

                    // Offset using multiple layers (i.e. for tunnels)
                    int xoffset = i / edgeSettings.ArrowCount;

                    // The last argument is the Animate flag. When it is false, the arrow is
                    // shifted right by a tenth of the node width.
                    PointF[] pts = edge.MakeArrowPoints(xoffset, t, Settings.EdgeWidth, Settings.EdgeSettings[GetEdgeState(edge)].Animate);

                    // If the arrow is not overlapping with the next node, draw it
                    if (pts[1].X < edge.ToLocation.X + edge.EndNode.Width)
                    {
                        // Arrows whose tip lies past the end node's right edge are dropped. Those
                        // inside the node are painted over by DrawNodes.
                        g.DrawLines(pen, pts);
                    }
                }
            }
        }

        /// <summary>
        /// Draw all nodes into the tree control
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        private void DrawNodes(Graphics g)
        {
            Root.Traverse(node =>
                {
                    DrawNodeBackground(g, node);
                    DrawNodeBorder(g, node);
                    DrawNodeContent(g, node);
                }, false, false
            );
        }

        /// <summary>
        /// Draw the background of a single node
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        /// <param name="node">node to draw</param>
        private void DrawNodeBackground(Graphics g, AnalysisNode node)
        {
            // Only active nodes with ShowsProgress get the split bar. All other nodes use their
            // state colour.
            if (node.NodeState == NodeSettings.enState.Busy && node.ShowsProgress)
            {
                // Color progress area
                int offset = (int)(((double)node.Progress / 100) * node.Width);
                // Progress 0..100 maps to a left part of the width, filled in the Busy colour:
                // 40 % of 99 px is 39 px. The rest gets the BusyBack colour.
                using (SolidBrush br = new SolidBrush(Settings.NodeSettings[NodeSettings.enState.Busy].Color))
                {
                    g.FillRectangle(br, new Rectangle(node.Location, new Size(offset, node.Height)));
                }
                using (SolidBrush br = new SolidBrush(Settings.NodeSettings[NodeSettings.enState.BusyBack].Color))
                {
                    g.FillRectangle(br, new Rectangle(node.Location + new Size(offset, 0), new Size(node.Width - offset, node.Height)));
                }
            }
            else
            {
                using (var br = new SolidBrush(GetNodeColor(node)))
                {
                    g.FillRectangle(br, new Rectangle(node.Location, new Size(node.Width, node.Height)));
                }
            }
        }

        /// <summary>
        /// Draw the borders of a node
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        /// <param name="node">node to draw</param>
        private void DrawNodeBorder(Graphics g, AnalysisNode node)
        {
            using (Pen pen = new Pen(Color.Black, 1))
                g.DrawRectangle(pen, new Rectangle(node.Location, new Size(node.Width, node.Height)));
        }        

        /// <summary>
        /// Draws the content inside of a node (text or image)
        /// </summary>
        /// <param name="g">canvas to draw on</param>
        /// <param name="node">node to draw</param>
        private void DrawNodeContent(Graphics g, AnalysisNode node)
        {
            // Draw an Image
            if (node.Images.ContainsKey(node.NodeState))
            {
                // 10 % margin on each side: a 99 px node gets a 9 px inset and an 81 px image.
                int offsetX = (int)(node.Width * 0.1);
                int offsetY = (int)(node.Height * 0.1);
                // Bitmap needs a positive size, so very small nodes still get 1 × 1.
                int sizeX = Math.Max(1, node.Width - 2 * offsetX);
                int sizeY = Math.Max(1, node.Height - 2 * offsetY);

                using (Bitmap bitmap = new Bitmap(sizeX, sizeY))
                {
                    using (ISvgRenderer renderer = SvgRenderer.FromImage(bitmap))
                    {
                        SizeF dim = node.Images[node.NodeState].GetDimensions();
                        // X and Y are scaled independently, so the SVG is stretched to fill the
                        // box rather than kept in proportion.
                        renderer.ScaleTransform(bitmap.Width / dim.Width, bitmap.Height / dim.Height, MatrixOrder.Append);
                        node.Images[node.NodeState].Draw(renderer);
                    }
                    g.DrawImage(bitmap, node.Location + new Size(offsetX, offsetY));
                }
            }
            // Draw text
            else
            {
                // Text starts 5 px from the left and about 5 px above the vertical middle.
                using (var brush = new SolidBrush(Color.Black))
                    g.DrawString(node.Title, DefaultFont, brush, node.Location + new Size(5, node.Height / 2 - 5));
            }
        }

        /// <summary>
        /// Indiviual node get color function. Currently only returns the settings color of the node state.
        /// </summary>
        /// <param name="node">node</param>
        /// <returns>color of the node</returns>
        private Color GetNodeColor(AnalysisNode node)
        {
            return Settings.NodeSettings[node.NodeState].Color;
        }

        /// <summary>
        /// Callback function when the mouse button is clicked on the analyis tree control
        /// </summary>
        /// <remarks>
        /// If the control is clicked on a node, the node select callback is emitted
        /// </remarks>
        /// <param name="e"></param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Every node containing the point raises the event, so overlapping nodes each report
            // the click.
            Root.Traverse(node =>
            {
                if (IsMouseOverNode(node, e.Location))
                {
                    EvtNodeClicked?.Invoke(this, new NodeClickedEventArgs(node, e.Button));
                }
            }, false, false);
        }

        /// <summary>
        /// Last node the mouse was over. It is kept after the mouse leaves so the tooltip can be
        /// hidden.
        /// </summary>
        AnalysisNode nodeWithMouse;

        /// <summary>
        /// Callback function when the mouse is OnMouseMove over the tree control
        /// </summary>
        /// <remarks>
        /// If the node is hovered, a tooltip text will be displayed
        /// </remarks>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point currentMousePos = e.Location; 

            // Hide tooltip if mouse is removed
            if (nodeWithMouse != null && !IsMouseOverNode(nodeWithMouse, currentMousePos) && toolTip.Active)
            {
                toolTip.Active = false;
            }

            // Display tooltip if hovered over a node
            Root.Traverse(node =>
            {
                if (IsMouseOverNode(node, currentMousePos))
                {
                    // Save hovered node. If node change then it is needed to hide the tooltip
                    nodeWithMouse = node;

                    // As soon as mouse hovering starts show tooltip with a small delay
                    if (!toolTip.Active)
                    {
                        // The text is only set while the tooltip is inactive, so it stays
                        // unchanged while the mouse moves within the same node.
                        toolTip.SetToolTip(this, MakeToolTipText(node));
                        toolTip.Active = true;
                        toolTip.ReshowDelay = 500;
                    }
                }
            }, false, false);
        }

        /// <summary>
        /// Generates the tooltip text depending on the node state
        /// </summary>
        /// <param name="node">node to display</param>
        /// <returns>text to display in the tooltip</returns>
        private string MakeToolTipText(AnalysisNode node)
        {
            string text = node.ToolTipText;

            switch (node.NodeState)
            {
                case NodeSettings.enState.Idle:
                    break;
                case NodeSettings.enState.Busy:
                case NodeSettings.enState.BusyBack:
                    text += ": Analysis running";
                    // 0 % and 100 % are not shown.
                    if (node.Progress != 0 && node.Progress != 100)
                    {
                        text += " (" + node.Progress + " %)";
                    }
                    break;
                case NodeSettings.enState.Modified:
                    text += ": Settings modified";
                    break;
                case NodeSettings.enState.Disabled:
                    text += ": Disabled";
                    break;
                case NodeSettings.enState.Finished:
                    text += ": Completed";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return text;
        }

        /// <summary>
        /// Indicates if the mouse is located right now with the bounds of a node
        /// </summary>
        /// <param name="node">node</param>
        /// <param name="mousePosition">mouse position vector</param>
        /// <returns></returns>
        private bool IsMouseOverNode(AnalysisNode node, Point mousePosition)
        {
            // Strict bounds: the border lines themselves do not count as inside.
            if (node.Location.X < mousePosition.X && node.Location.X + node.Width > mousePosition.X)
            {
                if (node.Location.Y < mousePosition.Y && node.Location.Y + node.Height > mousePosition.Y)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
