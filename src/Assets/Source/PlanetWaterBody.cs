/// <summary>
/// Holds the tiles of one body of water and whether it is fresh water.
/// </summary>
public class PlanetWaterBody
{
    public PlanetWaterBody(PlanetMapTile[] tiles, bool freshwater)
    {
        Tiles = tiles;
        FreshWater = freshwater;
    }

    public PlanetMapTile[] Tiles { get; private set; }
    public bool FreshWater { get; private set; }
}
