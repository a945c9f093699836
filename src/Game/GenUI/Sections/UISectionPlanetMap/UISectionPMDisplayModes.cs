/*
 * Lets the player pick how the planet map is coloured and shows a colour legend for the chosen
 * view, keeping the dropdown and GM.PlanetMap.MapMode in step. Control runs two ways. On Build,
 * SetControlsFromMapMode reads the current map mode and calls the matching SetMode_ method, which
 * only updates the dropdown and legend. When the player picks an option, OnFilterDropdownChanged
 * calls the same SetMode_ method and then writes the new MapMode. The two debug views are offered
 * only if debug mode is on when Build runs, and a debug mode change triggers a Refresh.
 */
using MF.Core;
using UnityEngine;
using UnityEngine.Events;

[UITabID("tab_pm_options")]
public class UISectionPMDisplayModes : UISectionContainer
{
    UISectionItemDropdown _filterTypeDropdown;
    UISectionItemGradientMeter _legendMeter;

    /// <summary>
    /// Legend gradients, rebuilt on every Build; each SetMode_ method hands one of them to the
    /// legend meter.
    /// </summary>
    Gradient gradientDiscoveredBiomes;
    Gradient gradientTemp;
    Gradient gradientMoisture;
    Gradient gradientElevation;
    Gradient gradientResources;
    Gradient gradientScanCoverage;

    /// <summary>
    /// Option data values: OnFilterDropdownChanged switches on them, and each SetMode_ method
    /// reselects its own.
    /// </summary>
    const string VIEW_NORMAL_ID = "normal";
    const string VIEW_FOUNDBIOMES_ID = "foundBiomes";
    const string VIEW_TEMP_ID = "temp";
    const string VIEW_MOISTURE_ID = "moisture";
    const string VIEW_HEIGHT_ID = "height";
    const string VIEW_SCANCOVERAGE_ID = "scancoverage";
    const string VIEW_DBG_LAND_MASSES = "dbg_landmasses";
    const string VIEW_DBG_FACILITY_MOD = "dbg_facilitymod";

    public UISectionPMDisplayModes()
    {

    }

    public override void Build()
    {
        base.Build();

        SetHeader(ExtString.Translate("uisecheader.pmdispmodes"));

        // Both alpha keys are 1, so every legend gradient is fully opaque from end to end.
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 1.0f) };
        
        gradientDiscoveredBiomes = new Gradient();
        // Fixed mode steps between key colours instead of blending, so this two-state legend shows
        // the invalid-tile colour and then green as flat bands.
        gradientDiscoveredBiomes.mode = GradientMode.Fixed;
        gradientDiscoveredBiomes.SetKeys(new GradientColorKey[] { new GradientColorKey(GColors.PMDisplayInvalidTile, 0.0f), new GradientColorKey(Color.green, 1.0f) }, alphaKeys);

        gradientScanCoverage = new Gradient();
        // Same colours as the discovered-biomes legend but left in the default blend mode, so it
        // fades from one to the other.
        gradientScanCoverage.SetKeys(new GradientColorKey[] { new GradientColorKey(GColors.PMDisplayInvalidTile, 0.0f), new GradientColorKey(Color.green, 1.0f) }, alphaKeys);

        gradientTemp = new Gradient();
        // Runs blue to red to match the low and high labels that SetMode_Temp puts on the legend
        // ends.
        gradientTemp.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.blue, 0.0f), new GradientColorKey(Color.red, 1.0f) }, alphaKeys);

        gradientMoisture = new Gradient();
        gradientMoisture.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.red, 0.0f), new GradientColorKey(Color.green, 1.0f) }, alphaKeys);

        gradientElevation = new Gradient();
        gradientElevation.SetKeys(new GradientColorKey[] { new GradientColorKey(Color.black, 0.0f), new GradientColorKey(Color.white, 1.0f) }, alphaKeys);

        gradientResources = new Gradient();
        // Only the two debug modes use this gradient, and both keep the legend hidden.
        gradientResources.SetKeys(new GradientColorKey[] { new GradientColorKey(GColors.PMResourceMin, 0.0f), new GradientColorKey(GColors.PMResourceMax, 1.0f) }, alphaKeys);


        _filterTypeDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _filterTypeDropdown.SetDescriptor(ExtString.Translate("uipmdispmods.filterdd.label"));
        // Each option's data is one of the VIEW_ constants, which OnFilterDropdownChanged switches
        // on; options appear in the order they are added here.
        _filterTypeDropdown.DropDown.onValueChanged.AddListener(OnFilterDropdownChanged);
        _filterTypeDropdown.AddOption(ExtString.Translate("uipmdispmods.normal.tt"), GM.UIMgr.GetSprite("GenUI", "IconWorld"), VIEW_NORMAL_ID);
        _filterTypeDropdown.AddOption(ExtString.Translate("uipmdispmods.foundbiomes.tt"), GM.UIMgr.GetSprite("GenUI", "IconDiscoveries"), VIEW_FOUNDBIOMES_ID);
        _filterTypeDropdown.AddOption(ExtString.Translate("uipmdispmods.scancoverage.tt"), GM.UIMgr.GetSprite("GenUI", "IconInfo"), VIEW_SCANCOVERAGE_ID);
        _filterTypeDropdown.AddOption(ExtString.Translate("uipmdispmods.temp.tt"), GM.UIMgr.GetSprite("GenUI", "IconTemp"), VIEW_TEMP_ID);
        _filterTypeDropdown.AddOption(ExtString.Translate("uipmdispmods.moisture.tt"), GM.UIMgr.GetSprite("GenUI", "IconWater"), VIEW_MOISTURE_ID);
        _filterTypeDropdown.AddOption(ExtString.Translate("uipmdispmods.elevation.tt"), GM.UIMgr.GetSprite("GenUI", "IconElevation"), VIEW_HEIGHT_ID);

        // DEBUG modes
        if (GM.DebugMgr.DebugOn)
        {
            // Whether these two options exist depends on debug mode at the moment Build runs.
            _filterTypeDropdown.AddOption("DBG_LAND MASSES", GM.UIMgr.GetSprite("GenUI", "IconElevation"), VIEW_DBG_LAND_MASSES);
            _filterTypeDropdown.AddOption("DBG_FACILITY MOD", GM.UIMgr.GetSprite("GenUI", "IconElevation"), VIEW_DBG_FACILITY_MOD);
        }


        // Created from a prefab path rather than an item type; its right icon is turned off,
        // leaving only the left icon that each mode sets.
        _legendMeter = _parentWin.AddItem("UI/SectionItems/UISectionItemGradientMeter", this) as UISectionItemGradientMeter;
        _legendMeter.SetIconRightActive(false);

        // Subscribe to debug mode changed events for refreshing section data
        GM.DebugMgr.CBDebugModeChange += OnDebugModeChanged;

        // Syncs the controls with whatever mode the map is already in, without writing MapMode
        // back.
        SetControlsFromMapMode();
    }

    /// <summary>
    /// Removes itself first because every Build call subscribes it again; leaving it attached would
    /// stack another subscription each time Build runs.
    /// </summary>
    private void OnDebugModeChanged(bool enabled)
    {
        GM.DebugMgr.CBDebugModeChange -= OnDebugModeChanged;

        Refresh();
    }

    /// <summary>
    /// Maps the current EMapMode to its SetMode_ method; a mode with no case leaves the controls as
    /// Build made them.
    /// </summary>
    void SetControlsFromMapMode()
    {
        // There are duplicate methods for doing "application" of selections instead of just setting the dropdown option.
        switch (GM.PlanetMap.MapMode)
        {
            case EMapMode.Biome:
                SetMode_Normal();
                break;
            case EMapMode.DiscoveredBiomes:
                SetMode_DiscoveredBiomes();
                break;
            case EMapMode.ScanCoverage:
                SetMode_ScanCoverage();             
                break;
            case EMapMode.Heat:
                SetMode_Temp();
                break;
            case EMapMode.Moisture:
                SetMode_Moisture();
                break;
            case EMapMode.Height:
                SetMode_Elevation();
                break;
            case EMapMode.Debug_LandMasses:
                SetMode_DbgLandMasses();
                break;
            case EMapMode.Debug_FacilityMod:
                SetMode_DbgFacilityMod();
                break;
        }
    }

    /// <summary>
    /// Switches on the selected option's data rather than the index, so the debug options being
    /// present or absent does not change which mode an option applies. The controls are updated
    /// before MapMode is set.
    /// </summary>
    void OnFilterDropdownChanged(int index)
    {
        switch(_filterTypeDropdown.GetSelectedOption().data)
        {
            case VIEW_NORMAL_ID:
                SetMode_Normal();
                GM.PlanetMap.MapMode = EMapMode.Biome;
                break;
            case VIEW_FOUNDBIOMES_ID:
                SetMode_DiscoveredBiomes();
                GM.PlanetMap.MapMode = EMapMode.DiscoveredBiomes;
                break;                
            case VIEW_SCANCOVERAGE_ID:
                SetMode_ScanCoverage();
                GM.PlanetMap.MapMode = EMapMode.ScanCoverage;
                break;
            case VIEW_TEMP_ID:
                SetMode_Temp();
                GM.PlanetMap.MapMode = EMapMode.Heat;
                break;
            case VIEW_MOISTURE_ID:
                SetMode_Moisture();
                GM.PlanetMap.MapMode = EMapMode.Moisture;
                break;
            case VIEW_HEIGHT_ID:
                SetMode_Elevation();
                GM.PlanetMap.MapMode = EMapMode.Height;
                break;
            case VIEW_DBG_LAND_MASSES:
                SetMode_DbgLandMasses();
                GM.PlanetMap.MapMode = EMapMode.Debug_LandMasses;
                break;
            case VIEW_DBG_FACILITY_MOD:
                SetMode_DbgFacilityMod();
                GM.PlanetMap.MapMode = EMapMode.Debug_FacilityMod;
                break;
        }
    }

    /// <summary>
    /// The plain biome view has no value scale, so the legend is hidden.
    /// </summary>
    void SetMode_Normal()
    {
        _filterTypeDropdown.SetSelectedOptionFromData(VIEW_NORMAL_ID, false);
        _legendMeter.gameObject.SetActive(false);
    }

    /// <summary>
    /// Two-state views label the legend ends false and true.
    /// </summary>
    void SetMode_DiscoveredBiomes()
    {
        _filterTypeDropdown.SetSelectedOptionFromData(VIEW_FOUNDBIOMES_ID, false);
        _legendMeter.gameObject.SetActive(true);
        _legendMeter.SetIconLeft(GM.UIMgr.GetSprite("GenUI", "IconWorld"));
        _legendMeter.SetLeftLabel(ExtString.Translate("uigen.false"));
        _legendMeter.SetRightLabel(ExtString.Translate("uigen.true"));
        _legendMeter.SetGradient(gradientDiscoveredBiomes);
    }

    void SetMode_ScanCoverage()
    {
        _filterTypeDropdown.SetSelectedOptionFromData(VIEW_SCANCOVERAGE_ID, false);
        _legendMeter.gameObject.SetActive(true);
        _legendMeter.SetIconLeft(GM.UIMgr.GetSprite("GenUI", "IconInfo"));
        _legendMeter.SetLeftLabel(ExtString.Translate("uigen.false"));
        _legendMeter.SetRightLabel(ExtString.Translate("uigen.true"));
        _legendMeter.SetGradient(gradientScanCoverage);
    }

    /// <summary>
    /// Scalar views label the ends low and high; temperature, moisture and elevation differ only in
    /// option, icon and gradient.
    /// </summary>
    void SetMode_Temp()
    {
        _filterTypeDropdown.SetSelectedOptionFromData(VIEW_TEMP_ID, false);
        _legendMeter.gameObject.SetActive(true);
        _legendMeter.SetIconLeft(GM.UIMgr.GetSprite("GenUI", "IconTemp"));
        _legendMeter.SetLeftLabel(ExtString.Translate("uigen.low"));
        _legendMeter.SetRightLabel(ExtString.Translate("uigen.high"));
        _legendMeter.SetGradient(gradientTemp);
    }

    void SetMode_Moisture()
    {
        _filterTypeDropdown.SetSelectedOptionFromData(VIEW_MOISTURE_ID, false);
        _legendMeter.gameObject.SetActive(true);
        _legendMeter.SetIconLeft(GM.UIMgr.GetSprite("GenUI", "IconWater"));
        _legendMeter.SetLeftLabel(ExtString.Translate("uigen.low"));
        _legendMeter.SetRightLabel(ExtString.Translate("uigen.high"));
        _legendMeter.SetGradient(gradientMoisture);
    }

    void SetMode_Elevation()
    {
        _filterTypeDropdown.SetSelectedOptionFromData(VIEW_HEIGHT_ID, false);
        _legendMeter.gameObject.SetActive(true);
        _legendMeter.SetIconLeft(GM.UIMgr.GetSprite("GenUI", "IconElevation"));
        _legendMeter.SetLeftLabel(ExtString.Translate("uigen.low"));
        _legendMeter.SetRightLabel(ExtString.Translate("uigen.high"));
        _legendMeter.SetGradient(gradientElevation);
    }

    /// <summary>
    /// The legend is hidden, but its icon, 0% and 100% labels and resource gradient are still set,
    /// so they are already in place if the meter is shown.
    /// </summary>
    void SetMode_DbgLandMasses()
    {
        _filterTypeDropdown.SetSelectedOptionFromData(VIEW_DBG_LAND_MASSES, false);
        _legendMeter.gameObject.SetActive(false);
        _legendMeter.SetIconLeft(GM.UIMgr.GetSprite("GenUI", "IconElevation"));
        _legendMeter.SetLeftLabel("0%");
        _legendMeter.SetRightLabel("100%");
        _legendMeter.SetGradient(gradientResources);
    }

    /// <summary>
    /// Same legend setup as the land-mass view, differing only in the option it reselects.
    /// </summary>
    void SetMode_DbgFacilityMod()
    {
        _filterTypeDropdown.SetSelectedOptionFromData(VIEW_DBG_FACILITY_MOD, false);
        _legendMeter.gameObject.SetActive(false);
        _legendMeter.SetIconLeft(GM.UIMgr.GetSprite("GenUI", "IconElevation"));
        _legendMeter.SetLeftLabel("0%");
        _legendMeter.SetRightLabel("100%");
        _legendMeter.SetGradient(gradientResources);
    }
}
