using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Planet map ore marker. Hidden until its tile is explored and either it is a surface ore or a
/// scan covered one of its depths. Shows one dot per depth, green where ore remains.
/// </summary>
public class ESurfaceResource : PlanetEntity
{
    // Graphics Parts
    Material BackgroundMaterial = null;
    Material ItemIconMaterial = null;
    GameObject _mineIconSurface = null;
    GameObject _mineIconSubSurface = null;
    GameObject _mineIconDeep = null;

    // Cached reference to resource data component.
    CSurfaceHarvestable _harvestableData = null;

    // Cached ref to shared materials.
    static Material _matIndicatorGreen = null;
    /// <summary>
    /// Shared by every resource; each OnLoaded reassigns them.
    /// </summary>
    static Material _matIndicatorGrey = null;

    public ESurfaceResource() : base()
    {
        _visionRange = -1;
    }

    /// <summary>
    /// Need to cache our materials. 
    /// </summary>
    public override void OnLoaded()
    {
        base.OnLoaded();

        _matIndicatorGreen = MF.Core.GM.DB.GetResource<Material>("Materials/PlanetOre/mat_PM_DepthIndicatorDotGreen");
        _matIndicatorGrey = MF.Core.GM.DB.GetResource<Material>("Materials/PlanetOre/mat_PM_DepthIndicatorDotGrey");
    }

    /// <summary>
    /// Need to remove callback in case L_Mgr is reloaded while we're still around.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();

        // Guarded because the map or its scan controller may already be gone during teardown.
        if (MF.Core.GM.PlanetMap != null && MF.Core.GM.PlanetMap.ResourceScanController != null)
            MF.Core.GM.PlanetMap.ResourceScanController.CBPlanetMapTileScanComplete -= OnResourceScanComplete;

        // Remove harvestable data callback if we have it.
        if ( _harvestableData != null )
            _harvestableData.CBResourceAmountChanged -= OnHarvestableResourceCountChanged;
    }

    public override void OnActiveTileExplored()
    {
        base.OnActiveTileExplored();

        // Refresh Visibility State
        UpdateVisibility();
    }

    public override void OnCreated()
    {
        // PlanetMap and its scan controller must exist here. Destroy removes this subscription.
        base.OnCreated();

        // Subscribe to resource scan callbacks to see if we need to reveal ourselves...
        MF.Core.GM.PlanetMap.ResourceScanController.CBPlanetMapTileScanComplete += OnResourceScanComplete;
    }

    /// <summary>
    /// Raised for every scanned tile; only this resource's tile matters.
    /// </summary>
    void OnResourceScanComplete( Enums.ESurfaceResDepth depth, PlanetMapTile scannedTile)
    {
        // Make sure it's on our tile...
        if (scannedTile != _activeTile)
            return;

        // Refresh visuals to see if we should be shown/hidden
        UpdateVisibility();

        // Show notification...
        // Only notify for ores whose min depth is below the surface, otherwise suppress the notification.
        if (MF.Core.GM.GameMgr.Mode == GameMode.GameWorld && Visible && (int)Harvestable.MinDepth > 0)
        {
            // Clicking the notice opens the planet map section and points the camera at this
            // resource.
            MF.Core.GM.UIMgr.PushNotification("notice_pm_resourcefound", (GDNotifyEvent data, UIHUDNoticeButton button) => {
                MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.ShowToSection("planet_map");
                MF.Core.GM.PlanetMapCamera.TrackObject = this;
            }, DisplayName);
        }
    }

    /// <summary>
    /// Hides on an unexplored tile. Once explored and shown, the ore is never hidden again here.
    /// </summary>
    void UpdateVisibility()
    {
        // Make sure were hidden if the parent tile isn't explored...
        // We need the tile to be explored or else we won't be able to see the surface resources on the tile.
        if (!_activeTile.Explored && Visible)
        {
            Hide();
            return;
        }

        // Update vis state if needed...
        if (!Visible)
        {
            // Visible if the parent is explored and we are a surface ore.
            if (_activeTile.Explored && Harvestable.MinDepth == Enums.ESurfaceResDepth.Surface)
            {
                // Surface ores need no scan, only an explored tile.
                Show();
            }
            else
            {
                // Make sure the parent tile is explored and we have been scanned for in our depth range.
                for (int d = (int)Harvestable.MinDepth; d <= (int)Harvestable.MaxDepth; d++)
                {
                    // A scan of any one depth from MinDepth to MaxDepth inclusive is enough, e.g.
                    // min 1 and max 2 checks depths 1 and 2.
                    if (MF.Core.GM.PlanetMap.ResourceScanController.IsScannedFor((Enums.ESurfaceResDepth)d, _activeTile))
                    {
                        Show();
                        break;
                    }
                }
            }
        }
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        // Visibility is settled first so hidden resources skip the material and indicator lookups.
        UpdateVisibility();

        // Return false if we're not visible and skip doing any other special updating...
        if (!Visible)
            return false;

        // Renderer.material gives this object its own material instance, so the icon texture set
        // later affects only this resource.
        BackgroundMaterial = GameObjectComp.GameObject.transform.Find("Background").GetComponent<Renderer>().material;
        ItemIconMaterial = GameObjectComp.GameObject.transform.Find("Background/Icon").GetComponent<Renderer>().material;

        // Get mining indicator objects.
        try
        {
            // If one lookup throws, the remaining indicators keep their previous values;
            // SetIconMaterial skips any that are null.
            _mineIconSurface = _gameObject.transform.Find("Background/IndicatorSurface").gameObject;
            _mineIconSubSurface = _gameObject.transform.Find("Background/IndicatorSubSurface").gameObject;
            _mineIconDeep = _gameObject.transform.Find("Background/IndicatorDeep").gameObject;
        }
        catch
        {
            UnityEngine.Debug.LogError(this + " :: Error Finding Mine Icon GameObjects!");
        }

        // Set indicator images.
        UpdateImages();
        return true;
    }

    /// <summary>
    /// The entity must have a CSurfaceHarvestable. The amount callback is subscribed once, on the
    /// first lookup.
    /// </summary>
    public CSurfaceHarvestable Harvestable
    {
        get 
        {
            // Cache our resource data component.
            if (_harvestableData == null)
            {
                _harvestableData = FindComponent<CSurfaceHarvestable>();

                // Resource amount at depth changed. Update images and try to remove us if we're out of stuff.
                _harvestableData.CBResourceAmountChanged += OnHarvestableResourceCountChanged;
            }

            return _harvestableData; 
        }
    }

    void OnHarvestableResourceCountChanged(Enums.ESurfaceResDepth depth, int amount)
    {
        // No resource left, update visiibility...
        if (amount == 0)
        {
            // Only a drop to zero at some depth refreshes visuals; other amount changes wait for
            // the next UpdateVisuals.
            UpdateVisuals();
        }
    }

    /// <summary>
    /// Called when the resource in this plot has changed. Update graphics.
    /// </summary>
    public void SetResourceData( GDPlanetResource resource, Enums.ESurfaceResDepth minDepth, Enums.ESurfaceResDepth maxDepth  )
    {
        _harvestableData = FindComponent<CSurfaceHarvestable>();
        if (_harvestableData != null)
            _harvestableData.SetData(resource.ResourceID, minDepth, maxDepth);

        // UpdateImages tolerates missing materials and indicators, so this works before visuals
        // exist.
        UpdateImages();
    }

    void UpdateImages()
    {
        if (Harvestable == null)
            return;

        if (ItemIconMaterial != null)
        {
            GDItem item = MF.Core.GM.DB.FindDataByType<GDItem>(Harvestable.ResourceID);
            if (item != null)
            {
                Sprite s = item.SpriteIcon;
                // Scale and offset crop the atlas to the sprite's rect. E.g. a 64x64 rect at (128,
                // 0) in a 256x256 texture gives scale (0.25, 0.25) and offset (0.5, 0).
                float width = s.texture.width;
                float height = s.texture.height;
                ItemIconMaterial.SetTexture("_MainTex", s.texture);
                ItemIconMaterial.SetTextureScale("_MainTex", new Vector2(s.textureRect.width / width, s.textureRect.height / height));
                ItemIconMaterial.SetTextureOffset("_MainTex", new Vector2(s.textureRect.x / width, s.textureRect.y / height));
            }
            else
            {
                // Unknown resource IDs show the missing-sprite icon.
                ItemIconMaterial.SetTexture("_MainTex", MF.Core.GM.UIMgr.MissingSpriteIcon.texture);
            }
        }

        // By default, set all to grey dot.
        SetIconMaterial(_mineIconSurface, _matIndicatorGrey);
        // Depths outside the min/max range keep this grey dot.
        SetIconMaterial(_mineIconSubSurface, _matIndicatorGrey);
        SetIconMaterial(_mineIconDeep, _matIndicatorGrey);

        // For each depth range in our min/max range, set to correct image if resources exist.
        for ( int d = (int)Harvestable.MinDepth; d < (int)Harvestable.MaxDepth + 1; d++ )
        {
            // Range is MinDepth to MaxDepth inclusive.
            Enums.ESurfaceResDepth depth = (Enums.ESurfaceResDepth)d;

            // Get correct icon ref.
            GameObject mineIconGO = null;
            switch ( depth )
            {
                case Enums.ESurfaceResDepth.Surface: mineIconGO = _mineIconSurface; break;
                case Enums.ESurfaceResDepth.SubSurface: mineIconGO = _mineIconSubSurface; break;
                case Enums.ESurfaceResDepth.Deep: mineIconGO = _mineIconDeep; break;
            }

            // Depth values the switch does not name leave mineIconGO null and are skipped.
            if (mineIconGO != null)
            {
                if (Harvestable.ResourceAmountAtDepth(depth) > 0)
                {
                    // Set Green
                    SetIconMaterial(mineIconGO, _matIndicatorGreen);
                }
                else
                {
                    // Set Grey
                    SetIconMaterial(mineIconGO, _matIndicatorGrey);
                }
            }
        }
    }

    void SetIconMaterial(GameObject mineIconGO, Material mat)
    {
        if (mineIconGO == null)
            return;

        try
        {
            // A missing renderer is logged rather than thrown.
            mineIconGO.GetComponent<Renderer>().material = mat;
        }
        catch
        {
            UnityEngine.Debug.Log(this + " :: Error Setting Icon Material For " + mineIconGO.name);
        }
    }
}
