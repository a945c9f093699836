/*
 * Owns the facility cell grid, the planet map and the registries of game entities, explored cells,
 * repair and inspection targets and craft queue items for the running game. A world is built in
 * steps: either SetNewWorldDataForLoad or OnLoadGame supplies the data, BatchLoad and then
 * BatchBuildVisuals are called repeatedly until each returns true, and PostBuildWorld finishes by
 * placing the camera and raising OnGameWorldGenerated. Both batch methods advance the same cell
 * cursor and counters, so they must run one after the other, not interleaved. Each Update ticks
 * registered entities at realtime or at one of three fixed periods. Grid queries (range, line,
 * line of sight) feed radius damage, and OnSaveGame and OnLoadGame write and read the world node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Enums;

public class WorldManager : IManager, IManagerUpdate, IManagerSaveLoad
{
    /// <summary>
    /// Only gates whether PostBuildWorld creates and generates a new planet map; OnLoadGame builds
    /// a planet map whatever this is set to.
    /// </summary>
    public bool PlanetMapEnabled = true;
    //------Old/new carry over variables
    private FaciltyData _facility;
    private PlanetMap _planetMap;

    private GameGlobalFacts _gameFacts;
    private CurrencyController _currencies;


    //--------optimized entity lists
    private Dictionary<uint, GameEntity> _facilityEntities;
    /// <summary>
    /// Keyed by each entity's exact runtime type from GetType(), so an entity of a subclass is
    /// filed under the subclass and never under its base type.
    /// </summary>
    private Dictionary<Type, Dictionary<uint, GameEntity>> _facilityEntitiesByTypeList;
    private HashSet<CraftQueueItem> _craftQueueItems;
    private HashSet<EStructure> _objectRepairList;
    private HashSet<EStructure> _objectInspectList;
    private HashSet<Cell> _exploredFacilityCells;
    /// <summary>
    /// Entities ticked by UpdateFacilityEntities; it can hold entities that are not in the instance
    /// dictionaries, because AddFacilityEntity registers for updates before it checks
    /// AddToFacilityInstances.
    /// </summary>
    private List<GameEntity> _facilityUpdateEntities;
    private List<GameEntity> _facilityEntWithCompList;

    private GDFacilityGen _facilityGenerator;
    private GDWorldSettings _worldSettings;

    private Inventory _globalInventory;
    /// <summary>
    /// Reused scratch buffers created on first use; CellsInLine hands out its buffer directly, so a
    /// caller's result is cleared by the next call. Keeping two separate buffers lets the
    /// line-of-sight test run inside CellsInRange without wiping the range results.
    /// </summary>
    private List<Cell> _cellsInLine;
    private List<Cell> _cellsInRange;

    public Action<GameEntity> OnEntityAddedCB;
    public Action<GameEntity> OnEntityRemovedCB;
    public Action<FaciltyData> OnGameWorldGenerated;
    public Action<Cell> OnExploredCellsUpdated;
    public Action<WorldManager> OnExploreAllCells;

    /// <summary>
    /// Unseeded at construction; SetSeed replaces it with a generator seeded from the seed string's
    /// stable hash.
    /// </summary>
    private System.Random _randomGen;
    private string _seedStr;

    private bool _unloading;

    private float _worldGenProgress;

    private bool _worldLoadComplete;

    /// <summary>
    /// Set once BatchLoad has walked every cell (_completeWorldLoad) or BatchBuildVisuals has
    /// (_completeWorldBuild); both are cleared by Reset.
    /// </summary>
    private bool _completeWorldLoad;
    private bool _completeWorldBuild;
    /// <summary>
    /// Cursor shared by BatchLoad and BatchBuildVisuals: the next cell to process is (_cellSpawnX,
    /// _cellSpawnY) and _cellsSpawned counts processed cells in steps of 100.
    /// </summary>
    private int _cellsSpawned;
    private int _cellSpawnX;
    private int _cellSpawnY;

    private ColonyUtilities _colonyUtilities;

    private int _nextInstanceID;

    /// <summary>
    /// Seconds gathered since each frequency tier last fired; Update resets a counter only after
    /// UpdateFacilityEntities has seen it pass its maximum.
    /// </summary>
    private float lowFrequncyCounter = 0.0f;
    private float medFrequencyCounter = 0.0f;
    private float highFrequencyCounter = 0.0f;

    /// <summary>
    /// Tick periods in seconds: Low entities update about once a second, Medium about four times a
    /// second and High about twenty times a second.
    /// </summary>
    private float lowFrequencyMax = 1.0f;
    private float medFrequencyMax = 0.25f;
    private float highFrequencyMax = 0.05f;

    private object entityListLockObj = new object();

    public WorldManager()
    {
        _facility = null;
        _facilityGenerator = null;
        _worldGenProgress = 0;
        _worldLoadComplete = false;
        _unloading = false;
        _completeWorldBuild = false;
        _completeWorldLoad = false;
        _cellSpawnX = 0;
        _cellSpawnY = 0;



        _gameFacts = new GameGlobalFacts();
        _currencies = new CurrencyController();

        _facilityEntities = new Dictionary<uint, GameEntity>();
        _facilityEntitiesByTypeList = new Dictionary<Type, Dictionary<uint, GameEntity>>();
        _exploredFacilityCells = new HashSet<Cell>();

        _facilityUpdateEntities = new List<GameEntity>();
        _craftQueueItems = new HashSet<CraftQueueItem>();

        _objectRepairList = new HashSet<EStructure>();
        _objectInspectList = new HashSet<EStructure>();

        _randomGen = new System.Random();
        _facilityEntWithCompList = new List<GameEntity>();

        _colonyUtilities = new ColonyUtilities(this);
    }

    //---------------------------World Generation Properties-----------------------------------------------//
    public void SetSeed(string seed)
    {
        // The seed string is stored first because GameSeedValue hashes it to seed the new
        // generator.
        _seedStr = seed; _randomGen = new System.Random(GameSeedValue);
    }
    public string GameSeedStr { get { return _seedStr; } }
    /// <summary>
    /// Uses StableHashCode so the same seed string maps to the same int from run to run; OnLoadGame
    /// also feeds this value to UnityEngine.Random.InitState.
    /// </summary>
    public int GameSeedValue { get { return _seedStr.StableHashCode(); } }
    public System.Random GetRandom()
    {
        return _randomGen;
    }

    public GameGlobalFacts GameFacts { get { return _gameFacts; } }
    public CurrencyController Currencies { get { return _currencies; } }
    public ColonyUtilities ColonyUtils { get { return _colonyUtilities; } }

    //---------------------------------Game Entity Info-----------------------------------------------//
    public Dictionary<uint, GameEntity> Entities { get
        { lock(entityListLockObj)
            {
                return _facilityEntities;
            }
        } }
    public HashSet<Cell> ExploredFacilityCells { get { return _exploredFacilityCells; } }

    public bool IsExplored(Cell c) 
    {
        if (c == null || _exploredFacilityCells == null) return false;
        return _exploredFacilityCells.Contains(c);
    }

    /// <summary>
    /// Walks the square of offsets from (centre - radius) up to the centre in steps of one world
    /// unit, keeps offsets inside the circle, and mirrors each kept offset into the other three
    /// quadrants. With losTest set, each candidate must also have line of sight from the start
    /// cell.
    /// </summary>
    public List<Cell> CellsInRange(Vector3 startPosition, float radius, bool losTest = false)
    {
        if(_cellsInRange == null)
        {
            _cellsInRange = new List<Cell>();
        }

        _cellsInRange.Clear();

        Cell startCell = _facility.CellAt(startPosition);

        // A zero radius returns the start cell alone, and returns the shared buffer itself instead
        // of a copy.
        if(radius == 0)
        {
            _cellsInRange.Add(startCell);
            return _cellsInRange;
        }

        var centerX = startPosition.x;
        var centerZ = startPosition.z;
        
        for (var x = centerX - radius; x <= centerX; x++)
        {
            for (var z = centerZ - radius; z <= centerZ; z++)
            {
                if ((x - centerX) * (x - centerX) + (z - centerZ) * (z - centerZ) <= (radius * radius))
                {
                    // Reflects the offset about the centre, e.g. centre x 10 and x 7 gives 13, so
                    // one quarter-circle pass covers the full circle.
                    var xMirrored = centerX - (x - centerX);
                    var zMirrored = centerZ - (z - centerZ);

                    Cell lowLeft = ValidRangeCell(startCell, x, z, losTest);
                    if (lowLeft != null) { _cellsInRange.Add(lowLeft); }

                    Cell lowRight = ValidRangeCell(startCell, x, zMirrored, losTest);
                    if (lowRight != null) { _cellsInRange.Add(lowRight); }

                    Cell topLeft = ValidRangeCell(startCell, xMirrored, z, losTest);
                    if (topLeft != null) { _cellsInRange.Add(topLeft); }

                    Cell topRight = ValidRangeCell(startCell, xMirrored, zMirrored, losTest);
                    if (topRight != null) { _cellsInRange.Add(topRight); }
                }
            }
        }

        // Returns a copy so callers keep their results after the buffer is cleared by the next
        // call.
        return new List<Cell>(_cellsInRange);
    }

    /// <summary>
    /// Turns a world x/z pair into a cell. Off-grid positions give null, and with losTest a cell
    /// with no line of sight from the centre also gives null.
    /// </summary>
    private Cell ValidRangeCell(Cell centerCell, float x, float y, bool losTest)
    {
        Cell c = _facility.CellAt(x,y);
        if(c == null) { return null; }
        if (losTest == true && HasLineOfSight(centerCell, c))
        {
            return c;
        }
        else if (!losTest)
        {
            return c;
        }
        return null;
    }

    /// <summary>
    /// A Method to return a list of cells between two cells located on the same CellLayer.
    /// </summary>
    /// <param name="startCell"></param>
    /// <param name="endCell"></param>
    /// <returns></returns>
    public List<Cell> CellsInLine(Cell startCell, Cell endCell)
    {
        if(_cellsInLine == null)
        {
            _cellsInLine = new List<Cell>();
        }

        _cellsInLine.Clear();

        // The buffer is cleared before this check, so even a null result leaves the previous line
        // emptied.
        if(startCell == null || endCell == null)
        {
            return null;
        }

        int x0 = startCell.GridPosition.x;
        int y0 = startCell.GridPosition.y;

        int x1 = endCell.GridPosition.x;
        int y1 = endCell.GridPosition.y;


        // Calculate full path.
        float numSteps = Mathf.Max(Mathf.Abs(x0 - x1), Mathf.Abs(y0 - y1));
        // numSteps is the larger axis difference, and t weights the start cell, so i = 0 sits on
        // endCell. For start (0,0) to end (4,2): numSteps 4, i=0 gives (4,2), i=2 gives (2,1), i=4
        // gives (0,0); the walk runs from endCell back to startCell.
        for (int i = 0; i <= numSteps; i++)
        {
            float t = (float)i / numSteps;
            int x = Mathf.RoundToInt((x0 * t) + (x1 * (1.0f - t)));
            int y = Mathf.RoundToInt((y0 * t) + (y1 * (1.0f - t)));
            Cell c = _facility[x, y];
            if(c != null) {  _cellsInLine.Add(c); }
        }

        // endCell is appended after the walk, so the last entry is always endCell.
        _cellsInLine.Add(endCell);
        return _cellsInLine;
    }


    public void DamageInRadius(Vector3 position, int range, float damageAmount)
    {
        // Only builds a YieldRoutine around DamageInRadiusRoutine; the damage is applied by that
        // coroutine, not during this call.
        YieldRoutine routine = new YieldRoutine(DamageInRadiusRoutine(position, range, damageAmount), false);
    }

    private IEnumerator DamageInRadiusRoutine(Vector3 position, int range, float damageAmount)
    {
        // Only cells with line of sight from the blast position are collected; an empty result
        // ends the routine before any damage.
        List<Cell> cellsInRadius = CellsInRange(position, range, true);
        if(cellsInRadius == null || cellsInRadius.Count == 0) { yield break; }
        // Yields once after gathering cells, so damage lands at least one step after
        // DamageInRadius is called.
        yield return null;

        // Makes each entity take damage at most once, even when it sits on several cells or layers
        // inside the radius.
        HashSet<GameEntity> damagedEntities = new HashSet<GameEntity>();

        foreach (Cell c in cellsInRadius)
        {
            if (c == null) { continue; }
            float dist = Vector3.Distance(position, c.WorldPosition);
            // Linear falloff from full damage at the centre to zero at the edge: range 5, amount 5
            // and a cell 2 units away gives (1 - 0.4) * 5 = 3.
            float damage = (1.0f - (dist / range)) * damageAmount;

            foreach (CellLayer cl in c.Layers)
            {
                // Enumerates a copy so that changes to the layer's entity list during TakeDamage
                // do not break the loop.
                var cellEntities = new List<GameEntity>(cl.Entities);

                foreach (GameEntity ge in cellEntities)
                {
                    if(damagedEntities.Contains(ge)) { continue; }

                    ge.TakeDamage(damage);
                    damagedEntities.Add(ge);
                }

                cellEntities.Clear();
                cellEntities = null;
            }
        }

        // Colonists are damaged by plain distance to their entity, with the same falloff and no
        // line-of-sight test; those beyond range are skipped.
        List<GDColonist> cols = MF.Core.GM.ColonistMgr.Colonists;

        foreach (GDColonist c in cols)
        {
            if(c.ColonistEntity == null) { continue; }
            float dist = Vector3.Distance(c.ColonistEntity.Transform.Position, position);
            if(dist > range) { continue; }
            float damage = (1.0f - (dist / range)) * damageAmount;
            c.TakeDamage(damage);
        }
    }

    /// <summary>
    /// Builds the straight cell line between the two cells and reports blocked when any cell
    /// strictly between them blocks sight. A null or empty line counts as clear.
    /// </summary>
    public bool HasLineOfSight(Cell fromCell, Cell toCell)
    {
        List<Cell> cellsToCheck = CellsInLine(fromCell, toCell);

        if(cellsToCheck == null || cellsToCheck.Count == 0) { return true; }

        for(int i = 0; i < cellsToCheck.Count; i++)
        {
            Cell c = cellsToCheck[i];
            // The endpoints are skipped, so a wall standing on the source or target cell does not
            // block sight to itself.
            if(c == null || c == fromCell || c == toCell) { continue; }
            if(c.BlocksLOS()) { return false; }
        }
        return true;
    }

    /// <summary>
    /// A Method To Test If The ID is Valid
    /// </summary>
    /// <param name="instanceID"></param>
    /// <returns></returns>
    public bool ValidInstanceID(uint instanceID)
    {
        // Returns true only when the id is not already used in the instance dictionary or in any
        // per-type dictionary, i.e. true means the id is free.
        if(_facilityEntities.ContainsKey(instanceID)) { return false; }

        foreach(var enStruct in _facilityEntitiesByTypeList)
        {
            if(enStruct.Value.ContainsKey(instanceID)) { return false; }
        }

        return true;
    }
    
    public bool AddFacilityEntity(GameEntity entity)
    {
        // A null entity is ignored but still reported as success.
        if(entity == null) { return true; }

        // Update registration happens before the AddToFacilityInstances and duplicate checks, so
        // it applies even when the entity is not stored as an instance.
        if (entity.UpdateFrequency != CUpdateFrequency.None)
        {
            _facilityUpdateEntities.Add(entity);
        }

        // Entities that opt out of instance tracking stop here: they get updates but are not
        // findable by id, type or name.
        if(entity.AddToFacilityInstances == false) { return true; }

        // Instance ids must be unique across the whole facility; a clash logs both names and
        // returns false without raising OnEntityAddedCB.
        if(_facilityEntities.ContainsKey(entity.InstanceID))
        {
            Debug.LogError(string.Format("{0} :: Error Adding Facility Entity '{1}'. GameEntity '{2}' Already Exists With Instance ID: {3}",
                this, entity.Name, _facilityEntities[entity.InstanceID].Name, entity.InstanceID));
            return false;
        }

        _facilityEntities.Add(entity.InstanceID, entity);
        // Files the entity under its exact runtime type, creating that type's dictionary on first
        // use.
        if(_facilityEntitiesByTypeList.ContainsKey(entity.GetType()))
        {
        
            if (_facilityEntitiesByTypeList[entity.GetType()].ContainsKey(entity.InstanceID))
            {
                Debug.LogError(string.Format("{0} :: Error Adding Facility Entity '{1}'. GameEntity '{2}' Already Exists With Instance ID: {3}",
                this, entity.Name, _facilityEntitiesByTypeList[entity.GetType()][entity.InstanceID].Name, entity.InstanceID));
                return false;
            }

            _facilityEntitiesByTypeList[entity.GetType()].Add(entity.InstanceID, entity);
        }
        else
        {
            _facilityEntitiesByTypeList.Add(entity.GetType(), new Dictionary<uint, GameEntity>());
            _facilityEntitiesByTypeList[entity.GetType()].Add(entity.InstanceID, entity);
        }

        // Raised only after the entity is in both dictionaries.
        OnEntityAddedCB?.Invoke(entity);

        return true;
    }

    /// <summary>
    /// Removes by instance id first, and falls back to a reference search when the entity is stored
    /// under a different key; the same is done for the per-type dictionary.
    /// </summary>
    public void RemoveFacilityEntity(GameEntity entity)
    {
        bool foundMatch = false;

        if(_facilityEntities.ContainsKey(entity.InstanceID))
        {
            _facilityEntities.Remove(entity.InstanceID);
            foundMatch = true;
        }
        else if(_facilityEntities.Values.Contains(entity))
        {
            foreach(var entry in _facilityEntities)
            {
                if(entry.Value == entity)
                {
                    _facilityEntities.Remove(entry.Key);
                    foundMatch = true;
                    break;
                }
            }
        }

        foundMatch = false;
        // Removal from the update list happens whether or not the entity was found in either
        // dictionary.
        _facilityUpdateEntities.Remove(entity);

        // The type lookup uses GetType(), matching how AddFacilityEntity filed the entity.
        var type = entity.GetType();
        if(_facilityEntitiesByTypeList.ContainsKey(type))
        {
            if(_facilityEntitiesByTypeList[type].ContainsKey(entity.InstanceID))
            {
                _facilityEntitiesByTypeList[type].Remove(entity.InstanceID);
                foundMatch = true;
            }
            else if(_facilityEntitiesByTypeList[type].Values.Contains(entity))
            {
                foreach(var entry in _facilityEntitiesByTypeList[type])
                {
                    if(entry.Value == entity)
                    {
                        _facilityEntitiesByTypeList[type].Remove(entry.Key);
                        foundMatch = true;
                        break;
                    }
                }
            }
        }

        // Raised for every call, including when the entity was in neither dictionary.
        OnEntityRemovedCB?.Invoke(entity);

    }

    /// <summary>
    /// Looks only in the dictionary for exactly type T and returns the first entity whose Name
    /// equals id, or null. Subclass instances of T are not searched.
    /// </summary>
    public T FindFacilityEntity<T>(string id) where T : GameEntity
    {
        if (_facilityEntitiesByTypeList.ContainsKey(typeof(T)))
        {
            foreach (GameEntity e in _facilityEntitiesByTypeList[typeof(T)].Values)
            {
                if (e.Name == id)
                {
                    return e as T;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null, not an empty list, when no entity of exactly type T has been added; the
    /// overload taking an id returns an empty list instead.
    /// </summary>
    public List<T> FindFacilityEntities<T>() where T : GameEntity
    {
        if (_facilityEntitiesByTypeList.ContainsKey(typeof(T)))
        {
            return _facilityEntitiesByTypeList[typeof(T)].Values.Cast<T>().ToList();
        }
        return null;
    }

    public List<T> FindFacilityEntities<T>(string id) where T : GameEntity
    {
        List<T> entities = new List<T>();

        if(_facilityEntitiesByTypeList.ContainsKey(typeof(T))) 
        {
            foreach(var e in _facilityEntitiesByTypeList[typeof(T)]) 
            {
                // Matches by Name and skips references already in the result.
                if(e.Value.Name == id && !entities.Contains((T)e.Value))
                {
                    entities.Add((T)e.Value);
                }
            }
        }

        return entities;
    }

    /// <summary>
    /// With an empty id every entity of exactly type T is a candidate. Candidates need a walkable
    /// border cell near the position and must pass the validator, and the nearest by distance to
    /// that border cell is returned, or null if none remain.
    /// </summary>
    public T FindClosestFacilityEntity<T>(string id, Vector3 position, Func<GameEntity, bool> validator) where T : GameEntity
    {
        List<T> structs = new List<T>();
        if (_facilityEntitiesByTypeList.ContainsKey(typeof(T)))
        {
            if (!string.IsNullOrEmpty(id))
            {
                foreach (GameEntity e in _facilityEntitiesByTypeList[typeof(T)].Values)
                {
                    if (e.Name == id)
                    {
                        structs.Add((T)e);
                    }
                }
            }
            else
            {
                structs.AddRange(_facilityEntitiesByTypeList[typeof(T)].Values.ToList().Cast<T>());
            }
        }

        // ClosestWalkableBorderCell is evaluated once in the filter and again in the sort for each
        // entity.
        structs = structs
            .Where(e => e.ClosestWalkableBorderCell(position) != null && validator(e))
            .OrderBy(e => Vector3.Distance(position, e.ClosestWalkableBorderCell(position).WorldPosition)).ToList();

        if(structs.Count() > 0)
        {
            return structs.First();
        }
        return null;
    }

    public GameEntity GetFacilityEntityWithComponent<T,K>() where T: GameEntity
                                                            where K : EntityComponent
    {
        // Scans all instances and uses an 'is' test, so unlike the per-type lookups this also
        // matches subclasses of T.
        var values = Entities.Values;
        foreach(var ge in values)
        {
            if(ge is T == false) continue;
            if(ge.FindComponent<K>() != null)
            {
                return ge;
            }
        }
        return null;
    }

    public List<GameEntity> GetFacilityEntitiesWithComponent<T,K>() where T: GameEntity
                                                                    where K : EntityComponent
    {
        // Fills and returns a shared list, so the result is overwritten by the next call.
        _facilityEntWithCompList.Clear();

        var values = Entities.Values;
        foreach (var ge in values)
        {
            if (ge is T == false) continue;
            if (ge.FindComponent<K>() != null)
            {
               _facilityEntWithCompList.Add(ge);
            }
        }
        return _facilityEntWithCompList;
    }

    public Inventory GlobalInventory { 
        get 
        {
            // Created on first read when neither SetWorldGenerator nor an earlier read has set
            // one.
            if (_globalInventory == null) { _globalInventory = new Inventory(); }
           return _globalInventory; 
        } 
    }

    /// <summary>
    /// Newly explored cells raise OnExploredCellsUpdated once, then the cell and its non-null
    /// neighbours are shown; a cell already explored does nothing.
    /// </summary>
    public void AddExploredCell(Cell c)
    {
        if (!IsExploredCell(c))
        {
            _exploredFacilityCells.Add(c);
            OnExploredCellsUpdated?.Invoke(c);
            c.Show();

            foreach (Cell neighbor in c.Neighbors)
            {
                neighbor?.Show();
            }
        }
    }

    /// <summary>
    /// Marks every grid cell explored, raising OnExploredCellsUpdated per newly added cell, then
    /// raises OnExploreAllCells once at the end.
    /// </summary>
    public void ExploreAllCells()
    {
        Cell c;
        Cell[,] cells = GetFacility().Cells;

        int xCount = cells.GetLength(0);
        int yCount = cells.GetLength(1);

        for(int x = 0; x < xCount; x++)
        {
            for(int y = 0; y < yCount; y++)
            {
                c = cells[x,y];
                if (IsExploredCell(c)) { continue; }
                _exploredFacilityCells.Add(c);
                OnExploredCellsUpdated?.Invoke(c);
                c.Show();
            }
        }

        OnExploreAllCells?.Invoke(this);
    }

    public bool IsExploredCell(Cell c)
    {
        // Returns false at once while nothing has been explored.
        if(_exploredFacilityCells.Count == 0) { return false; }
        return _exploredFacilityCells.Contains(c);
    }

    public HashSet<EStructure> ObjectRepairList { get { return _objectRepairList; } }

    public void AddObjectForRepair(EStructure structure)
    {
        // Null and duplicate structures are ignored; the set holds each structure once.
        if (structure == null || _objectRepairList.Contains(structure)) { return; }
        _objectRepairList.Add(structure);
    }


    public void RemoveObjectFromRepairList(EStructure structure)
    {
        if(structure == null || !_objectRepairList.Contains(structure)) { return; }
        _objectRepairList.Remove(structure);
    }

    public bool ObjectInNeedOfRepair(EStructure structure)
    {
        if(structure == null) { return false; }
        return _objectRepairList.Contains(structure);
    }

    public EStructure GetValidObjectForRepair(EColonist c)
    {
        // Reads the repair list through MF.Core.GM.WorldMgr rather than this instance's field.
        if (c == null || MF.Core.GM.WorldMgr.ObjectRepairList.Count == 0) return null;

        // Keeps built structures that have durability and a reachable border cell, then picks the
        // nearest to the colonist, breaking distance ties by the lowest durability percentage.
        EStructure result = MF.Core.GM.WorldMgr.ObjectRepairList
           .Where(e => GenUtil.IsEntityBuilt(e) && e.Durability != null && e.ClosestWalkableBorderCell(c.Transform.Position) != null)
           .OrderBy(e => Vector3.Distance(e.Transform.Position, c.Transform.Position))
           .ThenBy(e => e.Durability.CurrentPercent)
           .FirstOrDefault();

        return result;
    }

    public HashSet<EStructure> ObjectInspectList { get { return _objectInspectList; } }

    public void AddObjectForInspection(EStructure structure)
    {
        // Unlike the repair list, no null check is made before adding.
        if(_objectInspectList.Contains(structure)) {return;}

        _objectInspectList.Add(structure);
    }
    public void RemoveObjectForInspection(EStructure structure)
    {
        if (!_objectInspectList.Contains(structure)) { return; }
        _objectInspectList.Remove(structure);
    }

    public EStructure GetValidObjectForInspection(EColonist c)
    {
        // Picks the nearest built structure to the colonist that has a reachable border cell, or
        // null.
        if(c == null || _objectInspectList.Count == 0) {  return null; }

        EStructure result = ObjectInspectList
            .Where(e => GenUtil.IsEntityBuilt(e) && e.ClosestWalkableBorderCell(c.Transform.Position) != null)
            .OrderBy(e => Vector3.Distance(c.Transform.Position, e.Transform.Position))
            .FirstOrDefault();

        return result;
    }

    public void AddCraftQueueItem(CraftQueueItem cqItem)
    {
        // The set already ignores duplicates; the check just returns early.
        if(_craftQueueItems.Contains(cqItem)) { return; }
        _craftQueueItems.Add(cqItem);
    }

    public void RemoveCraftQueueItem(CraftQueueItem cqItem)
    {
        _craftQueueItems.Remove(cqItem);
    }

    public HashSet<CraftQueueItem> CraftQueueItems
    {
        get { return _craftQueueItems; }
    }

    public FaciltyData GetFacility()
    {
        return _facility;
    }

    public PlanetMap GetPlanetMap() { return _planetMap; }

    /// <summary>
    /// Colony utilities run only while in the GameWorld mode and are stopped on any other mode.
    /// </summary>
    public void OnGameModeChange(GameMode mode)
    {
        if(mode == GameMode.GameWorld)
        {
            _colonyUtilities.Start();
        }
        else
        {
            _colonyUtilities.Stop();
        }
    }

    //------------------------------World Accessors / Modifiers-----------------------------------------------//
    public void Reset()
    {
        // Destroys the world first, then clears registries and the batch cursor so a new BatchLoad
        // starts from cell (0,0).
        DestroyWorld();
        _facilityEntities.Clear();
        _facilityEntitiesByTypeList.Clear();
        _facilityUpdateEntities.Clear();
        _exploredFacilityCells.Clear();
        _objectInspectList.Clear();

        _facilityGenerator = null;
        _worldGenProgress = 0;
        _worldLoadComplete = false;
        _completeWorldLoad = false;
        _completeWorldBuild = false;
        _cellSpawnX = 0;
        _cellSpawnY = 0;
        _cellsSpawned = 0;
        _colonyUtilities.ClearActiveData();
    }


    public void UpdateRaw(float deltaTime)
    {

    }
    /// <summary>
    /// Counters gather real time, entities are ticked while the counters still exceed their maxima,
    /// and then the counters are reset. With Medium (0.25s) and 0.1s frames the counter reads 0.1,
    /// 0.2, 0.3: on the third frame Medium entities get Update(0.25) and the counter returns to 0,
    /// dropping the extra 0.05.
    /// </summary>
    public void Update(float deltaTime)
    {
        lowFrequncyCounter += deltaTime;
        medFrequencyCounter += deltaTime;
        highFrequencyCounter += deltaTime;

        // Must run before the resets below so tiered entities can see their counter past its
        // maximum in this frame.
        UpdateFacilityEntities(deltaTime);

        if(lowFrequncyCounter > lowFrequencyMax)
        {
            lowFrequncyCounter = 0;
        }

        if(medFrequencyCounter > medFrequencyMax)
        {
            medFrequencyCounter = 0;
        }

        if(highFrequencyCounter > highFrequencyMax)
        {
            highFrequencyCounter = 0;
        }

        // Debug shortcut: with debugging on, releasing X while the pointer is not over UI blasts
        // the cell under the mouse.
        if(MF.Core.GM.DebugMgr.DebugOn && Input.GetKeyUp(KeyCode.X) && EventSystem.current.IsPointerOverGameObject() == false)
        {
            Cell c = MF.Core.GM.MouseController.CellUnderMouseBottom;
            if(c != null)
            {
                // The explosion visual is fetched from the database and placed at the cell; the
                // damage itself comes from DamageInRadius with radius 5 and 5 damage.
                GameEntity g = MF.Core.GM.DB.GetInstanceOf("pfx_explosion_01", -1, true) as GameEntity;
                if(g != null)
                {
                    g.UpdateVisuals();
                    g.SetPosition(c.WorldPosition, true);
                }

                DamageInRadius(c.WorldPosition, 5, 5.0f);
            }
        }
    }

    /// <summary>
    /// Realtime entities get the real frame delta. Low, Medium and High entities are updated only
    /// on frames where their counter has passed its maximum, and they receive that fixed maximum as
    /// delta, not the actual elapsed time.
    /// </summary>
    private void UpdateFacilityEntities(float deltaTime)
    {
        for (int i = 0; i < _facilityUpdateEntities.Count; i++)
        {
            GameEntity ge = _facilityUpdateEntities[i];
            if (ge != null) 
            {
                if(ge.UpdateFrequency == CUpdateFrequency.Realtime)
                {
                    ge.Update(deltaTime);
                }
                else
                {
                    switch(ge.UpdateFrequency)
                    {
                        case CUpdateFrequency.None:
                            break;
                        case CUpdateFrequency.Low:

                            if(lowFrequncyCounter > lowFrequencyMax)
                            {
                                ge.Update(lowFrequencyMax);
                            }

                        break;
                        case CUpdateFrequency.Medium:

                            if (medFrequencyCounter > medFrequencyMax)
                            {
                                ge.Update(medFrequencyMax);
                            }

                            break;
                        case CUpdateFrequency.High:

                            if (highFrequencyCounter > highFrequencyMax)
                            {
                                ge.Update(highFrequencyMax);
                            }

                            break;
                    }
                }
            }
        }
    }

    //-------------------------------------World Generation---------------------------------------------//
    public float WorldGenProgress { get { return _worldGenProgress; } }

    /// <summary>
    /// True only while DestroyWorld is tearing down entities, so code run from their Destroy calls
    /// can tell a world unload from an ordinary removal.
    /// </summary>
    public bool UnLoading { get { return _unloading; } }

    /// <summary>
    /// A Method To Setup A New World
    /// </summary>
    /// <param name="sizeX"></param>
    /// <param name="sizeY"></param>
    public void InitWorld(int sizeX, int sizeY)
    {
        "World Init".Log();
        // Only creates an empty grid of the given size; no cells are populated here.
        _facility = new FaciltyData(sizeX, sizeY);
    }

    public void DestroyWorld()
    {
        // A no-op when no facility exists, so calling it twice is harmless.
        if(_facility == null) { return; }

        _unloading = true;
        _facility.Destroy();
        _facility = null;
        _planetMap?.Destroy();
        _planetMap = null;

        // Entities are destroyed from a copy of the values so the dictionary can change while each
        // entity is destroyed.
        List<GameEntity> ents = new List<GameEntity>(_facilityEntities.Values);

        foreach(GameEntity e in ents)
        {
            e.Destroy();
        }

        // Currencies are refreshed and game facts cleared so a following world does not inherit
        // them.
        if(_currencies != null) { _currencies.Refresh(); }
        _gameFacts.FactsDict.Clear();

        _unloading = false;
        // Clearing the generator matters: PostBuildWorld treats a null generator as a world loaded
        // from a save.
        _facilityGenerator = null;
        _globalInventory = null;
    }


    /// <summary>
    /// Set by BatchBuildVisuals when the visual pass finishes, not by BatchLoad.
    /// </summary>
    public bool WorldBuildLoadDone { get { return _worldLoadComplete; } }
    public bool WorldLoadComplete { get { return _completeWorldLoad; } }
    public bool WorldBuildComplete { get { return _completeWorldBuild; } }

    public void SetNewWorldDataForLoad(GDWorldSettings settings, GDFacilityGen worldGen)
    {
        Debug.Log("Starting Game With World Seed: " + worldGen.SeedStr);
        _worldSettings = settings;
        // Also copies the generator's seed string and sets up the global inventory.
        SetWorldGenerator(worldGen);
    }

    public GDWorldSettings WorldSettings { get { return _worldSettings; } }
    public GDFacilityGen GetWorldGenerator()
    {
        return _facilityGenerator;
    }

    public void SetWorldGenerator(GDFacilityGen worldGen)
    {
        _facilityGenerator = worldGen;
        // The generator's seed replaces any earlier seed string, but _randomGen is not reseeded
        // here.
        _seedStr = _facilityGenerator.SeedStr;

        if (_facilityGenerator.StartInventory != null)
        {
            _globalInventory = _facilityGenerator.StartInventory;
        }
        else
        {
            _globalInventory = new Inventory();
        }
        
        // Whether it comes from the generator or is new, the global inventory is marked as an
        // output inventory.
        _globalInventory.IOType = InventoryIOType.Output;
    }

    /// <summary>
    /// Call repeatedly until it returns true; each call refreshes the visuals of up to 100 cells,
    /// walking x across a row before moving to the next y.
    /// </summary>
    public bool BatchBuildVisuals()
    {
        if(_completeWorldBuild == true) { return true; }

        // The grid must exist here; there is no null check on _facility.
        int numCells = _facility.Size.x * _facility.Size.y;
        int cellPopCount = 0;
        int cellsPerPass = 100;

        for (; cellPopCount < cellsPerPass; cellPopCount++)
        {
            // Wraps to the next row once x runs past the width.
            if (_cellSpawnX == _facility.Size.x)
            {
                _cellSpawnY += 1;
                _cellSpawnX = 0;
            }

            // Stops early when the cursor has passed the last row.
            if (_cellSpawnY == _facility.Size.y)
            {
                break;
            }

            Cell c = _facility[_cellSpawnX, _cellSpawnY];
            if (c != null) { c.UpdateVisuals(); }

            _cellSpawnX += 1;
        }

        // Counts a full 100 even on a short final pass, so a 10x25 grid (250 cells) completes on
        // the third call, when the count reaches 300.
        _cellsSpawned += cellsPerPass;
        _worldGenProgress = ((float)_cellsSpawned) / ((float)numCells);

        // On completion the cursor is reset but _cellsSpawned is left as is; both completion flags
        // are set and later calls return true at once.
        if (_cellsSpawned >= numCells)
        {
            _cellSpawnX = 0;
            _cellSpawnY = 0;
            _worldLoadComplete = true;
            _completeWorldBuild = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Call repeatedly until it returns true; each call populates up to 100 cells from the
    /// generator's map data, using the same cursor as BatchBuildVisuals.
    /// </summary>
    public bool BatchLoad()
    {
        if (_completeWorldLoad == true) { return true; }

        // Creates the grid from the generator's map size when none exists, so SetWorldGenerator
        // must have been called first.
        if(_facility == null)
        {
            _facility = new FaciltyData(_facilityGenerator.MapData.Size.x, _facilityGenerator.MapData.Size.y);
        }

        int numCells = _facility.Size.x * _facility.Size.y;
        int cellPopCount = 0;
        int cellsPerPass = 100;

        for (; cellPopCount < cellsPerPass; cellPopCount++)
        {
            if (_cellSpawnX == _facility.Size.x)
            {
                _cellSpawnY += 1;
                _cellSpawnX = 0;
            }

            if (_cellSpawnY == _facility.Size.y)
            {
                break;
            }

            // Map data and grid are read at the same coordinates; either may be null, in which
            // case no entities are spawned for that cell.
            WorldGen.WorldGenTile tweakTile = _facilityGenerator.MapData[_cellSpawnX, _cellSpawnY];
            Cell c = _facility[_cellSpawnX, _cellSpawnY];

            if (c != null && tweakTile != null)
            {
                foreach (WorldGen.WorldGenEntity wge in tweakTile.CellEntities)
                {
                    // Spawns each listed entity with its direction; spawns that return null are
                    // skipped.
                    GameEntity ge = c.SpawnEntity(wge.entityID, false, wge.Direction);
                    if (ge != null)
                    {
                        CBuildable cb = ge.FindComponent<CBuildable>();
                        // Buildable parts are completed at once so generated structures start
                        // built.
                        if (cb != null) { cb.AutoComplete(false); }

                        CResourceGen rc = ge.FindComponent<CResourceGen>();
                        if (rc != null)
                        {
                            // Resource generators start at 60% fuel, rounded: a maximum of 50
                            // gives 30.
                            rc.SetFuelAmount(Mathf.RoundToInt(rc.MaxFuelLevel * 0.6f));
                        }
                    }
                }
            }

            // Tiles flagged FOWVisible begin explored, which also shows their neighbours.
            if (tweakTile != null && tweakTile.FOWVisible)
            {
                AddExploredCell(c);
            }

            _cellSpawnX += 1;
        }

        _cellsSpawned += cellsPerPass;
        _worldGenProgress = ((float)_cellsSpawned) / ((float)numCells);

        // Unlike BatchBuildVisuals, completion resets the cursor, counter and progress to zero,
        // leaving them ready for the visual pass that follows.
        if (_cellsSpawned >= numCells)
        {
            _cellSpawnX = 0;
            _cellSpawnY = 0;
            _cellsSpawned = 0;
            _worldGenProgress = 0;
            _completeWorldLoad = true;

            return true;
        }
        return false;
    }

    /// <summary>
    /// Switches to the facility camera, then takes one of two paths: a generator present means a
    /// new game, none means a loaded save.
    /// </summary>
    public void PostBuildWorld()
    {
        CameraController facilityCam = MF.Core.GM.FacilityCamera;
        MF.Core.GM.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);

        Debug.Log(this + " :: Post Build World Performing Post Steps");

        // New game: the camera goes to the generator's start position, then every structure with
        // durability takes random damage once.
        if (facilityCam != null && _facilityGenerator != null)
        {
            Debug.Log(this + " :: Post Build World Setting Up New Game (Not Loaded From Save Game)");

            facilityCam.SetPosition(_facilityGenerator.CameraStartPosition);
            facilityCam.SetViewDistance(10f);


            //Lets Damage The Facility A Bit.
            Cell c;
            HashSet<GameEntity> alreadyDamaged = new HashSet<GameEntity>();
            Cell[,] cells = _facility.Cells;

            int xCount = cells.GetLength(0);
            int yCount = cells.GetLength(1);

            for (int x = 0; x < xCount; x++)
            {
                for (int y = 0; y < yCount; y++)
                {
                    c = cells[x, y];

                    foreach (CellLayer cl in c.Layers)
                    {
                        var cellEntities = new List<GameEntity>(cl.Entities);
                        foreach(GameEntity ge in cellEntities)
                        {
                            if(alreadyDamaged.Contains(ge)) { continue; }

                            if(ge is EStructure)
                            {
                                EStructure s = ge as EStructure;
                                if(s.Durability == null) { continue; }

                                // Damage is a random 0-60% of maximum durability, rounded: a
                                // maximum of 200 and a roll of 0.35 gives 70.
                                float percent = UnityEngine.Random.Range(0.0f, 0.6f);
                                float damageAmount = Mathf.RoundToInt(s.Durability.Max * percent);

                                s.TakeDamage(damageAmount);

                                alreadyDamaged.Add(ge);
                            }
                            
                        }

                        cellEntities.Clear();
                        cellEntities = null;
                    }
                }
            }

            alreadyDamaged.Clear();
            alreadyDamaged = null;
        }
        else
        {
            Debug.Log(this + " :: Post Build No Facility Generator. Loaded From Save File");
            // Loaded game: the camera centres on the entity named "elevator", looked up under the
            // exact EStructure type; if none is found the camera is left where it is.
            GameEntity elevator = MF.Core.GM.WorldMgr.FindFacilityEntity<EStructure>("elevator");
            if (elevator != null)
            {
                facilityCam.SetPosition(elevator.Transform.Position);
                facilityCam.SetViewDistance(10f);
            }
        }

        // A planet map already built by OnLoadGame is kept, so only new games generate one here,
        // at 300 by 160.
        if(PlanetMapEnabled && _planetMap == null )
        {
            "New Game :: Init Planet Map".Log();
            _planetMap = new PlanetMap();
            _planetMap.Init(300, 160);
            _planetMap.Generate();
        }

        // Raised on both paths, after the camera and planet map are set.
        OnGameWorldGenerated?.Invoke(_facility);
    }

    #region iManager Save/Load Methods - Implements IManagerSaveLoad

    //NODE ATTRIBUTE INFO SAVED
    //seed -> Our Save File Seed String
    //name -> Our Facility Name
    //settings -> Our World Settings
    //fw -> Facility Width
    //fh -> Facility Height
    //sw -> Sector Map Width
    //sh -> Sector Map Height

    public string XmlId()
    {
        // Name of the XML node this manager's save data is written to and read from.
        return "world_mgr";
    }

    /// <summary>
    /// Needs _facility, _worldSettings and _planetMap to be set. Attributes are all written first
    /// because XmlWriter accepts no attributes after child content has started.
    /// </summary>
    public void OnSaveGame(XmlWriter writer)
    {
        writer.WriteAttributeString("seed", _seedStr);
        writer.WriteAttributeString("name", _facility.FacilityName);
        writer.WriteAttributeString("settings", _worldSettings.Name);
        writer.WriteAttributeString("fw", _facility.Size.x.ToString());
        writer.WriteAttributeString("fh", _facility.Size.y.ToString());
        writer.WriteAttributeString("sw", _planetMap.MapIndexWidth.ToString());
        writer.WriteAttributeString("sh", _planetMap.MapIndexHeight.ToString());

        //Let's Save Completed Tutorial Tasks
        if(Singleton<GameManager>.Instance.TutorialController.CompletedTasks.Count > 0)
        {
            // Completed tutorial ids are joined with '/', which OnLoadGame splits on.
            string[] cTasks = Singleton<GameManager>.Instance.TutorialController.CompletedTasks.ToArray();
            writer.WriteElementString("tuts_comp", string.Join("/", cTasks));
        }


        // Child data follows in this order: game facts, currencies, facility, planet map.
        _gameFacts.OnSaveGame(writer);
        _currencies.OnSaveGame(writer);

        _facility.OnSaveGame(writer);
        _planetMap.OnSaveGame(writer);
    }

    /// <summary>
    /// Rebuilds world state from the saved node; it creates the facility grid and planet map
    /// directly, so BatchLoad later keeps this grid instead of creating one.
    /// </summary>
    public void OnLoadGame(XmlNode node)
    {
        ExtString.Log("World Manager Loading Save Data");
        // Seed, sizes and name are required; a missing one makes GetNamedItem return null and the
        // read throws.
        _seedStr = node.Attributes.GetNamedItem("seed").Value;
        int facilityWidth = Int32.Parse(node.Attributes.GetNamedItem("fw").Value);
        int facilityHeight = Int32.Parse(node.Attributes.GetNamedItem("fh").Value);
        string facilityName = node.Attributes.GetNamedItem("name").Value;

        string worldSettings = null;

        // The settings attribute may be missing; the exception is caught, worldSettings stays
        // null, and the default settings below are used.
        try
        {
            worldSettings = node.Attributes.GetNamedItem("settings").Value;
        }
        catch(System.Exception)
        {
            Debug.LogError(this + " :: Error Loading World Settings Id from saved game. Using Defaults.");
        }

        // Seeds UnityEngine.Random from the saved seed so random calls after loading are
        // repeatable for that seed.
        UnityEngine.Random.InitState(GameSeedValue);
        Debug.Log("Getting World Settings");
        // Settings are looked up by saved name, falling back to a new GDWorldSettings when nothing
        // is found.
        _worldSettings = MF.Core.GM.DB.FindDataByType<GDWorldSettings>(worldSettings, false);
        if(_worldSettings == null)
        {
            _worldSettings = new GDWorldSettings();
        }

        XmlNode tutCompleteNode = node.SelectSingleNode("tuts_comp");
        if(tutCompleteNode != null)
        {
            string[] taskIds = tutCompleteNode.InnerXml.Split('/');
            Singleton<GameManager>.Instance.TutorialController.OnLoadedCompletedTasks(taskIds);
        }

        // Game facts and currencies each load from the first descendant node with their root id,
        // anywhere below the world node.
        XmlNodeList gfNode = node.SelectNodes("descendant::" + _gameFacts.RootNodeID());
        if(gfNode.Count > 0)
        {
            _gameFacts.OnLoadGame(gfNode[0]);
        }

        XmlNodeList curNode = node.SelectNodes("descendant::" + _currencies.RootNodeID());
        if(curNode.Count > 0)
        {
            _currencies.OnLoadGame(curNode[0]);
        }

        // The grid is rebuilt at its saved size before the facility reads its own data from the
        // same node.
        _facility = new FaciltyData(facilityWidth, facilityHeight);
        _facility.FacilityName = facilityName;
        _facility.OnLoadGame(node);

        // A new planet map is always created, and filled only when a saved planet map node is
        // found.
        _planetMap = new PlanetMap();
        XmlNodeList pmNode = node.SelectNodes("descendant::" + _planetMap.RootNodeID());
        if(pmNode.Count > 0)
        {
            _planetMap.OnLoadGame(pmNode[0]);
        }
    }

    #endregion
}
