/*
 * Base for world generators: Generate seeds Unity's random generator and creates a WorldGenData
 * grid of the requested size, which subclasses fill with tile types. ApplyToCells turns each tile
 * type into entity ids added to that tile. GetTexture draws the grid into a 512 by 512 preview,
 * with darker pixels where tile types meet. GetTexture returns null until Generate has run on this
 * base, since only Generate sets _generated.
 */
using System;
using static Enums;
using UnityEngine;

namespace WorldGen
{
    public abstract class WorldGeneratorBase
    {
        public WorldGeneratorBase()
        {
            _generated = false;
            _inventory = new Inventory();
        }

        public WorldGenData GenData
        {
            get { return _worldGenData; }
        }

        /// <summary>
        /// Seeding before the data is built makes later Random calls repeat for the same seed. An
        /// override that skips the base call leaves GenData null and _generated false.
        /// </summary>
        public virtual void Generate(int seed, int sizeX, int sizeY)
        {
            _seed = seed;
            UnityEngine.Random.InitState(_seed);

            _worldGenData = new WorldGenData(sizeX, sizeY);
            _generated = true;
        }

        public int Seed
        {
            get { return _seed; }
        }

        public Inventory GenInventory
        {
            get { return _inventory; }
        }

        public WorldGenTile StartTile
        {
            get { return _startTile; }
        }

        /// <summary>
        /// Each case adds a floor entity first and then, for most types, a second entity on top of
        /// it. Dirt and Water get only the floor, and walls and room floors sit on dirt. Types not
        /// listed add nothing.
        /// </summary>
        public virtual void ApplyToCells()
        {
            for (int x = 0; x < _worldGenData.Size.x; ++x)
            {
                for (int y = 0; y < _worldGenData.Size.y; ++y)
                {
                    var cTile = _worldGenData[x, y];
                    switch (_worldGenData[x, y].Type)
                    {
                        case WorldGenTile.TileType.Dirt:
                            cTile.AddEntity("floor_dirt", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.DirtSolid:
                            cTile.AddEntity("floor_dirt", EFacingDirection.North);
                            cTile.AddEntity("cs_dirt", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.Stone:
                            cTile.AddEntity("floor_stone", EFacingDirection.North);
                            cTile.AddEntity("cs_stone", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.IronOre:
                            cTile.AddEntity("floor_ironore", EFacingDirection.North);
                            cTile.AddEntity("cs_ironore", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.Coal:
                            cTile.AddEntity("floor_coal", EFacingDirection.North);
                            cTile.AddEntity("cs_coalore", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.CopperOre:
                            cTile.AddEntity("floor_copperore", EFacingDirection.North);
                            cTile.AddEntity("cs_copperore", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.Water:
                            cTile.AddEntity("floor_water", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.HallFloor:
                            cTile.AddEntity("floor_dirt", EFacingDirection.North);
                            cTile.AddEntity("rm_floor_hallway", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.MetalWall:
                            cTile.AddEntity("floor_dirt", EFacingDirection.North);
                            cTile.AddEntity("wall_metal", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.MetalWallDamaged:
                            cTile.AddEntity("floor_dirt", EFacingDirection.North);
                            cTile.AddEntity("wall_debris", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.EngineerFloor:
                            cTile.AddEntity("floor_dirt", EFacingDirection.North);
                            cTile.AddEntity("rm_floor_engineering", EFacingDirection.North);
                            break;
                        case WorldGenTile.TileType.UtilitiesFloor:
                            cTile.AddEntity("floor_dirt", EFacingDirection.North);
                            cTile.AddEntity("rm_floor_utility", EFacingDirection.North);
                            break;
                    }
                }
            }
        }

        public Texture2D GetTexture()
        {
            if (!_generated)
                return null;

            // The preview size is fixed regardless of grid size, so each tile covers texSize /
            // size pixels; for example, a 128-wide grid gives 4 pixels per tile.
            int texSize = 512;
            Texture2D fTexture = new Texture2D(texSize, texSize);
            Color[] colors = new Color[texSize * texSize];

            for (int x = 0; x < texSize; ++x)
            {
                for (int y = 0; y < texSize; ++y)
                {
                    // Each pixel maps to a tile by scaling: with a 128-wide grid, pixel x = 300
                    // gives floor(300 / 512 * 128) = 75.
                    int xx = Mathf.FloorToInt(((float) x / (float) texSize) * _worldGenData.Size.x);
                    int yy = Mathf.FloorToInt(((float) y / (float) texSize) * _worldGenData.Size.y);
                    // Row-major index with x varying fastest, matching the order of the colors
                    // array passed to SetPixels.
                    int index = x + y * texSize;
                    // Types without a case stay white.
                    var color = Color.white;
                    switch (_worldGenData[xx, yy].Type)
                    {
                        case WorldGenTile.TileType.Water:
                            color = GenUtil.HexStrToColor("#549fb7");
                            break;
                        case WorldGenTile.TileType.DirtSolid:
                            color = new Color(0.18f, 0.16f, 0.09f);
                            break;
                        case WorldGenTile.TileType.Dirt:
                            color = new Color(0.247f, 0.211f, 0.16f);
                            break;
                        case WorldGenTile.TileType.Stone:
                            color = new Color(0.76f, 0.76f, 0.77f);
                            break;
                        case WorldGenTile.TileType.IronOre:
                            color = GenUtil.HexStrToColor("#8D513D");
                            break;
                        case WorldGenTile.TileType.Coal:
                            color = GenUtil.HexStrToColor("#1c1c1c");
                            break;
                        case WorldGenTile.TileType.CopperOre:
                            color = GenUtil.HexStrToColor("#4C56B2");
                            break;
                        case WorldGenTile.TileType.HallFloor:
                            color = new Color(0.2f, 0.2f, 0.2f);
                            break;
                        case WorldGenTile.TileType.EngineerFloor:
                            color = new Color(0.3f, 0.2f, 0.2f);
                            break;
                        case WorldGenTile.TileType.UtilitiesFloor:
                            color = new Color(0.2f, 0.21f, 0.25f);
                            break;
                        case WorldGenTile.TileType.MetalWall:
                            color = new Color(0.3f, 0.3f, 0.3f);
                            break;
                        case WorldGenTile.TileType.MetalWallDamaged:
                            color = new Color(0.25f, 0.25f, 0.25f);
                            break;

                    }

                    // Pixels with fewer than 4 matching neighbors are halved in brightness.
                    // Neighbors inside the same tile always match, so only pixels on a border
                    // between different types darken, which draws outlines.
                    if (MatchingNeighborCount(_worldGenData[xx, yy], x, y, texSize) < 4)
                    {
                        color = color.Multiply(0.5f);
                    }
                    colors[index] = color;
                }
            }

            fTexture.SetPixels(colors);
            // Point filtering with no mip bias and an aniso level of 1 keeps the tile blocks sharp
            // when the texture is scaled.
            fTexture.filterMode = FilterMode.Point;
            fTexture.mipMapBias = 0f;
            fTexture.anisoLevel = 1;
            fTexture.Apply();

            return fTexture;
        }

        /// <summary>
        /// Counts how many of the four neighboring pixels map to a tile of the same type as cTile.
        /// Neighbors outside the grid come back null from the indexer and count as matching, so the
        /// image border is never darkened. For example, y = 0 makes y - 1 scale to index -1, and x
        /// = 511 makes x + 1 = 512 scale to Size.x; both are out of range.
        /// </summary>
        private int MatchingNeighborCount(WorldGenTile cTile, int x, int y, int texSize)
        {
            int count = 0;
            int xUp = Mathf.FloorToInt(((float)x / (float)texSize) * _worldGenData.Size.x);
            int yUp = Mathf.FloorToInt((float)(y + 1) / (float)texSize * _worldGenData.Size.y);
            WorldGenTile north = _worldGenData[xUp, yUp];
            if (north == null || cTile.Type == north.Type)
                ++count;
            int xRight = Mathf.FloorToInt((float)(x + 1) / (float)texSize * _worldGenData.Size.x);
            int yRight = Mathf.FloorToInt((float)y / (float)texSize * _worldGenData.Size.y);
            WorldGenTile east = _worldGenData[xRight, yRight];
            if (east == null || cTile.Type == east.Type)
                ++count;
            int xDown = Mathf.FloorToInt((float)x / (float)texSize * _worldGenData.Size.x);
            int yDown = Mathf.FloorToInt((float)(y - 1) / (float)texSize * _worldGenData.Size.y);
            WorldGenTile south = _worldGenData[xDown, yDown];
            if (south == null || cTile.Type == south.Type)
                ++count;
            int xLeft = Mathf.FloorToInt((float)(x - 1) / (float)texSize * _worldGenData.Size.x);
            int yLeft = Mathf.FloorToInt((float)y / (float)texSize * _worldGenData.Size.y);
            WorldGenTile west = _worldGenData[xLeft, yLeft];
            if (west == null || cTile.Type == west.Type)
                ++count;
            return count;
        }

        /// <summary>
        /// Set by Generate and null before it runs.
        /// </summary>
        protected WorldGenData _worldGenData;
        protected bool _generated;
        protected int _seed;
        protected Inventory _inventory;
        protected WorldGenTile _startTile;
    }
}
