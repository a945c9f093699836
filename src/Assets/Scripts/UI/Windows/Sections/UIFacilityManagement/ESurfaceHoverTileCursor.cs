/// <summary>
/// The cursor shown over the planet map's hovered tile (UIFacManagerSectionPlanetMap.SetHoverCursor).
/// </summary>
public enum ESurfaceHoverTileCursor
{
    Normal,
    MoveTo
}
