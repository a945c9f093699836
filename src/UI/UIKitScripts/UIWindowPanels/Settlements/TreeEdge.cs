namespace MF.Core.TreeGraph
{
    /// <summary>
    /// An edge of a TreeGraph, going from InNode to OutNode.
    /// </summary>
    public class TreeEdge
    {
        public TreeEdge(TreeNode inNode, TreeNode outNode)
        {
            InNode = inNode;
            OutNode = outNode;
        }

        public TreeNode InNode { get; private set; }

        public TreeNode OutNode { get; private set; }
    }
}
