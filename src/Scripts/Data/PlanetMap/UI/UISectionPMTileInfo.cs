/*
 * Two planet-map sections. UISectionPMTileInfo is a debug tab: it listens for hovered-tile changes
 * from the planet map UI and writes the tile's raw height, derived elevation or depth,
 * temperature, humidity, type enums, biome name and hex coordinates into text items made in Build.
 * UISectionSelectedTile listens for tile clicks and shows temperature, humidity, elevation and
 * biome name for the clicked tile. It also offers buttons that spawn a drone or a surface unit on
 * that tile. Both unsubscribe in Destroy, so each Build must be paired with a Destroy or handlers
 * stack on the global planet map UI.
 */
using UnityEngine;

[UITabID("tab_pm_debug")]
public class UISectionPMTileInfo : UISectionContainer
{
    PlanetMap _map;
    PlanetMapTile _hoverTile;

    UISectionItemText _tileInfoHeight;
    UISectionItemText _tileInfoElevation;
    UISectionItemText _tileInfoTemp;
    UISectionItemText _tileInfoMoisture;
    UISectionItemText _tileInfoMoistureType;
    UISectionItemText _tileInfoHeatType;
    UISectionItemText _tileInfoBiomeSectorType;
    UISectionItemText _tileInfoBiomeName;
    UISectionItemText _tileInfoCoords;

    UIPlanetMapTest _uiMapController;

    public UISectionPMTileInfo() {
    }

    public void SetData(UIPlanetMapTest uimapcontroller) {
        _uiMapController = uimapcontroller;
    }

    public override void Build() {
        base.Build();

        // The handler is attached to a global object; without the matching removal in Destroy it
        // would keep this section referenced and keep writing into its items.
        MF.Core.GM.PlanetMapUI.CBHoverTileChanged += OnHoverTileChanged;

        // The nine rows appear in this order. UpdateTileInfo writes each row through its field, so
        // the order here is the only thing that sets the layout.
        _tileInfoHeight = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoElevation = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoTemp = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoMoisture = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoMoistureType = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoHeatType = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoBiomeSectorType = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoBiomeName = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoCoords = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
    }
    public override void Destroy() {
        base.Destroy();
        MF.Core.GM.PlanetMapUI.CBHoverTileChanged -= OnHoverTileChanged;
    }

    void OnHoverTileChanged(PlanetMapTile tile) {
        SetHoverTile(tile);
    }

    /// <summary>
    /// Public so a caller can push a tile directly without the callback. A null tile leaves the
    /// previous values on screen, because UpdateTileInfo returns early.
    /// </summary>
    public void SetHoverTile(PlanetMapTile tile) {
        _hoverTile = tile;
        UpdateTileInfo();
    }

    void UpdateTileInfo() {
        if (_hoverTile == null) {
            return;
        }

        // The map is looked up on every update, so settings from a newly generated map are picked
        // up.
        _map = Singleton<GameManager>.Instance.WorldMgr.GetPlanetMap();

        _tileInfoHeight.SetDescriptor(string.Format("Height: {0}", _hoverTile.Height));

        if (_hoverTile.Height >= _map.Settings.waterLevel) {
            // Same mapping as in the hover info, for example waterLevel 0.5 and height 0.75 give
            // 0.25/0.5 = 0.5, which is 10000 ft. It is shown in feet with no unit conversion.
            float elevationFt = Mathf.Lerp(0 , 20000f, ( (_hoverTile.Height - _map.Settings.waterLevel) / (1f - _map.Settings.waterLevel))); 
            _tileInfoElevation.SetDescriptor(string.Format("Elevation: {0:N0} Feet", elevationFt));
        }
        else {
            // For example waterLevel 0.5 and height 0.25 give scaleH 0.5, which is half of the
            // fresh-water or ocean maximum depth.
            float scaleH = 1 - (_hoverTile.Height / _map.Settings.waterLevel);
            float minmax = _hoverTile.BiomeType == EBiomeSectorType.FreshWater ? _map.Settings.maxFreshWaterDepthFt : _map.Settings.maxOceanWaterDepthFt;
            _tileInfoElevation.SetDescriptor(string.Format("Depth: {0:N0} Feet", Mathf.Lerp(0, minmax, scaleH) ));
        }

        // The 0..1 temperature is lerped over the map's Fahrenheit range and always shown in °F,
        // unlike the hover info, which converts to the player's unit.
        _tileInfoTemp.SetDescriptor(string.Format("Temperature: {0:0}°F", Mathf.Lerp(_map.Settings.minFahrenheit, _map.Settings.maxFahrenheit, _hoverTile.Temperature) ));
        _tileInfoMoisture.SetDescriptor(string.Format("Humidity: {0}%",Mathf.RoundToInt(_hoverTile.Moisture * 100f)));
        _tileInfoMoistureType.SetDescriptor(string.Format("Moisture: {0}", _hoverTile.MoistureType.ToString()));
        _tileInfoHeatType.SetDescriptor(string.Format("Heat: {0}", _hoverTile.HeatType.ToString()));
        _tileInfoBiomeSectorType.SetDescriptor(string.Format("Biome Sector: {0}", _hoverTile.BiomeType.ToString()));
        _tileInfoBiomeName.SetDescriptor(string.Format("Biome: {0}", _hoverTile.Biome == null ? "None" : _hoverTile.Biome.Name));
        _tileInfoCoords.SetDescriptor(string.Format("X: {0} Y: {1} Z: {2}", _hoverTile.HexCoords.X, _hoverTile.HexCoords.Y, _hoverTile.HexCoords.Z));
    }
}

/// <summary>
/// Shows values for the last clicked tile and spawns test units onto it; _tile stays null until the
/// first click, so the spawn buttons do nothing before then.
/// </summary>
public class UISectionSelectedTile : UISectionContainer
{
    PlanetMap _map;
    PlanetMapTile _tile;

    UISectionItemIconText _tileInfoElevation;
    UISectionItemIconText _tileInfoTemp;
    UISectionItemIconText _tileInfoMoisture;
    UISectionItemText _tileInfoBiomeName;
    UISectionItemText _tileInfoBiomeDesc;
    UISectionItemIconText _tileInfoResource;

    public UISectionSelectedTile() {
    }

    public override void Build() {
        base.Build();

        MF.Core.GM.PlanetMapUI.CBMapTileClicked += OnMapTileClicked;

        // The temperature, moisture and elevation items are created with a null owner and added to
        // the group in that order, so they share one row.
        UISectionItemHGroup groupObjH = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;

        _tileInfoTemp = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
        _tileInfoTemp.IconLeft.sprite = Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconTemp");
        groupObjH.AddItem(_tileInfoTemp);

        _tileInfoMoisture = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
        _tileInfoMoisture.IconLeft.sprite = Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconWater");
        groupObjH.AddItem(_tileInfoMoisture);

        _tileInfoElevation = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
        _tileInfoElevation.IconLeft.sprite = Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconElevation");
        groupObjH.AddItem(_tileInfoElevation);

        _tileInfoBiomeName = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _tileInfoBiomeDesc = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;

        _tileInfoResource = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;

        UISectionItemButton btnObjPlaceDrone = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        btnObjPlaceDrone.SetDescriptor("Add Drone");
        btnObjPlaceDrone.OnButtonClick += OnAddDroneBtnClicked;

        UISectionItemButton btnObjPlaceTrdReader = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        btnObjPlaceTrdReader.SetDescriptor("Add Expedition Vehicle");
        btnObjPlaceTrdReader.OnButtonClick += OnAddExpeditionVehicleBtnClicked;

        UISectionItemButton btnObjAddBuilder = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        btnObjAddBuilder.SetDescriptor("Add Builder");
        btnObjAddBuilder.OnButtonClick += OnAddBuilderBtnClicked;

        UISectionItemButton btnObjAddOreHarvester = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        btnObjAddOreHarvester.SetDescriptor("Add Ore Harvester");
        btnObjAddOreHarvester.OnButtonClick += OnAddOreHarvesterBtnClicked;
    }

    public override void Destroy() {
        base.Destroy();
        MF.Core.GM.PlanetMapUI.CBMapTileClicked -= OnMapTileClicked;
    }

    void OnMapTileClicked(PlanetMapTile tile) {
        SetTileData(tile);
    }

    public void SetTileData (PlanetMapTile tile) {
        _tile = tile;

        // The map is fetched only on the first tile set; later calls keep using the same map
        // instance.
        if(_map == null) {
            _map = MF.Core.GM.WorldMgr.GetPlanetMap();
        }

        UpdateInfo();
    }

    void OnAddDroneBtnClicked(UISectionItemButton btn) {
        if (_tile == null) {
            return;
        }

        // Creates a new instance from the game data key and refreshes its visuals before placing
        // it. The tile's 2D WorldCoords x and y become world X and Z at height 0, and SetTransform
        // copies the entity transform onto its game object.
        EDroneTest drone = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("drone_test", -1, true) as EDroneTest;
        drone.UpdateVisuals();
        drone.Transform.Position = new Vector3(_tile.WorldCoords.x, 0, _tile.WorldCoords.y);
        drone.GameObjectComp.SetTransform(drone.Transform);
    }
    /// <summary>
    /// Same spawn steps as the drone button, using the expedition unit data key.
    /// </summary>
    void OnAddExpeditionVehicleBtnClicked(UISectionItemButton btn) {
        if (_tile == null) {
            return;
        }
        ESurfaceUnit unit = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("pm_expedition", -1, true) as ESurfaceUnit;
        unit.UpdateVisuals();
        unit.Transform.Position = new Vector3(_tile.WorldCoords.x, 0, _tile.WorldCoords.y);
        unit.GameObjectComp.SetTransform(unit.Transform);
    }

    /// <summary>
    /// Same spawn steps, using the outpost builder data key.
    /// </summary>
    void OnAddBuilderBtnClicked(UISectionItemButton btn) {
        if (_tile == null) {
            return;
        }
        ESurfaceUnit unit = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("pm_outpostbuilder", -1, true) as ESurfaceUnit;
        unit.UpdateVisuals();
        unit.Transform.Position = new Vector3(_tile.WorldCoords.x, 0, _tile.WorldCoords.y);
        unit.GameObjectComp.SetTransform(unit.Transform);
    }

    /// <summary>
    /// Same spawn steps, using the ore harvester data key.
    /// </summary>
    void OnAddOreHarvesterBtnClicked(UISectionItemButton btn) {
        if (_tile == null) {
            return;
        }
        ESurfaceUnit unit = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("pm_oreharvester", -1, true) as ESurfaceUnit;
        unit.UpdateVisuals();
        unit.Transform.Position = new Vector3(_tile.WorldCoords.x, 0, _tile.WorldCoords.y);
        unit.GameObjectComp.SetTransform(unit.Transform);
    }


    void UpdateInfo() {
        // _map is set in SetTileData, so this mainly guards a call made before any tile was chosen
        // or a world with no planet map.
        if (_tile == null || _map == null) {
            return;
        }

        // Same height-to-feet mapping as the debug tab, shown with an "Ft" suffix and a leading
        // minus for depth.
        if (_tile.Height >= _map.Settings.waterLevel) {
            float elevationFt = Mathf.Lerp(0, 20000f, ((_tile.Height - _map.Settings.waterLevel) / (1f - _map.Settings.waterLevel)));
            _tileInfoElevation.SetDescriptor(string.Format("{0:N0} Ft", elevationFt));
        }
        else {
            float scaleH = 1 - (_tile.Height / _map.Settings.waterLevel);
            float minmax = _tile.BiomeType == EBiomeSectorType.FreshWater ? _map.Settings.maxFreshWaterDepthFt : _map.Settings.maxOceanWaterDepthFt;
            _tileInfoElevation.SetDescriptor(string.Format("-{0:N0} Ft", Mathf.Lerp(0, minmax, scaleH) ));
        }

        _tileInfoTemp.SetDescriptor(string.Format("{0:0}°F", Mathf.Lerp(_map.Settings.minFahrenheit, _map.Settings.maxFahrenheit, _tile.Temperature) ));
        _tileInfoMoisture.SetDescriptor(string.Format("{0}%", Mathf.RoundToInt(_tile.Moisture * 100f)));
        _tileInfoBiomeName.SetDescriptor(string.Format("{0}", _tile.Biome == null ? "None" : _tile.Biome.DisplayName));
        // The description row is blanked on every update, so nothing from an earlier tile remains
        // in it.
        _tileInfoBiomeDesc.SetDescriptor(string.Empty );

    }

}
