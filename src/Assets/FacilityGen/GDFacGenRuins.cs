/*
 * Builds a ruins-style facility map on a tile grid and, for games loaded from a save, adds thermal
 * vents after the world is built. OnLoaded resets the shared state and reads tuning properties,
 * then Generate runs a fixed pipeline over the shared `_mapData`: natural terrain, the starting
 * facility, vents, random rooms, ruin decoration, cannisters, missing colonists, and finally a
 * copy into cells. Later steps depend on earlier ones through the fields they share.
 * `_startingAreaTiles` and `_primaryAreaRoom` must be filled before vents, rooms and colonists are
 * placed, and `_rooms` must be filled before ruins are applied. Most placement loops draw random
 * tiles and retry until their spacing and tile-type rules pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GDFacGenRuins : GDFacilityGen
{
    /// <summary>
    /// Room count bounds per 100 tiles of map width; SpawnRandomRooms scales both by width/100, so
    /// a 200-wide map gets 30 to 40 rooms with the defaults.
    /// </summary>
    private int minRooms = 15;

    private int maxRooms = 20;


    /// <summary>
    /// Bounds on room width and height, both inclusive, because SpawnRandomRooms draws with an
    /// exclusive upper bound of maxRoomSize + 1.
    /// </summary>
    private int minRoomSize = 4;

    private int maxRoomSize = 12;

    // Values to tweak for custom scenario design.
    private float minRuinsFloorWear = 0.4f;
    /// <summary>
    /// Upper bound of the floor-wear value drawn per room in ApplyRuinedRooms; min and max are used
    /// together as a Random.Range float interval.
    /// </summary>
    private float maxRuinsFloorWear = 0.8f;
    /// <summary>
    /// Random rooms placed by SpawnRandomRooms. OnLoaded sets this to null, so ApplyRuinedRooms
    /// only works after SpawnRandomRooms has run in the same Generate pass.
    /// </summary>
    private WorldGenRoom[] _rooms;
    /// <summary>
    /// A 17x13 rectangle at the starting facility's corner; random rooms are rejected if they come
    /// within one tile of it.
    /// </summary>
    private WorldGenRoom _primaryAreaRoom;
    private float _waterFrequency = 0.55f;
    private int _waterIterations = 2;
    private float _caveFrequency = 0.51f;
    private int _caveIterations = 3;
    /// <summary>
    /// Connected groups of open Dirt tiles left by the cave pass. The water fallback in
    /// SpawnNatural picks from these groups when the water automaton produced no water.
    /// </summary>
    private List<List<WorldGen.WorldGenTile>> _caveTileGroups;
    private float _sandFrequency = 0.35f;
    private int _sandIterations = 1;

    private float _ironOreFrequency = 0.42f;
    private int _ironOreIterations = 2;
    private float _copperOreFrequency = 0.41f;
    private int _copperOreIterations = 2;
    private float _coalOreFrequency = 0.41f;
    private int _coalOreIterations = 2;
    /// <summary>
    /// Floor types given to random rooms in this order, cycling back to the first after the seventh
    /// room.
    /// </summary>
    WorldGen.WorldGenTile.TileType[] _rndRoomTypes;
    /// <summary>
    /// Size threshold for the water fallback; OnLoaded sets it to 48 and SpawnNatural lowers it in
    /// thirds.
    /// </summary>
    private int _minCaveSize;

    /// <summary>
    /// Cannisters of each kind per 100 tiles of map width; the default 12 gives 12 of each on a
    /// 100-wide map.
    /// </summary>
    private float _itemChestCountMultiplier = 12;
    /// <summary>
    /// Minimum tile distance between any two cannisters placed by SpawnItemChests, before that
    /// method relaxes its checks.
    /// </summary>
    private int _minItemChestDistance = 10;
    private string _startConditionsId;
    /// <summary>
    /// Every tile of the starting facility's three rooms. Vents and missing colonists skip these
    /// tiles.
    /// </summary>
    private WorldGen.WorldGenTileGroup _startingAreaTiles;

    /// <summary>
    /// Resets per-map state and lets scenario properties override each default. Only keys that are
    /// present are applied, so a missing key keeps the field's current value. min/max pairs are not
    /// checked against each other here.
    /// </summary>
    public override void OnLoaded()
    {
        base.OnLoaded();
        _rooms = null;
        _caveTileGroups = new List<List<WorldGen.WorldGenTile>>();
        _startingAreaTiles = new WorldGen.WorldGenTileGroup();
        // Threshold for flooding a cave with water when no water formed; SpawnNatural tries 48, 32
        // and then 16 tiles.
        _minCaveSize = 48;
        if (HasPropertyValue("cave_frequency"))
        {
            _caveFrequency = GetPropertyValue<float>("cave_frequency");
        }

        if (HasPropertyValue("cave_iterations"))
        {
            _caveIterations = GetPropertyValue<int>("cave_iterations");
        }

        if (HasPropertyValue("water_frequency"))
        {
            _waterFrequency = GetPropertyValue<float>("water_frequency");
        }

        if (HasPropertyValue("water_iterations"))
        {
            _waterIterations = GetPropertyValue<int>("water_iterations");
        }

        if (HasPropertyValue("sand_frequency"))
        {
            _sandFrequency = GetPropertyValue<float>("sand_frequency");
        }

        if (HasPropertyValue("sand_iterations"))
        {
            _sandIterations = GetPropertyValue<int>("sand_iterations");
        }

        // Ores
        if (HasPropertyValue("iron_frequency"))
        {
            _ironOreFrequency = GetPropertyValue<float>("iron_frequency");
        }

        if (HasPropertyValue("iron_iterations"))
        {
            _ironOreIterations = GetPropertyValue<int>("iron_iterations");
        }

        if (HasPropertyValue("coal_frequency"))
        {
            _coalOreFrequency = GetPropertyValue<float>("coal_frequency");
        }

        if (HasPropertyValue("coal_iterations"))
        {
            _coalOreIterations = GetPropertyValue<int>("coal_iterations");
        }

        if (HasPropertyValue("copper_frequency"))
        {
            _copperOreFrequency = GetPropertyValue<float>("copper_frequency");
        }

        if (HasPropertyValue("copper_iterations"))
        {
            _copperOreIterations = GetPropertyValue<int>("copper_iterations");
        }

        // Rooms
        if (HasPropertyValue("min_rooms"))
        {
            minRooms = GetPropertyValue<int>("min_rooms");
        }

        if (HasPropertyValue("max_rooms"))
        {
            maxRooms = GetPropertyValue<int>("max_rooms");
        }

        if (HasPropertyValue("min_room_size"))
        {
            minRoomSize = GetPropertyValue<int>("min_room_size");
        }

        if (HasPropertyValue("max_room_size"))
        {
            maxRoomSize = GetPropertyValue<int>("max_room_size");
        }

        if (HasPropertyValue("min_floor_wear"))
        {
            minRuinsFloorWear = GetPropertyValue<float>("min_floor_wear");
        }

        if (HasPropertyValue("max_floor_wear"))
        {
            maxRuinsFloorWear = GetPropertyValue<float>("max_floor_wear");
        }

        if (HasPropertyValue("itemchest_count_multiplier"))
        {
            _itemChestCountMultiplier = GetPropertyValue<float>("itemchest_count_multiplier");
        }

        if (HasPropertyValue("itemchest_min_spacing"))
        {
            _minItemChestDistance = GetPropertyValue<int>("itemchest_min_spacing");
        }

        // The seven floor types that SpawnRandomRooms cycles through. Only some of them have a
        // cannister case in ApplyRuinedRooms.
        _rndRoomTypes = new WorldGen.WorldGenTile.TileType[7]
        {
            WorldGen.WorldGenTile.TileType.HallFloor, WorldGen.WorldGenTile.TileType.EngineerFloor,
            WorldGen.WorldGenTile.TileType.UtilitiesFloor, WorldGen.WorldGenTile.TileType.RecreationFloor,
            WorldGen.WorldGenTile.TileType.BedroomFloor, WorldGen.WorldGenTile.TileType.ScienceFloor,
            WorldGen.WorldGenTile.TileType.KitchenFloor
        };
    }

    /// <summary>
    /// The step order matters. SpawnNatural replaces the whole tile array, so it must come first.
    /// The starting facility must exist before vents and rooms so they can avoid it. Ruins need the
    /// placed rooms. Chests and colonists run last so they can test the tile types and entities
    /// already placed.
    /// </summary>
    public override void Generate(int sizeX, int sizeY, string seedStr, GDWorldSettings worldSettings)
    {
        base.Generate(sizeX, sizeY, seedStr, worldSettings);
        SpawnNatural();
        SpawnStartingFacility();
        SpawnThermalVents();
        SpawnRandomRooms();
        ApplyRuinedRooms();
        SpawnItemChests();
        SpawnStartingConditions();
        // Copies the finished tile data into the live world cells; nothing placed after this point
        // would reach the map.
        ApplyToCells();
    }

    /// <summary>
    /// Runs after a saved game is rebuilt. It adds vents only if the facility has no
    /// "floor_thermalvent" entity at all, so maps that already have vents are left alone.
    /// </summary>
    public override void OnLoadedGamePostBuild()
    {
        base.OnLoadedGamePostBuild();
        List<EFloor> ents = MF.Core.GM.WorldMgr.FindFacilityEntities<EFloor>("floor_thermalvent");
        if (ents.Count > 0)
        {
            return;
        }


        List<Cell> spawnedCells = new List<Cell>();
        // Aims for about one vent per 25 tiles of facility width, with the result truncated to an
        // int.
        int numToSpawn = (int)(MF.Core.GM.WorldMgr.GetFacility().Size.x * 0.04f);
        int currSpawned = 0;

        while (currSpawned < numToSpawn)
        {
            int x = UnityEngine.Random.Range(4, MF.Core.GM.WorldMgr.GetFacility().Size.x - 4);
            int y = UnityEngine.Random.Range(4, MF.Core.GM.WorldMgr.GetFacility().Size.x - 4);

            Cell currCell = MF.Core.GM.WorldMgr.GetFacility()[x, y];
            if (currCell == null)
            {
                continue;
            }

            if (!PostLoadValidVentCell(currCell))
            {
                continue;
            }

            // Vents must be at least 10 world units apart, measured between cell world positions
            // rather than grid indices.
            bool tooCloseToPrevVent = false;
            foreach (var cell in spawnedCells)
            {
                if (UnityEngine.Vector3.Distance(currCell.WorldPosition, cell.WorldPosition) < 10f)
                {
                    tooCloseToPrevVent = true;
                }
            }

            if (tooCloseToPrevVent)
            {
                continue;
            }


            try
            {
                // Entities are collected into a separate list before destroying them, so the
                // destruction loop does not iterate the layer lists it is clearing.
                List<GameEntity> entsToDestroy = new List<GameEntity>();
                if (currCell.GetCellLayer(Enums.ECellLayer.Ground).Entities.Count > 0)
                {
                    entsToDestroy.AddRange(currCell.GetCellLayer(Enums.ECellLayer.Ground).Entities);
                }

                if (currCell.GetCellLayer(Enums.ECellLayer.Structure).Entities.Count > 0)
                {
                    entsToDestroy.AddRange(currCell.GetCellLayer(Enums.ECellLayer.Structure).Entities);
                }

                foreach (var ent in entsToDestroy)
                {
                    ent.Destroy();
                }

                GameEntity floor = MF.Core.GM.DB.GetInstanceOf("floor_thermalvent") as GameEntity;
                floor.PlaceEntity(currCell, false);
                currCell.UpdateVisuals(false, false);
            }
            catch (Exception e)
            {
                // Any failure while placing stops the whole loop rather than retrying, so fewer
                // vents than planned may exist afterwards.
                Debug.Log(this + " :: Error spawning thermal vents. Error: " + e.ToString());
                break;
            }

            spawnedCells.Add(currCell);
            currSpawned += 1;
        }
    }

    /// <summary>
    /// A cell qualifies for a vent only if it holds a "floor_dirt" entity and has nothing in its
    /// Floor layer. Its Structure layer must also be empty or contain "cs_dirt".
    /// </summary>
    bool PostLoadValidVentCell(Cell c)
    {
        if (c.FindGameEntity("floor_dirt") == null)
        {
            return false;
        }

        if (c.GetCellLayer(Enums.ECellLayer.Floor).EntityCount > 0)
        {
            return false;
        }

        if (c.GetCellLayer(Enums.ECellLayer.Structure).EntityCount > 0 && c.FindGameEntity("cs_dirt") == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the natural layer in stages, all driven by one CellularAutomata whose alive/dead
    /// types are swapped between runs. The first run produces Dirt caves in DirtSolid and replaces
    /// the whole map. Every later run produces its own grid, and only selected tiles are merged
    /// into the map, so later layers never overwrite earlier open ground.
    /// </summary>
    private void SpawnNatural()
    {
        _caveTileGroups.Clear();
        WorldGen.CellularAutomata cellularAutomata =
            new WorldGen.CellularAutomata(_mapData, WorldGen.WorldGenTile.TileType.Dirt,
                WorldGen.WorldGenTile.TileType.DirtSolid);
        _mapData.Tiles = cellularAutomata.Run(_caveIterations, _caveFrequency);
        // Must run right after the cave pass and before water is merged, so the groups contain
        // only plain Dirt tiles.
        FloodFillCaves();

        bool isWater = false;

        cellularAutomata.SetAliveDead(WorldGen.WorldGenTile.TileType.Water, WorldGen.WorldGenTile.TileType.DirtSolid);
        WorldGen.WorldGenTile[,] waterTiles = cellularAutomata.Run(_waterIterations, _waterFrequency);

        // merge the water into the open dirt tiles.
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var waterTile = waterTiles[x, y];
                var tile = _mapData[x, y];
                // Water lands only where the cave pass left open Dirt, so water never appears
                // inside solid rock.
                if (tile.Type == WorldGen.WorldGenTile.TileType.Dirt && waterTile.Type == WorldGen.WorldGenTile.TileType.Water)
                {
                    tile.Type = WorldGen.WorldGenTile.TileType.Water;
                    isWater = true;
                }
            }
        }

        // Fallback when no water overlapped a cave. Each of three rounds floods the first group
        // that is at or above the threshold (48, 32, then 16 tiles). The break leaves only the
        // group loop, and a group that was already flooded can be picked again.
        if (!isWater)
        {
            int minCaveSize = _minCaveSize;
            int numIterations = 3;

            for (int i = 0; i < numIterations; i++)
            {
                foreach (var caveGroup in _caveTileGroups)
                {
                    if (caveGroup.Count >= minCaveSize)
                    {
                        foreach (var tile in caveGroup)
                        {
                            tile.Type = WorldGen.WorldGenTile.TileType.Water;
                        }

                        break;
                    }
                }

                minCaveSize -= _minCaveSize / numIterations;
            }
        }


        // Sand, iron, coal and copper each replace only tiles that are still DirtSolid. Because
        // iron is merged first, then coal, then copper, an overlap goes to the earlier layer.
        cellularAutomata.SetAliveDead(WorldGen.WorldGenTile.TileType.Sand, WorldGen.WorldGenTile.TileType.DirtSolid);
        WorldGen.WorldGenTile[,] sandTiles = cellularAutomata.Run(_sandIterations, _sandFrequency);
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var sandTile = sandTiles[x, y];
                if (_mapData[x, y].Type == WorldGen.WorldGenTile.TileType.DirtSolid &&
                    sandTile.Type == WorldGen.WorldGenTile.TileType.Sand)
                {
                    _mapData[x, y].Type = WorldGen.WorldGenTile.TileType.Sand;
                }
            }
        }

        // ores ======================================================
        // iron
        cellularAutomata.SetAliveDead(WorldGen.WorldGenTile.TileType.IronOre, WorldGen.WorldGenTile.TileType.DirtSolid);
        WorldGen.WorldGenTile[,] ironOreTiles = cellularAutomata.Run(_ironOreIterations, _ironOreFrequency);
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var ironOreTile = ironOreTiles[x, y];
                if (_mapData[x, y].Type == WorldGen.WorldGenTile.TileType.DirtSolid &&
                    ironOreTile.Type == WorldGen.WorldGenTile.TileType.IronOre)
                {
                    _mapData[x, y].Type = WorldGen.WorldGenTile.TileType.IronOre;
                }
            }
        }

        // coal
        cellularAutomata.SetAliveDead(WorldGen.WorldGenTile.TileType.Coal, WorldGen.WorldGenTile.TileType.DirtSolid);
        WorldGen.WorldGenTile[,] coalOreTiles = cellularAutomata.Run(_coalOreIterations, _coalOreFrequency);
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var coalOreTile = coalOreTiles[x, y];
                if (_mapData[x, y].Type == WorldGen.WorldGenTile.TileType.DirtSolid &&
                    coalOreTile.Type == WorldGen.WorldGenTile.TileType.Coal)
                {
                    _mapData[x, y].Type = WorldGen.WorldGenTile.TileType.Coal;
                }
            }
        }

        // copper
        cellularAutomata.SetAliveDead(WorldGen.WorldGenTile.TileType.CopperOre, WorldGen.WorldGenTile.TileType.DirtSolid);
        WorldGen.WorldGenTile[,] copperOreTiles = cellularAutomata.Run(_copperOreIterations, _copperOreFrequency);
        for (int x = 0; x < _mapData.Size.x; x++)
        {
            for (int y = 0; y < _mapData.Size.y; y++)
            {
                var copperOreTile = copperOreTiles[x, y];
                if (_mapData[x, y].Type == WorldGen.WorldGenTile.TileType.DirtSolid &&
                    copperOreTile.Type == WorldGen.WorldGenTile.TileType.CopperOre)
                {
                    _mapData[x, y].Type = WorldGen.WorldGenTile.TileType.CopperOre;
                }
            }
        }
    }

    /// <summary>
    /// Turns randomly drawn Dirt or DirtSolid tiles into ThermalVent, at least 4 tiles from the
    /// edges. Vents stay out of the starting area and at least 10 tiles apart from each other.
    /// Draws that fail a rule are retried until the target count is reached.
    /// </summary>
    private void SpawnThermalVents()
    {
        // About one vent per 25 tiles of map width, truncated.
        int targetVentSpawn = (int)(_mapData.Size.x * 0.04f);
        int currVentSpawned = 0;
        int minVentDistance = 10;

        List<WorldGen.WorldGenTile> spawnedTiles = new List<WorldGen.WorldGenTile>();

        while (currVentSpawned < targetVentSpawn)
        {
            int x = UnityEngine.Random.Range(4, _mapData.Size.x - 4);
            int y = UnityEngine.Random.Range(4, _mapData.Size.y - 4);

            var tile = _mapData[x, y];
            if (tile != null)
            {
                if (_startingAreaTiles.Tiles.Contains(tile))
                {
                    continue;
                }

                bool tooCloseToPrevVent = false;
                foreach (var prevTile in spawnedTiles)
                {
                    if (IntVec2.Distance(new IntVec2(tile.X, tile.Y), new IntVec2(prevTile.X, prevTile.Y)) <
                        minVentDistance)
                    {
                        tooCloseToPrevVent = true;
                        break;
                    }
                }

                if (tooCloseToPrevVent)
                {
                    continue;
                }

                // Tiles of any other type, such as water, sand, ore or room floors, are skipped
                // without counting as a placed vent.
                if (tile.Type == WorldGen.WorldGenTile.TileType.Dirt ||
                    tile.Type == WorldGen.WorldGenTile.TileType.DirtSolid)
                {
                    tile.Type = WorldGen.WorldGenTile.TileType.ThermalVent;
                    currVentSpawned += 1;
                }
            }
        }
    }

    /// <summary>
    /// Fills `_rooms` with a count scaled by map width; the upper bound is exclusive, hence the +1.
    /// Each candidate room gets a random size and corner. It is kept only if it lies fully inside
    /// the map and stays at least one tile away from earlier rooms and the starting area.
    /// </summary>
    private void SpawnRandomRooms()
    {
        float sizeMod = (float)_mapData.Size.x / 100f;
        _rooms = new WorldGenRoom[UnityEngine.Random.Range(Mathf.RoundToInt(minRooms * sizeMod),
            Mathf.RoundToInt(maxRooms * sizeMod) + 1)];
        int currPlacedRooms = 0;
        int roomTypeIndex = 0;
        while (currPlacedRooms < _rooms.Length)
        {
            int width = UnityEngine.Random.Range(minRoomSize, maxRoomSize + 1);
            int height = UnityEngine.Random.Range(minRoomSize, maxRoomSize + 1);
            int x = UnityEngine.Random.Range(0, _mapData.Size.x);
            int y = UnityEngine.Random.Range(0, _mapData.Size.y);

            if (roomTypeIndex == _rndRoomTypes.Length)
            {
                roomTypeIndex = 0;
            }

            var roomType = _rndRoomTypes[roomTypeIndex];
            WorldGenRoom newRoom = new WorldGenRoom(x, y, width, height, roomType);
            // Check boundaries and overlaps with other rooms
            if (RoomOutOfMap(newRoom) || PreviousRoomOverlaps(newRoom, currPlacedRooms))
            {
                continue;
            }

            // Add room to list
            _rooms[currPlacedRooms] = newRoom;
            currPlacedRooms++;
            // The type index advances only on successful placement, so the accepted rooms take the
            // seven types in strict rotation.
            roomTypeIndex++;
        }
    }

    /// <summary>
    /// The room's far edges may equal the map size but not exceed it. On a 100-wide map, x = 95
    /// with width 6 gives 101 and is rejected, while width 5 gives 100 and fits.
    /// </summary>
    private bool RoomOutOfMap(WorldGenRoom newRoom)
    {
        if (newRoom.Rect.x < 0 || newRoom.Rect.x + newRoom.Rect.width > _mapData.Size.x || newRoom.Rect.y < 0 ||
            newRoom.Rect.y + newRoom.Rect.height > _mapData.Size.y)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks only the first `index` slots, which are the rooms already placed, then the starting
    /// area.
    /// </summary>
    private bool PreviousRoomOverlaps(WorldGenRoom newRoom, int index)
    {
        // we use 1 tile margin so new room does not touch existing room
        for (int i = 0; i < index; i++)
        {
            if (newRoom.Overlaps(1, _rooms[i].Rect))
            {
                return true;
            }
        }
        if (newRoom.Overlaps(1, _primaryAreaRoom.Rect))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// this will spawn the player's facility, no check on blocking tiles
    /// </summary>
    private void SpawnStartingFacility()
    {
        // Lays out the start area at a random corner (minX, minY): a 10x13 hallway, two 6x7 rooms
        // starting at column +9, the elevator, the power devices and two east-facing doors.
        int sizeX = 10;
        int sizeY = 13;
        // The corner stays at least 17 tiles from the low edges and 19 from the high edges; on a
        // 100-wide map minX is in 17..81.
        int minX = UnityEngine.Random.Range(17, _mapData.Size.x - 18);
        int minY = UnityEngine.Random.Range(17, _mapData.Size.y - 18);
        // Hallway centre at (minX + 5, minY + 6); the elevator goes here, and the camera starts
        // here.
        var playerStartTile = _mapData[minX + sizeX / 2, minY + sizeY / 2];
        _primaryAreaRoom = new WorldGenRoom(minX, minY, 17, 13, WorldGen.WorldGenTile.TileType.HallFloor);
        _cameraStartPosition =
            new Vector3(playerStartTile.X, 0f, playerStartTile.Y);
        var mainHall = _mapData[minX, minY];

        var bioRefinerRoomSpawner = _mapData[minX + 9, minY];
        var genRoomSpawner = _mapData[minX + 9, minY + 6];
        var bioRefinerSpawn = _mapData[bioRefinerRoomSpawner.X + 3, bioRefinerRoomSpawner.Y + 2];
        var genSpawn = _mapData[genRoomSpawner.X + 3, genRoomSpawner.Y + 1];

        var chargePad = _mapData[genRoomSpawner.X + 4, genRoomSpawner.Y + 1];
        // Runs a conduit along column minX + 12 from the bio refiner (row minY + 2) down to the
        // generator (row minY + 7), linking them.
        for (int i = bioRefinerSpawn.Y; i <= genSpawn.Y; i++)
        {
            _mapData[bioRefinerSpawn.X, i].AddEntity("power_conduit");
        }


        // Healing Bay
        WorldGenRoom healingBay =
            new WorldGenRoom(bioRefinerRoomSpawner.X, bioRefinerRoomSpawner.Y, 6, 7, WorldGen.WorldGenTile.TileType.EngineerFloor);
        // Start-area rooms use much lower wear values (0.05 here, 0 for the hallway) than the
        // random ruins, whose wear is at least 0.4 by default.
        healingBay.Apply(_mapData, 0.05f, 0.77f, 0.9f);
        _startingAreaTiles.Tiles.AddRange(healingBay.Tiles);
        // so we can spawn/have spawned our healing bay and can heal up
        bioRefinerSpawn.AddEntity("bio_refiner");

        // Power Room
        WorldGenRoom powerRoom =
            new WorldGenRoom(genRoomSpawner.X, genRoomSpawner.Y, 6, 7, WorldGen.WorldGenTile.TileType.UtilitiesFloor);
        powerRoom.Apply(_mapData, 0.05f, 0.77f, 0.9f);
        _startingAreaTiles.Tiles.AddRange(powerRoom.Tiles);
        genSpawn.AddEntity("power_generator");
        chargePad.AddEntity("charge_pad");
        chargePad.AddEntity("power_conduit");

        //starting hallway
        WorldGenRoom sh = new WorldGenRoom(mainHall.X, mainHall.Y, 10, 13, WorldGen.WorldGenTile.TileType.HallFloor);
        sh.Apply(_mapData, 0f, 0.77f, 0.9f);
        _startingAreaTiles.Tiles.AddRange(sh.Tiles);

        playerStartTile.AddEntity("elevator");
        _mapData[playerStartTile.X, playerStartTile.Y - 1].AddEntity("start_supply_cannister");

        // The door tiles are set after all three Apply calls, so whatever type those calls left at
        // column minX + 9 is replaced by HallFloor under each door.
        _mapData[mainHall.X + 9, mainHall.Y + 3].Type = WorldGen.WorldGenTile.TileType.HallFloor;
        _mapData[mainHall.X + 9, mainHall.Y + 3].AddEntity("door_single", Enums.EFacingDirection.East);

        _mapData[mainHall.X + 9, mainHall.Y + 9].Type = WorldGen.WorldGenTile.TileType.HallFloor;
        _mapData[mainHall.X + 9, mainHall.Y + 9].AddEntity("door_single", Enums.EFacingDirection.East);
    }

    /// <summary>
    /// Spawns stasis capsules and inactive robots from the world settings. When the settings are
    /// missing, it logs an error and uses 4 capsules and 3 robots.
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
    /// Places up to numToSpawn copies of entityID in up to 1000 random draws; if the attempts run
    /// out, fewer are placed, and no error is reported.
    /// </summary>
    private void SpawnMissingColonists(string entityID, int numToSpawn)
    {
        if (numToSpawn == 0)
        {
            return;
        }

        int currSpawned = 0;
        int maxSpawnAttempts = 1000;
        // Spacing shrinks as the count grows. Integer width / count is scaled by 0.9 and floored:
        // on a 100-wide map, 4 capsules need 22 tiles between them and 3 robots need 29.
        int minSpawnRadii = Mathf.FloorToInt(_mapData.Size.x / numToSpawn * 0.9f);
        int attempts = 0;
        List<WorldGen.WorldGenTile> spawnedTiles = new List<WorldGen.WorldGenTile>();
        while (currSpawned < numToSpawn && attempts < maxSpawnAttempts)
        {
            attempts++;
            // Draws stay at least two tiles from every edge before the four neighbours are read.
            int x = UnityEngine.Random.Range(2, _mapData.Size.x - 2);
            int y = UnityEngine.Random.Range(2, _mapData.Size.y - 2);

            var tile = _mapData[x, y];

            bool tooCloseToPrevVent = false;
            foreach (var prevTile in spawnedTiles)
            {
                if (IntVec2.Distance(new IntVec2(tile.X, tile.Y), new IntVec2(prevTile.X, prevTile.Y)) <
                    minSpawnRadii)
                {
                    tooCloseToPrevVent = true;
                    break;
                }
            }

            if (tooCloseToPrevVent)
            {
                continue;
            }

            if (_startingAreaTiles.Tiles.Contains(tile))
            {
                continue;
            }

            bool tileOkay = false;
            // A tile needs to be empty Dirt with no orthogonal neighbour already holding the same
            // entity.
            if (tile.Type == WorldGen.WorldGenTile.TileType.Dirt && tile.CellEntities.Count == 0 && !tile.North.HasEntity(entityID) &&
                !tile.East.HasEntity(entityID) && !tile.West.HasEntity(entityID) && !tile.South.HasEntity(entityID))
            {
                tileOkay = true;
            }

            // After 100 attempts, empty DirtSolid tiles are accepted too, so maps with little open
            // ground can still be filled.
            if (!tileOkay && attempts > 100 && tile.Type == WorldGen.WorldGenTile.TileType.DirtSolid &&
                tile.CellEntities.Count == 0 && !tile.North.HasEntity(entityID) && !tile.East.HasEntity(entityID) &&
                !tile.West.HasEntity(entityID) && !tile.South.HasEntity(entityID))
            {
                tileOkay = true;
            }

            if (tileOkay)
            {
                tile.AddEntity(entityID);
                spawnedTiles.Add(tile);
                currSpawned += 1;
            }
        }
    }

    /// <summary>
    /// Places numToSpawnEach of each cannister kind on ground or ore tiles. One spacing list covers
    /// all kinds, so the distance rule applies between different kinds as well.
    /// </summary>
    private void SpawnItemChests()
    {
        List<GameData> itemTypesToSpawn = new List<GameData>();

        itemTypesToSpawn.Add(Singleton<GameManager>.Instance.GameDataDB.FindGameData("organics_cannister"));
        itemTypesToSpawn.Add(Singleton<GameManager>.Instance.GameDataDB.FindGameData("tech_cannister"));
        itemTypesToSpawn.Add(Singleton<GameManager>.Instance.GameDataDB.FindGameData("minerals_cannister"));
        itemTypesToSpawn.Add(Singleton<GameManager>.Instance.GameDataDB.FindGameData("food_cannister"));

        List<WorldGen.WorldGenTile> spawnedTiles = new List<WorldGen.WorldGenTile>();

        // Scales by width only; with the default multiplier of 12 a 100-wide map gets 12 per kind,
        // 48 in total.
        int numToSpawnEach = Mathf.RoundToInt(_itemChestCountMultiplier * (_mapData.Size.x / 100f));
        // Once a kind's attempt counter reaches 2000, the occupied-tile and distance checks are
        // ignored, and only the tile-type check still applies.
        int radSearchCutOff = 2000;
        int minItemSpawnDis = _minItemChestDistance;
        // Water, sand, vents and room floors are excluded, so cannisters from this pass land only
        // in open or solid ground and ore.
        List<WorldGen.WorldGenTile.TileType> validSpawnTypes = new List<WorldGen.WorldGenTile.TileType>();
        validSpawnTypes.Add(WorldGen.WorldGenTile.TileType.Dirt);
        validSpawnTypes.Add(WorldGen.WorldGenTile.TileType.DirtSolid);
        validSpawnTypes.Add(WorldGen.WorldGenTile.TileType.IronOre);
        validSpawnTypes.Add(WorldGen.WorldGenTile.TileType.Coal);
        validSpawnTypes.Add(WorldGen.WorldGenTile.TileType.CopperOre);
        foreach (var itemType in itemTypesToSpawn)
        {
            // The attempt counter is reset for each cannister kind, so each kind gets its own 2000
            // strict attempts.
            int spawnAttempts = 0;
            int currSpawned = 0;
            while (currSpawned < numToSpawnEach)
            {
                int x = UnityEngine.Random.Range(1, _mapData.Size.x - 1);
                int y = UnityEngine.Random.Range(1, _mapData.Size.y - 1);

                var tile = _mapData[x, y];

                spawnAttempts += 1;
                if (validSpawnTypes.Contains(tile.Type) == false)
                {
                    continue;
                }

                // Avoids stacking a cannister on a tile that already holds any cannister kind,
                // including those spawned by ApplyRuinedRooms.
                bool skipRadCheck = false;
                foreach (var previtem in itemTypesToSpawn)
                {
                    if (tile.HasEntity(previtem.Name))
                    {
                        skipRadCheck = true;
                        break;
                    }
                }

                if (skipRadCheck && spawnAttempts < radSearchCutOff)
                {
                    continue;
                }

                // can spawn is true so we are more forceful finding a place to spawn once it hits a certain number.
                // Otherwise most of the items spawn in top left corner
                bool tooCloseToPrevVent = false;
                foreach (var prevTile in spawnedTiles)
                {
                    if (IntVec2.Distance(new IntVec2(tile.X, tile.Y), new IntVec2(prevTile.X, prevTile.Y)) <
                        minItemSpawnDis)
                    {
                        tooCloseToPrevVent = true;
                        break;
                    }
                }

                if (tooCloseToPrevVent && spawnAttempts < radSearchCutOff)
                {
                    continue;
                }

                tile.AddEntity(itemType.Name);
                spawnedTiles.Add(tile);

                currSpawned += 1;
            }
        }
    }

    /// <summary>
    /// Draws per-room wear and emptiness values and applies each room hidden. It then adds
    /// cannisters according to floor type. Rooms with UtilitiesFloor or RecreationFloor match no
    /// case and get no cannisters here.
    /// </summary>
    private void ApplyRuinedRooms()
    {
        foreach (var room in _rooms)
        {
            float floorWear = UnityEngine.Random.Range(minRuinsFloorWear, maxRuinsFloorWear);
            float minEmpty = UnityEngine.Random.Range(0.3f, 0.5f);
            // Empty bounds are drawn per room, min from 0.3–0.5 and max from 0.6–0.75, so the
            // minimum is always below the maximum.
            float maxEmpty = UnityEngine.Random.Range(0.6f, 0.75f);
            room.Apply(_mapData, floorWear, minEmpty, maxEmpty, visible: false);

            string[] canisters = new string[] { "tech_cannister", "minerals_cannister", "organics_cannister", "food_cannister" };

            switch (room.FloorType)
            {
                case WorldGen.WorldGenTile.TileType.ScienceFloor:
                    {
                        // The last two arguments are the bounds handed to SpawnEntities, and the
                        // full cannister list is passed with each call.
                        room.SpawnEntities(_mapData, "tech_cannister", canisters, 1, 3);
                        break;
                    }

                case WorldGen.WorldGenTile.TileType.EngineerFloor:
                    {
                        room.SpawnEntities(_mapData, "tech_cannister", canisters, 0, 2);
                        room.SpawnEntities(_mapData, "minerals_cannister", canisters, 1, 3);
                        break;
                    }

                case WorldGen.WorldGenTile.TileType.HallFloor:
                    {
                        room.SpawnEntities(_mapData, "tech_cannister", canisters, 0, 1);
                        room.SpawnEntities(_mapData, "minerals_cannister", canisters, 0, 2);
                        room.SpawnEntities(_mapData, "organics_cannister", canisters, 0, 2);
                        break;
                    }

                case WorldGen.WorldGenTile.TileType.BedroomFloor:
                    {
                        room.SpawnEntities(_mapData, "food_cannister", canisters, 0, 1);
                        break;
                    }

                case WorldGen.WorldGenTile.TileType.KitchenFloor:
                    {
                        room.SpawnEntities(_mapData, "food_cannister", canisters, 1, 3);
                        room.SpawnEntities(_mapData, "organics_cannister", canisters, 0, 2);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Collects each 4-way connected region of Dirt tiles into its own list, replacing
    /// `_caveTileGroups` entirely.
    /// </summary>
    void FloodFillCaves()
    {
        _caveTileGroups = FloodFill.FloodGroup(_mapData.Tiles, t=> t.Type == WorldGen.WorldGenTile.TileType.Dirt,  t=> t.Type == WorldGen.WorldGenTile.TileType.Dirt);
       
    }

    /// <summary>
    /// A single step of a stack-driven fill. It skips tiles that are already filled or not Dirt,
    /// otherwise adds the tile to the group, marks it, and pushes each unfilled Dirt neighbour for
    /// a later step.
    /// </summary>
    void FloodFillCaves(WorldGen.WorldGenTile tile, ref WorldGen.WorldGenTileGroup tGroup,
        ref Stack<WorldGen.WorldGenTile> stack)
    {
        if (tile.FloodFilled)
        {
            return;
        }

        if (tile.Type != WorldGen.WorldGenTile.TileType.Dirt)
        {
            return;
        }

        tGroup.Tiles.Add(tile);
        tile.FloodFilled = true;

        if (tile.North != null && !tile.North.FloodFilled && tile.North.Type == WorldGen.WorldGenTile.TileType.Dirt)
        {
            stack.Push(tile.North);
        }

        if (tile.East != null && !tile.East.FloodFilled && tile.East.Type == WorldGen.WorldGenTile.TileType.Dirt)
        {
            stack.Push(tile.East);
        }

        if (tile.South != null && !tile.South.FloodFilled && tile.South.Type == WorldGen.WorldGenTile.TileType.Dirt)
        {
            stack.Push(tile.South);
        }

        if (tile.West != null && !tile.West.FloodFilled && tile.West.Type == WorldGen.WorldGenTile.TileType.Dirt)
        {
            stack.Push(tile.West);
        }
    }
}
