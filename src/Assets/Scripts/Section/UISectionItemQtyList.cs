/*
 * Builds a picker for item quantities with one collapsible group per item type, and each group
 * holds a spinner for every item of that type. Build loads every item and every item type from the
 * game data DB, then calls BuildTypeGroup once per type. Each spinner's change handler writes the
 * chosen quantity into a private Inventory, keyed by item name, and passes that inventory to
 * CBInventoryChanged. CollapseAll, UnCollapseAll and ItemTypeFilter act on the groups that Build
 * created.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//Displays a list of items.
public class UISectionItemQtyList : UISectionContainer
{

    /// <summary>
    /// Holds one group per item type, in the order Build made them. CollapseAll, UnCollapseAll and
    /// ItemTypeFilter all walk this list.
    /// </summary>
    private List<UISectionItemCollapseGroup> _itemTypeGroups;
    private List<GDItem> _items;
    /// <summary>
    /// Build replaces this with a new empty Inventory each time, so quantities chosen before a
    /// rebuild do not carry over.
    /// </summary>
    private Inventory _inventory;
    public System.Action<UISectionItemQtyList, Inventory> CBInventoryChanged;

    public UISectionItemQtyList() : base()
    {

    }

    public Inventory Inventory
    {
        get { return _inventory; }
    }

    public override void Build()
    {
        base.Build();
        _itemTypeGroups = new List<UISectionItemCollapseGroup>();
        _inventory = new Inventory();

        // Every item is loaded once here, and BuildTypeGroup scans the whole list for each type.
        _items = Singleton<GameManager>.Instance.GameDataDB.FindAllOfType<GDItem>();
        List<GDItemType> itemTypes = Singleton<GameManager>.Instance.GameDataDB.FindAllOfType<GDItemType>();
        foreach (GDItemType type in itemTypes)
        {
            BuildTypeGroup(type);
        }

    }

    public void UnCollapseAll()
    {
        foreach (UISectionItemCollapseGroup group in _itemTypeGroups)
        {
            group.SetOpen(true);
        }
    }

    public void CollapseAll()
    {
        foreach (UISectionItemCollapseGroup group in _itemTypeGroups)
        {
            group.SetOpen(false);
        }
    }

    private void BuildTypeGroup(GDItemType type)
    {
        UISectionItemCollapseGroup itemGroup = _parentWin.AddItem(UISectionItemType.CollapseGroup, this) as UISectionItemCollapseGroup;
        itemGroup.CustomData = type.Name;
        itemGroup.SetDescriptor(type.DisplayName);
        (itemGroup.GroupContainer.GetComponent<VerticalLayoutGroup>() as HorizontalOrVerticalLayoutGroup).spacing = 5;

        foreach (GDItem item in _items)
        {
            if (item.ItemType != type)
            {
                continue;
            }

            UISectionItemSpinner itemSpinner = _parentWin.AddItem(UISectionItemType.Spinner) as UISectionItemSpinner;
            itemSpinner.CustomData = item.Name;
            itemSpinner.SetDescriptor(item.DisplayName);
            itemSpinner.SetIcon(item.SpriteIcon);
            // A spinner starts at 0. Its maximum is the item's quantity in the world, so with 3 in
            // the world the player can pick 0 to 3.
            itemSpinner.Value = 0;

            //How much is in entity world.
            int qtyInWorld = MF.Core.GM.InventoryMgr.ItemQuantityInWorld(item.Name);

            // With none in the world the spinner is disabled and MaxValue is left unset.
            if (qtyInWorld == 0)
            {
                itemSpinner.SetEnabled(false);
            }
            else
            {
                itemSpinner.SetEnabled(true);
                itemSpinner.MaxValue = qtyInWorld;
            }

            itemSpinner.CBValueChanged += OnItemValueChanged;
            itemGroup.AddItem(itemSpinner);

        }
        _itemTypeGroups.Add(itemGroup);
    }

    /// <summary>
    /// This only deactivates groups. A group stays visible when its CustomData (the type name set
    /// in BuildTypeGroup) equals any entry. An empty array hides every group, and groups hidden
    /// earlier are not shown again here.
    /// </summary>
    public void ItemTypeFilter(string[] filterTypes)
    {
        foreach (UISectionItemCollapseGroup group in _itemTypeGroups)
        {
            bool found = false;
            foreach (string filterName in filterTypes)
            {
                if (filterName == group.CustomData)
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                group.gameObject.SetActive(false);
            }

        }
    }

    private void OnItemValueChanged(UISectionItemSpinner spinner, int value)
    {
        // CustomData holds the item name set in BuildTypeGroup, so the inventory is keyed by item
        // name. The spinner value replaces the stored quantity rather than adding to it.
        _inventory.SetItemQty(spinner.CustomData, value);
        if (CBInventoryChanged != null)
        {
            CBInventoryChanged(this, _inventory);
        }
    }
}
