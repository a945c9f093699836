/*
 * Runs a chosen loot table once and lists what it produced. Build fills a dropdown with each
 * GDLootTable's Name and adds a run button. Each click destroys the previous results, looks up the
 * table by the selected name and adds one icon-and-text item per result with a word-wrapped
 * tooltip. _resultItems tracks those items so the next run can remove them.
 */
using System.Collections.Generic;

/// <summary>
/// debug loot options container
/// </summary>
[UITabID("tab_debug_info")]
public class UISectionDbg_LootTester : UISectionContainer
{
    private UISectionItemDropdown _lootTableList;

    /// <summary>
    /// Created in Build and set to null in Destroy, so it exists only between those two calls.
    /// </summary>
    private List<UISectionItem> _resultItems;

    // -- Functions ---
    public UISectionDbg_LootTester() : base()
    {
    }

    public override void Build()
    {
        base.Build();

        // build the ui
        SetHeader(ExtString.Translate("uisecheader.dgb_loottester"));

        _resultItems = new List<UISectionItem>();

        _lootTableList = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _lootTableList.SetDescriptor("Table: ");

        // find the loot tables
        List<GameData> lootTables = MF.Core.GM.DB.GetAllOfType(typeof(GDLootTable));
        foreach (GDLootTable table in lootTables)
        {
            _lootTableList.AddOption(table.Name, null, table.Name);
        }

        UISectionItemButton runBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        runBtn.SetDescriptor("Run Loot Table");
        runBtn.OnButtonClick += OnRunBtnClicked;
    }

    public override void Destroy()
    {
        base.Destroy();
        _resultItems.Clear();
        _resultItems = null;
    }

    private void OnRunBtnClicked(UISectionItemButton btn)
    {
        // clear result items
        ClearResultItems();

        // look for loot table
        var table = MF.Core.GM.DB.FindDataByType<GDLootTable>(_lootTableList.GetSelectedOption().data);

        // If no table matches the name, the panel stays empty, because the old results were
        // already cleared.
        if (table == null)
            return;

        Dictionary<GameData, int> resultedItems = table.Result(1.0f);

        // for each item generated  create an item
        foreach (KeyValuePair<GameData, int> item in resultedItems)
        {
            // create iconText items
            UISectionItemIconText resultItem = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            resultItem.SetLeftIcon(item.Key.SpriteIcon);
            // For example, an entry with a count of 3 reads "x3" followed by the item's display
            // name.
            resultItem.SetDescriptor($"x{item.Value} {item.Key.DisplayName}");
            resultItem.TooltipData.Type = ToolTipType.WordWrap;
            resultItem.TooltipData.Text = item.Key.TooltipText;
            _resultItems.Add(resultItem);
        }
    }

    private void ClearResultItems()
    {
        foreach (UISectionItem item in _resultItems)
        {
            item.Destroy();
        }
        _resultItems.Clear();
    }
}
