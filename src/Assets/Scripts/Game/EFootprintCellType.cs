/// <summary>
/// What one cell of a GameEntity footprint is ('footprint' property: X = Occupied, A = Avoid, W = Walkable,
/// 0 = Empty, T = RequireWall, anything else = None; Building marks a cell the structure itself stands on).
/// </summary>
public enum EFootprintCellType
{
    None,
    Empty,
    Occupied,
    Avoid,
    Walkable,
    RequireWall,
    Building
}
