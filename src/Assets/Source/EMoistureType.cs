/// <summary>
/// Moisture band of a planet map tile, dryest first: the row of PlanetBuilder's biome table.
/// </summary>
public enum EMoistureType
{
    Dryest,
    Dry,
    Neutral,
    Wet,
    Wettest
}
