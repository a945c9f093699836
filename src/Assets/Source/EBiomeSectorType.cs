/// <summary>
/// The sector of a planet map tile: heat and moisture band (PlanetBuilder's biome table), or what the
/// builder put over it (mountain, ocean, lake, shore, river). GDPlanetBiome 'sectors' names these; a tile's
/// value is saved as its number.
/// </summary>
public enum EBiomeSectorType
{
    ColdestDryest,
    ColdestDry,
    ColdestNeutral,
    ColdestWet,
    ColdestWettest,
    ColdDryest,
    ColdDry,
    ColdNeutral,
    ColdWet,
    ColdWettest,
    NeutralDryest,
    NeutralDry,
    NeutralNeutral,
    NeutralWet,
    NeutralWettest,
    HotDryest,
    HotDry,
    HotNeutral,
    HotWet,
    HotWettest,
    HottestDryest,
    HottestDry,
    HottestNeutral,
    HottestWet,
    HottestWettest,
    Mountain,
    Ocean,
    OceanIce,
    FreshWater,
    FreshWaterIce,
    ShoreOcean,
    ShoreFreshWater,
    River
}
