/*
 * Generates a cave map by layering cellular-automaton runs on the shared tile grid: a dirt and
 * solid-dirt base, water in the largest flood-filled caves, dirt shores, then iron, coal and
 * copper patches. Each overlay runs on its own grid and is copied onto _worldGenData only where
 * its rules allow, so their order decides which type wins. A starting facility is then stamped
 * over the terrain, colonists and inventory come from world settings, and ApplyToCells ends the
 * run.
 */
using static Enums;
using System.Collections.Generic;
using UnityEngine;

namespace WorldGen
{
    public class WorldGen_Experiment1 : WorldGeneratorBase
    {
        private List<WorldGenTileGroup> _caveTiles;
        private int _minCaveSize;

        //-----------------------------------------------------------------------

        public WorldGen_Experiment1()
        {
            _caveTiles = new List<WorldGenTileGroup>();
            _minCaveSize = 48;
        }

        public override void Generate(int seed, int sizeX, int sizeY)
        {
            base.Generate(seed, sizeX, sizeY);

            // Base layout of open dirt and solid dirt
            CellularAutomata automata = new CellularAutomata(_worldGenData, WorldGenTile.TileType.Dirt, WorldGenTile.TileType.DirtSolid);
            _worldGenData.Tiles = automata.Run(3, 0.51f);

            FloodFillCaves();

            // Flood the largest caves, lowering the size limit until at least one cave qualifies
            bool flooded = false;
            int caveSizeLimit = _minCaveSize;
            // Each pass floods every cave at or above the limit, not only the largest. With a
            // largest cave of 30 tiles, the passes at 48 and 38 flood nothing, and the pass at 28
            // floods every cave of 28 tiles or more.
            while (true)
            {
                foreach (WorldGenTileGroup cave in _caveTiles)
                {
                    if (cave.Tiles.Count >= caveSizeLimit)
                    {
                        foreach (WorldGenTile tile in cave.Tiles)
                            tile.Type = WorldGenTile.TileType.Water;

                        flooded = true;
                    }
                }

                if (flooded)
                    break;

                caveSizeLimit -= 10;
            }

            // Shore lines
            automata.SetAliveDead(WorldGenTile.TileType.Water, WorldGenTile.TileType.DirtSolid);
            // The shore run uses its own grid: a water tile becomes dirt wherever that grid says
            // solid dirt, so water the run rejects turns into dirt rather than solid dirt.
            WorldGenTile[,] waterTiles = automata.Run(3, 0.71f);
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    WorldGenTile waterTile = waterTiles[x, y];
                    WorldGenTile tile = _worldGenData[x, y];
                    if (waterTile.Type == WorldGenTile.TileType.DirtSolid && tile.Type == WorldGenTile.TileType.Water)
                        tile.Type = WorldGenTile.TileType.Dirt;
                }
            }

            // Iron ore inside solid dirt
            automata.SetAliveDead(WorldGenTile.TileType.IronOre, WorldGenTile.TileType.DirtSolid);
            WorldGenTile[,] ironTiles = automata.Run(2, 0.42f);
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    WorldGenTile ironTile = ironTiles[x, y];
                    // Iron is copied only onto tiles that are still solid dirt, never onto water
                    // or dirt.
                    if (_worldGenData[x, y].Type == WorldGenTile.TileType.DirtSolid && ironTile.Type == WorldGenTile.TileType.IronOre)
                        _worldGenData[x, y].Type = WorldGenTile.TileType.IronOre;
                }
            }

            // Coal
            automata.SetAliveDead(WorldGenTile.TileType.Coal, WorldGenTile.TileType.DirtSolid);
            WorldGenTile[,] coalTiles = automata.Run(2, 0.41f);
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    // Coal here and copper below are copied with no check on the current type, so
                    // they can cover water, dirt or iron; copper comes last and wins on shared
                    // tiles.
                    if (coalTiles[x, y].Type == WorldGenTile.TileType.Coal)
                        _worldGenData[x, y].Type = WorldGenTile.TileType.Coal;
                }
            }

            // Copper ore
            automata.SetAliveDead(WorldGenTile.TileType.CopperOre, WorldGenTile.TileType.DirtSolid);
            WorldGenTile[,] copperTiles = automata.Run(2, 0.41f);
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    if (copperTiles[x, y].Type == WorldGenTile.TileType.CopperOre)
                        _worldGenData[x, y].Type = WorldGenTile.TileType.CopperOre;
                }
            }

            // The facility goes after the terrain so its rooms overwrite it, and before colonist
            // placement, which then skips room floors because they are neither dirt nor solid
            // dirt.
            SpawnStartingFacility();
            SpawnStartingConditions();
            ApplyToCells();
        }

        private void SpawnStartingFacility()
        {
            int hallWidth = 10;
            int hallHeight = 13;
            // Integer Range excludes its maximum, so startX spans 17 to width - 19. The furthest x
            // used, startX + 14, stays four tiles inside the far edge, and startY + 12 stays six
            // inside.
            int startX = Random.Range(17, _worldGenData.Size.x - 18);
            int startY = Random.Range(17, _worldGenData.Size.y - 18);

            // Elevator in the middle of the hall
            WorldGenTile elevatorTile = _worldGenData[startX + hallWidth / 2, startY + hallHeight / 2];
            elevatorTile.Type = WorldGenTile.TileType.Dirt;
            elevatorTile.AddEntity("elevator", EFacingDirection.North);
            _startTile = elevatorTile;

            WorldGenTile hallTile = _worldGenData[startX, startY];
            // Side rooms start on the hall's last column (startX+9). The engineer room covers rows
            // startY to startY+6 and the utilities room covers startY+6 to startY+12, so they
            // share one row. The refiner lands at (startX+12, startY+2), the generator at
            // (startX+12, startY+7), and the charge pad one further right.
            WorldGenTile engineerTile = _worldGenData[startX + 9, startY];
            WorldGenTile utilitiesTile = _worldGenData[startX + 9, startY + 6];
            WorldGenTile refinerTile = _worldGenData[engineerTile.X + 3, engineerTile.Y + 2];
            WorldGenTile generatorTile = _worldGenData[utilitiesTile.X + 3, utilitiesTile.Y + 1];
            WorldGenTile chargePadTile = _worldGenData[utilitiesTile.X + 4, utilitiesTile.Y + 1];

            // Conduit from refiner to generator
            for (int y = refinerTile.Y; y < generatorTile.Y; y++)
                _worldGenData[refinerTile.X, y].AddEntity("power_conduit", EFacingDirection.North);

            // buildRoom only sets types and visibility, so entities placed first stay in place,
            // such as the conduit on x = startX+12 from startY+2 to startY+6.
            buildRoom(engineerTile, 6, 7, WorldGenTile.TileType.EngineerFloor);
            refinerTile.AddEntity("bio_refiner", EFacingDirection.North);

            buildRoom(utilitiesTile, 6, 7, WorldGenTile.TileType.UtilitiesFloor);
            generatorTile.AddEntity("power_generator", EFacingDirection.North);
            chargePadTile.AddEntity("charge_pad", EFacingDirection.North);

            // Built last so its right column overwrites the side rooms' left columns; the doors at
            // rows 3 and 9 then open into the engineer and utilities rooms.
            buildRoom(hallTile, hallWidth, hallHeight, WorldGenTile.TileType.HallFloor);

            // Doors into the side rooms
            _worldGenData[hallTile.X + 9, hallTile.Y + 3].Type = WorldGenTile.TileType.HallFloor;
            _worldGenData[hallTile.X + 9, hallTile.Y + 3].AddEntity("door_single", EFacingDirection.East);
            _worldGenData[hallTile.X + 9, hallTile.Y + 9].Type = WorldGenTile.TileType.HallFloor;
            _worldGenData[hallTile.X + 9, hallTile.Y + 9].AddEntity("door_single", EFacingDirection.East);
        }

        private void SpawnStartingConditions()
        {
            GDWorldSettings settings = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDWorldSettings>("gnormal_start", false);
            // The fallback adds to the current _inventory, whereas found settings replace it
            // outright below.
            if (settings == null)
            {
                Debug.LogError(this + " :: Error Generating Start Conditions. Unable To Find Start Conditions With Name: 'gnormal_start'");

                // Fallback start
                SpawnMissingColonists("stasis_capsule", 4);
                SpawnMissingColonists("inactive_robot", 3);
                _inventory.IncrementItem("res_steel", 20);
                _inventory.IncrementItem("meal_simple", 10);
                _inventory.IncrementItem("res_coalore", 10);
                return;
            }

            foreach (KeyValuePair<string, int> colonist in settings.MissingColonists)
                SpawnMissingColonists(colonist.Key, colonist.Value);

            _inventory = settings.StartInventory.Clone();
        }

        /// <summary>
        /// Places up to numToSpawn copies of entityID on random tiles at least two tiles from every
        /// border and gives up after 1000 attempts, so fewer can be placed. A tile qualifies when
        /// it has no entities and no north, east, south or west neighbour holds the same ID.
        /// Attempts 0 to 50 also require dirt; later attempts accept solid dirt too.
        /// </summary>
        private void SpawnMissingColonists(string entityID, int numToSpawn)
        {
            if (numToSpawn == 0)
                return;

            int spawned = 0;
            int maxAttempts = 1000;
            for (int attempt = 0; spawned < numToSpawn && attempt < maxAttempts; attempt++)
            {
                int x = Random.Range(2, _worldGenData.Size.x - 2);
                int y = Random.Range(2, _worldGenData.Size.y - 2);
                WorldGenTile tile = _worldGenData[x, y];

                bool noNeighborSpawned = !tile.North.HasEntity(entityID) && !tile.East.HasEntity(entityID) && !tile.West.HasEntity(entityID) && !tile.South.HasEntity(entityID);

                // Prefer open ground
                bool canSpawn = tile.Type == WorldGenTile.TileType.Dirt && tile.CellEntities.Count == 0 && noNeighborSpawned;

                // After some attempts accept solid dirt as well
                if (!canSpawn && attempt > 50 && tile.Type == WorldGenTile.TileType.DirtSolid && tile.CellEntities.Count == 0 && noNeighborSpawned)
                    canSpawn = true;

                if (canSpawn)
                {
                    tile.AddEntity(entityID, EFacingDirection.North);
                    spawned++;
                }
            }
        }

        /// <summary>
        /// Stamps a width × height rectangle starting at topLeftTile. Each border tile rolls 77%
        /// metal wall, 13% damaged wall and 10% keeps its current type, while inner tiles take
        /// floorType. Every tile in the rectangle gets FOWVisible set.
        /// </summary>
        private void buildRoom(WorldGenTile topLeftTile, int width, int height, WorldGenTile.TileType floorType)
        {
            for (int x = topLeftTile.X; x < topLeftTile.X + width; x++)
            {
                for (int y = topLeftTile.Y; y < topLeftTile.Y + height; y++)
                {
                    if (_worldGenData[x, y] == null)
                        continue;

                    bool isEdge = x == topLeftTile.X || x == topLeftTile.X + (width - 1) || y == topLeftTile.Y || y == topLeftTile.Y + (height - 1);
                    if (isEdge)
                    {
                        float roll = Random.value;
                        if (roll < 0.77f)
                            _worldGenData[x, y].Type = WorldGenTile.TileType.MetalWall;
                        else if (roll < 0.9f)
                            _worldGenData[x, y].Type = WorldGenTile.TileType.MetalWallDamaged;
                    }
                    else
                    {
                        _worldGenData[x, y].Type = floorType;
                    }

                    _worldGenData[x, y].FOWVisible = true;
                }
            }
        }

        /// <summary>
        /// Groups 4-connected dirt tiles into caves using an explicit stack rather than recursion.
        /// FloodFilled marks visited tiles and is never cleared here, so each dirt tile joins one
        /// cave and later scans skip it.
        /// </summary>
        private void FloodFillCaves()
        {
            Stack<WorldGenTile> stack = new Stack<WorldGenTile>();
            for (int x = 0; x < _worldGenData.Size.x; x++)
            {
                for (int y = 0; y < _worldGenData.Size.y; y++)
                {
                    WorldGenTile tile = _worldGenData[x, y];
                    if (tile.FloodFilled)
                        continue;

                    if (tile.Type == WorldGenTile.TileType.Dirt)
                    {
                        WorldGenTileGroup cave = new WorldGenTileGroup();
                        stack.Push(tile);

                        while (stack.Count > 0)
                            FloodFillCaves(stack.Pop(), ref cave, ref stack);

                        if (cave.Tiles.Count > 0)
                            _caveTiles.Add(cave);
                    }
                }
            }
        }

        /// <summary>
        /// A tile can be pushed by two neighbours before it is popped, so the checks at the top
        /// drop repeat visits; tiles join the group only when popped.
        /// </summary>
        private void FloodFillCaves(WorldGenTile tile, ref WorldGenTileGroup tGroup, ref Stack<WorldGenTile> stack)
        {
            if (tile.FloodFilled)
                return;

            if (tile.Type != WorldGenTile.TileType.Dirt)
                return;

            tGroup.Tiles.Add(tile);
            tile.FloodFilled = true;

            if (tile.North != null && !tile.North.FloodFilled && tile.North.Type == WorldGenTile.TileType.Dirt)
                stack.Push(tile.North);
            if (tile.East != null && !tile.East.FloodFilled && tile.East.Type == WorldGenTile.TileType.Dirt)
                stack.Push(tile.East);
            if (tile.South != null && !tile.South.FloodFilled && tile.South.Type == WorldGenTile.TileType.Dirt)
                stack.Push(tile.South);
            if (tile.West != null && !tile.West.FloodFilled && tile.West.Type == WorldGenTile.TileType.Dirt)
                stack.Push(tile.West);
        }
    }
}
