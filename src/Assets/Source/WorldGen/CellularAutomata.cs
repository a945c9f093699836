/*
 * Smooths a grid of world-generation tiles with a cellular automaton that works on a clone of the
 * generator data's tiles. Alive and dead are either two fixed tile types or, through the second
 * constructor, three callbacks that test aliveness and choose a type per tile. Run optionally
 * seeds the clone randomly, applies the rule a given number of times and returns the clone without
 * writing it back to the data.
 */
using System;
using UnityEngine;

namespace WorldGen
{
    class CellularAutomata
    {
        public CellularAutomata(WorldGenData genData, WorldGenTile.TileType aliveType, WorldGenTile.TileType deadType)
        {
            _genData = genData;
            _sizeX = _genData.Size.x;
            _sizeY = _genData.Size.y;
            _aliveType = aliveType;
            _deadType = deadType;
        }

        /// <summary>
        /// This constructor leaves the fixed types at their defaults. Run uses the callbacks
        /// because _aliveMatchFunc is set, so all three callbacks must be non-null.
        /// </summary>
        public CellularAutomata(WorldGenData genData, Func<WorldGenTile, bool> aliveValidator, Func<WorldGenTile, WorldGenTile.TileType> aliveTypeFunc, Func<WorldGenTile, WorldGenTile.TileType> deadTypeFunc)
        {
            _genData = genData;
            _sizeX = _genData.Size.x;
            _sizeY = _genData.Size.y;


            _aliveMatchFunc = aliveValidator;
            _aliveTypeFunc = aliveTypeFunc;
            _deadTypeFunc = deadTypeFunc;
        }

        public void SetAliveDead(WorldGenTile.TileType aliveType, WorldGenTile.TileType deadType)
        {
            _aliveType = aliveType;
            _deadType = deadType;
        }

        public WorldGenTile[,] Run(int count, float rndAlive)
        {
            _tiles = _genData.CloneTiles;

            // A rndAlive of 0 keeps the cloned tile types as the starting state.
            if (rndAlive != 0)
                FillRandom(rndAlive);

            // Each pass updates tiles in place, in x-then-y order, so tiles visited later in the
            // same pass already see earlier changes.
            for (int i = 0; i < count; ++i)
            {
                if (_aliveMatchFunc != null)
                    IterateValidators();
                else
                    Iterate();
            }

            return _tiles;
        }

        private void FillRandom(float alivePercent)
        {
            for (int x = 0; x < _sizeX; ++x)
            {
                for (int y = 0; y < _sizeY; ++y)
                {
                    var randomValue = UnityEngine.Random.value;
                    // Random.value lies in 0..1, so an alivePercent of 0.45 makes about 45% of
                    // tiles alive and 1 makes all of them alive. When the callbacks are set, they
                    // choose the actual type.
                    if (randomValue <= alivePercent)
                    {
                        _tiles[x, y].Type = _aliveTypeFunc != null ? _aliveTypeFunc(_tiles[x, y]) : _aliveType;
                    }
                    else
                    {
                        _tiles[x, y].Type = _deadTypeFunc != null ? _deadTypeFunc(_tiles[x, y]) : _deadType;
                    }
                }
            }
        }

        private void Iterate()
        {
            for (int x = 0; x < _sizeX; ++x)
            {
                for (int y = 0; y < _sizeY; ++y)
                {
                    var tile = _tiles[x, y];
                    // An alive tile dies when NeighborTilesCount gives fewer than 4. Any other
                    // tile turns alive when more than 5 neighbors have the alive type, so 6 alive
                    // neighbors flip it and 5 do not.
                    if (tile.Type == _aliveType)
                    {
                        if (tile.NeighborTilesCount(_tiles) < 4)
                        {
                            tile.Type = _deadType;
                        }
                    }
                    else
                    {
                        if (tile.NumNeighborsOf(_tiles, _aliveType) > 5)
                        {
                            tile.Type = _aliveType;
                        }
                    }
                }
            }
        }

        private void IterateValidators()
        {
            for (int x = 0; x < _sizeX; ++x)
            {
                for (int y = 0; y < _sizeY; ++y)
                {
                    var tile = _tiles[x, y];

                    if (_aliveMatchFunc.Invoke(tile))
                    {
                        if (tile.NeighborTilesCount(_tiles) < 4)
                        {
                            tile.Type = _deadTypeFunc.Invoke(tile);
                        }
                    }
                    else
                    {
                        // The alive type is chosen per tile by the callback, both for counting
                        // neighbors and for the new type.
                        if (tile.NumNeighborsOf(_tiles, _aliveTypeFunc.Invoke(tile)) > 5)
                        {
                            tile.Type = _aliveTypeFunc.Invoke(tile);
                        }
                    }
                }
            }
        }

        private WorldGenTile[,] _tiles;
        private WorldGenTile.TileType _aliveType;
        private WorldGenTile.TileType _deadType;
        private int _sizeX;
        private int _sizeY;
        private WorldGenData _genData;
        private Func<WorldGenTile, bool> _aliveMatchFunc;
        private Func<WorldGenTile, WorldGenTile.TileType> _aliveTypeFunc;
        private Func<WorldGenTile, WorldGenTile.TileType> _deadTypeFunc;
    }
}
