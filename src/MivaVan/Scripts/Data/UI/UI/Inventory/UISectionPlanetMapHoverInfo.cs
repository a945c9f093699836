/*
 * Hover tooltip for the planet map. It subscribes to the hovered-entity and hovered-tile callbacks
 * of the map window passed in as its data object, and rebuilds its items on every change. An
 * entity takes priority over a tile, and the parent window hides when neither is set. Tile info
 * stops at a placeholder header for a missing biome, an unexplored tile or a biome still open to
 * scanning. Otherwise it lists the name, GPS coordinates, temperature, moisture, elevation or
 * depth, and any speed change.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISectionPlanetMapHoverInfo : UISectionContainer
{
    private UIFacManagerSectionPlanetMap _planetMapWin;
    private PlanetEntity _hoverEntity;
    private PlanetMapTile _hoverTile;

    public UISectionPlanetMapHoverInfo() {
    }

    public override void Build() {
        base.Build();
        HideHeader();

        // Build can run again, and this guard keeps the two callbacks from being subscribed a
        // second time.
        if (this._planetMapWin != null)
        {
            return;
        }
        if (this._planetMapWin == null)
        {
            // Precondition: _dataObject must already be a UIFacManagerSectionPlanetMap, because
            // the next two lines dereference the result of the as-cast.
            this._planetMapWin = this._dataObject as UIFacManagerSectionPlanetMap;
            this._planetMapWin.CBHoverEntityChanged += OnHoverEntityChanged;
            this._planetMapWin.CBHoverTileChanged += OnHoverTileChanged;
        }
    }

    void OnHoverEntityChanged(PlanetEntity entity) {
        _hoverEntity = entity;
        UpdateInfo();
    }

    void OnHoverTileChanged(PlanetMapTile tile) {
        _hoverTile = tile;
        UpdateInfo();
    }

    void UpdateInfo() {
        // Both fields keep their last value until a callback sets them to null, so a hovered
        // entity hides tile info even while a tile is also hovered.
        if (_hoverEntity != null) {
            BuildEntityInfo(_hoverEntity);
            _parentWin.Show();
        }
        else if (_hoverTile != null) {
            // A failure while building tile info is only logged; the window is still shown with
            // whatever items were added before the exception.
            try {
                BuildTileInfo(_hoverTile);
            }
            catch (System.Exception e) {
                Debug.Log(this.ToString() + " :: Error Building Tile Info. Details: " + e.ToString());
            }
            _parentWin.Show();
        }
        else {
            _parentWin.Hide();
        }
    }

    void BuildTileInfo(PlanetMapTile tile) {
        // Clearing first stops items from stacking up across successive hovers, since every path
        // below adds new items.
        ClearItems();

        UISectionItemText headerObj = (_parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText);
        headerObj.Text.fontSize = 16;
        headerObj.Text.fontStyle = TMPro.FontStyles.Bold;

        if (tile.Biome == null) {
            headerObj.SetDescriptor("uigen.unknown");
            return;
        }
        if (!tile.Explored) {
            headerObj.SetDescriptor("uigen.unexplored");
            return;
        }
        else if (tile.Biome != null && tile.Biome.AvailableToScan()) {
            headerObj.SetDescriptor("uipmhoverinfo.unknownbiome");
            UISectionItem subHeaderObj = _parentWin.AddItem(UISectionItemType.Text, this);
            subHeaderObj.SetDescriptor("uipmhoverinfo.unknownbiomesub");
            return;
        }

        headerObj.SetDescriptor(tile.Biome.DisplayName);

        PlanetMap map = GameManager.Instance.PlanetMapData;

        UISectionItemText coordObj = (_parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText);
        coordObj.SetDescriptor(tile.GPSCoordinates);

        UISectionItemHGroup groupObjH = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;

        UISectionItemIconText itemObj1 = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
        itemObj1.IconLeft.sprite = GameManager.Instance.UIMgr.GetSprite("GenUI", "IconTemp");
        // Temperature is a 0..1 fraction spread over the map's Fahrenheit range, for example min
        // -40, max 120 and 0.25 give 0°F, which is then converted to the player's unit.
        float tempF = Mathf.Lerp(map.Settings.minFahrenheit, map.Settings.maxFahrenheit, tile.Temperature);
        itemObj1.SetDescriptor(string.Format("{0:0}{1}", MF.Core.GM.GameMgr.TempValueFromFarenheit(tempF), MF.Core.GM.GameMgr.TempUnitPostfix));
        groupObjH.AddItem(itemObj1);

        UISectionItemIconText itemObj2 = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
        itemObj2.IconLeft.sprite = GameManager.Instance.UIMgr.GetSprite("GenUI", "IconWater");
        itemObj2.SetDescriptor(string.Format("{0}%", Mathf.RoundToInt(tile.Moisture * 100f)));
        groupObjH.AddItem(itemObj2);

        UISectionItemIconText itemObj3 = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
        itemObj3.IconLeft.sprite = GameManager.Instance.UIMgr.GetSprite("GenUI", "IconElevation");
        groupObjH.AddItem(itemObj3);
        if (tile.Height >= map.Settings.waterLevel) {
            // Above water, heights from waterLevel to 1 map linearly onto 0..20000 ft, for example
            // waterLevel 0.4 and height 0.7 give 0.3/0.6 = 0.5, which is 10000 ft.
            float elevationFt = Mathf.Lerp(0, 20000f, ((tile.Height - map.Settings.waterLevel) / (1f - map.Settings.waterLevel)));
            itemObj3.SetDescriptor(string.Format("{0:N0}{1}", MF.Core.GM.GameMgr.MeasureUnitFromFeet(elevationFt), MF.Core.GM.GameMgr.MeasureUnitFeetPostfix));
        }
        else {
            // Below water the scale runs the other way: height 0 gives full depth and waterLevel
            // gives 0, for example waterLevel 0.4 and height 0.1 give 0.75 of the fresh-water or
            // ocean maximum.
            float scaleH = 1 - (tile.Height / map.Settings.waterLevel);
            float minmax = tile.BiomeType == EBiomeSectorType.FreshWater ? map.Settings.maxFreshWaterDepthFt : map.Settings.maxOceanWaterDepthFt;
            float depthFt = Mathf.Lerp(0, minmax, scaleH);
            itemObj3.SetDescriptor(string.Format("-{0:N0}{1}", MF.Core.GM.GameMgr.MeasureUnitFromFeet(depthFt), MF.Core.GM.GameMgr.MeasureUnitFeetPostfix));
        }

        if (tile.Biome.SpeedMultiplier != 1) {
            // A multiplier of 0.8 gives sign "-" and 20; a multiplier of 1.25 gives sign "+" and
            // -25. Both are passed to the translation in that order.
            int speedPerc = Mathf.RoundToInt((1 - tile.Biome.SpeedMultiplier) * 100f);
            string speedPostfix = tile.Biome.SpeedMultiplier < 1 ? "-" : "+";
            _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(ExtString.Translate("uigen.speedmult", speedPostfix, speedPerc));
        }
    }

    void BuildEntityInfo(PlanetEntity entity) {
        ClearItems();

        UISectionItemText headerObj = (_parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText);
        headerObj.SetDescriptor(entity.DisplayName);
        headerObj.Text.fontSize = 16;
        headerObj.Text.fontStyle = TMPro.FontStyles.Bold;

        // Only POI entities get a second line, built from the description and a risk name taken
        // from the base risk chance; other entities show just their name.
        if(entity is ESurfacePOI) {
            ESurfacePOI poi = entity as ESurfacePOI;
            _parentWin.AddItem(UISectionItemType.Text, this)
                .SetDescriptor(string.Format("{0}\n{1}", poi.POIData.Data.Description,
                    ExtString.Translate("uisecpoi.risk.label", StoryActionChoice.RiskPercentToNameString(poi.POIData.Data.BaseRiskChance()))));
        }
    }


}
