/*
 * Keeps three pathfinding grids over the facility cells: World for walking, Electic for power
 * conduits and Water for water conduits. Path queries on them use jump point search. PathManager
 * subscribes to every cell's visual and walkable callbacks and rewrites that cell in each layer.
 * It raises OnPathUpdate for each layer whose value actually changed. PathLayer rounds the x and z
 * of a world position to pick a cell, runs JumpPointFinder on its grid, and turns grid points back
 * into world points with y 0. The facility data must exist before a PathManager is built.
 */
using UnityEngine;
using EpPathFinding.cs;
using System.Collections.Generic;

public struct NavPathObject {
    public List<Vector3> PathList;
    public Cell StartCell;
    public Cell EndCell;
    public bool HasPath;

    /// <summary>
    /// An existing list is cleared rather than replaced, so any holder of it sees it emptied.
    /// </summary>
    public void Reset() {
        if (PathList == null)
            PathList = new List<Vector3>();
        else
            PathList.Clear();

        StartCell = null;
        EndCell = null;
        HasPath = false;
    }
}

public class PathManager { 

    private BaseGrid navPathGrid;
    private JumpPointParam jpParam;

    private Dictionary<Enums.PathLayerType, PathLayer> _pathLayers;

    public System.Action<Enums.PathLayerType, Cell> OnPathUpdate;

    /// <summary>
    /// The layers are built before the cell subscriptions, since the handlers index _pathLayers.
    /// One loop covers every x,y inside fd.Size.
    /// </summary>
    public PathManager() {
        _pathLayers = new Dictionary<Enums.PathLayerType, PathLayer>();
        _pathLayers.Add(Enums.PathLayerType.World, new PathLayer("walkable", Enums.PathLayerType.World));
        _pathLayers.Add(Enums.PathLayerType.Electic, new PathLayer("power", Enums.PathLayerType.Electic));
        _pathLayers.Add(Enums.PathLayerType.Water, new PathLayer("water", Enums.PathLayerType.Water));

        FaciltyData fd = Singleton<GameManager>.Instance.GetFacilityData();
        for (int x = 0; x < fd.Size.x; x++) {
            for (int y = 0; y < fd.Size.y; y++) {
                Cell c = fd[x, y];
                c.CBUpdateVisuals += OnCellUpdateVisuals;
                c.CBWalkableUpdated += OnCellWalkableUpdated;
            }
        }
    }

    void OnCellWalkableUpdated(Cell cell) {
        UpdatePathData(cell);
    }

    void OnCellUpdateVisuals(Cell cell) {
        UpdatePathData(cell);
    }

    /// <summary>
    /// World takes cell.IsWalkable(). Both conduit layers are first set to false, then set back to
    /// true if any layer of the cell holds a built power or water conduit. A cell that keeps a
    /// built conduit is therefore switched off and on, and listeners get two OnPathUpdate calls for
    /// that layer.
    /// </summary>
    void UpdatePathData(Cell cell) {
        if (_pathLayers[Enums.PathLayerType.World].SetWalkable(cell.GridPosition.x, cell.GridPosition.y, cell.IsWalkable()))
            if (OnPathUpdate != null)
                OnPathUpdate(Enums.PathLayerType.World, cell);

        if (_pathLayers[Enums.PathLayerType.Electic].SetWalkable(cell.GridPosition.x, cell.GridPosition.y, false))
            if (OnPathUpdate != null)
                OnPathUpdate(Enums.PathLayerType.Electic, cell);

        if (_pathLayers[Enums.PathLayerType.Water].SetWalkable(cell.GridPosition.x, cell.GridPosition.y, false))
            if (OnPathUpdate != null)
                OnPathUpdate(Enums.PathLayerType.Water, cell);

        foreach (CellLayer l in cell.Layers) {
            foreach (GameEntity e in l.Entities) {
                if (e is EPowerConduit && GenUtil.IsEntityBuilt(e)) {
                    if (_pathLayers[Enums.PathLayerType.Electic].SetWalkable(cell.GridPosition.x, cell.GridPosition.y, true))
                        if (OnPathUpdate != null)
                            OnPathUpdate(Enums.PathLayerType.Electic, cell);

                } else if (e is EWaterConduit && GenUtil.IsEntityBuilt(e)) {
                    if (_pathLayers[Enums.PathLayerType.Water].SetWalkable(cell.GridPosition.x, cell.GridPosition.y, true))
                        if (OnPathUpdate != null)
                            OnPathUpdate(Enums.PathLayerType.Water, cell);
                }
            }
        }
    }
    
    /// <summary>
    /// A layer type not in the dictionary returns false.
    /// </summary>
    public bool PathExists(Vector3 StartPos, Vector3 EndPos, Enums.PathLayerType type) {
        if (!_pathLayers.ContainsKey(type))
            return false;

        return _pathLayers[type].PathExists(StartPos, EndPos);
    }

    public bool GetPath(Vector3 StartPos, Vector3 EndPos, ref List<Vector3> pointlist, Enums.PathLayerType type) {
        if (!_pathLayers.ContainsKey(type))
            return false;

        return _pathLayers[type].GetPath(StartPos, EndPos, ref pointlist);
    }

    public bool GetPath(Vector3 StartPos, Vector3 EndPos, ref NavPathObject NavPath, Enums.PathLayerType type) {
        if (!_pathLayers.ContainsKey(type))
            return false;
        
        return _pathLayers[type].GetPath(StartPos, EndPos, ref NavPath);
    }
}



public class PathLayer {

    /// <summary>
    /// World gets a StaticGrid of the facility size, and the conduit layers get a DynamicGrid
    /// created without a size. The Euclidean heuristic passed to the constructor is replaced by
    /// Chebyshev, which is what the searches use.
    /// </summary>
    public PathLayer(string layerID, Enums.PathLayerType type) {
        _id = layerID;
        _pathType = type;

        FaciltyData fd = Singleton<GameManager>.Instance.GetFacilityData();
        switch(type) {
            case Enums.PathLayerType.World:
                _pathGrid = new StaticGrid(fd.Size.x, fd.Size.y);
                break;
            case Enums.PathLayerType.Electic:
                _pathGrid = new DynamicGrid();
                break;
            case Enums.PathLayerType.Water:
                _pathGrid = new DynamicGrid();
                break;

        }
        _jpParam = new JumpPointParam(_pathGrid, true, false, false, HeuristicMode.EUCLIDEAN);
        _jpParam.SetHeuristic(HeuristicMode.CHEBYSHEV);
        InitFromWorldCells();
    }

    void InitFromWorldCells() {
        
    }

    /// <summary>
    /// Writes only when the value differs, and returns true only then; this return drives
    /// OnPathUpdate.
    /// </summary>
    public bool SetWalkable(int x, int y, bool walkable) {
        if(_pathGrid.IsWalkableAt(x,y) != walkable) {
             _pathGrid.SetWalkableAt(x, y, walkable);
            return true;
        }

        return false;       
    }

    /// <summary>
    /// Points with a squared distance under 1 count as connected without any search. Otherwise both
    /// ends are moved to valid cells, and any non-empty result counts as a path.
    /// </summary>
    public bool PathExists(Vector3 StartPos, Vector3 EndPos) {
        if ((EndPos - StartPos).sqrMagnitude < 1)
            return true;

        Cell sc = GetBestValidCell(StartPos);
        Cell ec = GetBestValidCell(EndPos);

        if (ec == null || sc == null)
            return false;

        GridPos startPos = new GridPos(sc.GridPosition.x, sc.GridPosition.y);
        GridPos endPos = new GridPos(ec.GridPosition.x, ec.GridPosition.y);

        _jpParam.Reset(startPos, endPos);

        List<GridPos> temppath = JumpPointFinder.FindPath(_jpParam);
        // Must Have Path
        if (temppath == null || temppath.Count == 0) {

            return false;
        }

        return true;
    }

    /// <summary>
    /// Rounds x and z, so (3.4, 0, 7.6) gives cell [3, 8]. On World, an unwalkable cell is replaced
    /// by its first walkable neighbour; if there is none, the unwalkable cell itself is returned.
    /// Other layers return the cell unchanged, null included.
    /// </summary>
    Cell GetBestValidCell(Vector3 pos) {
        Cell cell = Singleton<GameManager>.Instance.GetFacilityData()[Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z)];

        // Get the Best Neighbor Cell For World Nav Paths
        if (_pathType == Enums.PathLayerType.World) {
            if (cell == null)
                return null;

            if (cell.IsWalkable())
                return cell;

            foreach (Cell c in cell.Neighbors) {
                if (c == null)
                    continue;
                if (c.IsWalkable())
                    return c;
            }

        } else {
            return cell;
        }

        return cell;
    }

    /// <summary>
    /// Start and end cells come from plain rounding without the neighbour search. PathList is
    /// always a new list, and HasPath copies the result of the list overload.
    /// </summary>
    public bool GetPath(Vector3 StartPos, Vector3 EndPos, ref NavPathObject navObject) {
        Cell sc = Singleton<GameManager>.Instance.GetFacilityData()[Mathf.RoundToInt(StartPos.x), Mathf.RoundToInt(StartPos.z)];
        Cell ec = Singleton<GameManager>.Instance.GetFacilityData()[Mathf.RoundToInt(EndPos.x), Mathf.RoundToInt(EndPos.z)];

        navObject.PathList = new List<Vector3>();
        navObject.StartCell = sc;
        navObject.EndCell = ec;

        if (!GetPath(StartPos, EndPos, ref navObject.PathList)) {
            navObject.HasPath = false;
            return false;
        }

        navObject.HasPath = true;
        return true;
    }

    /// <summary>
    /// A null list is allowed and only the result is computed. A hop under 1 unit yields just
    /// EndPos. There is no neighbour search: a null cell logs an error and fails. When EndPos
    /// differs from the end cell's WorldPosition, it is added as a last point after the grid
    /// points.
    /// </summary>
    public bool GetPath(Vector3 StartPos, Vector3 EndPos, ref List<Vector3> pointlist) {
        if (pointlist != null)
            pointlist.Clear();

        if ((EndPos - StartPos).sqrMagnitude < 1) {
            if (pointlist != null)
                pointlist.Add(EndPos);

            return true;
        }

        Cell sc = Singleton<GameManager>.Instance.GetFacilityData()[Mathf.RoundToInt(StartPos.x), Mathf.RoundToInt(StartPos.z)];
        Cell ec = Singleton<GameManager>.Instance.GetFacilityData()[Mathf.RoundToInt(EndPos.x), Mathf.RoundToInt(EndPos.z)];

        if (sc == null) {
            Debug.LogError(this + " :: Error Getting Path. Invalid Start Cell Position: " + StartPos.ToString());
            return false;
        }

        if (ec == null) {
            Debug.LogError(this + " :: Error Getting Path. Invalid End Cell Position: " + EndPos.ToString());
            return false;
        }

        GridPos startPos = new GridPos(sc.GridPosition.x, sc.GridPosition.y);
        GridPos endPos = new GridPos(ec.GridPosition.x, ec.GridPosition.y);

        _jpParam.Reset(startPos, endPos);

        List<GridPos> temppath = JumpPointFinder.FindPath(_jpParam);
        // Must Have Path
        if (temppath == null || temppath.Count == 0) {
            return false;
        }

        // Convert Grid Positions to Worldspace Positions
        if (pointlist != null) {
            foreach (GridPos p in temppath)
                pointlist.Add(new Vector3(p.x, 0, p.y));
        }

        // Add Movement To Original Destination
        if (ec.WorldPosition != EndPos) {
            if (pointlist != null)
                pointlist.Add(EndPos);
        }

        return true;
    }

    public string ID {
        get { return _id; }
    }

    private string _id;
    private BaseGrid _pathGrid;
    private JumpPointParam _jpParam;
    private Enums.PathLayerType _pathType;
}
