using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a trap placed into a water tile. Will deal damage if fighters walk into it.
/// </summary>
public class EWaterTrap : EStructure
{
    public EWaterTrap() : base()
    {
    }

    /// <summary>
    /// Valid only when every occupied footprint cell holds floor_water and no walkable footprint
    /// cell does.
    /// </summary>
    public override bool IsValidPosition(Vector3 position)
    {
        // Check base rules
        if (!base.IsValidPosition(position))
            return false;

        Dictionary<Cell, EFootprintCellType> footPrintCells = CalcFootprintCells(_primaryCell);

        // Must be placed adjacent to a floor_water tile.

        foreach (KeyValuePair<Cell, EFootprintCellType> cell in footPrintCells)
        {
            // Any one failing cell rejects the whole placement.
            if (cell.Value == EFootprintCellType.Occupied && cell.Key.FindGameEntity( "floor_water" ) == null)
            {
                return false;
            }
            if (cell.Value == EFootprintCellType.Walkable && cell.Key.FindGameEntity("floor_water") != null)  
            {
                return false;       // Walkable, but NOT water
            }
        }

        return true;
    }
}
