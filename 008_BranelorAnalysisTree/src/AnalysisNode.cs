using Svg;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace Branelor.AnalysisTree
{
    /// <summary>
    /// Analysis node which represents an analysis and contains a tree of other analyises and their state
    /// </summary>
    public class AnalysisNode
    {
        /// <summary>
        /// Locking object for critical code during traversal
        /// </summary>
        private static object traverseLock = new object();

        /// <summary>
        /// Collection of finished processes for recursive traversal within the graph.
        /// </summary>
        private HashSet<Guid> finishedProcesses;

        /// <summary>
        /// Parent node reference for recursive traversal
        /// </summary>
        private List<AnalysisNode> parents;

        /// <summary>
        /// Node location for drawing
        /// </summary>
        internal Point Location { get; set; }

        /// <summary>
        /// Node width for drawing
        /// </summary>
        internal int Width { get; set; }

        /// <summary>
        /// Node height for diwing
        /// </summary>
        internal int Height { get; set; }

        /// <summary>
        /// Analysis process
        /// </summary>
        internal int Progress { get; set; }

        /// <summary>
        /// Edges where this node is the startpoint
        /// </summary>
        internal List<AnalysisEdge> IncomingEdges { get; }

        /// <summary>
        /// Edges where this node is the endpoint
        /// </summary>
        internal List<AnalysisEdge> OutgoingEdges { get; }

        /// <summary>
        /// Id of the node as received from the applet
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// Title of the node for displaying
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Tool tip text of the node for displaying
        /// </summary>
        public string ToolTipText { get; set; }

        /// <summary>
        /// Reference to the children nodes collection. This is needed overload the Add and Remove functions.
        /// </summary>
        public ChildNodes Children { get; }

        /// <summary>
        /// Parents of this node (implicitly read only)
        /// </summary>
        public ReadOnlyCollection<AnalysisNode> Parents
        {
            get
            {
                // A read-only wrapper over the live list, so links added or removed through
                // ChildNodes show up in it.
                return parents.AsReadOnly();
            }
        }

        /// <summary>
        /// Relative position of the node in the graph. Coordinates are used, jse to the edges function.
        /// </summary>
        public Point RelativePosition { get; set; }

        /// <summary>
        /// State of the node (used for color)
        /// </summary>
        public NodeSettings.enState NodeState { get; set; }

        /// <summary>
        /// State of the node (used for blocking the edge traversal)
        /// </summary>
        public bool Blocking { get; set; }

        /// <summary>
        /// Is True when the node shows its progress. During the traversal, the first node which
        /// shows the progress is taken, as far as it is an active node.
        /// </summary>
        public bool ShowsProgress { get; set; }

        /// <summary>
        /// Map of images displayed instead of the node text
        /// </summary>
        public Dictionary<NodeSettings.enState, SvgDocument> Images { get; private set; }

        /// <summary>
        /// Constructor of the analysis node class
        /// </summary>
        /// <param name="id">id of the node</param>
        public AnalysisNode(int id)
        {
            ID = id;
            // The title defaults to the ID text.
            Title = id.ToString();
            NodeState = NodeSettings.enState.Idle;

            // ChildNodes needs this node to create edges and parent links on Add and Remove.
            Children = new ChildNodes(this);
            parents = new List<AnalysisNode>();

            Images = new Dictionary<NodeSettings.enState, SvgDocument>();
            ShowsProgress = true;

            finishedProcesses = new HashSet<Guid>();
            IncomingEdges = new List<AnalysisEdge>();
            OutgoingEdges = new List<AnalysisEdge>();
        }

        /// <summary>
        /// Traversal function which traverses the node tree with the given function
        /// </summary>
        /// <param name="fun">Function to execute on each node</param>
        /// <param name="towardsRoot">Traverse towards the root node or the analysis nodes</param>
        /// <param name="ignoreInvisibleEdges">Ignore invisible edges</param>
        public void Traverse(Action<AnalysisNode> fun, bool towardsRoot = false, bool ignoreInvisibleEdges = true)
        {
            // Critical state, because during the traversal, progress flags shall not be resetted
            lock (traverseLock)
            {
                // A fresh Guid per call keeps each run's visited flags apart. Map and Traverse run
                // nested (edge state checks inside the drawing traversal), and the lock is
                // reentrant on the same thread.
                Guid processID = Guid.NewGuid();
                TraverseInternal(fun, true, true, processID, towardsRoot, ignoreInvisibleEdges);
                // Clearing walks in the same direction with the same edge filter, so it reaches
                // the nodes that were flagged. Otherwise the Guid would stay in their
                // finishedProcesses.
                MarkNonProcessed(processID, towardsRoot, ignoreInvisibleEdges);
            }
        }

        /// <summary>
        /// Clear the processed flags
        /// </summary>
        /// <param name="processID"></param>
        /// <param name="towardsRoot"></param>
        /// <param name="ignoreInvisibleEdges"></param>
        private void MarkNonProcessed(Guid processID, bool towardsRoot, bool ignoreInvisibleEdges = true)
        {
            // Only flagged nodes are entered, and each flag is removed before descending, so every
            // node is cleared once and a cycle ends at the first cleared node.
            if (!finishedProcesses.Remove(processID))
            {
                return;
            }

            IEnumerable<AnalysisNode> nodes = towardsRoot ? (IEnumerable<AnalysisNode>)Parents : Children;
            foreach (var node in nodes)
            {
                AnalysisEdge edge = towardsRoot ? GetEdgeFrom(node) : GetEdgeTo(node);
                if (ignoreInvisibleEdges && edge.State == EdgeSettings.enState.Invisible)
                {
                    continue;
                }

                node.MarkNonProcessed(processID, towardsRoot, ignoreInvisibleEdges);
            }
        }

        /// <summary>
        /// Internal traversal function which actually does the work
        /// </summary>
        /// <param name="fun"></param>
        /// <param name="respectProcessedFlag"></param>
        /// <param name="updateProcessedFlag"></param>
        /// <param name="processID"></param>
        /// <param name="towardsRoot"></param>
        /// <param name="ignoreInvisibleEdges"></param>
        private void TraverseInternal(Action<AnalysisNode> fun, bool respectProcessedFlag, bool updateProcessedFlag, Guid processID, bool towardsRoot = false, bool ignoreInvisibleEdges = true)
        {
            // A respected processed node is not processed again
            if (respectProcessedFlag && finishedProcesses.Contains(processID))
            {
                // A node shared by several parents is visited once per call, and a cycle stops at
                // the first revisit.
                return;
            }

            // Execute the function
            fun(this);

            // Put the node on the "proccessed" list if desired 
            if (updateProcessedFlag)
            {
                // The flag is set before descending; that order is what ends cycles.
                finishedProcesses.Add(processID);
            }

            // Descend into parent nodes, if desired, by respecting invisible edges
            if (towardsRoot)
            {
                foreach (var node in Parents)
                {
                    // Every parent link must come with an edge (ChildNodes.Add makes both); a
                    // parent without one yields null here.
                    AnalysisEdge edge = GetEdgeFrom(node);
                    if (ignoreInvisibleEdges && edge.State == EdgeSettings.enState.Invisible)
                    {
                        continue;
                    }

                    node.TraverseInternal(fun, respectProcessedFlag, updateProcessedFlag, processID, towardsRoot, ignoreInvisibleEdges);
                }
            }
            // Descend into children nodes, if desired, by respecting invisible edges
            else
            {
                // Pre-order: the node first, then each child subtree in Children order.
                foreach (var node in Children)
                {
                    AnalysisEdge edge = GetEdgeTo(node);
                    if (ignoreInvisibleEdges && edge.State == EdgeSettings.enState.Invisible)
                    {
                        continue;
                    }

                    node.TraverseInternal(fun, respectProcessedFlag, updateProcessedFlag, processID, towardsRoot, ignoreInvisibleEdges);
                }
            }
        }

        /// <summary>
        /// Maps a value is computed by the given function in given traversal order
        /// </summary>
        /// <typeparam name="T">Return type of the map operation</typeparam>
        /// <param name="map">Scalar function which maps in input node to the value</param>
        /// <param name="towardsRoot">Traverse towards the root node or the analysis nodes</param>
        /// <param name="ignoreInvisibleEdges">Ignore invisible edges</param>
        /// <returns>List of values of the scalar function wher each node was addressed once</returns>
        public List<T> Map<T>(Func<AnalysisNode, T> map, bool towardsRoot = false, bool ignoreInvisibleEdges = true)
        {
            // Critical state, because during the traversal, progress flags shall not be resetted
            List<T> result;
            lock (traverseLock)
            {
                Guid processID = Guid.NewGuid();
                result = MapInternal(map, true, true, processID, towardsRoot, ignoreInvisibleEdges);
                MarkNonProcessed(processID, towardsRoot, ignoreInvisibleEdges);
            }
            return result;
        }

        /// <summary>
        /// Map internal actually does the work
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="map"></param>
        /// <param name="respectProcessedFlag"></param>
        /// <param name="updateProcessedFlag"></param>
        /// <param name="processID"></param>
        /// <param name="towardsRoot"></param>
        /// <param name="ignoreInvisibleEdges"></param>
        /// <returns></returns>
        private List<T> MapInternal<T>(Func<AnalysisNode, T> map, bool respectProcessedFlag, bool updateProcessedFlag, Guid processID, bool towardsRoot = false, bool ignoreInvisibleEdges = true)
        {
            // Constructure return result
            List<T> results = new List<T>();

            // A respected processed node is not processed again
            if (respectProcessedFlag && finishedProcesses.Contains(processID))
            {
                // An already visited node contributes nothing, so each reachable node appears once
                // in the result.
                return results;
            }

            // Execute the function
            results.Add(map(this));

            // Put the node on the "proccessed" list if desired 
            if (updateProcessedFlag)
            {
                finishedProcesses.Add(processID);
            }

            // Descend into parent nodes, if desired, by respecting invisible edges
            if (towardsRoot)
            {
                foreach (var node in Parents)
                {
                    AnalysisEdge edge = GetEdgeFrom(node);
                    if (ignoreInvisibleEdges && edge.State == EdgeSettings.enState.Invisible)
                    {
                        continue;
                    }

                    results.AddRange(node.MapInternal(map, respectProcessedFlag, updateProcessedFlag, processID, towardsRoot, ignoreInvisibleEdges));
                }
            }
            // Descend into children nodes, if desired, by respecting invisible edges
            else
            {
                foreach (var node in Children)
                {
                    AnalysisEdge edge = GetEdgeTo(node);
                    if (ignoreInvisibleEdges && edge.State == EdgeSettings.enState.Invisible)
                    {
                        continue;
                    }

                    results.AddRange(node.MapInternal(map, respectProcessedFlag, updateProcessedFlag, processID, towardsRoot, ignoreInvisibleEdges));
                }
            }

            return results;
        }

        /// <summary>
        /// Sets the progress of the analysis used by the node
        /// </summary>
        /// <param name="value"></param>
        public void SetProgress(int value)
        {
            // Clamped to 0..100: −5 becomes 0 and 150 becomes 100.
            Progress = Math.Max(0, Math.Min(100, value));
        }

        /// <summary>
        /// Get the edge to the given node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public AnalysisEdge GetEdgeTo(AnalysisNode node)
        {
            // Returns the first match, or null. A child added twice has two edges, and only the
            // first is found.
            return OutgoingEdges.FirstOrDefault(x => x.EndNode == node);
        }

        /// <summary>
        /// Get the edge from the given node
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public AnalysisEdge GetEdgeFrom(AnalysisNode node)
        {
            return IncomingEdges.FirstOrDefault(x => x.StartNode == node);
        }

        /// <summary>
        /// Add function for a parent node
        /// </summary>
        /// <param name="node"></param>
        internal void AddParent(AnalysisNode node)
        {
            parents.Add(node);
        }

        /// <summary>
        /// Remove function for a parent node
        /// </summary>
        /// <param name="node"></param>
        internal void RemoveParent(AnalysisNode node)
        {
            parents.Remove(node);
        }
    }

    /// <summary>
    /// Class which represents the collection off child nodes
    /// and overloads necessary functions for maintaining the graph
    /// </summary>
    public class ChildNodes : List<AnalysisNode>
    {
        /// <summary>
        /// Reference to the node where the ChildNodes instance was created
        /// </summary>
        private AnalysisNode currentNode;

        /// <summary>
        /// Constructor of the child nodes
        /// </summary>
        /// <param name="node"></param>
        public ChildNodes(AnalysisNode node)
        {
            currentNode = node;
        }

        /// <summary>
        /// Add a new node to the list and establish edge and parent link
        /// </summary>
        /// <param name="node">Node to add</param>
        public new void Add(AnalysisNode node)
        {
            // These methods hide List members with new, so they run only when called through a
            // ChildNodes reference. Calls through List<AnalysisNode>, or methods such as AddRange
            // or Insert, add children without parent links or edges.
            base.Add(node);

            node.AddParent(currentNode);

            // Each new edge starts Idle and not fixed.
            AnalysisEdge nextedge = new AnalysisEdge(currentNode, node);
            currentNode.OutgoingEdges.Add(nextedge);
            node.IncomingEdges.Add(nextedge);
        }

        /// <summary>
        /// Remove a node from the node list and remove the edge and parent link
        /// </summary>
        /// <param name="node">Node to remove</param>
        public new void Remove(AnalysisNode node)
        {
            base.Remove(node);

            // For a node that is not a child, nothing changes: the parent link and the edge are
            // already absent.
            node.RemoveParent(currentNode);

            var edge = currentNode.GetEdgeTo(node);
            if (edge != null)
            {
                currentNode.OutgoingEdges.Remove(edge);
                node.IncomingEdges.Remove(edge);
            }
        }
    }
}
