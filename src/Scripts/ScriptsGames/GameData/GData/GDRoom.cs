/*
 * Models a room as a set of grid cells and keeps its derived stats current as those cells and what
 * stands on them change. SetCells adds cells, works out the ring of neighbouring border cells and
 * collects the structure entities on both. It then subscribes to their events, builds the visuals
 * and recomputes the data. Cell, border and entity events all lead into UpdateRoomData, which
 * recomputes floor type, size, decor, light, validity and efficiency in that order and then raises
 * CBDataChanged. RemoveCell and ClearCells drop the entity subscriptions and rerun SetCells with
 * no new cells to rebuild everything, while Destroy unsubscribes from the cells, border cells and
 * entities.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using MF.Core;

public class GDRoom : GameData
{    
    /// <summary>
    /// Eleven buckets for DecorAverage, from Neg5 at -1 up to Pos5 at 1, chosen by the DecorLevel
    /// property.
    /// </summary>
    public enum EDecorLevel
    {
        Neg5,
        Neg4,
        Neg3,
        Neg2,
        Neg1,
        Zero,
        Pos1,
        Pos2,
        Pos3,
        Pos4,
        Pos5
    }

    public enum ERoomSize // Sized based on # of constituent cells
    {
        Small,
        Medium,
        Large,
        Massive
    }

    /// <summary>
    /// Inclusive upper cell counts used by UpdateRoomSize: 16 cells is Small but 17 is Medium, and
    /// anything above RoomSizeCellsLarge is Massive.
    /// </summary>
    public static int RoomSizeCellsSmall = 16; // 4x4
    public static int RoomSizeCellsMedium = 36; // 6x6
    public static int RoomSizeCellsLarge = 81; // 9x9
    // massive = everything over 81, can be any size bigger than 9x9

    // Basic Info
    private List<Cell> _cells;
    /// <summary>
    /// Non-null neighbours of room cells that are not in the room themselves. This stays null until
    /// the first SetCells call, and the border helpers tolerate that.
    /// </summary>
    private List<Cell> _borderCells;
    private EFloor _roomFloor; // Type of floor controls room type
    /// <summary>
    /// First cell at the time the visuals were built. Once it is set, it also marks the visuals as
    /// created, so InitVisuals does its work only once.
    /// </summary>
    private Cell _primaryCell;

    // Components
    private CTransform _transform;
    private CGameObject _gameObject;
    private CRoomHighlight _highlighter;

    // Attributes
    private ERoomSize _roomSize;
    private float _decorAverage;
    private float _lightLevel;
    private float _efficiency;
    /// <summary>
    /// Structure-layer entities standing on the border cells, with the next field holding those on
    /// the room cells. Both are kept in step by the cell entity events.
    /// </summary>
    private List<GameEntity> _borderEntities;
    private List<GameEntity> _cellEntities;
    private bool _visible;
    private bool _finishedConstruction;
    private bool _valid; // States whether the room is Valid (usable) or not

    // Callbacks
    public System.Action<GDRoom, bool> CBVisibilityChanged;
    /// <summary>
    /// Raised at the end of every UpdateRoomData, after all stats have been recomputed.
    /// </summary>
    public System.Action<GDRoom> CBDataChanged;

    /// <summary>
    /// The cell and entity lists start empty, but _borderCells stays null until SetCells runs. The
    /// highlighter is kept in a field for later visual updates, while the info component is only
    /// attached.
    /// </summary>
    public GDRoom()
        : base()
    {
        GenerateInstanceID = false;
        _isTemplate = false;
        _cells = new List<Cell>();
        _cellEntities = new List<GameEntity>();
        _borderEntities = new List<GameEntity>();

        _highlighter = AddComponent(new CRoomHighlight()) as CRoomHighlight;
        CRoomInfo info = AddComponent(new CRoomInfo()) as CRoomInfo; // Big object, so into a variable
    }

    public override string DisplayName
    {
        get
        {
            if (_roomFloor != null)
            {
                // Tries a size-specific key first, so floor name N in a Medium room gives
                // GDRoom.N.medium.name. If that string does not exist, it falls back to the key
                // without the size.
                string key = string.Format("GDRoom.{0}.{1}.name", _roomFloor.Name, _roomSize.ToString().ToLower());
                if (GM.LanguageMgr.GameStringExists(key))
                {
                    return key.Translate();
                }
                else
                {
                    return string.Format("GDRoom.{0}.name", _roomFloor.Name).Translate();
                }
                // These are the names of the rooms (e.g. Office, Kitchen, Workshop, etc)
            }
            else
            {
                return "GDRoom.name_undefined.label".Translate();
            }
        }
    }

    public override Sprite SpriteIcon
    {
        get
        {
            if (_roomFloor != null)
            {
                return _roomFloor.SpriteIcon;
            }
            else
            {
                return GM.UIMgr.GetSprite("Objects", "IconRoom");
            }
        }
    }

    public override string Description
    {
        get
        {
            if (_roomFloor != null)
            {
                return _roomFloor.Description;
            }
            else
            {
                return "GDRoom.desc_noflooring.label".Translate();
            }
        }
    }

    /// <summary>
    /// Unsubscribes from the room cells, border cells and tracked entities so their events no
    /// longer reach this room. It destroys the Unity object if the visuals were built and drops all
    /// listeners.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();

        ClearCellCallbacks(_cells);
        ClearBorderCellCallbacks(_borderCells);

        foreach (GameEntity bordento in _cellEntities)
        {
            RemoveEntityCallbacks(bordento);
        }

        foreach (GameEntity bordento in _borderEntities)
        {
            RemoveEntityCallbacks(bordento);
        }

        if (_gameObject != null)
        {
            _gameObject.Destroy();
        }

        CBVisibilityChanged = null;
        CBDataChanged = null;
    }

    public List<Cell> Cells { get { return _cells; } }
    public string FloorNameID { get { return _roomFloor != null ? _roomFloor.Name : string.Empty; } }
    public EFloor Floor { get { return _roomFloor; } }
    public bool Visible { get { return _visible; } }
    public bool Valid { get { return _valid; } }
    public bool FinishedConstruction { get { return _finishedConstruction; } }
    public int CellCount { get { return _cells.Count; } }
    public ERoomSize Size { get { return _roomSize; } }
    public float DecorAverage { get { return _decorAverage; } }
    /// <summary>
    /// Buckets DecorAverage, which UpdateDecorAverage clamps to [-1, 1]. The bounds are exclusive,
    /// so 0.75 falls to Pos3 while 0.8 gives Pos4, and -0.25 gives Neg2. Only exactly 1 gives Pos5
    /// and only exactly 0 gives Zero, while -1 lands in Neg5.
    /// </summary>
    public EDecorLevel DecorLevel
    {
        get
        {
            EDecorLevel levelToReturn = EDecorLevel.Zero;

            if (DecorAverage == 1)
            {
                levelToReturn = EDecorLevel.Pos5;
            }
            else if (DecorAverage > 0.75f)
            {
                levelToReturn = EDecorLevel.Pos4;
            }
            else if (DecorAverage > 0.5f)
            {
                levelToReturn = EDecorLevel.Pos3;
            }
            else if (DecorAverage > 0.25f)
            {
                levelToReturn = EDecorLevel.Pos2;
            }
            else if (DecorAverage > 0)
            {
                levelToReturn = EDecorLevel.Pos1;
            }
            else if (DecorAverage == 0)
            {
                levelToReturn = EDecorLevel.Zero;
            }
            else if (DecorAverage > -0.25f)
            {
                levelToReturn = EDecorLevel.Neg1;
            }
            else if (DecorAverage > -0.5f)
            {
                levelToReturn = EDecorLevel.Neg2;
            }
            else if (DecorAverage > -0.75f)
            {
                levelToReturn = EDecorLevel.Neg3;
            }
            else if (DecorAverage > -1)
            {
                levelToReturn = EDecorLevel.Neg4;
            }
            else
            {
                levelToReturn = EDecorLevel.Neg5;
            }

            return levelToReturn;
        }
    }

    public string DecorLevelName
    {
        get
        {
            EDecorLevel target = DecorLevel;
            // The lowercased enum name forms the key, so Neg2 gives uisecroominfo.decor.neg2.
            return ("uisecroominfo.decor." + target.ToString().ToLower()).Translate();
        }
    }


    public float LightLevel { get { return _lightLevel; } }
    public float Efficiency { get { return _efficiency; } }

    /// <summary>
    /// Indicates whether the specified Cell belongs to this room.
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public bool ContainsCell(Cell c)
    {
        return _cells.Contains(c);
    }

    /// <summary>
    /// Assigns the specified cell to this room.
    /// </summary>
    /// <param name="c"></param>
    public void SetCell(Cell c)
    {
        // Duplicates are ignored so that a cell never gets its handlers subscribed twice.
        if (ContainsCell(c)) { return; }

        _cells.Add(c);
        RegisterCellCallbacks(c);
    }

    /// <summary>
    /// Adds any new non-null cells, then rebuilds the border ring and both entity lists from
    /// scratch and subscribes to them. The old border subscriptions are removed first because the
    /// ring is replaced. Passing an empty array, as RefreshCells does, rebuilds everything for the
    /// cells already held.
    /// </summary>
    public void SetCells(Cell[] cells)
    {
        foreach (Cell cell in cells)
        {
            if (cell != null && !_cells.Contains(cell))
            {
                SetCell(cell);
            }
        }

        ClearBorderCellCallbacks(_borderCells);

        // A neighbour shared by several room cells appears once after Distinct. Neighbours that
        // belong to the room are excluded, which leaves only the outside ring.
        _borderCells = _cells.SelectMany(c => c.Neighbors).Distinct().Where(nc => nc != null && !_cells.Contains(nc)).ToList();
        RegisterBorderCellCallbacks(_borderCells);

        // Only the Structure layer is collected here, and an entity that spans several cells is
        // kept once.
        _cellEntities = _cells.SelectMany(c => c.GetCellLayer(Enums.ECellLayer.Structure).Entities).Distinct().ToList();
        foreach (var cento in _cellEntities)
        {
            RegisterEntityCallbacks(cento);
        }

        _borderEntities = _borderCells.SelectMany(c => c.GetCellLayer(Enums.ECellLayer.Structure).Entities).Distinct().ToList();
        foreach (var bordento in _borderEntities)
        {
            RegisterEntityCallbacks(bordento);
        }


        // The visuals are updated first, so the highlighter has the current cell and border sets
        // before UpdateValidation sets its colours.
        UpdateVisuals();
        UpdateRoomData();
    }

    /// <summary>
    /// Unsubscribes the removed cell, then rebuilds the border and entity data even when the cell
    /// was not in the room.
    /// </summary>
    public void RemoveCell(Cell c)
    {
        if (_cells.Contains(c))
        {
            _cells.Remove(c);
            ClearCellCallbacks(c);
        }

        RefreshCells();
    }

    public void ClearCells()
    {
        ClearCellCallbacks(_cells);
        _cells.Clear();
        RefreshCells();
    }

    /// <summary>
    /// Entity handlers are removed first because SetCells subscribes every entity in the rebuilt
    /// lists again. Without this step, each refresh would add another subscription per entity.
    /// </summary>
    private void RefreshCells()
    {
        foreach (GameEntity ento in _cellEntities.Concat(_borderEntities).ToList())
        {
            RemoveEntityCallbacks(ento);
        }
        SetCells(new Cell[0]);
    }

    /// <summary>
    /// Hide and Show fire CBVisibilityChanged only on an actual change, so repeated calls in the
    /// same direction are silent.
    /// </summary>
    public void Hide()
    {
        if (_visible)
        {
            _visible = false;
            if (CBVisibilityChanged != null)
            {
                CBVisibilityChanged(this, _visible);
            }
        }
    }

    public void Show()
    {
        if (!_visible)
        {
            _visible = true;
            if (CBVisibilityChanged != null)
            {
                CBVisibilityChanged(this, _visible);
            }
        }
    }

    private void RegisterCellCallbacks(List<Cell> cells)
    {
        if (cells == null || _cells.Count == 0) { return; }

        foreach (Cell c in cells)
        {
            RegisterCellCallbacks(c);
        }
    }

    /// <summary>
    /// Room cells report both entity changes and decor changes. Border cells only report entity
    /// changes, so neighbouring decor does not feed into this room.
    /// </summary>
    private void RegisterCellCallbacks(Cell c)
    {
        if (c == null) { return; }

        c.CBEntityAdded += OnCellEntityAdded;
        c.CBEntityRemoved += OnCellEntityRemoved;

        c.CBDecorLevelChanged += OnDecorChanged;
    }

    private void ClearCellCallbacks(List<Cell> cells)
    {
        if (cells == null || _cells.Count == 0) { return; }

        foreach (Cell c in cells)
        {
            ClearCellCallbacks(c);
        }
    }

    private void ClearCellCallbacks(Cell c)
    {
        if (c == null) { return; }

        c.CBEntityAdded -= OnCellEntityAdded;
        c.CBEntityRemoved -= OnCellEntityRemoved;
        c.CBDecorLevelChanged -= OnDecorChanged;
    }

    private void RegisterBorderCellCallbacks(List<Cell> cells)
    {
        if (cells == null) { return; }

        foreach (Cell c in cells)
        {
            if (c == null) { continue; }
            c.CBEntityAdded += OnBorderCellEntityAdded;
            c.CBEntityRemoved += OnBorderCellEntityRemoved;
        }
    }

    private void ClearBorderCellCallbacks(List<Cell> cells)
    {
        if (cells == null) { return; }

        foreach (Cell c in cells)
        {
            if (c == null) { continue; }
            c.CBEntityAdded -= OnBorderCellEntityAdded;
            c.CBEntityRemoved -= OnBorderCellEntityRemoved;
        }
    }

    /// <summary>
    /// Room-cell and border-cell events fill separate lists, but both paths end in UpdateRoomData.
    /// </summary>
    private void OnCellEntityAdded(Cell cell, GameEntity entity)
    {
        if (cell == null || entity == null) { return; }

        AddZoneEntity(entity, _cellEntities);
    }

    private void OnCellEntityRemoved(Cell cell, GameEntity entity)
    {
        if (cell == null || entity == null) { return; }

        RemoveZoneEntity(entity, _cellEntities);
    }

    private void OnBorderCellEntityAdded(Cell cell, GameEntity entity)
    {
        if (cell == null || entity == null) { return; }

        AddZoneEntity(entity, _borderEntities);
    }

    private void OnBorderCellEntityRemoved(Cell cell, GameEntity entity)
    {
        if (cell == null || entity == null) { return; }

        RemoveZoneEntity(entity, _borderEntities);
    }

    private void OnDecorChanged(Cell c)
    {
        UpdateRoomData();
    }

    private void AddZoneEntity(GameEntity entity, List<GameEntity> cellList)
    {
        if (entity == null) { return; }

        cellList.Add(entity);
        RegisterEntityCallbacks(entity);

        UpdateRoomData();
    }

    private void RemoveZoneEntity(GameEntity entity, List<GameEntity> cellList)
    {
        if (entity == null) { return; }

        cellList.Remove(entity);
        RemoveEntityCallbacks(entity);

        UpdateRoomData();
    }

    /// <summary>
    /// The entity must be non-null here. Build completion is watched only while construction is
    /// unfinished, but operational status is watched for every entity.
    /// </summary>
    private void RegisterEntityCallbacks(GameEntity entity)
    {
        if (entity.BuildInfo != null && !entity.BuildInfo.IsDoneWork())
        {
            entity.BuildInfo.CBWorkDone += OnEntityBuilt;
        }
        entity.CBOperationalStatusChanged += OnEntityOperationalStateChanged;
    }

    /// <summary>
    /// Unsubscribes from CBWorkDone whenever BuildInfo exists. If the handler was never subscribed,
    /// removing an absent delegate does nothing.
    /// </summary>
    private void RemoveEntityCallbacks(GameEntity entity)
    {
        if (entity.BuildInfo != null)
        {
            entity.BuildInfo.CBWorkDone -= OnEntityBuilt;
        }
        entity.CBOperationalStatusChanged -= OnEntityOperationalStateChanged;
    }

    private void OnEntityOperationalStateChanged(GameEntity entity)
    {
        UpdateRoomData();
    }

    /// <summary>
    /// Recomputes only when the built entity is still tracked in either list.
    /// </summary>
    private void OnEntityBuilt(CBuildable buildable)
    {
        if (buildable.ParentAsEntity == null) { return; }

        if (_cellEntities.Contains(buildable.ParentAsEntity) || _borderEntities.Contains(buildable.ParentAsEntity))
        {
            UpdateRoomData();
        }
    }

    /// <summary>
    /// Needs at least one cell. It creates a transform at the first cell's world position and a
    /// Unity object named room_ plus the name, parented under that cell's object. Both are then
    /// handed to the highlighter.
    /// </summary>
    private void InitVisuals()
    {
        if (_primaryCell != null) { return; } // Don't initiate if the room was previously Initiated

        _primaryCell = _cells.FirstOrDefault();

        _transform = AddComponent(new CTransform()) as CTransform;
        _transform.Position = _primaryCell.WorldPosition;

        _gameObject = AddComponent(new CGameObject()) as CGameObject;
        _gameObject.SetGameObject(new GameObject("room_" + _name));

        _gameObject.GameObject.transform.SetParent(_primaryCell.CellGameObject.transform);
        _gameObject.SetTransform(_transform);

        _highlighter.SetData(_gameObject, _transform);
    }

    private void UpdateVisuals()
    {
        // Create Mesh
        InitVisuals(); // If not already initiated

        _highlighter.SetCells(_cells, _borderCells);
    }

    /// <summary>
    /// The order matters: the floor type must be settled before validation reads it, and decor and
    /// light must be computed before efficiency averages them.
    /// </summary>
    private void UpdateRoomData()
    {
        UpdateRoomType();
        UpdateRoomSize();
        UpdateDecorAverage();
        UpdateLightLevel();
        UpdateValidation();
        UpdateEfficiency();

        if (CBDataChanged != null)
        {
            CBDataChanged(this);
        }
    }

    private void UpdateRoomType()
    {
        if (Cells == null || Cells.Count == 0)
        {
            Debug.LogError(this + " :: UpdateRoomType. No Room Cells");
            return;
        }

        // Counts floor entities by name across all room cells and sorts the names by count. The
        // sort is stable, so on a tie the name met first in cell order wins.
        List<dp<string, int>> matches = _cells.SelectMany(c => c.GetCellLayer(Enums.ECellLayer.Floor).Entities)
            .Where(e => e != null && e is EFloor) // Get only floors
            .GroupBy(e => e.Name) // Mutliple floor entities can be allocated to the same cell (due to connecting flooring)
            .Select(group => new dp<string, int>(group.Key, group.Count()))
            .OrderByDescending(n => n.Count)
            .ToList();

        if (matches.Count > 0)
        {
            string mostByName = matches.First().Name;

            // Try to Set the New Floor type
            if (_roomFloor == null || _roomFloor.Name != mostByName)
            {
                _roomFloor = GM.DB.FindDataByType<EFloor>(mostByName, false);

                // Since the room type has changed, update the materials of any wall-entities assigned to the room
                foreach (GameEntity gent in _borderEntities)
                {
                    if (gent is EWall)
                    {
                        EWall wall = (EWall)gent;
                        wall.UpdateRoomMaterials();
                    }
                }
            }
        }
        else
        {
            // With no floor entities at all, the room has no type, and UpdateValidation then marks
            // it invalid.
            _roomFloor = null;
        }
    }

    /// <summary>
    /// A room is valid when it has a floor type, every border entity tagged as a room boundary is
    /// built, and every floor entity in the cell list is built. Construction counts as finished
    /// when those build checks pass, whatever the floor type.
    /// </summary>
    private void UpdateValidation()
    {
        _valid = true;

        if (_roomFloor == null) // Must have a room type...which it obtains from the flooring
        {
            _valid = false;
        }

        if (_borderEntities.Where(e => e.HasTag(GLookup.TAG_ROOMBOUNDARY) && !e.IsEntityBuilt()).Any() ||
            _cellEntities.Where(e => e is EFloor && !e.IsEntityBuilt()).Any())
        {
            _valid = false;
            _finishedConstruction = false;
        }
        else
        {
            _finishedConstruction = true;
        }

        // Show Usage State
        if (_valid)
        {
            _highlighter.SetCellColors(GColors.RoomValidColor);
        }
        else
        {
            _highlighter.SetCellColors(GColors.RoomInvalidColor);
        }
    }

    /// <summary>
    /// For example, 30 cells is above 16 and within 36, so the room is Medium.
    /// </summary>
    private void UpdateRoomSize()
    {
        if (Cells.Count <= RoomSizeCellsSmall)// 4x4
        {
            _roomSize = ERoomSize.Small;
        }
        else if (Cells.Count <= RoomSizeCellsMedium) // 6x6
        {
            _roomSize = ERoomSize.Medium;
        }
        else if (Cells.Count <= RoomSizeCellsLarge) // 9x9
        {
            _roomSize = ERoomSize.Large;
        }
        else
        {
            _roomSize = ERoomSize.Massive;
        }
    }

    /// <summary>
    /// Sums every cell's base decor but divides by only half the cell count, floored and at least
    /// 1, then clamps the result to [-1, 1]. For example, 10 cells at 0.2 each sum to 2.0; divided
    /// by 5 that gives 0.4, which is Pos2. A single cell divides by 1.
    /// </summary>
    private void UpdateDecorAverage()
    {
        float skimPercent = 0.5f;
        int cellUseCount = Mathf.Max(1, (int)(Cells.Count * skimPercent));
        float sum = Cells.Select(c => c.DecorLevelBase).Sum();
        _decorAverage = Mathf.Clamp(sum / cellUseCount, -1, 1);

    }

    /// <summary>
    /// Counts built, operational light sources inside the room or on its border against a target of
    /// 12% of the cell count, truncated and at least 1. Union keeps a single copy of an entity
    /// found in both lists. For example, 40 cells give 4.8, truncated to 4, so 2 lights yield 0.5
    /// and 4 or more yield 1.
    /// </summary>
    private void UpdateLightLevel()
    {
        List<GameEntity> lights = _cellEntities.Union(_borderEntities)
            .Where(e => e.HasTag("tg_ge_lightsource") && e.IsEntityBuilt() && e.IsEntityOperational())
            .ToList();

        float percToCover = 0.12f;
        int cellsLightRange = (int)Mathf.Max(1, Cells.Count * percToCover);
        if (lights.Count == 0)
        {
            _lightLevel = 0f;
        }
        else
        {
            _lightLevel = Mathf.Clamp01((float)lights.Count / (float)cellsLightRange);
        }
    }


    /// <summary>
    /// Averages decor and light. Since decor lies in [-1, 1] and light in [0, 1], the result lies
    /// in [-0.5, 1]; for example, 0.4 and 0.5 give 0.45.
    /// </summary>
    private void UpdateEfficiency()
    {
        _efficiency = (_decorAverage + _lightLevel) * 0.5f;
    }
}
