/*
 * Builds an allowed-items editor for a CInventory taken from the section's data object. There is
 * one toggle group per item type listed in the inventory's AllowedTypes. Each group holds every
 * item of that type, switched on unless the item's name is in the inventory's disallowed list.
 * SelectAll and DeselectAll switch every toggle in every group, and ToggleListGroups exposes the
 * groups for callers that read the choices.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UISectionItemFilterList : UISectionContainer {

    private CInventory _inventory;
    private List<GDItem> _items;
    private List<UISectionItemToggleListGroup> _toggleListGroups;
    private List<string> _disallowedItems;

    public UISectionItemFilterList():base()
    {
    }

    public override void Build()
    {
        base.Build();
        HideHeader();


        //Sort the things out.
        if (_inventory == null)
        {
            // On the first Build, the disallowed names are copied into a local list and the group
            // list is created. Later Builds reuse both because _inventory is then set.
            _inventory = (CInventory)_dataObject;
            _disallowedItems = new List<string>();
            if (_inventory.DisallowedItems != null)
            {
                _disallowedItems.AddRange(_inventory.DisallowedItems);
            }

            _toggleListGroups = new List<UISectionItemToggleListGroup>();
        }

        //Build out all the items, but only build type groups when we find the item of that type.
        _items = MF.Core.GM.DB.GetAllOfType(typeof(GDItem)).Cast<GDItem>().ToList<GDItem>();
        List<GDItemType> itemTypes = Singleton<GameManager>.Instance.GameDataDB.FindAllOfType<GDItemType>();
        foreach (GDItemType type in itemTypes)
        {
            // A group is added for each matching entry, so a type name listed twice in
            // AllowedTypes would get two groups.
            foreach (string allowedType in _inventory.AllowedTypes)
            {
                if (type.Name == allowedType)
                {
                    AddItemTypeToggle(type);
                }
            }

        }

    }

    public void SelectAll()
    {
        foreach (UISectionItemToggleListGroup group in _toggleListGroups)
        {
            group.SetSelectedAll(true);
        }
    }

    public void DeselectAll()
    {
        foreach (UISectionItemToggleListGroup group in _toggleListGroups)
        {
            group.SetSelectedAll(false);
        }
    }

    //Create a View for each item in the type group
    private void AddItemTypeToggle(GDItemType itemType)
    {
        UISectionItemToggleListGroup group = _parentWin.AddItem(UISectionItemType.ToggleListGroup, this) as UISectionItemToggleListGroup;
        group.SetDescriptor(itemType.DisplayName);

        //Add all the items to the group
        foreach (GDItem item in _items)
        {
            if (item.ItemType == itemType)
            {
                // An item starts switched on unless its name is in the disallowed list. For
                // example, with a list of {"x"}, item "x" starts off and all others start on.
                if (!_disallowedItems.Contains(item.Name) || _disallowedItems.Count == 0)
                {
                    group.AddItem(item.SpriteIcon, item.DisplayName, item.Name, true);
                } else
                {
                    group.AddItem(item.SpriteIcon, item.DisplayName, item.Name, false);
                }
            }
        }
        _toggleListGroups.Add(group);
    }

    public List<UISectionItemToggleListGroup> ToggleListGroups
    {
        get { return _toggleListGroups; }
    }

	public override void Destroy()
	{
		base.Destroy();
        // The groups list is emptied so that a later Build on this section does not keep
        // references to the destroyed groups.
        _toggleListGroups.Clear();
	}
}
