/*
 * Keeps a zone as a set of facility grid cells plus the ring of cardinal neighbours just outside
 * it, and announces each change through callback actions. SetCells must run first because it
 * creates both sets that AddCells, RemoveCells and RemoveCell use. Each change recomputes the
 * border in UpdateCells, which then refreshes the per-cell graphics; visual components are created
 * lazily the first time the zone has cells, anchored on one of them. Saving writes the cell
 * coordinates as text, and loading rebuilds the cells from the facility grid through SetCells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using MF;


public class GDZone : GameData
{
    // Cells currently occupied by the zone
    private HashSet<Cell> _cells;
    // Neighboring cells on the perimeter of the zone
    private HashSet<Cell> _borderCells;
    // Cell used for positioning zone visuals
    private Cell _primaryCell;

    /// <summary>
    /// Model used to instance one graphic per cell; if the zone has no CGraphicModel component, no
    /// per-cell graphics are made.
    /// </summary>
    private CGraphicModel _graphic;
    private CTransform _transform;
    private CGameObject _gameObject;
    /// <summary>
    /// Per-cell graphic instances from the last UpdateVisuals, destroyed and rebuilt on each call.
    /// </summary>
    private List<GameObject> _cellGraphics = new List<GameObject>();

    private bool _zoneIsValid;

    private bool _visible;

    // Will apply the generic zone highlight scheme to this zone if true
    // If the child class wants to do its own thing, mark false
    protected bool _useHighlightGraphic;

    // Returns either a highlight component, or null
    private CZoneHighlight _highlightComp;


    /// <summary>
    /// The added and removed callbacks receive only the cells that actually changed, not ones
    /// already in or already missing from the zone.
    /// </summary>
    public Action<List<Cell>> CBCellsAdded;
    public Action<List<Cell>> CBCellsRemoved;
    public Action<List<Cell>> CBBorderCellsAdded;
    public Action<List<Cell>> CBBorderCellsRemoved;
    /// <summary>
    /// Validation and visibility callbacks fire only when the value changes, and pass the new
    /// value.
    /// </summary>
    public Action<bool> CBValidationChanged;
    public Action<bool> CBVisibilityChanged;

    public GDZone(): base()
    {
        _useHighlightGraphic = true;
        _visible = true;
    }

    public override void Destroy()
    {
        base.Destroy();

        CBCellsAdded = null;
        CBCellsRemoved = null;
        CBBorderCellsAdded = null;
        CBBorderCellsRemoved = null;
        CBValidationChanged = null;

        // The game object exists only after InitVisuals has run with at least one cell.
        if (_gameObject != null)
        {
            _gameObject.Destroy();
        }
        
    }

    public void Hide()
    {
        if(_visible)
        {
            _visible = false;
            
            if(CBVisibilityChanged != null)
            {
                CBVisibilityChanged(_visible);
            }
        }
    }
    public void Show()
    {
        if(!_visible)
        {
            _visible = true;
            if(CBVisibilityChanged != null)
            {
                CBVisibilityChanged(_visible);
            }
        }
    }

    public HashSet<Cell> Cells
    {
        get
        {
            return _cells;
        }
    }

    public HashSet<Cell> BorderCells
    {
        get
        {
            return _borderCells;
        }
    }

    public bool Visible
    {
        get { return _visible; }
    }

    /// <summary>
    /// Replaces both sets rather than clearing them, so anyone holding the old Cells or BorderCells
    /// sets keeps the previous contents, and CBCellsRemoved is not raised for cells dropped this
    /// way.
    /// </summary>
    public void SetCells(Cell[] cells)
    {
        _cells = new HashSet<Cell>();
        _borderCells = new HashSet<Cell>();

        AddCells(cells);
    }

    /// <summary>
    /// UpdateCells runs before CBCellsAdded, so listeners see the new border and visuals already in
    /// place; the callback still fires, with an empty list, when every cell was already present.
    /// </summary>
    public void AddCells(Cell[] addCells)
    {
        List<Cell> foundCells = new List<Cell>();
        foreach (Cell c in addCells)
        {
            if (!Cells.Contains(c))
            {
                Cells.Add(c);
                foundCells.Add(c);
            }
        }

        UpdateCells();

        if (CBCellsAdded != null)
        {
            CBCellsAdded(foundCells);
        }
    }

    /// <summary>
    /// Cells not in the zone are ignored; as with AddCells, the border and visuals are refreshed
    /// before CBCellsRemoved fires.
    /// </summary>
    public void RemoveCells(Cell[] removeCells)
    {
        List<Cell> removedCells = new List<Cell>();

        foreach (Cell c in removeCells)
        {
            if (Cells.Contains(c))
            {
                Cells.Remove(c);
                removedCells.Add(c);
            }
        }

        UpdateCells();

        if (CBCellsRemoved != null)
        {
            CBCellsRemoved(removedCells);
        }
    }

    /// <summary>
    /// Unlike RemoveCells, removing the last cell skips the border update, the visuals and the
    /// callback, so the border and graphics stay as they were.
    /// </summary>
    public void RemoveCell(Cell c)
    {
        Cells.Remove(c);
        if (Cells.Count > 0)
        {
            UpdateCells();


            if (CBCellsRemoved != null)
            {
                CBCellsRemoved(new List<Cell>() { c });
            }
        }
    }

    public bool ZoneIsValid
    {
        get
        {
            return _zoneIsValid;
        }
        set
        {
            if (_zoneIsValid != value)
            {
                _zoneIsValid = value;

                if (CBValidationChanged != null)
                {
                    CBValidationChanged(_zoneIsValid);
                }
            }
        }
    }

    /// <summary>
    /// Border cells are the non-null cardinal neighbours of zone cells that are not themselves in
    /// the zone. Example: a lone cell at (2,2) has border (1,2), (3,2), (2,1), (2,3); adding (3,2)
    /// reports (3,2) as removed from the border and (4,2), (3,1), (3,3) as added. Removals are
    /// reported before additions, then visuals are refreshed.
    /// </summary>
    private void UpdateCells()
    {
        var updatedBorderCells = new HashSet<Cell>();
        foreach (Cell c in Cells)
        {
            foreach (Cell n in c.NeighborsCardinal)
            {
                if (n != null && !Cells.Contains(n) && !updatedBorderCells.Contains(n))
                {
                    updatedBorderCells.Add(n);
                }
            }
        }

        List<Cell> newBorderCells = updatedBorderCells.Where(c => BorderCells.Contains(c) == false).ToList();
        List<Cell> removedBorderCells = BorderCells.Where(c => updatedBorderCells.Contains(c) == false).ToList();

        // The existing set is refilled in place, so references obtained from BorderCells stay
        // current.
        BorderCells.Clear();
        foreach (Cell bc in updatedBorderCells)
        {
            BorderCells.Add(bc);
        }

        if (CBBorderCellsRemoved != null)
            CBBorderCellsRemoved(removedBorderCells);

        if (CBBorderCellsAdded != null)
            CBBorderCellsAdded(newBorderCells);

        UpdateVisuals();

    }

    /// <summary>
    /// Base zones accept any cell; subclasses override this to restrict placement.
    /// </summary>
    public virtual bool IsValidPlacementCell(Cell c)
    {
        return true;
    }

    /// <summary>
    /// Setup runs once: it returns at once after _primaryCell is set, or while the zone is empty.
    /// The primary cell is the first one the hash set enumerates, and both the transform position
    /// and the parent game object come from it.
    /// </summary>
    private void InitVisuals()
    {
        if (_primaryCell != null || Cells.Count == 0)
            return;

        _graphic = this.FindComponent<CGraphicModel>();
        _primaryCell = Cells.FirstOrDefault();

        _transform = (CTransform)AddComponent(new CTransform());
        _transform.Position = _primaryCell.WorldPosition;

        _gameObject = (CGameObject)AddComponent(new CGameObject());
        _gameObject.SetGameObject(new GameObject("zone_" + _name));
        _gameObject.GameObject.transform.SetParent(_primaryCell.CellGameObject.transform);
        _gameObject.SetTransform(_transform);

        // An already attached highlight component is reused, and one is added only when the zone
        // uses the generic highlight.
        if (_useHighlightGraphic)
        {
            if (_highlightComp == null)
            {
                _highlightComp = FindComponent<CZoneHighlight>();
            }
                
            if (_highlightComp == null)
                _highlightComp = AddComponent(new CZoneHighlight()) as CZoneHighlight;
        }
    }

    /// <summary>
    /// Every call destroys all earlier cell graphics and instances a fresh one per cell at its
    /// world position, parented under the zone's game object.
    /// </summary>
    public void UpdateVisuals()
    {
        InitVisuals();
        
        if (_graphic != null)
        {
            Debug.Log(this + " :: UpdateVisuals. Cell Count: " + _cells.Count);
            foreach (GameObject old in _cellGraphics)
            {
                GameObject.Destroy(old);
            }
            _cellGraphics.Clear();
            foreach (Cell c in _cells)
            {
                GameObject graphic = _graphic.GetInstance(0);
                _cellGraphics.Add(graphic);
                graphic.transform.SetParent(_gameObject.transform);
                graphic.transform.position = c.WorldPosition;
            }
        }
    }

    #region ISerializeXml

    /// <summary>
    /// Writes a "zone" element with id and instance id attributes and a "cells" text of x-y pairs
    /// joined by commas, so cells (1,2) and (3,4) give "1-2,3-4".
    /// </summary>
    public override void OnSaveGame(XmlWriter writer)
    {
        writer.WriteStartElement("zone");
        writer.WriteAttributeString("id", _name);
        writer.WriteAttributeString("iid", InstanceID.ToString());

        // build a comma separated string containing all the cell position "x-y, x-y, ..."
        string prefix = string.Empty;
        string cellPosString = string.Empty;
        foreach (Cell c in Cells)
        {
            cellPosString += prefix;
            cellPosString += string.Format("{0}-{1}", c.GridPosition.x, c.GridPosition.y);
            prefix = ",";
        }
        writer.WriteElementString("cells", cellPosString);

        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        Debug.Log(this + " :: OnLoadGame");
        // load cells

        XmlElement zoneNode = node as XmlElement;
        XmlNode cellsNode = zoneNode.SelectSingleNode("cells");
        // Reverses the format written by OnSaveGame.
        string[] cellCoordinates = cellsNode.InnerXml.CleanXmlStr().Split(',');
        Cell[] cells = new Cell[cellCoordinates.Length];
        int i = 0;

        foreach (string c in cellCoordinates)
        {
            string[] cellXY = c.Split('-');
            if (cellXY.Length != 2)
            {
                Debug.LogError(this + " :: OnLoadGame: Cell Info Length Mismatch. Cell info should have a length of two.");
            }
            else
            {
                int x, y;
                if (int.TryParse(cellXY[0], out x) && int.TryParse(cellXY[1], out y))
                {
                    cells[i] = MF.Core.GM.WorldMgr.GetFacility().Cells[x, y];
                }
                // The index advances only for two-part entries, so a pair whose numbers fail to
                // parse leaves a null slot and entries of the wrong length leave unused slots at
                // the end; both are filtered out below.
                i++;
            }
        }

        // SetCells resets both sets, so loading replaces any cells the zone already held.
        SetCells(cells.Where(cell => cell != null).ToArray());
    }
    #endregion ISerializeXml

}
