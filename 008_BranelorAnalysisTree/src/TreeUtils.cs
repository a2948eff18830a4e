/*
 * Search helpers that walk an analysis tree via AnalysisNode.Traverse and return a matching node,
 * or null if none matches. The state lookup tries three traversals in turn, while the ID and title
 * lookups each make one pass from the root.
 */
namespace Branelor.AnalysisTree
{
    public static class TreeUtils
    {
        public static AnalysisNode GetSubtreeRootWithState(AnalysisNode treeNode, NodeSettings.enState state)
        {
            AnalysisNode foundNode = null;
            int leftmostX = int.MaxValue;
            treeNode.Traverse(node =>
            {
                // Using <= means that among nodes tied at the smallest X, the last one visited
                // wins; for example, X values 5, 2, 2 pick the second node at 2.
                if (node.NodeState == state && node.RelativePosition.X <= leftmostX)
                {
                    foundNode = node;
                    leftmostX = node.RelativePosition.X;
                }
            }, true, true);

            if (foundNode != null)
                return foundNode;

            treeNode.Traverse(node =>
            {
                // The null check keeps the first match this traversal visits.
                if (node.NodeState == state && foundNode == null)
                    foundNode = node;
            }, false, true);

            if (foundNode != null)
                return foundNode;

            AnalysisNode innerRoot = treeNode;
            // innerRoot ends as the last node this traversal visits, and the final search starts
            // from it.
            treeNode.Traverse(node => { innerRoot = node; }, true, true);
            innerRoot.Traverse(node =>
            {
                if (node.NodeState == state && foundNode == null)
                    foundNode = node;
            }, false, true);

            return foundNode;
        }

        public static AnalysisNode GetNodeWithID(AnalysisTree tree, int id)
        {
            AnalysisNode ret = null;

            tree.Root.Traverse(node =>
            {
                // There is no early exit, so with duplicate IDs the last node visited is returned.
                if (node.ID == id)
                    ret = node;
            }, false, false);

            return ret;
        }

        public static AnalysisNode GetNodeWithTitle(AnalysisTree tree, string title)
        {
            AnalysisNode ret = null;

            tree.Root.Traverse(node =>
            {
                // As with IDs, duplicate titles resolve to the last node visited.
                if (node.Title == title)
                    ret = node;
            }, false, false);

            return ret;
        }
    }
}
