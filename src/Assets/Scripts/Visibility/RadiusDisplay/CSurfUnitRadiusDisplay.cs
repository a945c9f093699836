/*
 * Draws a hex marker over every map tile within the parent's vision range, centred on its active
 * tile, while the parent entity is selected. The markers live under one container object, which is
 * rebuilt whenever the active tile changes or the parent refreshes its visuals. The container is
 * shown or hidden on selection and deselection. The parent must be a PlanetEntity, since the
 * subscription and the rebuild both cast to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CSurfUnitRadiusDisplay : EntityComponent
{
    private GameObject hexHighlightPrefab;
    private GameObject _radialTilesContainerGO;

    
    public CSurfUnitRadiusDisplay()
    {

    }

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        // Template objects get no prefab and so never get usable markers.
        if (_parent.IsTemplateObject)
        {
            return;
        }
        hexHighlightPrefab = MF.Core.GM.DB.GetResource<GameObject>("Misc/HexRadiusTile");
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {            
        ((GameEntity)OldParent).UnregisterUpdateVisualsCallback(OnParentUpdateVisuals);
        ((GameEntity)OldParent).CBSelected -= OnParentSelected;
        ((GameEntity)OldParent).CBDeselected -= OnParentDeselected;
        // OldParent is cast straight to GameEntity above, so it must be one; only the tile handler
        // depends on it also being a PlanetEntity.
        PlanetEntity oldPlanet = OldParent as PlanetEntity;
        if (oldPlanet != null)
        {
            oldPlanet.CBActiveTileChanged -= OnActiveTileChanged;
        }
        if (_radialTilesContainerGO != null)
        {
            GameObject.Destroy(_radialTilesContainerGO);
            _radialTilesContainerGO = null;
        }
    }

    public override void OnParentEntityCreated()
    {
        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
        ParentAsEntity.CBSelected += OnParentSelected;
        ParentAsEntity.CBDeselected += OnParentDeselected;
        
        PlanetEntity p = _parent as PlanetEntity;
        p.CBActiveTileChanged += OnActiveTileChanged;
    }

    private void OnParentDeselected(GameEntity obj)
    {
        if (_radialTilesContainerGO != null)
        {
            _radialTilesContainerGO.SetActive(false);
        }
    }

    private void OnParentSelected(GameEntity obj)
    {
        if (_radialTilesContainerGO != null)
        {
            _radialTilesContainerGO.SetActive(true);
        }
    }

    private void OnActiveTileChanged(PlanetEntity planetEntity, PlanetMapTile planetMapTile)
    {
        BuildHexRadius();
    }

    private void OnParentUpdateVisuals(GameEntity parentEntity)
    {
        BuildHexRadius();
    }
    
    /// <summary>
    /// Rebuilds every marker from scratch; with no active tile the rebuild is skipped and earlier
    /// markers stay.
    /// </summary>
    private void BuildHexRadius()
    {   
        PlanetEntity planetEntity = _parent as PlanetEntity;
        PlanetMapTile tile = planetEntity.ActiveTile;
        if (tile == null)
        {
            return;
        }
        
        List<PlanetMapTile> tiles = MF.Core.GM.PlanetMap.GetTilesInRange(tile, planetEntity.VisionRange);

        if (_radialTilesContainerGO == null)
        {
            _radialTilesContainerGO = new GameObject("RadialTiles");
        }
        else
        {
            // An existing container is reused after its old markers are removed.
            GenUtil.DestroyChildren(_radialTilesContainerGO.transform);
        }
        
        // The container is reparented and reset on each build so that it follows the entity's game
        // object.
        _radialTilesContainerGO.transform.SetParent(planetEntity.GameObjectComp.GameObject.transform);
        _radialTilesContainerGO.transform.localPosition = Vector3.zero;
        _radialTilesContainerGO.transform.localRotation = Quaternion.identity;

        foreach (PlanetMapTile t in tiles)
        {
            if (t == null)
            {
                continue;
            }
            GameObject go = GameObject.Instantiate(hexHighlightPrefab, _radialTilesContainerGO.transform);

            // Markers are placed as x and z offsets from the active tile, because the container
            // sits at the entity; y of 0.001 lifts them slightly above y = 0.
            Vector3 cPos = t.WorldCoords3;
            cPos.x = cPos.x - tile.WorldCoords3.x;
            cPos.y = 0.001f;
            cPos.z = cPos.z - tile.WorldCoords3.z;
            
            go.transform.localPosition = cPos;
            go.transform.localScale = Vector3.one * 0.9415f;
            go.layer = 17;
        }

        _radialTilesContainerGO.layer = 17;
        
        // A rebuild while the parent is unselected leaves the container inactive until
        // OnParentSelected.
        if (!planetEntity.Selected)
        {
            _radialTilesContainerGO.SetActive(false);
        }
    }
}
