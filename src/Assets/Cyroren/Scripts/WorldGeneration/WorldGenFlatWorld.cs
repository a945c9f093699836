/*
 * Fills the map with bare ground: after the base setup, every tile of the sizeX by sizeY grid gets
 * one floor_dirt entity facing north.
 */
using static Enums;

namespace WorldGen
{
    public class WorldGen_FlatWorld : WorldGeneratorBase
    {
        public WorldGen_FlatWorld()
        {
        }

        public override void Generate(int seed, int sizeX, int sizeY)
        {
            base.Generate(seed, sizeX, sizeY);

            for (int x = 0; x < sizeX; x++)
            {
                for (int y = 0; y < sizeY; y++)
                {
                    _worldGenData[x, y].AddEntity("floor_dirt", EFacingDirection.North);
                }
            }
        }
    }
}
