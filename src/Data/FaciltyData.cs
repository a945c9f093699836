using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The underground facility: its grid of Cells (x along world x, y along world z, one unit per cell), their
/// container object, its name, the minimap texture (one pixel per cell, coloured from the cell's entities) and
/// the saving of its cells. Cells are saved as
/// &lt;facility name="..." w="..." h="..."&gt;&lt;cell x="3" y="7" ex="True"&gt;&lt;e id="..." iid="..."&gt;...&lt;/e&gt;&lt;/cell&gt;...&lt;/facility&gt;
/// (each entity once, in its primary cell); SaveGame.LoadCells reads them back.
/// </summary>
public class FaciltyData
{
    private const string DEFAULT_FACILITY_NAME = "Mercury Facility";

    private const string SL_FACILITY_ELEMENT = "facility";
    private const string SL_FACILITY_NAME = "name";
    private const string SL_FACILITY_WIDTH = "w";
    private const string SL_FACILITY_HEIGHT = "h";
    private const string SL_CELL_ELEMENT = "cell";
    private const string SL_CELL_X = "x";
    private const string SL_CELL_Y = "y";
    private const string SL_CELL_EXPLORED = "ex";

    private IntVec2 _size;
    private Cell[,] _cells;
    private Cell[] _cellsFlat;
    private string _facilityName;
    private GameObject _cellsContainer;

    private MinimapTexture _miniMapTexture;

    public FaciltyData(int width, int height)
    {
        _size = new IntVec2(width, height);
        _facilityName = DEFAULT_FACILITY_NAME;
        _cellsContainer = new GameObject("Facility Cells");

        _cells = new Cell[width, height];
        _cellsFlat = new Cell[width * height];

        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                Cell c = new Cell(this, x + "," + y);
                c.SetPosition(x, y);
                c.CBCellColorChanged += OnCellColorChanged;

                _cells[x, y] = c;
                _cellsFlat[x + y * width] = c;
            }
        }

        // Every cell exists now: let each one find its neighbours.
        foreach (Cell c in _cellsFlat)
        {
            Cell[] neighbors = c.Neighbors;
        }

        _miniMapTexture = new MinimapTexture(width, height, MiniMapPixelColor);
        _miniMapTexture.RefreshMinimap();
    }

    #region Cells

    /// <summary>
    /// The cell at grid position x, y, or null outside the facility.
    /// </summary>
    public Cell this[int x, int y]
    {
        get
        {
            if (x < 0 || y < 0 || x >= _size.x || y >= _size.y)
            {
                return null;
            }
            return _cells[x, y];
        }
    }

    /// <summary>
    /// The cell containing world position x, z, or null outside the facility.
    /// </summary>
    public Cell CellAt(float x, float z)
    {
        return this[Mathf.RoundToInt(x), Mathf.RoundToInt(z)];
    }

    public Cell CellAt(Vector3 worldPosition)
    {
        return CellAt(worldPosition.x, worldPosition.z);
    }

    public Cell[,] Cells
    {
        get { return _cells; }
    }

    /// <summary>
    /// Every cell, row after row (index x + y * width).
    /// </summary>
    public Cell[] CellsFlat
    {
        get { return _cellsFlat; }
    }

    public IntVec2 Size
    {
        get { return _size; }
    }

    public string FacilityName
    {
        get { return _facilityName; }
        set { _facilityName = value; }
    }

    /// <summary>
    /// The scene object every cell's object is parented to.
    /// </summary>
    public GameObject CellsContainer
    {
        get { return _cellsContainer; }
    }

    #endregion

    #region Minimap

    public MinimapTexture MiniMapTexture
    {
        get { return _miniMapTexture; }
    }

    // One pixel per cell: the colour of the cell's highest visible entity (clear while unexplored).
    private Color MiniMapPixelColor(int x, int y)
    {
        Cell c = this[x, y];
        return c == null ? GColors.MinimapHidden : c.MinimapColor;
    }

    private void OnCellColorChanged(Cell c, Color color)
    {
        if (_miniMapTexture == null)
        {
            return;
        }

        Texture2D texture = _miniMapTexture.GetTexture();
        texture.SetPixel(c.GridPosition.x, c.GridPosition.y, color);
        if (MF.Core.GM.GameMgr.Mode == GameMode.GameWorld)
        {
            texture.Apply();
        }
    }

    #endregion

    public void Destroy()
    {
        if (_cellsFlat != null)
        {
            foreach (Cell c in _cellsFlat)
            {
                c.CBCellColorChanged -= OnCellColorChanged;
                c.Destroy();
            }
        }

        _cells = null;
        _cellsFlat = null;

        if (_cellsContainer != null)
        {
            UnityEngine.Object.Destroy(_cellsContainer);
            _cellsContainer = null;
        }

        if (_miniMapTexture != null)
        {
            UnityEngine.Object.Destroy(_miniMapTexture.GetTexture());
            _miniMapTexture = null;
        }
    }

    #region Save/Load

    public void OnSaveGame(XmlWriter writer)
    {
        // Each entity is written once, in its primary cell (multi-cell entities sit in several cells).
        Dictionary<Cell, List<GameEntity>> entitiesByCell = new Dictionary<Cell, List<GameEntity>>();
        HashSet<GameEntity> assigned = new HashSet<GameEntity>();

        foreach (Cell c in _cellsFlat)
        {
            foreach (CellLayer layer in c.Layers)
            {
                foreach (GameEntity e in layer.Entities)
                {
                    if (e == null || e.Destroyed || assigned.Contains(e))
                    {
                        continue;
                    }

                    Cell saveCell = c;
                    Cell primary = e.PrimaryCell;
                    if (primary != null && this[primary.GridPosition.x, primary.GridPosition.y] == primary)
                    {
                        saveCell = primary;
                    }

                    List<GameEntity> list;
                    if (!entitiesByCell.TryGetValue(saveCell, out list))
                    {
                        list = new List<GameEntity>();
                        entitiesByCell.Add(saveCell, list);
                    }
                    list.Add(e);
                    assigned.Add(e);
                }
            }
        }

        writer.WriteStartElement(SL_FACILITY_ELEMENT);
        writer.WriteAttributeString(SL_FACILITY_NAME, _facilityName);
        writer.WriteAttributeString(SL_FACILITY_WIDTH, _size.x.ToString());
        writer.WriteAttributeString(SL_FACILITY_HEIGHT, _size.y.ToString());

        foreach (Cell c in _cellsFlat)
        {
            List<GameEntity> entities;
            entitiesByCell.TryGetValue(c, out entities);
            bool explored = MF.Core.GM.WorldMgr.IsExplored(c);

            if (!explored && (entities == null || entities.Count == 0))
            {
                continue;
            }

            writer.WriteStartElement(SL_CELL_ELEMENT);
            writer.WriteAttributeString(SL_CELL_X, c.GridPosition.x.ToString());
            writer.WriteAttributeString(SL_CELL_Y, c.GridPosition.y.ToString());
            writer.WriteAttributeString(SL_CELL_EXPLORED, explored.ToString());

            if (entities != null)
            {
                foreach (GameEntity e in entities)
                {
                    e.OnSaveGame(writer);
                }
            }

            writer.WriteEndElement(); // </cell>
        }

        writer.WriteEndElement(); // </facility>
    }

    /// <summary>
    /// Reads the facility element of the world_mgr node (its name); the cells themselves are placed afterwards,
    /// a batch per frame, by SaveGame.LoadCells.
    /// </summary>
    public void OnLoadGame(XmlNode node)
    {
        if (node == null)
        {
            return;
        }

        XmlNode facilityNode = node.SelectSingleNode(SL_FACILITY_ELEMENT);
        if (facilityNode == null || facilityNode.Attributes == null)
        {
            return;
        }

        XmlNode nameAttr = facilityNode.Attributes.GetNamedItem(SL_FACILITY_NAME);
        if (nameAttr != null && !string.IsNullOrEmpty(nameAttr.Value))
        {
            _facilityName = nameAttr.Value;
        }
    }

    #endregion
}
