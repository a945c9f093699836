/*
 * Builds a terrain map from two multi-fractal simplex noise passes over the shared _worldGenData
 * grid. The first pass normalizes heights to 0–1, bands each tile into water, dirt, solid dirt,
 * stone or iron ore, and files it in the per-type group of _tileGroups; random seeding and
 * cellular steps then grow solid dirt inside the dirt band. The second pass re-bands only
 * solid-dirt tiles into stone and ore, and SetCellData turns the final types into entities. The
 * groups must track tile types, since the helpers find and move tiles through them.
 */
using AccidentalNoise;
using static Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WorldGen
{
    class WorldGen_DefHeightMap : WorldGeneratorBase
    {
        private float _timer;

        /// <summary>
        /// Noise source for the first pass only; the second pass builds its own local fractal with
        /// 3 octaves at frequency 2.5.
        /// </summary>
        private ImplicitFractal _heightMap;

        // Thresholds ---------------------------------------------------------
        int TerrainOctaves = 4;
        double TerrainFrequency = 3.0;
        /// <summary>
        /// Upper bounds on normalized height for each band. A tile ends in the lowest band whose
        /// bound it is under, e.g. 0.10 is under Dirt (0.15) but not under Water (0.055), so it is
        /// Dirt. Ore at 1 admits every normalized height, so anything from Stone (0.82) up is ore.
        /// </summary>
        float Water = .055f;
        float Dirt = .15f;
        float DirtSolid = .65f;
        float Stone = .82f;
        float Ore = 1f;
        //-----------------------------------------------------------------------

        private Dictionary<WorldGenTile.TileType, WorldGenTileGroup> _tileGroups;

        //-----------------------------------------------------------------------

        public WorldGen_DefHeightMap()
        {
        }

        public override void Generate(int seed, int sizeX, int sizeY)
        {
            base.Generate(seed, sizeX, sizeY);

            _timer = Time.realtimeSinceStartup;

            // Rebuilt each run; a type gets a key only when a tile of it appears, so a band with
            // no tiles has no group.
            _tileGroups = new Dictionary<WorldGenTile.TileType, WorldGenTileGroup>();

            // The noise seed is drawn from Unity's random generator rather than taken from the
            // seed argument, so the map follows that generator's current state.
            _heightMap = new ImplicitFractal(FractalType.MULTI,
                BasisType.SIMPLEX,
                InterpolationType.QUINTIC,
                TerrainOctaves,
                TerrainFrequency,
                UnityEngine.Random.Range(0, Int32.MaxValue));


            // NoiseMap - GetValues ---------------------------------------------------------------------------
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    // Maps indices into noise space from 0 up to but not including 1, e.g. x = 50
                    // on a 200-wide map samples 0.25, so a larger map samples the same area more
                    // finely.
                    float dx = x / (1f * sizeX);
                    float dy = y / (1f * sizeY);

                    float columnValue = (float)_heightMap.Get(dx, dy);
                    // This pass compares against whatever Min and Max already hold; the second
                    // pass resets them before it starts.
                    if (columnValue > _worldGenData.Max)
                        _worldGenData.Max = columnValue;
                    if (columnValue < _worldGenData.Min)
                        _worldGenData.Min = columnValue;
                    _worldGenData[x, y].RawHeight = columnValue;
                }
            }

            //Normalizes the heightmap
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    float columnValue = _worldGenData[x, y].RawHeight;
                    // Example: raw -0.4 with Min -0.8 and Max 0.8 gives (-0.4 + 0.8) / 1.6 = 0.25.
                    _worldGenData[x, y].Height = (columnValue - _worldGenData.Min) / (_worldGenData.Max - _worldGenData.Min); //Normalize the data to fit between 0 and 1.

                    WorldGenTile wgTile = _worldGenData[x, y];

                    // Checks run from the highest band down and each match overwrites the last,
                    // e.g. height 0.7 becomes ore (≤ 1), then stone (< 0.82), misses solid dirt (<
                    // 0.65) and ends as stone.
                    if (wgTile.Height <= Ore)
                        wgTile.Type = WorldGenTile.TileType.IronOre;

                    if (wgTile.Height < Stone)
                        wgTile.Type = WorldGenTile.TileType.Stone;

                    if (wgTile.Height < DirtSolid)
                        wgTile.Type = WorldGenTile.TileType.DirtSolid;

                    if (wgTile.Height < Dirt)
                        wgTile.Type = WorldGenTile.TileType.Dirt;

                    if (wgTile.Height < Water)
                        wgTile.Type = WorldGenTile.TileType.Water;

                    // Add wgTile to tileGroups for post processing
                    if (!_tileGroups.ContainsKey(wgTile.Type))
                        _tileGroups.Add(wgTile.Type, new WorldGenTileGroup());

                    _tileGroups[wgTile.Type].Tiles.Add(wgTile);
                }
            }
            //----------------------------------------------------------------------------------------------------------------

            //Step1. cellular automata to clean up seperate types
            SetRandom(_tileGroups[WorldGenTile.TileType.Dirt], WorldGenTile.TileType.DirtSolid, 35);
            // SetRandom above turned about 35% of dirt into solid dirt as seeds; four cellular
            // steps then convert dirt whose NeighborCount is above 4. Both the Dirt and DirtSolid
            // groups must exist here, or the dictionary indexers throw.
            for (int i = 0; i < 4; i++)
                Cellular(WorldGenTile.TileType.Dirt, WorldGenTile.TileType.DirtSolid, 3, 4);

            // Noisemap MULTI take 2 --------------------------------------------------------------------------------------------------
            // Will use multi fratcal for additional details on the dirt solid areas
            ImplicitFractal heightMap = new ImplicitFractal(FractalType.MULTI,
                BasisType.SIMPLEX,
                InterpolationType.QUINTIC,
                3,
                2.5,
                UnityEngine.Random.Range(0, Int32.MaxValue));

            _worldGenData.Max = float.MinValue;
            _worldGenData.Min = float.MaxValue;
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    float dx = x / (1f * sizeX);
                    float dy = y / (1f * sizeY);

                    float columnValue = (float)heightMap.Get(dx, dy);
                    if (columnValue > _worldGenData.Max)
                        _worldGenData.Max = columnValue;
                    if (columnValue < _worldGenData.Min)
                        _worldGenData.Min = columnValue;
                    _worldGenData[x, y].RawHeight = columnValue;
                }
            }

            // Normalizes the heightmap
            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    WorldGenTile wgTile = _worldGenData[x, y];

                    float columnValue = _worldGenData[x, y].RawHeight;
                    // Every tile gets the new height, but only solid-dirt tiles are re-banded
                    // below; other types keep their first-pass band.
                    _worldGenData[x, y].Height = (columnValue - _worldGenData.Min) / (_worldGenData.Max - _worldGenData.Min); //Normalize the data to fit between 0 and 1.
                    bool changed = false;

                    // Dirt Solid
                    if (wgTile.Type == WorldGenTile.TileType.DirtSolid)
                    {
                        // Same cascade as the first pass: a new height of 0.82 or more ends as
                        // ore, 0.65 up to 0.82 as stone, and below 0.65 as solid dirt again.
                        // changed is set even in that last case, e.g. 0.3 passes through ore and
                        // stone first, and the tile is just moved back into its own group.
                        if (wgTile.Height <= Ore && wgTile.Type != WorldGenTile.TileType.IronOre)
                        {
                            wgTile.Type = WorldGenTile.TileType.IronOre;
                            changed = true;
                        }
                        if (wgTile.Height < Stone && wgTile.Type != WorldGenTile.TileType.Stone)
                        {
                            wgTile.Type = WorldGenTile.TileType.Stone;
                            changed = true;
                        }
                        if (wgTile.Height < DirtSolid && wgTile.Type != WorldGenTile.TileType.DirtSolid)
                        {
                            wgTile.Type = WorldGenTile.TileType.DirtSolid;
                            changed = true;
                        }
                    }

                    // Update tileGroup if type changed
                    if (changed)
                    {
                        // Remove from all tile groups
                        foreach (var tileGroup in _tileGroups)
                        {
                            // Earlier moves may have put the tile in any group, so each group is
                            // searched; List.Remove drops only the first occurrence.
                            tileGroup.Value.Tiles.Remove(wgTile);
                        }

                        // Add
                        if (!_tileGroups.ContainsKey(wgTile.Type))
                            _tileGroups.Add(wgTile.Type, new WorldGenTileGroup());

                        _tileGroups[wgTile.Type].Tiles.Add(wgTile);
                    }
                }
            }


            _timer = Time.realtimeSinceStartup;

            SetCellData();
        }

        /// <summary>
        /// Each tile in group gets a frequency-in-100 chance of becoming newtype (Range yields
        /// 0–99, so 35 means 35%) and is appended to newtype's group, which must already exist.
        /// Removal from group waits until after the loop because the list can't change while
        /// foreach walks it, and it removes every tile of newtype, not only the ones just changed.
        /// </summary>
        private void SetRandom(WorldGenTileGroup group, WorldGenTile.TileType newtype, int frequency)
        {
            foreach (var tile in group.Tiles)
            {
                int value = UnityEngine.Random.Range(0, 100);
                if (value < frequency)
                {
                    tile.Type = newtype;
                    _tileGroups[tile.Type].Tiles.Add(tile);
                }
            }

            // Remove tiles that had its type changed
            group.Tiles.RemoveAll(t => t.Type == newtype);
        }

        /// <summary>
        /// One cellular step over the whole grid, limited to tiles of maskType or aliveType. Every
        /// decision is stored in newCells before any type changes, indexed by a counter that
        /// advances only on those tiles; the second scan uses the same order and filter, so indices
        /// line up. Only mask tiles are converted: with birthRate 4, a mask tile with NeighborCount
        /// 5 becomes aliveType, one with 4 stays. Values recorded for alive tiles are not applied,
        /// so alive tiles never revert. Converted tiles then move from maskType's group to
        /// aliveType's.
        /// </summary>
        private void Cellular(WorldGenTile.TileType maskType, WorldGenTile.TileType aliveType, int deathRate, int birthRate)
        {
            bool[] newCells = new bool[(_worldGenData.Size.x * _worldGenData.Size.y)];
            int count = 0;
            for (int x = 0; x < _worldGenData.Size.x; x++)
            {
                for (int y = 0; y < _worldGenData.Size.y; y++)
                {
                    WorldGenTile tile = _worldGenData[x, y];
                    if (tile.Type != maskType && tile.Type != aliveType)
                        continue;

                    int nc = tile.NeighborCount;

                    if (tile.Type == aliveType)
                    {
                        if (nc > deathRate)
                            newCells[count] = false;
                        else
                            newCells[count] = true;
                    }
                    else
                    {
                        if (nc > birthRate)
                            newCells[count] = true;
                        else
                            newCells[count] = false;
                    }
                    count++;
                }
            }

            count = 0;
            for (int x = 0; x < _worldGenData.Size.x; x++)
            {
                for (int y = 0; y < _worldGenData.Size.y; y++)
                {
                    WorldGenTile tile = _worldGenData[x, y];
                    if (tile.Type != maskType && tile.Type != aliveType)
                        continue;

                    if (newCells[count] == true && tile.Type == maskType)
                        tile.Type = aliveType;
                    count++;
                }
            }

            List<WorldGenTile> tilesToMove = _tileGroups[maskType].Tiles.Where(t => t.Type == aliveType).ToList();

            // Remove movedTiles from old group
            _tileGroups[maskType].Tiles.RemoveAll(t => t.Type == aliveType);

            // Move tiles to new group
            _tileGroups[aliveType].Tiles.AddRange(tilesToMove);
        }

        /// <summary>
        /// Group-local step: a currType tile is kept when NeighborCount is at least deathRate, any
        /// other tile is kept only when it is above birthRate, and every tile not kept becomes
        /// newType. With deathRate 3, a currType tile with 2 neighbours turns newType. Decisions
        /// are buffered before any change, then newType tiles move out of group into
        /// _tileGroups[newType], which must exist.
        /// </summary>
        private void CellularAutomotaStep(WorldGenTileGroup group, WorldGenTile.TileType currType, WorldGenTile.TileType newType, int deathRate, int birthRate)
        {
            if (group.Tiles.Count == 0)
                return;

            bool[] newCells = new bool[group.Tiles.Count];
            for (int i = 0; i < group.Tiles.Count; i++)
            {
                WorldGenTile wgTile = group.Tiles[i];

                int nc = wgTile.NeighborCount;

                if (wgTile.Type == currType)
                {
                    if (nc < deathRate)
                        newCells[i] = false;
                    else
                        newCells[i] = true;
                }
                else
                {
                    if (nc > birthRate)
                        newCells[i] = true;
                    else
                        newCells[i] = false;
                }
            }

            for (int i = 0; i < group.Tiles.Count; i++)
            {
                if (newCells[i] == false)
                    group.Tiles[i].Type = newType;
            }

            // Move tiles to new group based on new type
            List<WorldGenTile> tilesToMove = group.Tiles.Where(t => t.Type == newType).ToList();
            group.Tiles.RemoveAll(t => t.Type == newType);

            _tileGroups[newType].Tiles.AddRange(tilesToMove);
        }

        /// <summary>
        /// Turns final types into entities: each listed type gets a floor, and solid dirt, stone
        /// and ore also get a cs_ entity on top, with ore standing on a dirt floor. Types without a
        /// case get nothing.
        /// </summary>
        private void SetCellData()
        {
            for (int x = 0; x < _worldGenData.Size.x; x++)
            {
                for (int y = 0; y < _worldGenData.Size.y; y++)
                {
                    WorldGenTile c = _worldGenData[x, y];
                    switch (_worldGenData[x, y].Type)
                    {
                        case WorldGenTile.TileType.Dirt:
                            c.AddEntity("floor_dirt", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.DirtSolid:
                            c.AddEntity("floor_dirt", EFacingDirection.North);
                            c.AddEntity("cs_dirt", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.Stone:
                            c.AddEntity("floor_stone", EFacingDirection.North);
                            c.AddEntity("cs_stone", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.IronOre:
                            c.AddEntity("floor_dirt", EFacingDirection.North);
                            c.AddEntity("cs_ironore", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.Water:
                            c.AddEntity("floor_water", EFacingDirection.North);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Tries to place one iron deposit on c and appends its grid position to the caller's list,
        /// so repeated calls share spacing state. Nothing happens once the list holds 12. Otherwise
        /// there is a 40% roll (Random.value above 0.6), the tile's NeighborCount must be under 7,
        /// and once any deposit exists, every existing deposit must be at least 12 away by
        /// IntVec2.Distance.
        /// </summary>
        private void AddIronDeposit(Cell c, WorldGenTile wc, List<IntVec2> depositLocations)
        {
            // Set Iron Depostits
            int depositsToCreate = 12;
            if (depositLocations.Count < depositsToCreate)
            {
                float value = UnityEngine.Random.value;
                if (value > .6f)
                {
                    if (depositLocations.Count == 0)
                    {
                        if (wc.NeighborCount < 7)
                        {
                            // Set Iron deposit entity
                            c.SpawnEntity("cs_iron_deposit", false, EFacingDirection.North);
                            depositLocations.Add(c.GridPosition);
                        }
                    }
                    else
                    {
                        // Check if deposit can be created not too close
                        bool good = true;
                        foreach (IntVec2 dl in depositLocations)
                        {
                            float distance = IntVec2.Distance(dl, c.GridPosition);
                            if (distance < (12f))
                                good = false;
                        }

                        if (good && wc.NeighborCount < 7)
                        {
                            // Set Iron deposit entity
                            c.SpawnEntity("cs_iron_deposit", false, EFacingDirection.North);
                            depositLocations.Add(c.GridPosition);
                        }
                    }
                }
            }
        }

    }
}
