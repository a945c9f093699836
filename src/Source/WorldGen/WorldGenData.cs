/*
 * Stores the world-generation tile grid in two views over the same tiles: a 2D array indexed [x,
 * y] and a flat array in row order. The constructor creates one tile per cell, and assigning Tiles
 * refreshes the flat view so both views stay in step.
 */
namespace WorldGen
{
    public class WorldGenData
    {
        public WorldGenData(int width, int height)
        {
            Max = 0;
            Min = 0;
            Size = new IntVec2(width, height);
            _tiles = new WorldGenTile[width, height];
            _tilesFlatArray = new WorldGenTile[width * height];
            for (int x = 0; x < Size.x; ++x)
            {
                for (int y = 0; y < Size.y; ++y)
                {
                    var tile = new WorldGenTile(this, x, y);
                    _tiles[x, y] = tile;
                    // The flat index is y * width + x; with width 10, tile (3, 2) lands at 23.
                    _tilesFlatArray[y * Size.x + x] = tile;
                }
            }
        }

        public WorldGenTile this[int x, int y]
        {
            get
            {
                // Out-of-range coordinates return null instead of throwing, which lets callers
                // probe past the edges.
                if (x < 0 || x >= Size.x || y < 0 || y >= Size.y)
                    return null;

                return _tiles[x, y];
            }
        }

        public WorldGenTile[,] Tiles
        {
            get { return _tiles; }
            // The new array is read over the existing Size, so it must be at least that large;
            // Size itself is not changed.
            set
            {
                _tiles = value;
                for (int x = 0; x < Size.x; ++x)
                {
                    for (int y = 0; y < Size.y; ++y)
                    {
                        _tilesFlatArray[y * Size.x + x] = _tiles[x, y];
                    }
                }
            }
        }

        public WorldGenTile[] TilesFlat
        {
            get { return _tilesFlatArray; }
        }

        /// <summary>
        /// Creates a deep copy of the gen data
        /// </summary>
        public WorldGenTile[,] CloneTiles
        {
            get
            {
                var clone = new WorldGenTile[Size.x, Size.y];
                for (int x = 0; x < Size.x; ++x)
                {
                    for (int y = 0; y < Size.y; ++y)
                    {
                        clone[x, y] = _tiles[x, y].Clone();
                    }
                }

                return clone;
            }
        }


        private WorldGenTile[,] _tiles;
        private WorldGenTile[] _tilesFlatArray;

        public IntVec2 Size;

        /// <summary>
        /// Both start at 0 and are not changed in this class.
        /// </summary>
        public float Max;
        public float Min;
    }
}
