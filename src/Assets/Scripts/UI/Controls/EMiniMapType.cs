/// <summary>
/// Which world a UIMiniMap shows.
/// </summary>
public enum EMiniMapType
{
    FacilityMap,
    PlanetMap
}
