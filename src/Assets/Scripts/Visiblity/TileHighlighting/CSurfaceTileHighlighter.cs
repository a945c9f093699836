/*
 * Keeps a set of map tiles highlighted by placing one prefab instance on each. Callers change the
 * wanted list through the add, remove and clear methods. Each change runs UpdateHighlight, which
 * compares that list with the objects already built and creates or destroys only the difference.
 * The objects live in a container made on first use in world space, not under the entity.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using System.Linq;

public class CSurfaceTileHighlighter : EntityComponent
{
    private GameObject hexHighlightPrefab;
    private GameObject _highlightObjectsContainer;

    /// <summary>
    /// Wanted tiles; the dictionary below holds the objects actually built. Both collections are
    /// created only for non-template parents.
    /// </summary>
    private List<PlanetMapTile> _tilestoHighlight;
    private Dictionary<PlanetMapTile, GameObject> _highlightGameObjects;

    
    public CSurfaceTileHighlighter()
    {

    }

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        if (_parent.IsTemplateObject)
        {
            return;
        }
        hexHighlightPrefab = MF.Core.GM.DB.GetResource<GameObject>("Misc/SurfaceHighlightTile");

        _tilestoHighlight = new List<PlanetMapTile>();
        _highlightGameObjects = new Dictionary<PlanetMapTile, GameObject>();
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        _tilestoHighlight.Clear();
        _highlightGameObjects.Clear();
        // Destroying the container also destroys the highlight objects under it.
        GameObject.Destroy(_highlightObjectsContainer);
    }

    /// <summary>
    /// The add builds the object at once, so the colour can be set straight after; a tile that is
    /// already highlighted is just recoloured.
    /// </summary>
    public void AddHighlightTile(PlanetMapTile t, Color mainColor, Color emissionColor)
    {
        AddHighlightTile(t);
        SetTileHighlightColor(t, mainColor, emissionColor);
    }
    
    public void AddHighlightTile(PlanetMapTile t)
    {
        // A tile already in the list is ignored, so no tile gets two objects.
        if (_tilestoHighlight.Contains(t))
        {
            return;
        }
        
        _tilestoHighlight.Add(t);        
        UpdateHighlight();
    }

    public void RemoveHighlightTile(PlanetMapTile t)
    {
        if (!_tilestoHighlight.Contains(t))
        {
            return;
        }
        _tilestoHighlight.Remove(t);        
        UpdateHighlight();
    }

    public void ClearHighlightTiles()
    {
        _tilestoHighlight.Clear();       
        UpdateHighlight();
    }

    /// <summary>
    /// Tiles without a built object are ignored. In Unity, reading material gives this renderer its
    /// own copy, so other highlights keep their colours.
    /// </summary>
    public void SetTileHighlightColor(PlanetMapTile t, Color mainColor, Color emissionColor)
    {
        if (t == null || !_highlightGameObjects.ContainsKey(t))
        {
            return;
        }
        Material m = _highlightGameObjects[t].GetComponent<MeshRenderer>().material;
        m.SetColor("_Color", mainColor);
        m.SetColor("_EmissionColor", emissionColor);
    }


    /// <summary>
    /// Both differences are copied with ToArray before the loops, because the loops add to and
    /// remove from _highlightGameObjects, which a lazy Except would still be reading.
    /// </summary>
    private void UpdateHighlight()
    {
        //add missing tiles
        PlanetMapTile[] ti = _tilestoHighlight.Except(_highlightGameObjects.Keys).ToArray(); 
        foreach (PlanetMapTile tt in ti)
        {
            BuildTileHighlightObject(tt);
        }
        
        PlanetMapTile[] tj = _highlightGameObjects.Keys.Except(_tilestoHighlight).ToArray();        
        foreach (PlanetMapTile rt in tj)
        {
            DestroyTileHighlightObject(rt);
        }
    }

    private void BuildTileHighlightObject(PlanetMapTile tile)
    {
        if (_highlightObjectsContainer == null)
        {
            _highlightObjectsContainer = new GameObject("PM_TileHighlighter");
            _highlightObjectsContainer.layer = 17;
        }

        GameObject highlightGO = GameObject.Instantiate(hexHighlightPrefab, _highlightObjectsContainer.transform);
        // Uses the tile's world position with y set to 0.001, so the highlight sits slightly above
        // y = 0.
        Vector3 pos = tile.WorldCoords3;
        pos.y = 0.001f;
        highlightGO.transform.position = pos;
        highlightGO.transform.localScale = Vector3.one * 0.9415f;
        highlightGO.layer = 17;
        highlightGO.transform.SetParent(_highlightObjectsContainer.transform);
        _highlightGameObjects.Add(tile, highlightGO);          
    }

    private void DestroyTileHighlightObject(PlanetMapTile tile)
    {
        if (!_highlightGameObjects.ContainsKey(tile))
        {
            return;
        }

        GameObject.Destroy(_highlightGameObjects[tile]);
        _highlightGameObjects.Remove(tile);
    }
}
