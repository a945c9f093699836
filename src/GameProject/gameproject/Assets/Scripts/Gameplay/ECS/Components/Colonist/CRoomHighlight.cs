/*
 * Draws a flat overlay for a room's cells. For each highlighted cell it adds a quad to one mesh on
 * the room's game object, picks an atlas tile based on which neighbours are also highlighted, and
 * tints the quad by whether the room is valid. It attaches only to a GDRoom and removes itself
 * otherwise. It rebuilds the mesh when the room's visibility changes, showing or hiding the object
 * to match. SetData must supply the game object and transform before SetCells runs or a visibility
 * change triggers a rebuild, since the rebuild reads both. A second routine builds a similar mesh
 * for border cells on a named child object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CRoomHighlight : EntityComponent
{
    #region Static Var
    /// <summary>
    /// Name of the child object holding the border mesh; looking it up by this name lets repeated
    /// builds reuse one child.
    /// </summary>
    static string BorderHighlightGOName = "BorderHighlightCells";
    #endregion

    #region Members
    //The highlight color alpha to add to every other color.
    Color _colorAlphaIncrement = new Color(0, 0, 0, 0.5f);

    CGameObject _gameObject = null;
    CTransform _transform = null;

    Material _highlightMaterial = null;
    Mesh _cellsMesh = null;

    YieldRoutine _animateCellsRoutine = null;

    /// <summary>
    /// Maps each cell to the order of its quad in the mesh; the quad's first vertex is that order
    /// times 4.
    /// </summary>
    Dictionary<Cell, int> _cellMeshStartIndices = null;

    List<Cell> _highlightCells = null;
    List<Cell> _borderCells = null;

    GDRoom _parentRoom = null;
    #endregion

    #region Constructor
    public CRoomHighlight() { }
    #endregion

    #region Unitycomponent API
    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();

        //We only Accept GDRoom class as parents
        _parentRoom = _parent as GDRoom;
        if (_parentRoom == null)
        {
            Debug.LogError(this + " :: CRoomHighlight Only Valid Attached To GDRoom class. Removing.");
            _parent.RemoveComponent(this);
            return;
        }

        // The material is loaded once and kept if the component is attached again.
        if(_highlightMaterial == null)
        {
            _highlightMaterial = MF.Core.GM.DB.GetResource<Material>("Materials/Misc/mat_RoomZoneHighlight");
        }

        
        _highlightCells = new List<Cell>();
        _borderCells = new List<Cell>();
        _cellMeshStartIndices = new Dictionary<Cell, int>();

        // Unsubscribed in OnRemovedFromEntity through the old parent.
        _parentRoom.CBVisibilityChanged += OnParentRoomVisibilityChanged;
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

        if(OldParent is GDRoom)
        {
            GDRoom room = OldParent as GDRoom;
            room.CBVisibilityChanged -= OnParentRoomVisibilityChanged;
        }

        _highlightCells.Clear();
        _cellMeshStartIndices.Clear();
    }
    #endregion

    #region API
    public void SetData(CGameObject gameObjectComp, CTransform transformComp)
    {
        _gameObject = gameObjectComp;
        _transform = transformComp;
    }

    /// <summary>
    /// Copies both lists, so later changes to the caller's lists do not affect the highlight, then
    /// rebuilds the mesh at once.
    /// </summary>
    public void SetCells(List<Cell> cells, List<Cell> borderCells)
    {
        _highlightCells.Clear();
        _highlightCells.AddRange(cells);

        _borderCells.Clear();
        _borderCells.AddRange(borderCells);

        RefreshHighlightVisuals();
    }

    /// <summary>
    /// Needs the mesh to exist, so RefreshHighlightVisuals must have run first. Unity multiplies
    /// colors per channel, so each vertex gets c scaled by GColors.AlphaZeroColor, which replaces
    /// the validity tint until the next rebuild.
    /// </summary>
    public void SetCellColors(Color c)
    {
        Color newC = c * GColors.AlphaZeroColor;
        Color[] colors = _cellsMesh.colors;

        for (int i=0; i < colors.Length; ++i)
        {
            colors[i] = newC;
        }

        _cellsMesh.colors = colors;
    }

    void OnParentRoomVisibilityChanged(GDRoom room, bool visible)
    {
        RefreshHighlightVisuals();
    }

    public void RefreshHighlightVisuals()
    {
        // Visibility is synced before the mesh is rebuilt, and the mesh is rebuilt even while
        // hidden.
        if(_parentRoom.Visible)
        {
            //If parent is visible and our gameobject isnt then make visible
            if(!_gameObject.GameObject.activeSelf)
                _gameObject.GameObject.SetActive(true);
        }
        else
        {
            //Parent not visible so if our gameobject is visible then hide
            if(_gameObject.GameObject.activeSelf)
                _gameObject.GameObject.SetActive(false);
        }

        // The renderer and filter are added on first use, so the game object needs no setup
        // beforehand.
        MeshRenderer mr = _gameObject.GameObject.GetComponent<MeshRenderer>();
        if (mr == null)
            mr = _gameObject.GameObject.AddComponent<MeshRenderer>();

        MeshFilter mf = _gameObject.GameObject.GetComponent<MeshFilter>();
        if (mf == null)
            mf = _gameObject.GameObject.AddComponent<MeshFilter>();

        if (_cellsMesh == null)
            _cellsMesh = new Mesh();

        // One mesh is reused across rebuilds; Clear drops the old data so the arrays below can
        // have a different length.
        _cellsMesh.Clear();

        //Zone cell mesh
        Vector3[] vertices = new Vector3[_highlightCells.Count * 4];
        // Each cell takes 4 vertices, 4 uvs, 4 colors and 6 triangle indices; with 10 cells that
        // is 40 vertices and 60 indices.
        int[] triangles = new int[_highlightCells.Count * 6];
        Vector2[] uvs = new Vector2[_highlightCells.Count * 4];
        Color[] colors = new Color[_highlightCells.Count * 4];

        //An arbitrary amount of space to make uvs stretch a tiny bit over a quad, but not enough
        //to bleed into neighbors
        float uvStretchAmount = 0.0002f;
        Vector2 uvScaleQuad1 = new Vector2(uvStretchAmount, -uvStretchAmount);
        Vector2 uvScaleQuad2 = new Vector2(-uvStretchAmount, -uvStretchAmount);
        Vector2 uvScaleQuad3 = new Vector2(-uvStretchAmount, uvStretchAmount);
        Vector2 uvScaleQuad4 = new Vector2(uvStretchAmount, uvStretchAmount);

        int idx = 0;
        foreach (Cell cell in _highlightCells)
        {
            // Positions are taken relative to _transform.Position; a cell at world x 5, z 3 with
            // the transform at 4, 2 gets corners from 0.5 to 1.5 on both axes.
            Vector3 position = cell.WorldPosition - _transform.Position;

            int quad_startorder = idx * 4;
            // Corners run (-x,+z), (+x,+z), (+x,-z), (-x,-z) around a unit square, raised to
            // height 0.01.
            vertices[quad_startorder] = new Vector3(position.x + -0.5f, 0.01f, position.z + 0.5f);
            vertices[quad_startorder + 1] = new Vector3(position.x + 0.5f, 0.01f, position.z + 0.5f);
            vertices[quad_startorder + 2] = new Vector3(position.x + 0.5f, 0.01f, position.z + -0.5f);
            vertices[quad_startorder + 3] = new Vector3(position.x + -0.5f, 0.01f, position.z + -0.5f);

            int tri_start = idx * 6;
            // Two triangles, 0-1-2 and 0-2-3, share the diagonal from the first corner to the
            // third.
            triangles[tri_start] = quad_startorder;
            triangles[tri_start + 1] = quad_startorder + 1;
            triangles[tri_start + 2] = quad_startorder + 2;
            triangles[tri_start + 3] = quad_startorder;
            triangles[tri_start + 4] = quad_startorder + 2;
            triangles[tri_start + 5] = quad_startorder + 3;

            // The tile depends on which neighbours are in the highlight, so the edges and corners
            // of the zone get matching tiles.
            int uvAtlasIndex = GetUVAtlasIndex(cell);
            Vector2[] uvAtlas = NumUtil.ZoneTileUVs[uvAtlasIndex];
            // Each corner's UV is nudged by 0.0002 in u and v, with the signs set per corner.
            uvs[quad_startorder] = uvAtlas[0] + uvScaleQuad1;
            uvs[quad_startorder + 1] = uvAtlas[1] + uvScaleQuad2;
            uvs[quad_startorder + 2] = uvAtlas[2] + uvScaleQuad3;
            uvs[quad_startorder + 3] = uvAtlas[3] + uvScaleQuad4;

            // All cells get the same color, picked by the room's Valid flag.
            Color c = _parentRoom.Valid ? GColors.RoomValidColor * GColors.AlphaZeroColor : GColors.RoomInvalidColor * GColors.AlphaZeroColor;
            colors[quad_startorder] = c;
            colors[quad_startorder + 1] = c;
            colors[quad_startorder + 2] = c;
            colors[quad_startorder + 3] = c;

            // Entries are overwritten when a cell appears again in a later rebuild.
            if(_cellMeshStartIndices.ContainsKey(cell))
                _cellMeshStartIndices[cell] = idx;
            else
                _cellMeshStartIndices.Add(cell, idx);

            ++idx;
        }

        _cellsMesh.vertices = vertices;
        _cellsMesh.triangles = triangles;
        _cellsMesh.uv = uvs;
        _cellsMesh.colors = colors;
        _cellsMesh.RecalculateNormals();
        mf.mesh = _cellsMesh;

        mr.material = _highlightMaterial;
    }

    void UpdateBorderCellVisuals()
    {
        // With no border cells it returns before touching any child object, leaving any earlier
        // border mesh in place.
        if (_borderCells == null || _borderCells.Count == 0)
            return;

        GameObject highlightBorderGO = null;
        // Reuses the named child if present; otherwise it creates the child under the game object
        // at local position zero, so both meshes use the same offset.
        Transform borderTransform = _gameObject.transform.Find(BorderHighlightGOName);
        if (borderTransform == null)
        {
            highlightBorderGO = new GameObject(BorderHighlightGOName);
            highlightBorderGO.transform.SetParent(_gameObject.GameObject.transform);
            highlightBorderGO.transform.localPosition = Vector3.zero;
        }
        else
        {
            highlightBorderGO = borderTransform.gameObject;
        }

        MeshRenderer mr = highlightBorderGO.GetComponent<MeshRenderer>();
        if (mr == null)
            mr = highlightBorderGO.AddComponent<MeshRenderer>();

        MeshFilter mf = highlightBorderGO.GetComponent<MeshFilter>();
        if (mf == null)
            mf = highlightBorderGO.AddComponent<MeshFilter>();

        // Builds into the filter's own mesh instead of a kept field, and clears that mesh each
        // time.
        Mesh borderMesh = mf.mesh;
        borderMesh.Clear();

        Vector3[] vertices = new Vector3[_borderCells.Count * 4];
        int[] triangles = new int[_borderCells.Count * 6];
        Vector2[] uvs = new Vector2[_borderCells.Count * 4];
        Color[] colors = new Color[_borderCells.Count * 4];

        //An arbitrary amount of space to make uvs stretch a tiny bit over a quad, but not enough
        //to bleed into neighbors
        float uvStretchAmount = 0.0002f;
        Vector2 uvScaleQuad1 = new Vector2(uvStretchAmount, -uvStretchAmount);
        Vector2 uvScaleQuad2 = new Vector2(-uvStretchAmount, -uvStretchAmount);
        Vector2 uvScaleQuad3 = new Vector2(-uvStretchAmount, uvStretchAmount);
        Vector2 uvScaleQuad4 = new Vector2(uvStretchAmount, uvStretchAmount);

        bool valid = true;
        int idx = 0;
        foreach (Cell cell in _borderCells)
        {
            Vector3 position = cell.WorldPosition - _transform.Position;

            int quad_startorder = idx * 4;
            vertices[quad_startorder] = new Vector3(position.x + -0.5f, 0.01f, position.z + 0.5f);
            vertices[quad_startorder + 1] = new Vector3(position.x + 0.5f, 0.01f, position.z + 0.5f);
            vertices[quad_startorder + 2] = new Vector3(position.x + 0.5f, 0.01f, position.z + -0.5f);
            vertices[quad_startorder + 3] = new Vector3(position.x + -0.5f, 0.01f, position.z + -0.5f);

            int tri_start = idx * 6;
            triangles[tri_start] = quad_startorder;
            triangles[tri_start + 1] = quad_startorder + 1;
            triangles[tri_start + 2] = quad_startorder + 2;
            triangles[tri_start + 3] = quad_startorder;
            triangles[tri_start + 4] = quad_startorder + 2;
            triangles[tri_start + 5] = quad_startorder + 3;

            // Border quads all use the first atlas tile rather than a neighbour-based one.
            Vector2[] uvAtlas = NumUtil.ZoneTileUVs[0];
            uvs[quad_startorder] = uvAtlas[0] + uvScaleQuad1;
            uvs[quad_startorder + 1] = uvAtlas[1] + uvScaleQuad2;
            uvs[quad_startorder + 2] = uvAtlas[2] + uvScaleQuad3;
            uvs[quad_startorder + 3] = uvAtlas[3] + uvScaleQuad4;

            // valid is set true above and never changed, so each vertex gets green times
            // (1,1,1,0), which is (0,1,0,0).
            colors[quad_startorder] = (valid) ? Color.green * new Color(1f, 1f, 1f, 0) : Color.red * new Color(1f, 1f, 1f, 0);
            colors[quad_startorder + 1] = (valid) ? Color.green * new Color(1f, 1f, 1f, 0) : Color.red * new Color(1f, 1f, 1f, 0);
            colors[quad_startorder + 2] = (valid) ? Color.green * new Color(1f, 1f, 1f, 0) : Color.red * new Color(1f, 1f, 1f, 0);
            colors[quad_startorder + 3] = (valid) ? Color.green * new Color(1f, 1f, 1f, 0) : Color.red * new Color(1f, 1f, 1f, 0);

            ++idx;
        }

        borderMesh.vertices = vertices;
        borderMesh.triangles = triangles;
        borderMesh.uv = uvs;
        borderMesh.colors = colors;
        borderMesh.RecalculateNormals();
        mf.mesh = borderMesh;

        mr.material = _highlightMaterial;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Builds an 8-bit neighbour mask: North 1, East 2, South 4, West 8. Each diagonal counts only
    /// when both sides next to it are also highlighted: NorthWest 16, NorthEast 32, SouthEast 64,
    /// SouthWest 128. A cell with North, East and NorthEast neighbours gives 1 + 2 + 32 = 35;
    /// without East it gives only 1, since NorthEast then also needs East. NumUtil.LinkSumOrder
    /// maps the sum to an index into NumUtil.ZoneTileUVs.
    /// </summary>
    int GetUVAtlasIndex(Cell cell)
    {
        int sum = 0;

        if (_highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.North))) { sum += 1; }
        if (_highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.East))) { sum += 2; }
        if (_highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.South))) { sum += 4; }
        if (_highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.West))) { sum += 8; }

        if (_highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.NorthWest)) &&
            _highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.North)) &&
            _highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.West)))
        {
            sum += 16;
        }

        if (_highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.NorthEast)) &&
            _highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.North)) &&
            _highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.East)))
        {
            sum += 32;
        }

        if (_highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.SouthEast)) &&
            _highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.South)) &&
            _highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.East)))
        {
            sum += 64;
        }

        if (_highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.SouthWest)) &&
            _highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.South)) &&
            _highlightCells.Contains(cell.GetNeighbor(Enums.ECellNeighorDirection.West)))
        {
            sum += 128;
        }

        // A sum with no entry in LinkSumOrder is logged and falls back to tile 0.
        try
        {
            return NumUtil.LinkSumOrder[sum];
        }
        catch
        {
            Debug.LogError(this + " :: Missing LinkSum For Sum: " + sum);
            return 0;
        }
    }
    #endregion
}
