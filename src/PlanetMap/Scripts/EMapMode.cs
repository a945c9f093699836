/// <summary>
/// What the planet map chunks are coloured by (HexChunkData.UpdateForMapMode).
/// </summary>
public enum EMapMode
{
    Biome,
    DiscoveredBiomes,
    ScanCoverage,
    Heat,
    Moisture,
    Height,
    Resources,
    Debug_LandMasses,
    Debug_FacilityMod
}
