/// <summary>
/// Temperature band of a planet map tile, coldest first: the column of PlanetBuilder's biome table and the
/// index of its biome temperature ranges.
/// </summary>
public enum EHeatType
{
    Coldest,
    Cold,
    Neutral,
    Hot,
    Hottest
}
