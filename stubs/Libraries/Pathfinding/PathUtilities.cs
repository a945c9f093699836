// Stand-in for Pathfinding.PathUtilities (A* Pathfinding Project): whether nodes can be reached from one another.
using System.Collections.Generic;

namespace Pathfinding
{
    public static class PathUtilities
    {
        // Both nodes walkable and in the same connected part of their graph (tags not considered).
        public static bool IsPathPossible(GraphNode node1, GraphNode node2)
        {
            return node1.Walkable && node2.Walkable && node1.graph == node2.graph && node1.Area == node2.Area;
        }

        // Every node of the list reachable from the first one, entering only walkable nodes whose tag bit is in tagMask.
        public static bool IsPathPossible(List<GraphNode> nodes, int tagMask)
        {
            if (nodes.Count == 0) {
                return true;
            }
            GraphNode first = nodes[0];
            foreach (GraphNode node in nodes) {
                if (!IsPathPossible(first, node)) {
                    return false;
                }
            }

            NavGraph graph = first.graph;
            bool[] reached = new bool[graph.NodeCount];
            Stack<GraphNode> stack = new Stack<GraphNode>();
            reached[first.nodeIndex] = true;
            stack.Push(first);
            System.Predicate<GraphNode> canEnter = n => n.Walkable && ((tagMask >> (int)n.Tag) & 1) != 0;
            while (stack.Count > 0) {
                GraphNode current = stack.Pop();
                graph.ForEachNeighbour(current, canEnter, (other, cost) => {
                    if (!reached[other.nodeIndex]) {
                        reached[other.nodeIndex] = true;
                        stack.Push(other);
                    }
                });
            }
            foreach (GraphNode node in nodes) {
                if (!reached[node.nodeIndex]) {
                    return false;
                }
            }
            return true;
        }
    }
}
