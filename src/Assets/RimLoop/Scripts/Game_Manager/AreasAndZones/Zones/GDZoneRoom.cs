/*
 * Treats the zone's cells as a room. It hooks entity and decor events on its interior and border
 * cells, and changes rerun UpdateRoomType and ValidateRoom. UpdateRoomType takes the room type
 * from the most common floor entity. ValidateRoom rebuilds the structure-entity lists, checks the
 * border for built doors and walls, and recomputes size, decor, light and efficiency. The zone is
 * valid only with a door, enclosing walls and a room type, and Destroy detaches every handler that
 * OnCreated and the cell callbacks attached.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class GDZoneRoom : GDZone
{
    /// <summary>
    /// Room type taken from the dominant floor; it stays null until a floor with a matching room is
    /// found, which keeps the zone invalid and DisplayName on the base name.
    /// </summary>
    GDRoom _roomData;
    bool _hasDoor;
    bool _hasEnclosingWalls;
    float _decorAverage;
    float _lightLevel;
    float _efficiency;
    /// <summary>
    /// Structure-layer entities on border and interior cells; both lists are replaced wholesale by
    /// ValidateRoom and also changed one entity at a time by the cell entity callbacks.
    /// </summary>
    List<GameEntity> _borderEntities = new List<GameEntity>();
    List<GameEntity> _cellEntities = new List<GameEntity>();

    /// We use our own DisplayName because the Room Type can change and we can just use that type for our name.
    public override string DisplayName
    {
        get
        {
            if (_roomData == null)
                return base.DisplayName;

            return _roomData.DisplayName;
        }
    }

    public override void OnCreated()
    {
        base.OnCreated();

        CBCellsAdded += OnCellsAdded;
        CBCellsRemoved += OnCellsRemoved;
        CBBorderCellsAdded += OnBorderCellsAdded;
        CBBorderCellsRemoved += OnBorderCellsRemoved;
    }

    public override void Destroy()
    {
        // Every handler attached to cells and tracked entities is detached before the base
        // teardown, so cells and entities that outlive the zone no longer call into it.
        foreach (Cell c in Cells)
        {
            c.CBEntityAdded -= OnCellEntityAdded;
            c.CBEntityRemoved -= OnCellEntityRemoved;
            c.CBDecorLevelChanged -= OnDecorChanged;
        }

        foreach (Cell b in BorderCells)
        {
            b.CBEntityAdded -= OnBorderCellEntityAdded;
            b.CBEntityRemoved -= OnBorderCellEntityRemoved;
        }

        foreach (GameEntity e in _cellEntities)
            RemoveEntityCallbacks(e);

        foreach (GameEntity e in _borderEntities)
            RemoveEntityCallbacks(e);

        base.Destroy();
    }

    #region Properties

    public GDRoom RoomData
    {
        get { return _roomData; }
    }

    public bool HasDoor
    {
        get { return _hasDoor; }
    }

    public bool HasEnclosingWalls
    {
        get { return _hasEnclosingWalls; }
    }

    public enum ERoomZoneSize
    {
        Small,
        Medium,
        Large,
        Massive,
    }

    /// <summary>
    /// Thresholds are inclusive cell counts checked in UpdateRoomSize, e.g. 16 cells is Small, 17
    /// is Medium and 82 is Massive.
    /// </summary>
    public static int RoomSizeCellsSmall = 16;        // <= 16        :: 4x4
    public static int RoomSizeCellsMedium = 36;       // <= 36        :: 6x6
    public static int RoomSizeCellsLarge = 81;       // <= 81        :: 9x9
    // > 81 is Massive
    ERoomZoneSize _roomSize;
    public ERoomZoneSize RoomSize
    {
        get { return _roomSize; }
    }

    public float DecorAverage
    {
        get { return _decorAverage; }
    }

    public float LightLevel
    {
        get { return _lightLevel; }
    }

    public float Efficiency
    {
        get { return _efficiency; }
    }

    #endregion

    #region Callbacks

    void OnCellsAdded(List<Cell> cells)
    {
        // When we get new Cells we want to observe the Entities changing in those cells.
        foreach(Cell c in cells)
        {
            c.CBEntityAdded += OnCellEntityAdded;
            c.CBEntityRemoved += OnCellEntityRemoved;
            c.CBDecorLevelChanged += OnDecorChanged;
        }

        // Type is updated before validation because ValidateRoom reads _roomData when setting
        // ZoneIsValid.
        UpdateRoomType();
        ValidateRoom();
    }

    void OnCellsRemoved(List<Cell> cells)
    {
        foreach (Cell c in cells)
        {
            c.CBEntityAdded -= OnCellEntityAdded;
            c.CBEntityRemoved -= OnCellEntityRemoved; 
            c.CBDecorLevelChanged -= OnDecorChanged;
        }

        // Skipped when the last cell goes, since UpdateRoomType logs an error on an empty zone.
        if (Cells.Count > 0)
        {
            UpdateRoomType();
            ValidateRoom();
        }
    }

    void OnBorderCellsAdded(List<Cell> cells)
    {
        foreach(Cell c in cells)
        {
            c.CBEntityAdded += OnBorderCellEntityAdded;
            c.CBEntityRemoved += OnBorderCellEntityRemoved;
        }

        // Border changes alter the door and wall counts but not the floor, so only validation
        // reruns.
        ValidateRoom();
    }

    void OnBorderCellsRemoved(List<Cell> cells)
    {
        foreach (Cell c in cells)
        {
            c.CBEntityAdded -= OnBorderCellEntityAdded;
            c.CBEntityRemoved -= OnBorderCellEntityRemoved;
        }

        ValidateRoom();
    }

    void OnCellEntityAdded(Cell cell, GameEntity entity)
    {
        AddZoneEntity(entity, _cellEntities);
    }

    void OnCellEntityRemoved(Cell cell, GameEntity entity)
    {
        RemoveZoneEntity(entity, _cellEntities);
    }

    void OnBorderCellEntityAdded(Cell cell, GameEntity entity)
    {
        AddZoneEntity(entity, _borderEntities);
    }

    void OnBorderCellEntityRemoved(Cell cell, GameEntity entity)
    {
        RemoveZoneEntity(entity, _borderEntities);
    }

    void OnEntityEnabled(GameData data)
    {
        if (!(data is GameEntity e))
            return;

        ValidateRoom();
    }

    void OnEntityDisabled(GameData data)
    {
        if (!(data is GameEntity e))
            return;

        ValidateRoom();
    }

    void OnDecorChanged(Cell cell)
    {
        ValidateRoom();
    }

    #endregion

    #region Entity Management

    void AddZoneEntity(GameEntity entity, List<GameEntity> cellList)
    {
        if (entity == null)
            return;

        // Adding the entity also hooks its enable, disable and build-completion events so later
        // state changes revalidate the room.
        cellList.Add(entity);
        RegisterEntityCallbacks(entity);
    }

    void RemoveZoneEntity(GameEntity entity, List<GameEntity> cellList)
    {
        if (entity == null)
            return;

        cellList.Remove(entity);
        RemoveEntityCallbacks(entity);
    }

    void RegisterEntityCallbacks(GameEntity entity)
    {
        // Build completion is only watched while work is still outstanding.
        if (entity.BuildInfo != null && !entity.BuildInfo.IsDoneWork())
            entity.BuildInfo.CBWorkDone += OnEntityBuilt;

        entity.CBEnabled += OnEntityEnabled;
        entity.CBDisabled += OnEntityDisabled;
    }

    void RemoveEntityCallbacks(GameEntity entity)
    {
        if (entity.BuildInfo != null)
            entity.BuildInfo.CBWorkDone -= OnEntityBuilt;

        entity.CBEnabled -= OnEntityEnabled;
        entity.CBDisabled -= OnEntityDisabled;
    }

    void OnEntityBuilt(CBuildable buildable)
    {
        Debug.Log(this + " :: OnEntityBuilt");

        if (buildable.ParentAsEntity == null)
            return;

        // Only process Door and Wall Type Entities or Entities that are in the Zone's Cells
        if (_cellEntities.Contains(buildable.ParentAsEntity) || _borderEntities.Contains(buildable.ParentAsEntity))
        {
            // Visuals refresh too, since a finished door or wall can flip ZoneIsValid.
            UpdateRoomType();
            ValidateRoom();
            UpdateVisuals();
        }            
    }

    #endregion

    public override bool IsValidPlacementCell(Cell c)
    {
        if (!base.IsValidPlacementCell(c))
            return false;

        // Dont Allow Placement of Room Cell if it is being used at a Wall, that's invalid
        if (c.GetCellLayer(Enums.ECellLayer.Structure).Entities.Where(e => e is EWall).Any())
            return false;

        return true;
    }

    void UpdateRoomType()
    {
        if (Cells == null || Cells.Count == 0)
        {
            Debug.LogError(this + " :: UpdateRoomType. No Room Cells");
            return;
        }

        // Group Floor Entities by type
        List<dp<string, int>> ee = Cells.SelectMany(c => c.GetCellLayer(Enums.ECellLayer.Floor).Entities)
            .Where(e => e != null && e is EFloor)
            .GroupBy(e => e.Name)
            .Select(group => new dp<string, int>(group.Key, group.Count()))
            .OrderByDescending(n => n.Count)
            .ToList();

        // Floors are grouped by Name and sorted by count, highest first, so First is the majority
        // floor, e.g. 10 wood and 6 stone picks wood; ties keep first-appearance order because
        // GroupBy and OrderByDescending preserve order. With no floor entities the previous room
        // type is kept.
        if (ee.Count > 0)
        {
            string mostFloorEntityName = ee.First().Name;

            // The floor's data record supplies RoomId, which is then looked up as a GDRoom; if the
            // floor record is missing, the previous room type is kept.
            EFloor data = MF.Core.GM.DB.FindDataByType<EFloor>(mostFloorEntityName);
            if(data != null)
            {
                // Update Room Type
                _roomData = MF.Core.GM.DB.FindDataByType<GDRoom>(data.RoomId);
            }
        }
    }

    void ValidateRoom()
    {
        // Without border cells there is nothing to enclose, so all derived values keep their
        // previous state.
        if (BorderCells == null || BorderCells.Count == 0)
            return;

        _hasEnclosingWalls = false;
        _hasDoor = false;

        // Both lists are rebuilt from the structure layer on every validation, replacing whatever
        // the entity callbacks accumulated.
        _borderEntities = BorderCells.SelectMany(c => c.GetCellLayer(Enums.ECellLayer.Structure).Entities).ToList();
        _cellEntities = Cells.SelectMany(c => c.GetCellLayer(Enums.ECellLayer.Structure).Entities).ToList();

        // Only built doors and walls count, so a planned or half-built wall does not enclose the
        // room.
        int numDoors = _borderEntities.Where(e => e is EDoor && GenUtil.IsEntityBuilt(e)).Count();
        if (numDoors > 0)
            _hasDoor = true;

        int numWalls = _borderEntities.Where(e => e is EWall && GenUtil.IsEntityBuilt(e)).Count();
        // Every border cell not taken by a door must hold a built wall, e.g. 12 border cells with
        // 1 door need exactly 11 walls; the test compares entity counts with cell counts.
        if (numWalls == (BorderCells.Count - numDoors))
            _hasEnclosingWalls = true;

        UpdateRoomSize();
        UpdateDecorAverage();
        UpdateLightLevel();

        // Efficiency is the mean of light and decor, e.g. light 0.5 and decor 0.3 give 0.4.
        _efficiency = (_lightLevel + _decorAverage)/2;

        ZoneIsValid = (_hasDoor && _hasEnclosingWalls && _roomData != null);
    }

    void UpdateRoomSize()
    {
        if (Cells.Count <= RoomSizeCellsSmall)
        {
            _roomSize = ERoomZoneSize.Small;
        }
        else if (Cells.Count <= RoomSizeCellsMedium)
        {
            _roomSize = ERoomZoneSize.Medium;
        }
        else if(Cells.Count <= RoomSizeCellsLarge)
        {
            _roomSize = ERoomZoneSize.Large;
        }
        else
        {
            _roomSize = ERoomZoneSize.Massive;
        }
    }

    void UpdateDecorAverage()
    {
        int maxDecorLevel = 1;
        int baseVal = Cells.Count * maxDecorLevel;
        float sum = (Cells.Select(c => c.DecorLevel).Sum()) * 100;
        _decorAverage = sum / baseVal;

        // The stored value is the plain mean of the cells' DecorLevel values.
        _decorAverage = Cells.Select(c => c.DecorLevel).Average();
    }

    // Get Light Sources in Room
    // Calculate Light Level
    // We treat the size of the room as a multiplier on our base light level. So bigger rooms need more lighting material.
    void UpdateLightLevel()
    {
        // Light sources are entities tagged tg_ge_lightsource that are built and operational,
        // drawn from both interior and border structure entities, with Union dropping duplicates.
        List<GameEntity> lightEntities = _cellEntities.Union(_borderEntities).Where(e => e.HasTag("tg_ge_lightsource") && GenUtil.IsEntityBuilt(e) && GenUtil.IsEntityOperational(e)).ToList();

        float lightPerCell = 0.12f;
        // One light per roughly eight cells, truncated, minimum one: 20 cells gives 2.4 so 2
        // lights, and 5 cells gives 0.6 so 1.
        int lightsNeeded = Mathf.Max(1, (int)(Cells.Count * lightPerCell));
        Debug.Log($"{this} :: Num Lights: {lightEntities.Count}, Lights Needed: {lightsNeeded}");

        // The level is lights present over lights needed, capped at 1: 1 light for 2 needed gives
        // 0.5, 3 gives 1.
        if (lightEntities.Count == 0)
            _lightLevel = 0;
        else
            _lightLevel = Mathf.Clamp01((float)lightEntities.Count / (float)lightsNeeded);
    }

    public override void OnLoadGame(XmlNode node)
    {
        // Base loading restores the cells first, which the room checks below depend on.
        base.OnLoadGame(node);

        // Update Room, Needs Zone Data Loaded First
        UpdateRoomType();
        ValidateRoom();
        UpdateVisuals();
    }
}
