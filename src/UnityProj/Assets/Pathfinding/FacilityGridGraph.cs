using UnityEngine;
using Pathfinding;

    // The colonists' walk graph (graph 0): one node per facility cell, walkable where the cell is walkable.
    // Sized and scanned when the facility is built or loaded, and kept in step with the cells' walkability.
    public class FacilityGridGraph : GridGraph
    {
        public FacilityGridGraph()
        {
            MF.Core.GM.WorldMgr.OnGameWorldGenerated += OnGameWorldGenerated;
        }

        private void OnGameWorldGenerated(FaciltyData facility)
        {
            if (AstarPath.active == null || System.Array.IndexOf(AstarPath.active.data.graphs, this) < 0) {
                // the scene holding this graph is gone
                MF.Core.GM.WorldMgr.OnGameWorldGenerated -= OnGameWorldGenerated;
                return;
            }
            center = new Vector3(facility.Size.x * 0.5f - 0.5f, 0f, facility.Size.y * 0.5f - 0.5f);
            SetDimensions(facility.Size.x, facility.Size.y, 1f);
            Scan();

            foreach (Cell cell in facility.CellsFlat) {
                cell.CBWalkableUpdated += OnCellWalkableUpdated;
            }
        }

        private void OnCellWalkableUpdated(Cell cell)
        {
            RecalculateCell(cell.GridPosition.x, cell.GridPosition.y);
        }

        public override void RecalculateCell (int x, int z, bool resetPenalties = true, bool resetTags = true) {
            base.RecalculateCell(x, z, resetPenalties, resetTags);

            GridNode node = nodes[z*width+x];
            node.Walkable = Singleton<GameManager>.Instance.GetFacilityData()[x, z].IsWalkable();
            node.WalkableErosion = node.Walkable;
        }
    }
