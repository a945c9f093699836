// Stand-in for the graphs and nodes of the A* Pathfinding Project (NavGraph, GridGraph, GraphNode, GridNode, NNConstraint, NNInfo):
// a grid of square nodes laid on the x/z plane, each walkable or not, with a tag (0-31) and a penalty.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public abstract class NavGraph
    {
        // Position of the graph in AstarPath.active.data.graphs (bit of Seeker.graphMask).
        public int graphIndex;

        public abstract void Scan();

        // The node nearest to position that the constraint accepts (node is null when there is none).
        public abstract NNInfo GetNearest(Vector3 position, NNConstraint constraint);

        // Calls visit for each node reached in one step from node, with the cost of the step
        // (thousandths of a world unit); passable says which nodes may be entered.
        internal abstract void ForEachNeighbour(GraphNode node, System.Predicate<GraphNode> passable, System.Action<GraphNode, uint> visit);

        internal abstract int NodeCount { get; }

        // The point of node closest to position.
        internal abstract Vector3 ClosestPointOnNode(GraphNode node, Vector3 position);
    }

    public abstract class GraphNode
    {
        private bool _walkable = true;

        internal NavGraph graph;
        internal int nodeIndex;
        // Connected part of the graph (over walkable nodes, tags ignored); kept by the graph.
        internal int area;

        public Vector3 position;
        public uint Tag;
        public uint Penalty;

        public bool Walkable {
            get { return _walkable; }
            set {
                if (_walkable != value) {
                    _walkable = value;
                    OnWalkableChanged();
                }
            }
        }

        internal abstract void OnWalkableChanged();

        internal abstract int Area { get; }
    }

    public struct NNInfo
    {
        public GraphNode node;

        public NNInfo(GraphNode node)
        {
            this.node = node;
        }
    }

    // Which nodes a nearest-node query may return: walkable ones, and, when constrainTags is set, only those whose tag bit is in tags.
    public class NNConstraint
    {
        public bool constrainTags;
        public int tags = -1;

        public static NNConstraint Default {
            get { return new NNConstraint(); }
        }

        internal bool Suitable(GraphNode node)
        {
            if (node == null || !node.Walkable) {
                return false;
            }
            return !constrainTags || ((tags >> (int)node.Tag) & 1) != 0;
        }
    }

    public enum NumNeighbours
    {
        Four,
        Eight
    }

    public class GridNode : GraphNode
    {
        // Cell of the node in its grid.
        internal int x;
        internal int z;

        // Walkability before erosion; no erosion is done here, the graphs set it beside Walkable.
        public bool WalkableErosion;

        internal override void OnWalkableChanged()
        {
            GridGraph grid = graph as GridGraph;
            if (grid != null) {
                grid.areasDirty = true;
            }
        }

        internal override int Area {
            get {
                GridGraph grid = graph as GridGraph;
                if (grid != null) {
                    grid.UpdateAreas();
                }
                return area;
            }
        }
    }

    // A width x depth grid of square nodes of side nodeSize, centred on center, in the x/z plane.
    // Each node is laid out by RecalculateCell, which subclasses override to read walkability, tags and penalties from the world.
    public class GridGraph : NavGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1f;
        public Vector3 center;
        public NumNeighbours neighbours = NumNeighbours.Eight;

        public GridNode[] nodes;

        internal bool areasDirty = true;

        static readonly int[] StepX = { 0, 1, 0, -1, 1, 1, -1, -1 };
        static readonly int[] StepZ = { 1, 0, -1, 0, 1, -1, -1, 1 };

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
        }

        // World position of the centre of cell (x, z).
        public Vector3 GraphPointToWorld(int x, int z)
        {
            return new Vector3(center.x + (x + 0.5f - width * 0.5f) * nodeSize,
                               center.y,
                               center.z + (z + 0.5f - depth * 0.5f) * nodeSize);
        }

        public override void Scan()
        {
            nodes = new GridNode[width * depth];
            for (int z = 0; z < depth; z++) {
                for (int x = 0; x < width; x++) {
                    GridNode node = new GridNode();
                    node.graph = this;
                    node.nodeIndex = z * width + x;
                    node.x = x;
                    node.z = z;
                    nodes[node.nodeIndex] = node;
                }
            }
            for (int z = 0; z < depth; z++) {
                for (int x = 0; x < width; x++) {
                    RecalculateCell(x, z);
                }
            }
            areasDirty = true;
        }

        // Lays out node (x, z). This plain grid has no physics to test against: every node is walkable.
        public virtual void RecalculateCell(int x, int z, bool resetPenalties = true, bool resetTags = true)
        {
            GridNode node = nodes[z * width + x];
            node.position = GraphPointToWorld(x, z);
            if (resetPenalties) {
                node.Penalty = 0;
            }
            if (resetTags) {
                node.Tag = 0;
            }
            node.Walkable = true;
            node.WalkableErosion = node.Walkable;
        }

        internal override int NodeCount {
            get { return nodes == null ? 0 : nodes.Length; }
        }

        GridNode NodeAt(int x, int z)
        {
            if (x < 0 || z < 0 || x >= width || z >= depth) {
                return null;
            }
            return nodes[z * width + x];
        }

        public override NNInfo GetNearest(Vector3 position, NNConstraint constraint)
        {
            if (nodes == null || nodes.Length == 0) {
                return new NNInfo(null);
            }
            if (constraint == null) {
                constraint = NNConstraint.Default;
            }

            float cornerX = center.x - width * 0.5f * nodeSize;
            float cornerZ = center.z - depth * 0.5f * nodeSize;
            int cx = Mathf.Clamp(Mathf.FloorToInt((position.x - cornerX) / nodeSize), 0, width - 1);
            int cz = Mathf.Clamp(Mathf.FloorToInt((position.z - cornerZ) / nodeSize), 0, depth - 1);

            // Search rings of cells around (cx, cz) until no closer node can be found.
            GridNode best = null;
            float bestDist = float.PositiveInfinity;
            int maxRing = Mathf.Max(width, depth);
            for (int r = 0; r <= maxRing; r++) {
                if (best != null) {
                    float ringDist = (r - 1) * nodeSize;
                    if (ringDist > 0f && ringDist * ringDist > bestDist) {
                        break;
                    }
                }
                for (int z = cz - r; z <= cz + r; z++) {
                    for (int x = cx - r; x <= cx + r; x++) {
                        if (r > 0 && z != cz - r && z != cz + r && x != cx - r && x != cx + r) {
                            continue;
                        }
                        GridNode node = NodeAt(x, z);
                        if (node == null || !constraint.Suitable(node)) {
                            continue;
                        }
                        float dx = node.position.x - position.x;
                        float dz = node.position.z - position.z;
                        float dist = dx * dx + dz * dz;
                        if (dist < bestDist) {
                            bestDist = dist;
                            best = node;
                        }
                    }
                }
            }
            return new NNInfo(best);
        }

        internal override Vector3 ClosestPointOnNode(GraphNode node, Vector3 position)
        {
            float half = nodeSize * 0.5f;
            return new Vector3(Mathf.Clamp(position.x, node.position.x - half, node.position.x + half),
                               node.position.y,
                               Mathf.Clamp(position.z, node.position.z - half, node.position.z + half));
        }

        internal override void ForEachNeighbour(GraphNode graphNode, System.Predicate<GraphNode> passable, System.Action<GraphNode, uint> visit)
        {
            GridNode node = (GridNode)graphNode;
            uint straight = (uint)Mathf.RoundToInt(nodeSize * 1000f);
            uint diagonal = (uint)Mathf.RoundToInt(nodeSize * 1000f * 1.41421356f);

            for (int i = 0; i < 4; i++) {
                GridNode other = NodeAt(node.x + StepX[i], node.z + StepZ[i]);
                if (other != null && passable(other)) {
                    visit(other, straight);
                }
            }
            if (neighbours != NumNeighbours.Eight) {
                return;
            }
            // A diagonal step is taken only when both cells beside it can be entered too (no cutting past a blocked corner).
            for (int i = 4; i < 8; i++) {
                GridNode other = NodeAt(node.x + StepX[i], node.z + StepZ[i]);
                if (other == null || !passable(other)) {
                    continue;
                }
                GridNode sideX = NodeAt(node.x + StepX[i], node.z);
                GridNode sideZ = NodeAt(node.x, node.z + StepZ[i]);
                if (sideX != null && sideZ != null && passable(sideX) && passable(sideZ)) {
                    visit(other, diagonal);
                }
            }
        }

        // Numbers the connected parts of the walkable nodes again after walkability changed.
        internal void UpdateAreas()
        {
            if (!areasDirty || nodes == null) {
                return;
            }
            areasDirty = false;

            foreach (GridNode node in nodes) {
                node.area = 0;
            }
            int nextArea = 1;
            Stack<GraphNode> stack = new Stack<GraphNode>();
            System.Predicate<GraphNode> walkable = n => n.Walkable;
            foreach (GridNode start in nodes) {
                if (!start.Walkable || start.area != 0) {
                    continue;
                }
                int area = nextArea++;
                start.area = area;
                stack.Push(start);
                while (stack.Count > 0) {
                    GraphNode current = stack.Pop();
                    ForEachNeighbour(current, walkable, (other, cost) => {
                        if (other.area == 0) {
                            other.area = area;
                            stack.Push(other);
                        }
                    });
                }
            }
        }
    }
}
