using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Used for area selection of cells to plant some sort of Crop Item
/// </summary>
public class GDZonePlantCrop : GDZone
{
    /// <summary>
    /// Maps each zone cell to whether a crop has been planted there; after every add or remove
    /// callback the keys match Cells exactly.
    /// </summary>
    Dictionary<Cell, bool> _cellsPlanted;

    public GDZonePlantCrop() : base()
    {
        _cellsPlanted = new Dictionary<Cell, bool>();
        _useHighlightGraphic = false;
    }

    public override void OnCreated()
    {
        base.OnCreated();

        // Both adding and removing cells rebuild the planted map, so it never holds cells outside
        // the zone.
        CBCellsAdded += OnCellsAdded;
        CBCellsRemoved += OnCellsRemoved;
    }

    #region Callbacks

    void OnCellsAdded(List<Cell> cells)
    {
        OnCellsChanged();
    }

    void OnCellsRemoved(List<Cell> cells)
    {
        OnCellsChanged();
    }

    /// <summary>
    /// Rebuilds the map from the current Cells. Cells already in the zone keep their planted flag,
    /// new cells start unplanted, and removed cells drop out.
    /// </summary>
    protected void OnCellsChanged()
    {
        Dictionary<Cell, bool> tmpPlanted = new Dictionary<Cell, bool>();

        foreach (Cell c in Cells)
        {
            if (_cellsPlanted.ContainsKey(c))
                tmpPlanted.Add(c, _cellsPlanted[c]);
            else
                tmpPlanted.Add(c, false);
        }

        _cellsPlanted = tmpPlanted;
    }

    #endregion

    /// <summary>
    /// A method for external managers to know how much planting has to be done
    /// </summary>
    public int NumCellsNeedPlanting()
    {
        int numCells = 0;

        foreach (KeyValuePair<Cell, bool> pair in _cellsPlanted)
        {
            if (pair.Value == false)
                numCells++;
        }

        return numCells;
    }

    /// <summary>
    /// A method for external managers to have a place to plant
    /// </summary>
    public Vector3 NextPlantingPosition()
    {
        // Callers must first check that NumCellsNeedPlanting() is above zero, because First()
        // throws when no unplanted cell remains.
        return _cellsPlanted.Where(pair => pair.Value == false).First().Key.WorldPosition;
    }

    /// <summary>
    /// Tells the zone to mark the cell as planted
    /// </summary>
    public void CropPlanted(Cell c)
    {
        // A cell outside the zone is rejected, so the map never gains a key that isn't a zone
        // cell.
        if(!_cellsPlanted.ContainsKey(c))
        {
            Debug.LogError(this + " :: Error Planting Crop. Invalid Crop Cell.");
            return;
        }

        _cellsPlanted[c] = true;
    }
}
