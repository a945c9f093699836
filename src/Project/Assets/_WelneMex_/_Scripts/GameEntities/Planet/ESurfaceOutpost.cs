using System;
using UnityEngine;
using System.Linq;

public class ESurfaceOutpost : PlanetEntity
{
    string[] _adjacentRequiredEntityIds;

    public ESurfaceOutpost() : base()
    {
        _allowEnableDisable = false;
    }

    public override string TooltipText
    {
        get
        {
            return string.Format("<b>{0}</b>\n{1}\n<color=#AAAAAA><i>{2}</i></color>", DisplayName, ExtString.Translate("uigen.objectype.surface"), Description);
        }
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        if ( HasPropertyValue( "adjacent_entities" ) )
        {
            string ids = GetPropertyValue<string>("adjacent_entities");
            if (!string.IsNullOrEmpty(ids))
            {
                // E.g. "a/b" gives ["a", "b"]. If the property is absent or empty, the field stays
                // null and the adjacency rule is skipped.
                _adjacentRequiredEntityIds = ids.Split('/');
            }
        }
    }

    public override bool IsValidPosition(Vector3 position)
    {
        // A null tile, mountain, water, or a tile already holding an outpost rejects placement.
        PlanetMapTile tile = MF.Core.GM.PlanetMap.GetTileAtWorldPos(position);

        // Need a tile to place on.
        if (tile == null)
            return false;

        // Check biome.
        if (tile.IsMountain || tile.IsWater)
            return false;

        // Do not allow 2 outposts to be placed on the same tile.
        if (MF.Core.GM.PlanetMap.SurfaceOutpostAtTile(tile))
            return false;

        // Must be adjacent to one of the entities in the adjacent prop as a /-separated list of entityIDs if we have this custom prop set.
        if (_adjacentRequiredEntityIds != null)
        {
            bool valid = false;
            foreach ( PlanetMapTile n in tile.Neighbors )
            {
                // Substring match: a neighbour entity counts when its Name occurs inside any
                // listed ID, so name "rig" matches ID "oilrig".
                if (n.Entities.Where(e => _adjacentRequiredEntityIds.Any(re => re.Contains(e.Name))).Any())
                {
                    valid = true;
                    break;
                }
            }

            if ( !valid )
                return false;
        }

        return true;
    }
}
