// Stand-in for EpPathFinding.cs (jump point search on grids): walkable grids (StaticGrid of fixed size, DynamicGrid that grows
// with the cells made walkable) and JumpPointFinder.FindPath, which returns a shortest path over the grid, cell by cell.
using System;
using System.Collections.Generic;

namespace EpPathFinding.cs
{
    public struct GridPos : IEquatable<GridPos>
    {
        public int x;
        public int y;

        public GridPos(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public bool Equals(GridPos other) { return x == other.x && y == other.y; }
        public override bool Equals(object obj) { return obj is GridPos p && Equals(p); }
        public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }
    }

    public abstract class BaseGrid
    {
        public abstract bool IsWalkableAt(int x, int y);
        public abstract void SetWalkableAt(int x, int y, bool walkable);
    }

    // A width x height grid; every cell starts unwalkable, cells outside it are never walkable.
    public class StaticGrid : BaseGrid
    {
        private readonly bool[,] _walkable;

        public StaticGrid(int width, int height)
        {
            _walkable = new bool[width, height];
        }

        public override bool IsWalkableAt(int x, int y)
        {
            return x >= 0 && y >= 0 && x < _walkable.GetLength(0) && y < _walkable.GetLength(1) && _walkable[x, y];
        }

        public override void SetWalkableAt(int x, int y, bool walkable)
        {
            if (x >= 0 && y >= 0 && x < _walkable.GetLength(0) && y < _walkable.GetLength(1)) {
                _walkable[x, y] = walkable;
            }
        }
    }

    // A grid without bounds: only the cells set walkable are walkable.
    public class DynamicGrid : BaseGrid
    {
        private readonly HashSet<GridPos> _walkable = new HashSet<GridPos>();

        public DynamicGrid()
        {
        }

        public override bool IsWalkableAt(int x, int y)
        {
            return _walkable.Contains(new GridPos(x, y));
        }

        public override void SetWalkableAt(int x, int y, bool walkable)
        {
            if (walkable) {
                _walkable.Add(new GridPos(x, y));
            } else {
                _walkable.Remove(new GridPos(x, y));
            }
        }
    }

    public enum HeuristicMode
    {
        EUCLIDEAN,
        CHEBYSHEV
    }

    // Settings of one search: the grid, the start and end cells, and the moves allowed:
    // allowEndNodeUnWalkable: the end cell may be unwalkable (the path then ends on it);
    // crossCorner: diagonal steps are allowed, when both cells beside the step are walkable;
    // crossAdjacentPoint: with crossCorner, a diagonal step needs only one of the cells beside it walkable.
    public class JumpPointParam
    {
        internal BaseGrid grid;
        internal GridPos start;
        internal GridPos end;
        internal bool allowEndNodeUnWalkable;
        internal bool crossCorner;
        internal bool crossAdjacentPoint;
        internal HeuristicMode heuristic;

        public JumpPointParam(BaseGrid grid, bool allowEndNodeUnWalkable, bool crossCorner, bool crossAdjacentPoint, HeuristicMode mode)
        {
            this.grid = grid;
            this.allowEndNodeUnWalkable = allowEndNodeUnWalkable;
            this.crossCorner = crossCorner;
            this.crossAdjacentPoint = crossAdjacentPoint;
            heuristic = mode;
        }

        public void SetHeuristic(HeuristicMode mode)
        {
            heuristic = mode;
        }

        public void Reset(GridPos start, GridPos end)
        {
            this.start = start;
            this.end = end;
        }
    }

    public static class JumpPointFinder
    {
        static readonly int[] StepX = { 0, 1, 0, -1, 1, 1, -1, -1 };
        static readonly int[] StepY = { 1, 0, -1, 0, 1, -1, -1, 1 };

        // The cells of a shortest path from the start to the end, both included; an empty list when there is none.
        public static List<GridPos> FindPath(JumpPointParam param)
        {
            List<GridPos> result = new List<GridPos>();
            BaseGrid grid = param.grid;
            GridPos start = param.start;
            GridPos end = param.end;
            if (!param.allowEndNodeUnWalkable && !grid.IsWalkableAt(end.x, end.y)) {
                return result;
            }

            Dictionary<GridPos, double> cost = new Dictionary<GridPos, double>();
            Dictionary<GridPos, GridPos> parent = new Dictionary<GridPos, GridPos>();
            HashSet<GridPos> closed = new HashSet<GridPos>();
            PriorityQueue<GridPos, double> open = new PriorityQueue<GridPos, double>();
            cost[start] = 0;
            open.Enqueue(start, Heuristic(param.heuristic, start, end));

            int directions = param.crossCorner ? 8 : 4;
            while (open.Count > 0) {
                GridPos current = open.Dequeue();
                if (!closed.Add(current)) {
                    continue;
                }
                if (current.Equals(end)) {
                    for (GridPos p = end; ; p = parent[p]) {
                        result.Add(p);
                        if (p.Equals(start)) {
                            break;
                        }
                    }
                    result.Reverse();
                    return result;
                }
                double currentCost = cost[current];
                for (int i = 0; i < directions; i++) {
                    GridPos next = new GridPos(current.x + StepX[i], current.y + StepY[i]);
                    if (closed.Contains(next) || !CanEnter(param, next)) {
                        continue;
                    }
                    double stepCost = 1.0;
                    if (i >= 4) {
                        bool sideX = grid.IsWalkableAt(next.x, current.y);
                        bool sideY = grid.IsWalkableAt(current.x, next.y);
                        if (param.crossAdjacentPoint ? !(sideX || sideY) : !(sideX && sideY)) {
                            continue;
                        }
                        stepCost = Math.Sqrt(2.0);
                    }
                    double newCost = currentCost + stepCost;
                    double known;
                    if (!cost.TryGetValue(next, out known) || newCost < known) {
                        cost[next] = newCost;
                        parent[next] = current;
                        open.Enqueue(next, newCost + Heuristic(param.heuristic, next, end));
                    }
                }
            }
            return result;
        }

        static bool CanEnter(JumpPointParam param, GridPos pos)
        {
            if (param.grid.IsWalkableAt(pos.x, pos.y)) {
                return true;
            }
            return param.allowEndNodeUnWalkable && pos.Equals(param.end);
        }

        static double Heuristic(HeuristicMode mode, GridPos a, GridPos b)
        {
            double dx = Math.Abs(a.x - b.x);
            double dy = Math.Abs(a.y - b.y);
            switch (mode) {
                case HeuristicMode.CHEBYSHEV:
                    return Math.Max(dx, dy);
                default:
                    return Math.Sqrt(dx * dx + dy * dy);
            }
        }
    }
}
