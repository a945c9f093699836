// Stand-in for Pathfinding.Seeker, Pathfinding.Path and OnPathDelegate (A* Pathfinding Project): a component that finds
// the cheapest path between two points over a graph of AstarPath.active (A* search) and hands it to a callback on the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public class Path
    {
        // The points to walk through, from the start to the end.
        public List<Vector3> vectorPath = new List<Vector3>();
        public bool error;
        public string errorLog = "";

        public float GetTotalLength()
        {
            float length = 0f;
            for (int i = 0; i + 1 < vectorPath.Count; i++) {
                length += Vector3.Distance(vectorPath[i], vectorPath[i + 1]);
            }
            return length;
        }
    }

    public class Seeker : MonoBehaviour
    {
        // Bit i set: nodes with tag i may be entered.
        public int traversableTags = -1;
        // Extra cost for entering a node, by its tag (thousandths of a world unit, as step costs are).
        public int[] tagPenalties = new int[32];
        // Bit i set: graph i of AstarPath.active.data.graphs may be searched.
        public int graphMask = -1;

        public StartEndModifier startEndModifier = new StartEndModifier();

        struct PendingPath
        {
            public Path path;
            public OnPathDelegate callback;
        }

        // Paths found, waiting for the next frame to be handed to their callbacks, as paths computed on the path-finding thread are.
        List<PendingPath> _pending = new List<PendingPath>();

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            Path p = FindPath(start, end);
            _pending.Add(new PendingPath { path = p, callback = callback });
            return p;
        }

        void Update()
        {
            if (_pending.Count == 0) {
                return;
            }
            // Callbacks may ask for further paths: those wait for the frame after.
            List<PendingPath> ready = _pending;
            _pending = new List<PendingPath>();
            foreach (PendingPath pending in ready) {
                if (pending.callback != null) {
                    pending.callback(pending.path);
                }
            }
        }

        bool CanEnter(GraphNode node)
        {
            return node.Walkable && ((traversableTags >> (int)node.Tag) & 1) != 0;
        }

        Path FindPath(Vector3 start, Vector3 end)
        {
            Path p = new Path();
            if (AstarPath.active is null) {
                return Fail(p, "No AstarPath object in the scene");
            }

            NNConstraint constraint = new NNConstraint();
            constraint.constrainTags = true;
            constraint.tags = traversableTags;

            // The graph (of those in graphMask) with a usable node closest to the start.
            NavGraph graph = null;
            GraphNode startNode = null;
            float bestDist = float.PositiveInfinity;
            NavGraph[] graphs = AstarPath.active.data.graphs;
            for (int i = 0; i < graphs.Length && i < 32; i++) {
                if (graphs[i] == null || ((graphMask >> i) & 1) == 0) {
                    continue;
                }
                GraphNode node = graphs[i].GetNearest(start, constraint).node;
                if (node == null) {
                    continue;
                }
                float dist = (node.position - start).sqrMagnitude;
                if (dist < bestDist) {
                    bestDist = dist;
                    graph = graphs[i];
                    startNode = node;
                }
            }
            if (startNode == null) {
                return Fail(p, "Couldn't find a node close to the start point");
            }
            GraphNode endNode = graph.GetNearest(end, constraint).node;
            if (endNode == null) {
                return Fail(p, "Couldn't find a node close to the end point");
            }
            if (startNode.Area != endNode.Area) {
                return Fail(p, "The end node is not reachable from the start node");
            }

            List<GraphNode> nodes = Search(graph, startNode, endNode);
            if (nodes == null) {
                return Fail(p, "Searched all reachable nodes, but could not find the end node");
            }

            foreach (GraphNode node in nodes) {
                p.vectorPath.Add(node.position);
            }
            if (startEndModifier.exactStartPoint == StartEndModifier.Exactness.ClosestOnNode) {
                p.vectorPath[0] = graph.ClosestPointOnNode(startNode, start);
            }
            if (startEndModifier.exactEndPoint == StartEndModifier.Exactness.ClosestOnNode) {
                Vector3 endPoint = graph.ClosestPointOnNode(endNode, end);
                if (nodes.Count == 1) {
                    p.vectorPath.Add(endPoint);
                } else {
                    p.vectorPath[p.vectorPath.Count - 1] = endPoint;
                }
            }
            return p;
        }

        static Path Fail(Path p, string message)
        {
            p.error = true;
            p.errorLog = message;
            return p;
        }

        // A* from startNode to endNode: step costs from the graph, plus the penalty of each node entered and the
        // penalty of its tag; the straight-line distance (never more than the cost left) guides the search.
        List<GraphNode> Search(NavGraph graph, GraphNode startNode, GraphNode endNode)
        {
            int count = graph.NodeCount;
            long[] cost = new long[count];
            GraphNode[] parent = new GraphNode[count];
            bool[] closed = new bool[count];
            for (int i = 0; i < count; i++) {
                cost[i] = long.MaxValue;
            }

            Vector3 target = endNode.position;
            PriorityQueue<GraphNode, long> open = new PriorityQueue<GraphNode, long>();
            cost[startNode.nodeIndex] = 0;
            open.Enqueue(startNode, Heuristic(startNode, target));

            System.Predicate<GraphNode> canEnter = CanEnter;
            while (open.Count > 0) {
                GraphNode current = open.Dequeue();
                if (closed[current.nodeIndex]) {
                    continue;
                }
                if (current == endNode) {
                    List<GraphNode> nodes = new List<GraphNode>();
                    for (GraphNode n = endNode; n != null; n = parent[n.nodeIndex]) {
                        nodes.Add(n);
                    }
                    nodes.Reverse();
                    return nodes;
                }
                closed[current.nodeIndex] = true;
                long currentCost = cost[current.nodeIndex];

                graph.ForEachNeighbour(current, canEnter, (other, stepCost) => {
                    if (closed[other.nodeIndex]) {
                        return;
                    }
                    int tag = (int)other.Tag;
                    long tagPenalty = tagPenalties != null && tag < tagPenalties.Length ? tagPenalties[tag] : 0;
                    long newCost = currentCost + stepCost + other.Penalty + tagPenalty;
                    if (newCost < cost[other.nodeIndex]) {
                        cost[other.nodeIndex] = newCost;
                        parent[other.nodeIndex] = current;
                        open.Enqueue(other, newCost + Heuristic(other, target));
                    }
                });
            }
            return null;
        }

        static long Heuristic(GraphNode node, Vector3 target)
        {
            // Slightly under the distance, so that rounded step costs never fall below it.
            return (long)(Vector3.Distance(node.position, target) * 999f);
        }
    }
}
