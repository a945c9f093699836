/*
 * Shows coloured highlight objects over a set of cells. Callers add or remove cells, and each
 * change compares the wanted cell list with the dictionary of built objects. It creates the
 * missing highlights and destroys the stale ones, so the two stay in step. Built objects sit under
 * one container GameObject, which is created on first use and destroyed when the component is
 * removed.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class CCellHighlighter : EntityComponent {
    private GameObject hexHighlightPrefab;
    private GameObject _highlightObjectsContainer;

    private List<Cell> _cellsToHighlight;
    private Dictionary<Cell, GameObject> _highlightGameObjects;

    private float _globalScale = 1.0f;
    
    public override void OnAddedToEntity() {
        base.OnAddedToEntity();
        if (_parent.IsTemplateObject) return;
        
        hexHighlightPrefab = MF.Core.GM.DB.GetResource<GameObject>("Misc/CellHighlight");
        _cellsToHighlight = new List<Cell>();
        _highlightGameObjects = new Dictionary<Cell, GameObject>();
    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        _cellsToHighlight.Clear();
        _highlightGameObjects.Clear();
        Object.Destroy(_highlightObjectsContainer);
    }

    /// <summary>
    /// Adding builds the object at once, so the colour call that follows finds it. A cell that is
    /// already highlighted just gets recoloured.
    /// </summary>
    public void AddHighlightCell(Cell c, Color mainColor, Color emissionColor) {
        AddHighlightCell(c);
        SetTileHighlightColor(c, mainColor, emissionColor);
    }

    public void AddHighlightCell(Cell c) {
        if (_cellsToHighlight.Contains(c)) return;

        _cellsToHighlight.Add(c);
        UpdateHighlight();
    }

    public void RemoveHighlightTile(Cell c) {
        if (!_cellsToHighlight.Contains(c)) return;

        _cellsToHighlight.Remove(c);
        UpdateHighlight();
    }

    public void ClearHighlightTiles() {
        _cellsToHighlight.Clear();
        UpdateHighlight();
    }

    public void SetGlobalScale(float scale) {
        _globalScale = scale;
    }

    public void SetPrefab(GameObject prefab) {
        if (prefab == null) return;

        hexHighlightPrefab = prefab;
    }

    /// <summary>
    /// Only cells that already have a built object are coloured. Reading .material gives that
    /// renderer its own material instance, so other highlights keep their colours.
    /// </summary>
    public void SetTileHighlightColor(Cell c, Color mainColor, Color emissionColor) {
        if (!_highlightGameObjects.ContainsKey(c)) return;

        Material f = _highlightGameObjects[c].GetComponentInChildren<MeshRenderer>().material;

        f.SetColor("_Color", mainColor);
        f.SetColor("_EmissionColor", emissionColor);
    }

    private void UpdateHighlight() {
        // ToArray takes a snapshot because building and destroying change the dictionary that
        // Except reads lazily.
        Cell[] cellsToBuild = _cellsToHighlight.Except(_highlightGameObjects.Keys).ToArray();
        foreach (Cell c in cellsToBuild)
            BuildTileHighlightObject(c);

        Cell[] cellsToDestroy = _highlightGameObjects.Keys.Except(_cellsToHighlight).ToArray();
        foreach (Cell c in cellsToDestroy)
            DestroyTileHighlightObject(c);
    }

    private void BuildTileHighlightObject(Cell c) {
        if (_highlightObjectsContainer == null)
            _highlightObjectsContainer = new GameObject("Fac_CellHighlighter");

        // Scale and prefab are read here, so SetGlobalScale and SetPrefab only affect highlights
        // built after the call.
        GameObject go = Object.Instantiate(hexHighlightPrefab, _highlightObjectsContainer.transform);
        Vector3 pos = c.WorldPosition;
        // Keeps the cell's X and Z but fixes the height at 0.001.
        pos.y = 0.001f;
        go.transform.position = pos;
        // Size is the global scale times 0.9415, so scale 1 gives 0.9415 and scale 2 gives 1.883.
        go.transform.localScale = Vector3.one * (_globalScale * 0.9415f);
        go.transform.SetParent(_highlightObjectsContainer.transform);

        _highlightGameObjects.Add(c, go);
    }

    private void DestroyTileHighlightObject(Cell c) {
        if (!_highlightGameObjects.ContainsKey(c)) return;
        Object.Destroy(_highlightGameObjects[c]);
        _highlightGameObjects.Remove(c);
    }
}
