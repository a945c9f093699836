/*
 * Builds a pathfinding grid graph over the planet map: each node is reset, placed at its grid
 * position, and tagged by the terrain of the tile under it. Nodes with no tile become unwalkable.
 */
using UnityEngine;
using Pathfinding;

    public class PlanetMapGridGraph : GridGraph
    {
        public override void RecalculateCell (int x, int z, bool resetPenalties = true, bool resetTags = true) {
            var node = nodes[z*width+x] as GridNode;

            // Each field is reset on every recalculation so earlier tags or penalties don't carry
            // over.
            node.Tag = 0;
            node.Penalty = 0;
            node.Walkable = true;
            node.WalkableErosion = true;

		    node.position = GraphPointToWorld(x, z);

            // The tile is looked up at the node's world position, which is why the position is set
            // first.
            var tile = MF.Core.GM.PlanetMap.GetTileAtWorldPos(node.position);
            if (tile != null)
            {
                foreach(PlanetEntity entity in tile.Entities)
                {
                    ESurfaceFacility e = entity as ESurfaceFacility;
                    if (e != null)
                    {

                    }
                }

                // Mountain is checked before water, so a tile flagged as both gets tag 4.
                if (tile.IsMountain)
                {
                    node.Tag = 4;
                }
                else if (tile.IsWater)
                {
                    node.Tag = 3;
                }
                else
                {
                    node.Tag = 2;
                }
            }
            else
            {
                node.Walkable = false;
            }
        }   
    }
