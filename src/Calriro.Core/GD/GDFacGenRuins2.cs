/*
 * Builds a ruins-style facility map on the inherited `_mapData` grid. It carves caves, water, sand
 * and ore with cellular automata, then adds a fixed starting facility, thermal vents, themed rooms
 * with worn floors, fungus, item cannisters and missing colonists, and finally calls
 * `ApplyToCells`. `OnLoaded` must run before `Generate`, because it creates the lists, the
 * starting-area group and the room-type table, and applies property overrides. The steps in
 * `Generate` hand state to each other: `SpawnNatural` fills the cave lists,
 * `SpawnStartingFacility` sets `_primaryAreaRoom` and `_startingAreaTiles`, and `SpawnRandomRooms`
 * fills `_rooms` for `ApplyRuinedRooms`. `OnLoadedGamePostBuild` works on the live facility
 * instead and adds vents only when none exist.
 */
using System;
using System.Collections.Generic;
using MF;
using Sirenix.OdinInspector;
using UnityEngine;
using WorldGen;
using Random = UnityEngine.Random;

public class GDFacGenRuins2 : GDFacilityGen
{
    /// <summary>
    /// Room-count bounds are per 100 tiles of map width; `SpawnRandomRooms` scales both by
    /// width/100 and draws inclusively between them.
    /// </summary>
    [TabGroup("Settings", "Map Settings")]
    private int minRooms = 15;
     
    [TabGroup("Settings", "Map Settings")]
    private int maxRooms = 20;
     
    /// <summary>
    /// Side-length bounds for random rooms; width and height are drawn separately, both ends
    /// inclusive, so the defaults give 4 to 12.
    /// </summary>
    [TabGroup("Settings", "Map Settings")]
    private int minRoomSize = 4;
     
    [TabGroup("Settings", "Map Settings")]
    private int maxRoomSize = 12;
     
    /// <summary>
    /// Wear range sampled once per ruined room and passed as the first multiplier to
    /// `WorldGenRoom.Apply`.
    /// </summary>
    [TabGroup("Settings", "Map Settings")]
    private float minRuinsFloorWear = 0.4f;
     
    [TabGroup("Settings", "Map Settings")]
    private float maxRuinsFloorWear = 0.8f;
     
    /// <summary>
    /// Each frequency/iteration pair goes to `CellularAutomata.Run` for one layer; the stone pair
    /// has no property key in `OnLoaded`, so it keeps these defaults.
    /// </summary>
    [TabGroup("Settings", "Natural Settings")]
    private float _waterFrequency = 0.55f;

    [TabGroup("Settings", "Natural Settings")]
    private int _waterIterations = 2;

    [TabGroup("Settings", "Natural Settings")]
    private float _caveFrequency = 0.51f;

    [TabGroup("Settings", "Natural Settings")]
    private int _caveIterations = 3;

    [TabGroup("Settings", "Natural Settings")]
    private float _sandFrequency = 0.35f;

    [TabGroup("Settings", "Natural Settings")]
    private int _sandIterations = 1;

    [TabGroup("Settings", "Natural Settings")]
    private float _ironOreFrequency = 0.42f;

    [TabGroup("Settings", "Natural Settings")]
    private int _ironOreIterations = 2;

    [TabGroup("Settings", "Natural Settings")]
    private float _copperOreFrequency = 0.41f;

    [TabGroup("Settings", "Natural Settings")]
    private int _copperOreIterations = 2;
    
    [TabGroup("Settings", "Natural Settings")]
    private float _coalOreFrequency = 0.41f;
    
    [TabGroup("Settings", "Natural Settings")]
    private int _coalOreIterations = 2;
    
    [TabGroup("Settings", "Natural Settings")]
    private float _stoneFrequency = 0.41f;

    [TabGroup("Settings", "Natural Settings")]
    private int _stoneIterations = 2;
      
    /// <summary>
    /// Cannisters per chest type per 100 tiles of width, rounded; with the default 12 a 100-wide
    /// map gets 12 of each of the four types.
    /// </summary>
    [TabGroup("Settings", "Spawn Rates", "Items")]
    private float _itemChestCountMultiplier = 12;
      
    /// <summary>
    /// Minimum `IntVec2.Distance` between any two chests placed by `SpawnItemChests`, across all
    /// four types, until its attempt guard runs out.
    /// </summary>
    [TabGroup("Settings", "Spawn Rates", "Items")]
    private int _minItemChestDistance = 10;

    private WorldGenRoom[] _rooms;
    private WorldGenRoom _primaryAreaRoom;
    /// <summary>
    /// Connected regions of Dirt left by the cave pass, as found by `FloodFillCaves`; `_caveTiles`
    /// below is the same tiles flattened into one list.
    /// </summary>
    private List<List<WorldGenTile>> _caveTileGroups;
    private List<WorldGenTile> _caveTiles;
    private WorldGenTile.TileType[] _rndRoomTypes;
    /// <summary>
    /// Size threshold for the fallback lake in `SpawnNatural`, reduced in three equal steps.
    /// </summary>
    private int _minCaveSize;
    private string _startConditionsId;
    /// <summary>
    /// Tiles of the three starting rooms, created in `OnLoaded` and filled by
    /// `SpawnStartingFacility`; vents and missing colonists skip any tile in it.
    /// </summary>
    private WorldGenTileGroup _startingAreaTiles;
    
    public GDFacGenRuins2() { }

    /// <summary>
    /// Resets per-map state, then copies each property override into its field only when the key is
    /// present, so absent keys keep the field defaults.
    /// </summary>
    public override void OnLoaded()
    {
        base.OnLoaded();
        
        _rooms = null;
        _caveTileGroups = new List<List<WorldGenTile>>();
        _caveTiles = new List<WorldGenTile>();
        _startingAreaTiles = new WorldGenTileGroup();
        
        _minCaveSize = 48;

        if (HasPropertyValue("cave_frequency"))
            _caveFrequency = GetPropertyValue<float>("cave_frequency");

        if (HasPropertyValue("cave_iterations"))
            _caveIterations = GetPropertyValue<int>("cave_iterations");

        if (HasPropertyValue("water_frequency"))
            _waterFrequency = GetPropertyValue<float>("water_frequency");

        if (HasPropertyValue("water_iterations"))
            _waterIterations = GetPropertyValue<int>("water_iterations");

        if (HasPropertyValue("sand_frequency"))
            _sandFrequency = GetPropertyValue<float>("sand_frequency");

        if (HasPropertyValue("sand_iterations"))
            _sandIterations = GetPropertyValue<int>("sand_iterations");

        if (HasPropertyValue("iron_frequency"))
            _ironOreFrequency = GetPropertyValue<float>("iron_frequency");

        if (HasPropertyValue("iron_iterations"))
            _ironOreIterations = GetPropertyValue<int>("iron_iterations");
        
        if (HasPropertyValue("coal_frequency"))
            _coalOreFrequency = GetPropertyValue<float>("coal_frequency");

        if (HasPropertyValue("coal_iterations"))
            _coalOreIterations = GetPropertyValue<int>("coal_iterations");
        
        if (HasPropertyValue("copper_frequency"))
            _copperOreFrequency = GetPropertyValue<float>("copper_frequency");

        if (HasPropertyValue("copper_iterations"))
            _copperOreIterations = GetPropertyValue<int>("copper_iterations");


        if (HasPropertyValue("min_rooms"))
            minRooms = GetPropertyValue<int>("min_rooms");

        if (HasPropertyValue("max_rooms"))
            maxRooms = GetPropertyValue<int>("max_rooms");

        if (HasPropertyValue("min_room_size"))
            minRoomSize = GetPropertyValue<int>("min_room_size");

        if (HasPropertyValue("max_room_size"))
            maxRoomSize = GetPropertyValue<int>("max_room_size");

        if (HasPropertyValue("min_floor_wear"))
            minRuinsFloorWear = GetPropertyValue<float>("min_floor_wear");

        if (HasPropertyValue("max_floor_wear"))
            maxRuinsFloorWear = GetPropertyValue<float>("max_floor_wear");

        
        if (HasPropertyValue("itemchest_count_multiplier"))
            _itemChestCountMultiplier = GetPropertyValue<float>("itemchest_count_multiplier");
        
        if (HasPropertyValue("itemchest_min_spacing"))
            _minItemChestDistance = GetPropertyValue<int>("itemchest_min_spacing");
        
        // The order of this table is the cycle `SpawnRandomRooms` walks: room i gets entry i mod
        // 7, so each type appears before any repeats.
        _rndRoomTypes = new WorldGenTile.TileType[7];
        _rndRoomTypes[0] = WorldGenTile.TileType.HallFloor;
        _rndRoomTypes[1] = WorldGenTile.TileType.EngineerFloor;
        _rndRoomTypes[2] = WorldGenTile.TileType.UtilitiesFloor;
        _rndRoomTypes[3] = WorldGenTile.TileType.RecreationFloor;
        _rndRoomTypes[4] = WorldGenTile.TileType.BedroomFloor;
        _rndRoomTypes[5] = WorldGenTile.TileType.ScienceFloor;
        _rndRoomTypes[6] = WorldGenTile.TileType.KitchenFloor;
    }

    public override void Generate(int sizeX, int sizeY, string seedStr, GDWorldSettings worldSettings)
    {
        base.Generate(sizeX, sizeY, seedStr, worldSettings);

        // Runs first because it assigns `_mapData.Tiles` the cave result and builds `_caveTiles`,
        // which `SpawnHarvestables` later samples.
        SpawnNatural();
        
        // Must precede vents and rooms: it fills `_startingAreaTiles`, which vents avoid, and sets
        // `_primaryAreaRoom`, which `PreviousRoomOverlaps` dereferences.
        SpawnStartingFacility();
        
        SpawnThermalVents();

        SpawnRandomRooms();

        // Needs `_rooms` from `SpawnRandomRooms`; its cannisters exist before `SpawnItemChests`
        // runs.
        ApplyRuinedRooms();

        SpawnHarvestables();

        SpawnItemChests();

        SpawnStartingConditions();

        ApplyToCells();
    }

    
    /// <summary>
    /// Adds thermal vents to a loaded facility that has none, destroying ground and structure
    /// entities on each chosen cell before placing the vent.
    /// </summary>
    public override void OnLoadedGamePostBuild()
    {
        base.OnLoadedGamePostBuild();
        
        
        // Any existing vent floor means this facility already has vents, so the method does
        // nothing.
        var floors = MF.Core.GM.WorldMgr.FindFacilityEntities<EFloor>("floor_thermalvent");
        if (floors.Count > 0) return;
        

        // Width times 0.04, truncated toward zero, so for example a width of 24 gives 0.96 and
        // spawns no vents.
        var ventCount = (int)(MF.Core.GM.WorldMgr.GetFacility().Size.x * 0.04f);
        int numVentsSpawned = 0;
        var ventsSpawned = new List<Cell>();
        while (numVentsSpawned < ventCount)
        {
            // Unity's integer `Random.Range` excludes the maximum, so cells are drawn at least 4
            // cells from every edge.
            int rndX = Random.Range(4, MF.Core.GM.WorldMgr.GetFacility().Size.x - 4);
            int rndY = Random.Range(4, MF.Core.GM.WorldMgr.GetFacility().Size.y - 4);
            var cell = MF.Core.GM.WorldMgr.GetFacility()[rndX, rndY];
            if (cell == null) continue;
            if (!PostLoadValidVentCell(cell)) continue;
            
            // Despite its name, `valid` becomes true when the cell lies within 10 world units of a
            // vent already placed here, and such cells are skipped.
            bool valid = false;
            foreach (var prevVent in ventsSpawned)
            {
                if (Vector3.Distance(cell.WorldPosition, prevVent.WorldPosition) >= 10) continue;

                valid = true;
                break;
            }
            if (valid) continue;

            // Ground and structure entities are copied to a separate list before destroying, so
            // the layer collections are not iterated while being changed.
            try
            {
                var entities = new List<GameEntity>();
                
                if (cell.GetCellLayer(Enums.ECellLayer.Ground).Entities.Count > 0)
                    entities.AddRange(cell.GetCellLayer(Enums.ECellLayer.Ground).Entities);
                
                if (cell.GetCellLayer(Enums.ECellLayer.Structure).Entities.Count > 0)
                    entities.AddRange(cell.GetCellLayer(Enums.ECellLayer.Structure).Entities);

                foreach (var ent in entities) 
                    ent.Destroy();
                
                var thermalVent = MF.Core.GM.DB.GetInstanceOf("floor_thermalvent") as GameEntity;
                thermalVent.PlaceEntity(cell);
                cell.UpdateVisuals();
            }
            catch (Exception e)
            {
                Debug.Log(this + " :: Error spawning thermal vents. Error: " + e);
                // Any failure stops the whole loop, so fewer than `ventCount` vents may be placed;
                // cells added before the failure keep their vents.
                break;
            }
            ventsSpawned.Add(cell);
            numVentsSpawned++;
        }
    }

    /// <summary>
    /// A cell qualifies only if it holds a `floor_dirt` entity, has nothing on its floor layer, and
    /// its structure layer is empty or contains `cs_dirt`.
    /// </summary>
    private bool PostLoadValidVentCell(Cell c)
    {
        if (c.FindGameEntity("floor_dirt") == null)
            return false;
        
        if (c.GetCellLayer(Enums.ECellLayer.Floor).EntityCount > 0)
            return false;
        
        if (c.GetCellLayer(Enums.ECellLayer.Structure).EntityCount > 0 && c.FindGameEntity("cs_dirt") == null)
            return false;
        
        return true;
    }
    
    /// <summary>
    /// The cave pass turns the map into Dirt (open) and DirtSolid (rock); later layers write into
    /// that result in a fixed order, so a later layer can claim tiles only where its own condition
    /// allows.
    /// </summary>
    private void SpawnNatural()
    {
        _caveTileGroups.Clear();
        
        // The same automaton is reused, and each `SetAliveDead` call switches which tile type it
        // produces.
        var cellAuto = new CellularAutomata(_mapData, WorldGenTile.TileType.Dirt, WorldGenTile.TileType.DirtSolid);
        _mapData.Tiles = cellAuto.Run(_caveIterations, _caveFrequency);
        FloodFillCaves();

        // attempt to spawn water -------------
        bool waterSpawned = false;
        // Water from the automaton is copied only onto tiles that are open Dirt after the cave
        // pass, so lakes appear only inside caves.
        cellAuto.SetAliveDead(WorldGenTile.TileType.Water, WorldGenTile.TileType.DirtSolid);
        var waterTiles = cellAuto.Run(_waterIterations, _waterFrequency);
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var tile = waterTiles[x, y];

                var dTile = _mapData[x, y];
                if (dTile.Type != WorldGenTile.TileType.Dirt || tile.Type != WorldGenTile.TileType.Water)
                    continue;
                
                dTile.Type = WorldGenTile.TileType.Water;
                waterSpawned = true;
            }
        }

        // if no water spawned and cave was not large enough, then
        // we should divide it by 3 and try 3 times to do so
        if (!waterSpawned)
        {
            // When no tile became water, three passes run with thresholds 48, 32 and 16 (48/3 = 16
            // per step). Each pass floods the first cave group at or above its threshold, with no
            // early stop, so one group can be picked again or up to three groups can become water.
            int minCaveSize = _minCaveSize;
            int loopCount = 3;
            for (int i = 0; i < loopCount; i++)
            {
                foreach (var group in _caveTileGroups)
                {
                    if (group.Count < minCaveSize)
                        continue;

                    foreach (var tile in group)
                        tile.Type = WorldGenTile.TileType.Water;
                    break;
                }

                minCaveSize -= (_minCaveSize / loopCount);
            }
        }
        
        // sand ---------------------
        cellAuto.SetAliveDead(WorldGenTile.TileType.Sand, WorldGenTile.TileType.DirtSolid);
        // Sand, and the iron, coal and copper layers below, are copied only onto tiles still
        // DirtSolid, so earlier layers win where they overlap.
        var sandTiles = cellAuto.Run(_sandIterations, _sandFrequency);
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var tile = sandTiles[x, y];

                var dTile = _mapData[x, y];
                if (dTile.Type != WorldGenTile.TileType.DirtSolid || tile.Type != WorldGenTile.TileType.Sand)
                    continue;
                
                _mapData[x, y].Type = WorldGenTile.TileType.Sand;
            }
        }
        

        // iron ore ------------------
        cellAuto.SetAliveDead(WorldGenTile.TileType.IronOre, WorldGenTile.TileType.DirtSolid);
        // Iron is written after sand, so it can use only rock that sand left as DirtSolid.
        var ironTiles = cellAuto.Run(_ironOreIterations, _ironOreFrequency);
        

        // iron ore ------------------
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var tile = ironTiles[x, y];

                var dTile = _mapData[x, y];
                if (dTile.Type != WorldGenTile.TileType.DirtSolid || tile.Type != WorldGenTile.TileType.IronOre)
                    continue;
                
                _mapData[x, y].Type = WorldGenTile.TileType.IronOre;
            }
        }
        

        // coal ore ------------------
        cellAuto.SetAliveDead(WorldGenTile.TileType.Coal, WorldGenTile.TileType.DirtSolid);
        // Coal runs after iron, so it takes only DirtSolid tiles that sand and iron left.
        var coalTiles = cellAuto.Run(_coalOreIterations, _coalOreFrequency);
        

        // coal ore ------------------
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var tile = coalTiles[x, y];

                var dTile = _mapData[x, y];
                if (dTile.Type != WorldGenTile.TileType.DirtSolid || tile.Type != WorldGenTile.TileType.Coal)
                    continue;
                
                _mapData[x, y].Type = WorldGenTile.TileType.Coal;
            }
        }


        // stone ore ------------------
        cellAuto.SetAliveDead(WorldGenTile.TileType.Stone, WorldGenTile.TileType.DirtSolid);
        // Unlike the other layers, stone is copied onto every tile where the automaton produced
        // Stone, whatever the current type, including water, open cave dirt and ores already
        // placed.
        var stoneTiles = cellAuto.Run(_stoneIterations, _stoneFrequency);

        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var tile = stoneTiles[x, y];

                if (tile.Type != WorldGenTile.TileType.Stone)
                    continue;

                _mapData[x, y].Type = WorldGenTile.TileType.Stone;
            }
        }


        // copper ore -----------------
        cellAuto.SetAliveDead(WorldGenTile.TileType.CopperOre, WorldGenTile.TileType.DirtSolid);
        // Copper runs after stone, and stone tiles are no longer DirtSolid, so copper cannot
        // replace them.
        var copperTiles = cellAuto.Run(_copperOreIterations, _copperOreFrequency);
        

        // copper ore -----------------
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var tile = copperTiles[x, y];

                var dTile = _mapData[x, y];
                if (dTile.Type != WorldGenTile.TileType.DirtSolid || tile.Type != WorldGenTile.TileType.CopperOre)
                    continue;
                
                _mapData[x, y].Type = WorldGenTile.TileType.CopperOre;
            }
        }
    }

    /// <summary>
    /// Places up to 25 `arrowhead_fungus` harvestables on open cave tiles, stopping after 500
    /// random draws, so fewer may be placed.
    /// </summary>
    private void SpawnHarvestables()
    {
        int numToSpawn = 25;

        int guard = 500;
        while (numToSpawn > 0)
        {
            if (guard == 0)
                break;
            
            guard--;

            // Draws from `_caveTiles`, which can include tiles later turned to water, stone or
            // vents; the type check below rejects anything that is not plain Dirt.
            var cTileIndex = Random.Range(0, _caveTiles.Count);
            var cTile = _caveTiles[cTileIndex];
            if (cTile.Type == WorldGenTile.TileType.Water ||
                cTile.Type != WorldGenTile.TileType.Dirt)
                continue;

            if (cTile.HasEntity("cs_harvestable_arrowhead_fungus"))
                continue;
            
            _caveTiles[cTileIndex].AddEntity("cs_harvestable_arrowhead_fungus");
            numToSpawn--;
        }
    }

    /// <summary>
    /// Converts a width-based count of Dirt or DirtSolid tiles into ThermalVent, keeping them out
    /// of the starting rooms and at least 10 apart. The loop has no attempt limit.
    /// </summary>
    private void SpawnThermalVents()
    {
        int totalSpots = (int)(_mapData.Size.x * 0.04f);
        int spotsSpawned = 0;
        int minDistance = 10;
        var spawnedTiles = new List<WorldGenTile>();
        while (spotsSpawned < totalSpots)
        {
            int rndX = Random.Range(4, _mapData.Size.x - 4);
            int rndY = Random.Range(4, _mapData.Size.y - 4);
            var tile = _mapData[rndX, rndY];
            if (tile == null) continue;

            // Relies on `SpawnStartingFacility` having already filled `_startingAreaTiles`.
            if (_startingAreaTiles.Tiles.Contains(tile))
                continue;
            
            bool valid = false;
            foreach (var prevTile in spawnedTiles)
                if (IntVec2.Distance(new IntVec2(tile.X, tile.Y), new IntVec2(prevTile.X, prevTile.Y)) < minDistance)
                {
                    valid = true;
                    break;
                }
            if (valid) continue;
            
            
            // A draw landing on water, sand, ore or a starting floor is discarded without
            // counting, and a new position is drawn.
            if (tile.Type == WorldGenTile.TileType.Dirt || tile.Type == WorldGenTile.TileType.DirtSolid)
            {
                tile.Type = WorldGenTile.TileType.ThermalVent;
                spotsSpawned++;
            }
        }
    }
    
    private void SpawnRandomRooms()
    {
        // Width/100 scales the room bounds; with a width of 200 and the defaults, the count is
        // drawn from 30 to 40 inclusive (the +1 offsets Unity's exclusive integer maximum).
        float mapMultiplier = (float)_mapData.Size.x / 100;
        _rooms = new WorldGenRoom[Random.Range(Mathf.RoundToInt(minRooms * mapMultiplier), 
            Mathf.RoundToInt(maxRooms * mapMultiplier) + 1)];
        int roomIndex = 0;
        int rndRoomTypeIndex = 0;
        while (roomIndex < _rooms.Length)
        {
            int roomWidth = Random.Range(minRoomSize, maxRoomSize + 1);
            int roomHeight = Random.Range(minRoomSize, maxRoomSize + 1);
            int posX = Random.Range(0, _mapData.Size.x);
            int posY = Random.Range(0, _mapData.Size.y);

            // Wraps the cycle after the seventh type; the index advances only when a room is
            // accepted, so rejected positions do not skip a type.
            if (rndRoomTypeIndex == _rndRoomTypes.Length)
                rndRoomTypeIndex = 0;

            var roomType = _rndRoomTypes[rndRoomTypeIndex];
            var newRoom = new WorldGenRoom(posX, posY, roomWidth, roomHeight, roomType);
            
            // invalid position for a new room, retry loop
            if (RoomOutOfMap(newRoom) || PreviousRoomOverlaps(newRoom, roomIndex))
                continue;

            _rooms[roomIndex] = newRoom;
            roomIndex++;
            rndRoomTypeIndex++;
        }
    }

    /// <summary>
    /// Rejects a room whose rect starts below 0 or whose far edge passes the map size; a far edge
    /// exactly equal to the size still fits.
    /// </summary>
    private bool RoomOutOfMap(WorldGenRoom newRoom)
    {
        if (newRoom.Rect.x < 0 ||
            newRoom.Rect.x + newRoom.Rect.width > _mapData.Size.x ||
            newRoom.Rect.y < 0 ||
            newRoom.Rect.y + newRoom.Rect.height > _mapData.Size.y)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Tests the new room only against rooms already accepted (indices below `index`), then against
    /// the reserved starting-area rect, with `Overlaps` called with 1 in every case.
    /// </summary>
    private bool PreviousRoomOverlaps(WorldGenRoom newRoom, int index)
    {
        for (int i = 0; i < index; i++)
        {
            // must not have an overlap of 1 or greater ( a cliff space)
            if (newRoom.Overlaps(1, _rooms[i].Rect))
                return true;
        }
        
        if (newRoom.Overlaps(1, _primaryAreaRoom.Rect))
            return true;

        return false;
    }
    

    /// <summary>
    /// Places the fixed starting facility: a 10x13 main room at the offset, and two 6x7 rooms at
    /// offsets (9,0) and (9,6) that share column 9 with it. It also adds conduits, a generator, a
    /// refiner, a charge pad, an elevator, a supply cannister and two doors. A 17x13 rect at the
    /// same offset is kept as `_primaryAreaRoom`.
    /// </summary>
    private void SpawnStartingFacility()
    {
        int startX = 10;
        int startY = 13;
        // Offsets fall in [17, size-18), so the farthest tile used, offset+16, stays at least two
        // tiles inside the map.
        int offX = UnityEngine.Random.Range(17, _mapData.Size.x - 18);
        int offY = UnityEngine.Random.Range(17, _mapData.Size.y - 18);

        // Integer halves give (5,6) from the offset; the elevator goes here and the supply
        // cannister one tile south, at (5,5).
        var camTile = _mapData[offX + startX / 2, offY + startY / 2];
        _primaryAreaRoom = new WorldGenRoom(offX, offY, 17, 13, WorldGenTile.TileType.HallFloor);
        _cameraStartPosition = new Vector3(camTile.X, 0, camTile.Y);
        
        var edgeTile00 = _mapData[offX + 0, offY + 0];
        var edgeTile01 = _mapData[offX + 9, offY + 0];
        var edgeTile02 = _mapData[offX + 9, offY + 6];
        
        // Relative to the offset, `tile01` is (12,2), `tile02` is (12,7) and `tile03` is (13,7);
        // the conduit loop lays six conduits at x=12 from y=2 to y=7.
        var tile01 = _mapData[edgeTile01.X + 3, edgeTile01.Y + 2];
        var tile02 = _mapData[edgeTile02.X + 3, edgeTile02.Y + 1];
        var tile03 = _mapData[edgeTile02.X + 4, edgeTile02.Y + 1];
        
        // spawn power conduits
        for (int tmpY = tile01.Y; tmpY <= tile02.Y; tmpY++)
            _mapData[tile01.X, tmpY].AddEntity("power_conduit");

        
        // bio-station room
        var tileRoom2 = new WorldGenRoom(edgeTile01.X, edgeTile01.Y, 6, 7, WorldGenTile.TileType.EngineerFloor);
        // Same trailing arguments as the generator room; only the main room below passes 0 instead
        // of 0.05 as its first multiplier.
        tileRoom2.Apply(_mapData, 0.05f, 0.77f, 0.9f, true, true);
        _startingAreaTiles.Tiles.AddRange(tileRoom2.Tiles);
        
        tile01.AddEntity("bio_refiner");
        
        // generator room
        var tileRoom3 = new WorldGenRoom(edgeTile02.X, edgeTile02.Y, 6, 7, WorldGenTile.TileType.UtilitiesFloor);
        tileRoom3.Apply(_mapData, 0.05f, 0.77f, 0.9f, true, true);
        _startingAreaTiles.Tiles.AddRange(tileRoom3.Tiles);
        
        tile02.AddEntity("power_generator");
        tile03.AddEntity("charge_pad");
        tile03.AddEntity("power_conduit"); // add conduit under charge pad
        
        
        // primary room
        var tileRoom = new WorldGenRoom(edgeTile00.X, edgeTile00.Y, 10, 13, WorldGenTile.TileType.HallFloor);
        // Applied after the two side rooms, so where its footprint meets theirs on column 9 its
        // own write is the last one.
        tileRoom.Apply(_mapData, 0, 0.77f, 0.9f, true, true);
        _startingAreaTiles.Tiles.AddRange(tileRoom.Tiles);
        
        camTile.AddEntity("elevator");
        _mapData[camTile.X, camTile.Y - 1].AddEntity("start_supply_cannister");

        // Set after all three `Apply` calls, so both doorway tiles on the shared column end as
        // HallFloor with an east-facing door, whatever those calls wrote there.
        _mapData[edgeTile00.X + 9, edgeTile00.Y + 3].Type = WorldGenTile.TileType.HallFloor;
        _mapData[edgeTile00.X + 9, edgeTile00.Y + 3].AddEntity("door_single", Enums.EFacingDirection.East);
        
        _mapData[edgeTile00.X + 9, edgeTile00.Y + 9].Type = WorldGenTile.TileType.HallFloor;
        _mapData[edgeTile00.X + 9, edgeTile00.Y + 9].AddEntity("door_single", Enums.EFacingDirection.East);
    }

    /// <summary>
    /// Without world settings it logs an error and falls back to 4 capsules and 3 robots, so
    /// generation still completes.
    /// </summary>
    private void SpawnStartingConditions()
    {
        if (_worldSettings == null)
        {
            Debug.LogError(this + " :: Error Generating Start Conditions. World Settings Data Is Null!");
            SpawnMissingColonists("stasis_capsule", 4);
            SpawnMissingColonists("inactive_robot", 3);
            return;
        }
        
        SpawnMissingColonists("stasis_capsule", _worldSettings.NumMissingCapsules);
        SpawnMissingColonists("inactive_robot", _worldSettings.NumMissingRobots);
    }

    /// <summary>
    /// Scatters `numToSpawn` copies of an entity on open tiles, spaced apart, outside the starting
    /// rooms, and never orthogonally next to another copy, giving up after 1000 draws.
    /// </summary>
    private void SpawnMissingColonists(string entityID, int numToSpawn)
    {
        // Returning on zero also avoids dividing by zero in `minDistance`; a negative count skips
        // the loop because `spotsSpawned` starts at 0.
        if (numToSpawn == 0)
            return;
        
        int spotsSpawned = 0;
        int guardTotal = 1000;
        // The integer division happens before scaling: a width of 100 with 4 capsules gives 25*0.9
        // = 22.5, floored to 22; with 3 robots it gives 33*0.9 = 29.7, floored to 29.
        int minDistance = Mathf.FloorToInt((_mapData.Size.x / numToSpawn) * 0.9f);
        int guard = 0;
        var spawnedTiles = new List<WorldGenTile>();
        while (spotsSpawned < numToSpawn)
        {
            if (guard >= guardTotal)
                break;
            
            guard++;
            
            // The 2-tile margin keeps each tested tile away from the border before its four
            // neighbours are queried.
            int rndX = Random.Range(2, _mapData.Size.x - 2);
            int rndY = Random.Range(2, _mapData.Size.y - 2);
            var tile = _mapData[rndX, rndY];

            bool valid = false;
            foreach (var prevTile in spawnedTiles)
            {
                if (IntVec2.Distance(new IntVec2(tile.X, tile.Y), new IntVec2(prevTile.X, prevTile.Y)) < minDistance)
                {
                    valid = true;
                    break;
                }
            }
            if (valid) continue;

            if (_startingAreaTiles.Tiles.Contains(tile))
                continue;
                
            valid = false;
            if (tile.Type == WorldGenTile.TileType.Dirt &&
                tile.CellEntities.Count == 0 &&
                !tile.North.HasEntity(entityID) &&
                !tile.East.HasEntity(entityID) &&
                !tile.West.HasEntity(entityID) &&
                !tile.South.HasEntity(entityID))
                valid = true;
            // After the first 100 draws, rock tiles (DirtSolid) are also accepted, so placement
            // can still finish when open cave floor is scarce.
            if (!valid && guard > 100 && tile.Type == WorldGenTile.TileType.DirtSolid &&
                tile.CellEntities.Count == 0 &&
                !tile.North.HasEntity(entityID) &&
                !tile.East.HasEntity(entityID) &&
                !tile.West.HasEntity(entityID) &&
                !tile.South.HasEntity(entityID))
                valid = true;
            
            if (valid)
            {
                tile.AddEntity(entityID);
                spawnedTiles.Add(tile);
                spotsSpawned++;
            }
        }
    }

    /// <summary>
    /// Places four cannister types, `totalSpots` of each, on the ground and ore tile types listed
    /// below, spread apart and never two on one tile. Each type gets its own attempt counter.
    /// </summary>
    private void SpawnItemChests()
    {
        var chestEntityIDS = new List<GameData>();
        chestEntityIDS.Add(Singleton<GameManager>.Instance.GameDataDB.FindGameData("organics_cannister"));
        chestEntityIDS.Add(Singleton<GameManager>.Instance.GameDataDB.FindGameData("tech_cannister"));
        chestEntityIDS.Add(Singleton<GameManager>.Instance.GameDataDB.FindGameData("minerals_cannister"));
        chestEntityIDS.Add(Singleton<GameManager>.Instance.GameDataDB.FindGameData("food_cannister"));
        

        var spawnedTiles = new List<WorldGenTile>();
        // With the default multiplier of 12, a 150-wide map gives round(12*1.5) = 18 cannisters
        // per type.
        int totalSpots = Mathf.RoundToInt(_itemChestCountMultiplier * ((float)_mapData.Size.x / 100));
        int guardTotal = 2000;
        int minDistance = _minItemChestDistance;

        // Room floors, sand, stone, water and vents are not in this list, so cannisters from
        // `ApplyRuinedRooms` already sit on tiles this method never picks.
        var validTilesToSpawn = new List<WorldGenTile.TileType>();
        validTilesToSpawn.Add(WorldGenTile.TileType.Dirt);
        validTilesToSpawn.Add(WorldGenTile.TileType.DirtSolid);
        validTilesToSpawn.Add(WorldGenTile.TileType.IronOre);
        validTilesToSpawn.Add(WorldGenTile.TileType.Coal);
        validTilesToSpawn.Add(WorldGenTile.TileType.CopperOre);
        
        foreach (var chestEntity in chestEntityIDS)
        {
            int guard = 0;
            int spotsSpawned = 0;
            // Once `guard` reaches 2000 for a type, the occupancy and spacing checks are skipped,
            // but the tile-type check is not; the loop continues until enough tiles of an allowed
            // type are found.
            while (spotsSpawned < totalSpots)
            {
                int rndX = Random.Range(1, _mapData.Size.x - 1);
                int rndY = Random.Range(1, _mapData.Size.y - 1);

                var tile = _mapData[rndX, rndY];
                guard++;

                // must spawn on these types
                if (!validTilesToSpawn.Contains(tile.Type))
                    continue;

                // Here `valid` marks a tile that already holds any cannister type; it is not reset
                // before the distance check, which only ORs more rejection into it.
                bool valid = false;
                foreach (var entity in chestEntityIDS)
                {
                    // tile already contains an item chest
                    if (tile.HasEntity(entity.Name))
                    {
                        valid = true;
                        break;
                    }
                }
                // must have no other item chests to spawn
                if (valid && guard < guardTotal)
                    continue;
                
                // check for min distance
                foreach (var prevTile in spawnedTiles)
                {
                    if (IntVec2.Distance(new IntVec2(tile.X, tile.Y), new IntVec2(prevTile.X, prevTile.Y)) < minDistance)
                    {
                        valid = true;
                        break;
                    }
                }
                // check for min distance
                if (valid && guard < guardTotal)
                    continue;
                
                tile.AddEntity(chestEntity.Name);
                spawnedTiles.Add(tile);
                spotsSpawned++;
            }
        }
    }
    
    
    /// <summary>
    /// Gives every random room worn floors using a per-room wear, crack and slime multiplier, then
    /// seeds cannisters according to floor type.
    /// </summary>
    private void ApplyRuinedRooms()
    {
        foreach (var room in _rooms)
        {
            // Float `Random.Range` is inclusive at both ends, so wear can land exactly on either
            // configured bound.
            var wearMulti = Random.Range(minRuinsFloorWear, maxRuinsFloorWear);
            var crackDecoMulti = Random.Range(0.3f, 0.5f);
            var slimeyMulti = Random.Range(0.6f, 0.75f);
            
            room.Apply(_mapData, wearMulti, crackDecoMulti, slimeyMulti, false, true);

            string[] validEntities = {"tech_cannister", "minerals_cannister", "organics_cannister", "food_cannister"};
            // Utilities and recreation floors match no case and receive no cannisters here.
            switch (room.FloorType)
            {
                case WorldGenTile.TileType.ScienceFloor:
                    room.SpawnEntities(_mapData, "tech_cannister", validEntities, 1, 3);
                    break;
                
                case WorldGenTile.TileType.EngineerFloor:
                    room.SpawnEntities(_mapData, "tech_cannister", validEntities, 0, 2);
                    room.SpawnEntities(_mapData, "minerals_cannister", validEntities, 1, 3);
                    break;
                
                case WorldGenTile.TileType.HallFloor:
                    room.SpawnEntities(_mapData, "tech_cannister", validEntities, 0, 1);
                    room.SpawnEntities(_mapData, "minerals_cannister", validEntities, 0, 2);
                    room.SpawnEntities(_mapData, "organics_cannister", validEntities, 0, 2);
                    break;
                
                case WorldGenTile.TileType.BedroomFloor:
                    room.SpawnEntities(_mapData, "food_cannister", validEntities, 0, 1);
                    break;
                
                case WorldGenTile.TileType.KitchenFloor:
                    room.SpawnEntities(_mapData, "food_cannister", validEntities, 1, 3);
                    room.SpawnEntities(_mapData, "organics_cannister", validEntities, 0, 2);
                    break;
            }
        }
    }

    /// <summary>
    /// Groups connected open Dirt tiles with `FloodFill.FloodGroup`, using Dirt as both predicates,
    /// and rebuilds `_caveTiles` from the groups; clearing first keeps repeated calls from
    /// duplicating tiles.
    /// </summary>
    private void FloodFillCaves()
    {
        _caveTileGroups = FloodFill.FloodGroup(_mapData.Tiles,
            (t) =>
            {
                return t.Type == WorldGenTile.TileType.Dirt;
            }, (t) =>
            {
                return t.Type == WorldGenTile.TileType.Dirt;
            });

        _caveTiles.Clear();
        foreach (var group in _caveTileGroups)
            _caveTiles.AddRange(group);
    }

    /// <summary>
    /// One step of a stack-driven fill: it claims the tile for `tGroup` and pushes unvisited Dirt
    /// neighbours. A tile can be pushed twice before it is popped, and the `FloodFilled` check at
    /// the top makes the second visit return without adding it again.
    /// </summary>
    private void FloodFillCaves(WorldGenTile tile, ref WorldGenTileGroup tGroup, ref Stack<WorldGenTile> stack)
    {
        if (tile.FloodFilled)
            return;
        
        if (tile.Type != WorldGenTile.TileType.Dirt)
            return;
        
        tGroup.Tiles.Add(tile);
        tile.FloodFilled = true;
        
        if (tile.North != null && !tile.North.FloodFilled)
            if (tile.North.Type == WorldGenTile.TileType.Dirt)
                stack.Push(tile.North);
        
        if (tile.East != null && !tile.East.FloodFilled)
            if (tile.East.Type == WorldGenTile.TileType.Dirt)
                stack.Push(tile.East);
        
        if (tile.South != null && !tile.South.FloodFilled)
            if (tile.South.Type == WorldGenTile.TileType.Dirt)
                stack.Push(tile.South);
        
        if (tile.West != null && !tile.West.FloodFilled)
            if (tile.West.Type == WorldGenTile.TileType.Dirt)
                stack.Push(tile.West);
    }
}
