/*
 * Lists the saved games as selectable rows that share one ToggleGroup. Build asks the save manager
 * to reload its list, then adds one row per SaveFileInfo. When a row reports selection, the
 * section records it as SelectedItem and raises CBListItemSelectionChanged, but only if the
 * selection actually changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISectionLoadGameList : UISectionContainer {

    private ToggleGroup _toggleGroup;
    private UISectionItemLoadGameListItem _selectedItem;

    public System.Action<UISectionLoadGameList, UISectionItemLoadGameListItem> CBListItemSelectionChanged;

    public UISectionLoadGameList() : base()
    {

    }

    public override void Build()
    {
        base.Build();
        HideHeader();

        // The ToggleGroup component is added once and reused on rebuilds.
        if(_toggleGroup == null)
        {
            _toggleGroup = gameObject.AddComponent<ToggleGroup>();
        }

        // The save list is reloaded from the save manager on each Build before rows are created
        // from it.
        Singleton<GameManager>.Instance.SaveGameMgr.LoadSaveGameList();

        List<SaveFileInfo> fileInfo = Singleton<GameManager>.Instance.SaveGameMgr.SaveGameInfo;
        foreach(SaveFileInfo saveInfo in fileInfo)
        {
            UISectionItemLoadGameListItem loadGameItem = _parentWin.AddItem("UI/SectionItems/UISectionItemLoadGameListItem", this) as UISectionItemLoadGameListItem;
            loadGameItem.SetData(saveInfo);
            loadGameItem.Toggle.toggle.group = _toggleGroup;
            loadGameItem.CBListItemSelected += OnListItemSelected;
        }
            
    }

    public UISectionItemLoadGameListItem SelectedItem
    {
        get { return _selectedItem; }
    }

    private void OnListItemSelected(UISectionItemLoadGameListItem item, SaveFileInfo info)
    {
        // Selecting the already selected row again raises no callback.
        if (_selectedItem != item)
        {
            _selectedItem = item;
            if (CBListItemSelectionChanged != null)
            {
                CBListItemSelectionChanged(this, _selectedItem);
            }
        }
    }

}
