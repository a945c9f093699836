/*
 * Item picker window. LoadItems<T> pulls every GameData of type T from the database and narrows
 * the list by names, item types and tags, then builds one chooser section inside the section
 * panel. Picking an item hands it to CBItemChosen and destroys the panel, while the close button
 * destroys it without a choice. Each filter applies only when its array is non-null and non-empty,
 * and the filters chain, so an item must pass every filter that is given.
 */
using MF;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIWinItemChooser : MonoBehaviour
{
    public UISectionPanelGeneric SectionPanel;
    public UISectionItemButton   CloseButton;
    private string _headerText;
    private List<GameData> _items;
    private bool _allowNoneSelect;
    private UISectionItemChooser _chooserSection;
    private Func<GameData, bool> _itemValidator;
    public Action<UIWinItemChooser, GameData> CBItemChosen;
    

    // --- Call this method to set up data needed to build menu
    public void LoadItems<T>(string[] Ids, string[] itemTypes, string[] tags, string headerText, bool showNoneSelect = false, Func<GameData, bool> ItemValidator = null) where T : GameData
    {
        // Get list of GameData of type and pull out items that match id
        var itemList = MF.Core.GM.DB.FindAllOfType<T>();

        // remove items if arrays not null
        if(Ids != null && Ids.Length > 0)
        {
            // Keeps only entries whose Name appears in Ids. The result follows the order of the
            // database list, not the order of Ids.
            itemList = (from i in itemList where Ids.Contains(i.Name) select i).ToList<T>();
        }

        if (itemTypes != null && itemTypes.Length > 0)
        {
            // Whenever item types are given, entries that are not GDItem are dropped, even if T
            // would allow them.
            itemList = (from i in itemList
                        where i is GDItem && itemTypes.Contains((i as GDItem).ItemType.Name)
                        select i).ToList<T>();
        }

        if (tags != null && tags.Length > 0)
        {
            itemList = (from i in itemList where i.HasAnyTags(tags) select i).ToList<T>();
        }

        _items = itemList.Cast<GameData>().ToList<GameData>();
        _itemValidator = ItemValidator;
        _allowNoneSelect = showNoneSelect;
        _headerText = headerText;
        BuildSectionData();
    }

    /// <summary>
    /// This value is read only when BuildSectionData runs inside LoadItems, so it must be set
    /// before LoadItems is called to take effect.
    /// </summary>
    private bool _showItemQuantities = true;
    public bool ShowItemQuantities
    {
        get { return _showItemQuantities; }
        set { _showItemQuantities = value; }
    }

    private void BuildSectionData()
    {
        SectionPanel.Init();
        SectionPanel.SetHeaderText(_headerText);
        _chooserSection = SectionPanel.AddSection<UISectionItemChooser>(string.Empty, string.Empty, null, "UI/UISectionV2");
        _chooserSection.ShowItemQuantities = _showItemQuantities;
        _chooserSection.SetData(_items, _allowNoneSelect, _itemValidator);
        _chooserSection.CBItemSelected += OnChooseItemSelected;

        CloseButton.Init();
        CloseButton.SetDescriptor("uigen.close".Translate());
        CloseButton.OnButtonClick += OnCancelButtonClicked;
    }

    private void OnChooseItemSelected(UISectionItemChooser chooserSection, GameData dataItem)
    {
        if(CBItemChosen != null)
        {
            CBItemChosen(this, dataItem);
        }
        Destroy();
    }
    private void OnCancelButtonClicked(UISectionItemButton button)
    {
        Destroy();
    }

    public void Destroy()
    {
        SectionPanel.Destroy();
        // The callback is cleared so the window keeps no reference to the caller's handler.
        CBItemChosen = null;
    }
}
