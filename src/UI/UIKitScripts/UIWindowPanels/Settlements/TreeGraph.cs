using System.Collections.Generic;

namespace MF.Core.TreeGraph
{
    /// <summary>
    /// A directed graph drawn as a tree. Inheriting classes create the nodes (PopulateNodes) and the edges
    /// (BuildEdges); Initialize then takes a spanning tree of the graph (each node under the first node that
    /// reaches it, breadth first from the nodes nothing leads to) and lays it out: a node's Depth is its level
    /// and LocalPositionOffset its place across the graph.
    /// Nodes lists the nodes tree by tree, each root before its descendants.
    /// </summary>
    public class TreeGraph
    {
        protected List<TreeNode> _nodes = new List<TreeNode>();
        protected List<TreeEdge> _edges = new List<TreeEdge>();

        public List<TreeNode> Nodes
        {
            get { return _nodes; }
        }

        public List<TreeEdge> Edges
        {
            get { return _edges; }
        }

        public void Initialize()
        {
            PopulateNodes();
            BuildEdges();
            BuildTree();
        }

        protected virtual void PopulateNodes()
        {
            _nodes = new List<TreeNode>();
        }

        protected virtual void BuildEdges()
        {
            _edges = new List<TreeEdge>();
        }

        private void BuildTree()
        {
            // the edges leaving each node, in the order they were made
            Dictionary<TreeNode, List<TreeNode>> targets = new Dictionary<TreeNode, List<TreeNode>>();
            HashSet<TreeNode> hasIncoming = new HashSet<TreeNode>();
            foreach (TreeNode node in _nodes)
            {
                node.Parent = null;
                node.ChildNodes.Clear();
                node.Depth = 0;
                node.LocalPositionOffset = 0f;
                targets[node] = new List<TreeNode>();
            }

            List<TreeEdge> allEdges = new List<TreeEdge>(_edges);
            foreach (TreeNode node in _nodes)
            {
                allEdges.AddRange(node.OutEdges);
            }

            foreach (TreeEdge edge in allEdges)
            {
                if (edge == null || edge.InNode == null || edge.OutNode == null || edge.InNode == edge.OutNode)
                {
                    continue;
                }
                if (!targets.ContainsKey(edge.InNode) || !targets.ContainsKey(edge.OutNode))
                {
                    continue;
                }
                if (!targets[edge.InNode].Contains(edge.OutNode))
                {
                    targets[edge.InNode].Add(edge.OutNode);
                    hasIncoming.Add(edge.OutNode);
                }
            }

            // roots: nodes nothing leads to, then (for cycles) any node not reached yet
            List<TreeNode> starts = new List<TreeNode>();
            foreach (TreeNode node in _nodes)
            {
                if (!hasIncoming.Contains(node))
                {
                    starts.Add(node);
                }
            }
            starts.AddRange(_nodes);

            HashSet<TreeNode> visited = new HashSet<TreeNode>();
            List<TreeNode> ordered = new List<TreeNode>();
            List<TreeNode> roots = new List<TreeNode>();
            foreach (TreeNode start in starts)
            {
                if (visited.Contains(start))
                {
                    continue;
                }

                visited.Add(start);
                roots.Add(start);
                Queue<TreeNode> queue = new Queue<TreeNode>();
                queue.Enqueue(start);
                while (queue.Count > 0)
                {
                    TreeNode node = queue.Dequeue();
                    ordered.Add(node);
                    foreach (TreeNode child in targets[node])
                    {
                        if (visited.Contains(child))
                        {
                            continue;
                        }
                        visited.Add(child);
                        child.Parent = node;
                        child.Depth = node.Depth + 1;
                        node.ChildNodes.Add(child);
                        queue.Enqueue(child);
                    }
                }
            }
            _nodes = ordered;

            // lay the trees out side by side
            float treeStart = 0f;
            foreach (TreeNode root in roots)
            {
                float treeEnd = treeStart;
                float offset = treeStart;
                global::TreeHelpers.LayoutTree<TreeNode>(root, n => n.ChildNodes, (n, place, depth) =>
                {
                    n.LocalPositionOffset = offset + place;
                    if (n.LocalPositionOffset > treeEnd)
                    {
                        treeEnd = n.LocalPositionOffset;
                    }
                });
                treeStart = treeEnd + 1f;
            }
        }
    }
}
