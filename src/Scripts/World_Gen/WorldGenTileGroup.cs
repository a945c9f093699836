/*
 * Plain container that holds a list of world-generation tiles, starting empty.
 */
using System.Collections.Generic;

namespace WorldGen
{
    public class WorldGenTileGroup
    {
        public List<WorldGenTile> Tiles;

        public WorldGenTileGroup()
		{
            Tiles = new List<WorldGenTile>();
		}
	}
}
