/*
 * Lists the user's mods in a drag-reorderable list. Build has the mod manager load user mods and
 * creates one list item per mod through ListItemBuildFunc. Reorders are passed to the mod
 * manager's SetModOrderIndex, and clicks on a mod are forwarded through CBModItemClicked.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class UISectionModMgr_ModList : UISectionContainer
{
    private UISectionItemReOrderableList _reorderList;

    public Action<GameMod> CBModItemClicked;

    public UISectionModMgr_ModList()
    {
    }

    public override void Build()
    {
        base.Build();
        HideHeader();

        _reorderList = _parentWin.AddItem("UI/SectionItems/UISectionItemReorderableList", this) as UISectionItemReOrderableList;
        _reorderList.CBListItemIndexChanged += OnListItemIndexChanged;

        MF.Core.GM.ModMgr.LoadUserMods();
        foreach (GameMod mod in MF.Core.GM.ModMgr.UserMods)
        {
            UIReorderableListItem reorderListItem = _reorderList.CreateListItem(ListItemBuildFunc, mod);
        }

        _reorderList.GetComponent<LayoutElement>().minHeight = 600f;
    }

    public override void Destroy()
    {
        base.Destroy();
        // Detaches the reorder handler and external listeners when the section is torn down.
        _reorderList.CBListItemIndexChanged -= OnListItemIndexChanged;
        CBModItemClicked = null;
    }

    /// <summary>
    /// Returns false and adds nothing when the list item's data is not a GameMod; otherwise fills
    /// it with a mod entry whose clicks go to OnListItemClicked.
    /// </summary>
    private bool ListItemBuildFunc(UIReorderableListItem listItem)
    {
        GameMod mod = listItem.DataObject as GameMod;
        if (mod == null)
            return false;

        UISectionItemModListItem modItem = _parentWin.AddItem("UI/SectionItems/UISectionItemModListItem", null) as UISectionItemModListItem;
        modItem.SetModData(mod);
        modItem.CBItemClicked += OnListItemClicked;

        listItem.AddItem(modItem);

        return true;
    }

    void OnListItemIndexChanged(UIReorderableListItem item, int originalIndex, int newIndex)
    {
        MF.Core.GM.ModMgr.SetModOrderIndex(originalIndex, newIndex);
    }

    private void OnListItemClicked(UISectionItemModListItem item)
    {
        if(CBModItemClicked != null)
        {
            CBModItemClicked(item.Mod);
        }
    }
}
