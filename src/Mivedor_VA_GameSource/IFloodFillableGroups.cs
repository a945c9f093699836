/// <summary>
/// An item of a 2D grid that FloodFill can walk: its neighbours and its indices in the grid array.
/// </summary>
public interface IFloodFillableGroups<T>
{
    T[] FFNeighbors();
    int FFArrayIndexX();
    int FFArrayIndexY();
}
