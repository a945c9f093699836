/// <summary>
/// What one cell of a GameEntity footprint is ('footprint' property: X = Occupied, A = Avoid, W = Walkable,
/// 0 = Empty, T = RequireWall, anything else = None). Building: a cell of the building itself, where its stored
/// items may be dropped when it goes.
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
