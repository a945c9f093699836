
/// <summary>
/// ui section container for planet map build options
/// </summary>
[UITabID("tab_pm_debug")]
public class UISectionDbg_PlanetMapOptions : UISectionContainer
{
    private UISectionItemDropdown _poiDropdown;

    // Functions ---
    public UISectionDbg_PlanetMapOptions() : base()
    {
    }

    public override void Build()
    {
        base.Build();

        // Three buttons with no state. Each click runs one action across the whole planet map.
        UISectionItemButton exploreAllBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        exploreAllBtn.SetDescriptor("Explore All");
        exploreAllBtn.OnButtonClick += OnExploreAllClicked;

        UISectionItemButton scanAllSubSurfaceBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        scanAllSubSurfaceBtn.SetDescriptor("Scan All Sub-Surface");
        scanAllSubSurfaceBtn.OnButtonClick += OnScanAllSubSurfaceBtnClicked;

        UISectionItemButton scanAllDeepBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        scanAllDeepBtn.SetDescriptor("Scan All Deep");
        scanAllDeepBtn.OnButtonClick += OnScanAllDeepBtnClicked;
    }

    private void OnExploreAllClicked(UISectionItemButton btn)
    {
        // This handler reaches the planet map through the world manager, while the scan handlers
        // use the game manager's PlanetMap property.
        MF.Core.GM.WorldMgr.GetPlanetMap().ExploreAllTiles();
    }

    private void OnScanAllSubSurfaceBtnClicked(UISectionItemButton obj)
    {
        // The depth value selects which resource layer every tile is scanned for. The Deep button
        // passes Enums.ESurfaceResDepth.Deep instead.
        MF.Core.GM.PlanetMap.ResourceScanController.ScanAllTiles(Enums.ESurfaceResDepth.SubSurface);
    }

    private void OnScanAllDeepBtnClicked(UISectionItemButton obj)
    {
        MF.Core.GM.PlanetMap.ResourceScanController.ScanAllTiles(Enums.ESurfaceResDepth.Deep);
    }
}
