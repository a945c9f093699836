/*
 * Lists save games as toggles that share one ToggleGroup. The first entry is bound to a new, empty
 * SaveFileInfo, and each loaded save whose name does not start with "_autosave" follows it. Every
 * entry reports selection to OnListItemSelected, which records the item and raises
 * CBListItemSelectionChanged only when the selected item actually changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISectionSaveGameList : UISectionContainer
{
    ToggleGroup _toggleGroup;
    UISectionItemSaveGameListItem _selectedItem;

    public Action<UISectionSaveGameList, UISectionItemSaveGameListItem> CBListItemSelectionChanged;

    public UISectionSaveGameList() {}

    public override void Build()
    {
        base.Build();
        HideHeader();

        // Putting every entry's toggle in this group lets the group manage the toggles as one set.
        _toggleGroup = gameObject.AddComponent<ToggleGroup>();

        UISectionItemSaveGameListItem newSaveItem = _parentWin.AddItem("UI/SectionItems/UISectionItemSaveGameListItem", this) as UISectionItemSaveGameListItem;
        newSaveItem.SetData(new SaveFileInfo());
        newSaveItem.Toggle.toggle.group = _toggleGroup;
        newSaveItem.CBListItemSelected += OnListItemSelected;

        // Reloads the save list before reading SaveGameInfo so the entries match the saves
        // currently found.
        MF.Core.GM.SaveGameMgr.LoadSaveGameList();
        List<SaveFileInfo> saveGames = Singleton<GameManager>.Instance.SaveGameMgr.SaveGameInfo;

        foreach (SaveFileInfo info in saveGames) {
            // skip auto saves
            if (info.Name.StartsWith("_autosave")) { continue; }

            UISectionItemSaveGameListItem item = _parentWin.AddItem("UI/SectionItems/UISectionItemSaveGameListItem", this) as UISectionItemSaveGameListItem;
            item.SetData(info);
            item.Toggle.toggle.group = _toggleGroup;
            item.CBListItemSelected += OnListItemSelected;
        }
    }

    public UISectionItemSaveGameListItem SelectedItem
    {
        get { return _selectedItem; }
    }

    void OnListItemSelected(UISectionItemSaveGameListItem item, SaveFileInfo info)
    {
        // Selecting the item that is already selected neither replaces it nor raises the callback
        // again.
        if (_selectedItem != item) {
            _selectedItem = item;

            if (CBListItemSelectionChanged != null) {
                CBListItemSelectionChanged(this, _selectedItem);
            }
        }
    }
}
