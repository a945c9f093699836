
/// <summary>
/// debug build options container
/// </summary>
[UITabID("tab_debug_options")]
public class UISectionDbg_BuildOptions : UISectionContainer
{
    // Building
    private UISectionItemToggle _toggleEnableDebug;

    /// <summary>
    /// Each of the next three toggles is tied to one ignore flag on the debug manager. Build
    /// creates, labels and wires it, and its handler writes the toggle's isOn back to that flag.
    /// </summary>
    private UISectionItemToggle _toggleIgnoreResearch;
    private UISectionItemToggle _toggleIgnoreFoundDiscoveries;
    private UISectionItemToggle _toggleIgnoreRoom;

    /// <summary>
    /// The three auto toggles follow the same pattern as the ignore toggles. The Explore All button
    /// has no value and only runs an action when clicked.
    /// </summary>
    private UISectionItemToggle _toggleAutoBuild;
    private UISectionItemToggle _toggleAutoDeconstruct;
    private UISectionItemToggle _toggleAutoMine;
    private UISectionItemButton _exploreAllButton;

    // -- Functions ---
    public UISectionDbg_BuildOptions() : base()
    {
    }

    /// <summary>
    /// Adds one toggle per debug flag and then an Explore All button, in display order. Each toggle
    /// is set from the current flag value before its change handler is attached, so it opens
    /// showing the live state and that first SetValue happens with no handler attached.
    /// </summary>
    public override void Build()
    {
        base.Build();

        // build the ui

        SetHeader(ExtString.Translate("uisecheader.debg_build_options"));

        // AddItem returns the base item type. The as-cast gives access to the toggle-specific
        // calls used below.
        _toggleEnableDebug = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _toggleEnableDebug.SetDescriptor("Enable Debug");
        _toggleEnableDebug.SetValue(GameManager.Instance.DebugMgr.DebugOn);
        _toggleEnableDebug.OnValueChanged += OnEnableDebugToggleChanged;

        _toggleIgnoreResearch = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _toggleIgnoreResearch.SetDescriptor("Ignore Required Research");
        _toggleIgnoreResearch.SetValue(GameManager.Instance.DebugMgr.IgnoreRequiredResearch);
        _toggleIgnoreResearch.OnValueChanged += OnIgnoreResearchToggleChanged;

        _toggleIgnoreFoundDiscoveries = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _toggleIgnoreFoundDiscoveries.SetDescriptor("Ignore Found Discoveries");
        _toggleIgnoreFoundDiscoveries.SetValue(GameManager.Instance.DebugMgr.IgnoreFoundDiscoveries);
        _toggleIgnoreFoundDiscoveries.OnValueChanged += OnIgnoreFoundDiscoveriesToggleChanged;

        _toggleIgnoreRoom = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        // The label reads "Ignore Required Floor". It is wired to IgnoreRequiredFloor and to
        // OnIgnoreFloorToggleChanged.
        _toggleIgnoreRoom.SetDescriptor("Ignore Required Floor");
        _toggleIgnoreRoom.SetValue(GameManager.Instance.DebugMgr.IgnoreRequiredFloor);
        _toggleIgnoreRoom.OnValueChanged += OnIgnoreFloorToggleChanged;

        _toggleAutoBuild = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _toggleAutoBuild.SetDescriptor("Auto Build");
        _toggleAutoBuild.SetValue(GameManager.Instance.DebugMgr.AutoBuild);
        _toggleAutoBuild.OnValueChanged += OnAutoBuildToggleChanged;

        _toggleAutoDeconstruct = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _toggleAutoDeconstruct.SetDescriptor("Auto Deconstruct");
        _toggleAutoDeconstruct.SetValue(GameManager.Instance.DebugMgr.AutoDeconstruct);
        _toggleAutoDeconstruct.OnValueChanged += OnAutoDeconstructToggleChanged;

        _toggleAutoMine = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _toggleAutoMine.SetDescriptor("Auto Mine");
        _toggleAutoMine.SetValue(GameManager.Instance.DebugMgr.AutoMine);
        _toggleAutoMine.OnValueChanged += OnAutoMineToggleChanged;

        // The button has no state to show, so it only gets a click handler. Each click runs the
        // world-wide explore once.
        _exploreAllButton = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _exploreAllButton.SetDescriptor("Explore All");
        _exploreAllButton.OnButtonClick += OnExploreAllBtnClicked;
    }

    /// <summary>
    /// Each toggle handler reads the toggle's current isOn and assigns it straight to one debug
    /// flag, so the flag follows the last change made in the UI. No handler compares against the
    /// previous value.
    /// </summary>
    private void OnEnableDebugToggleChanged(UISectionItemToggle toggle)
    {
        MF.Core.GM.DebugMgr.DebugOn = toggle.toggle.isOn;
    }

    private void OnIgnoreResearchToggleChanged(UISectionItemToggle toggle)
    {
        MF.Core.GM.DebugMgr.IgnoreRequiredResearch = toggle.toggle.isOn;
    }

    private void OnIgnoreFoundDiscoveriesToggleChanged(UISectionItemToggle toggle)
    {
        MF.Core.GM.DebugMgr.IgnoreFoundDiscoveries = toggle.toggle.isOn;
    }

    private void OnIgnoreFloorToggleChanged(UISectionItemToggle toggle)
    {
        MF.Core.GM.DebugMgr.IgnoreRequiredFloor = toggle.toggle.isOn;
    }

    private void OnAutoBuildToggleChanged(UISectionItemToggle toggle)
    {
        MF.Core.GM.DebugMgr.AutoBuild = toggle.toggle.isOn;
    }

    private void OnAutoDeconstructToggleChanged(UISectionItemToggle toggle)
    {
        MF.Core.GM.DebugMgr.AutoDeconstruct = toggle.toggle.isOn;
    }

    private void OnAutoMineToggleChanged(UISectionItemToggle toggle)
    {
        MF.Core.GM.DebugMgr.AutoMine = toggle.toggle.isOn;
    }

    /// <summary>
    /// Explores every cell through the world manager. The clicked button is passed in but not used.
    /// </summary>
    private void OnExploreAllBtnClicked(UISectionItemButton obj)
    {
        MF.Core.GM.WorldMgr.ExploreAllCells();
    }

    /// <summary>
    /// Builds a reorderable list with one row per GDItem in the game data database, and hands each
    /// item to ListItemBuildFunction to fill its row.
    /// </summary>
    private void BuildReorderableList()
    {
        UISectionItemReOrderableList tabList = _parentWin.AddItem("UI/SectionItems/UISectionItemReorderableList", this) as UISectionItemReOrderableList;

        // GetAllOfType returns a list of GameData, and the foreach casts each entry to GDItem.
        System.Collections.Generic.List<GameData> items = MF.Core.GM.DB.GetAllOfType(typeof(GDItem));
        foreach (GDItem item in items)
        {
            UIReorderableListItem newItem = tabList.CreateListItem(ListItemBuildFunction, item);
        }
    }

    // build function for reorderable list item
    private bool ListItemBuildFunction(UIReorderableListItem listItem)
    {
        // Rows whose data object is not a GDItem are rejected by returning false, and no icon is
        // created for them.
        GDItem item = listItem.DataObject as GDItem;
        if (item == null)
            return false;

        // The icon item is created from the parent window without a section, then placed inside
        // the list row, so the row holds it rather than this section.
        var icon = _parentWin.AddItem(UISectionItemType.IconText) as UISectionItemIconText;
        icon.SetLeftIcon(item.SpriteIcon);
        icon.SetDescriptor(item.DisplayName);

        listItem.AddItem(icon);

        // Returning true reports that the row was filled.
        return true;
    }
}
