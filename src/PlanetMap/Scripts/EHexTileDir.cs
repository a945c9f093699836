/// <summary>
/// The six sides of a flat-topped planet map hex, clockwise from the top, in the order of
/// HexMetrics.corners (side i runs from corner i to corner i + 1): PlanetMapTile.Neighbors is indexed by it
/// and Opposite() is three steps round.
/// </summary>
public enum EHexTileDir
{
    N,
    NE,
    SE,
    S,
    SW,
    NW
}
