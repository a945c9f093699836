/*
 * Builds a pathfinding grid graph for the power network: a cell is walkable only if the first
 * entity on its power-conduit layer has been built. Each node takes its position from the grid and
 * its walkability from the facility cell at the same x and z.
 */
using UnityEngine;
using static Enums;
using Pathfinding;

    public class PowerGridGraph : GridGraph
    {
        public override void RecalculateCell (int x, int z, bool resetPenalties = true, bool resetTags = true) {
            // Nodes are stored row by row; with width 10, cell (3, 2) is index 2*10+3 = 23.
            GridNode node = nodes[z*width+x] as GridNode;

            node.position = GraphPointToWorld(x, z);

            Cell c = Singleton<GameManager>.Instance.GetFacilityData()[x, z];

            CellLayer layer = c.GetCellLayer(ECellLayer.PowerConduit);
            if (layer.Entities.Count > 0 && GenUtil.IsEntityBuilt(layer.Entities[0]))
            {
                node.Walkable = true;
            }
            else
            {
                node.Walkable = false;
            }

            // Erosion walkability is kept equal to plain walkability.
            node.WalkableErosion = node.Walkable;

        }
    }
