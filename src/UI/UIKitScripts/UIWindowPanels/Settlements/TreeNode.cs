using System.Collections.Generic;

namespace MF.Core.TreeGraph
{
    /// <summary>
    /// A node of a TreeGraph: its edges, and its place in the graph's tree once the graph is initialized.
    /// </summary>
    public class TreeNode
    {
        public List<TreeEdge> InEdges = new List<TreeEdge>();
        public List<TreeEdge> OutEdges = new List<TreeEdge>();

        private List<TreeNode> _childNodes = new List<TreeNode>();

        /// <summary>
        /// The node this one hangs under in the tree (null for a root).
        /// </summary>
        public TreeNode Parent { get; internal set; }

        /// <summary>
        /// The nodes hanging under this one in the tree.
        /// </summary>
        public List<TreeNode> ChildNodes
        {
            get { return _childNodes; }
        }

        /// <summary>
        /// Level in the tree (0 for a root).
        /// </summary>
        public int Depth { get; internal set; }

        /// <summary>
        /// Place across the graph, in node units (nodes of one level at least one unit apart).
        /// </summary>
        public float LocalPositionOffset { get; internal set; }
    }
}
