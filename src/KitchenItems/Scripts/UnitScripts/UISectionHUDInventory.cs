using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// Inventory list with one label per item, optionally grouped under collapsible category headers.
/// Labels are created once and then updated in place by item name.
/// </summary>
public class UISectionHUDInventory : UISectionContainer
{
	public enum EInvSortType
    {
		Quantity,
		Alphabetical
    }

	Dictionary<UISectionItemIconText, int> _uiListItems;
	Dictionary<GDItemType, UISectionItemCollapseGroup> _inventoryCategories;
	List<GDItem> _items;
	EInvSortType _sortType;
	bool _showZeroQty = true;
	bool _showCategories = true;

	public UISectionHUDInventory()
	{

	}

	public override void Build()
    {
		base.Build();
		HideHeader();
		_inventoryCategories = new Dictionary<GDItemType, UISectionItemCollapseGroup>();
		BuildCategories();

		// Holds every item, not just those in stock. UpdateView re-sorts it in place.
		_items = MF.Core.GM.DB.GetAllOfType(typeof(GDItem)).Cast<GDItem>().ToList();
		_uiListItems = new Dictionary<UISectionItemIconText, int>();
		
		Singleton<GameManager>.Instance.InventoryMgr.CBItemCountChanged += OnInventoryCountChanged;
		UpdateView();
    }

	public override void Destroy()
    {
		base.Destroy();
		if(Singleton<GameManager>.Instance != null && Singleton<GameManager>.Instance.InventoryMgr != null)
		{
			// Guarded so Destroy still works after the game manager or its inventory manager is
			// gone.
			Singleton<GameManager>.Instance.InventoryMgr.CBItemCountChanged -= OnInventoryCountChanged;
		}
		foreach (var pair in _inventoryCategories)
        {
			pair.Value.Destroy();
        }
		_inventoryCategories.Clear();
		_inventoryCategories = null;

		_uiListItems.Clear();
		_uiListItems = null;
    }

	public EInvSortType SortType
    {
		get
        {
			return _sortType;
        }
		set
        {
			if(_sortType != value)
            {
				_sortType = value;
				UpdateView();
			}
        }
    }

	public bool ShowCategories
    {
        get
        {
			return _showCategories;
        }
        set
        {
            if (_showCategories != value)
            {
				_showCategories = value;
				UpdateView();
            }
        }
    }

	public bool ShowZeroQuantity
    {
        get
        {
			return _showZeroQty;
        }
        set
        {
            if(_showZeroQty != value)
            {
				_showZeroQty = value;
				UpdateView();
            }
        }
    }

	void OnInventoryCountChanged(InventoryManager invMgr, string itemID, int count)
    {
		UpdateView(itemID);
	}

	void UpdateView(string itemId = null)
    {
		//we are sorting by display name
		if(_sortType == EInvSortType.Alphabetical)
        {
			// Descending here because UpdateItemLabelSortOrder reverses the order: names C, B, A
			// are moved to the top one by one, which leaves A first.
			_items = _items.OrderByDescending(item => item.DisplayName).ToList();
        }

		//we want to order by quantity bt default.
		if(_sortType == EInvSortType.Quantity)
		{
			// Ascending for the same reason, so the largest quantity ends up at the top.
			_items = _items.OrderBy(item => Singleton<GameManager>.Instance.InventoryMgr.ItemQuantityInWorld(item.Name)).ToList();
		}

		//this is to ensure our categories are displayed all the way at the top; even if we are not showing them, we
		//still need them at the top of our ordering so if we choose to show later on they are in their correct position.
		ShowCategoryGroups(true);
		foreach (GDItem item in _items)
        {
			// With an itemId only that label is refreshed, but the sibling order below is still
			// redone for all items.
			if (itemId != null && item.Name != itemId)
				continue;
			AddOrUpdateItemLabel(item.Name, Singleton<GameManager>.Instance.InventoryMgr.ItemQuantityInWorld(item.Name));
        }
        ShowCategoryGroups(_showCategories);
        UpdateItemLabelSortOrder();
	}

	void ShowCategoryGroups(bool show)
    {
        foreach (var pair in _inventoryCategories)
        {
			pair.Value.gameObject.SetActive(show);
        }
    }

	void UpdateItemLabelSortOrder()
    {
		for(int i = 0; i < _items.Count; i++)
        {
			var pair = FindItemLabel(_items[i].Name);
			if(pair.Key != null)
            {
				pair.Key.transform.SetAsFirstSibling();
            }
        }
    }

	KeyValuePair<UISectionItemIconText, int> FindItemLabel(string itemID)
    {
        foreach (var pair in _uiListItems)
        {
			if(pair.Key.CustomData == itemID)
            {
				return pair;
            }
        }
		// When nothing is found this returns a default pair, with a null label and a count of 0.
		return new KeyValuePair<UISectionItemIconText, int>();
    }

	void BuildCategories()
    {
		List<GDItemType> categories = Singleton<GameManager>.Instance.GameDataDB.FindAllOfType<GDItemType>(); 
		foreach(GDItemType category in categories)
        {
			UISectionItemCollapseGroup group = _parentWin.AddItem(UISectionItemType.CollapseGroup, this) as UISectionItemCollapseGroup;
			group.CustomData = category.Name;
			group.SetDescriptor(category.DisplayName);
			group.HeaderText.fontSize = 14;
			_inventoryCategories.Add(category, group);
        }
    }

	void AddOrUpdateItemLabel(string itemID, int count)
    {
		GDItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(itemID);
		var itemLabelPair = FindItemLabel(item.Name);
		UISectionItemIconText itemLabel = itemLabelPair.Key;
		// First() throws if the item's type has no category group, so every item type must be
		// among the GDItemType entries built in BuildCategories.
		var findMatch = _inventoryCategories.Where(pair => pair.Key.Name == item.ItemType.Name).First();
		UISectionItemCollapseGroup parentCategory = findMatch.Value;
        GDItemType parentCategoryData = findMatch.Key;
		
		if(itemLabel == null)
        {
			itemLabel = _parentWin.AddItem(UISectionItemType.IconText) as UISectionItemIconText;
			itemLabel.TextObject.fontSize = 12;
			itemLabel.TooltipData.Type = ToolTipType.WordWrap;
			itemLabel.TooltipData.Text = item.TooltipText;

            HorizontalLayoutGroup layout = itemLabel.GetComponent<HorizontalLayoutGroup>();
			layout.childControlHeight = true;
			itemLabel.SetLeftIcon(item.SpriteIcon);
			itemLabel.CustomData = item.Name;
			itemLabel.SetDescriptor(count + " " + item.DisplayName);
			// The stored count lets later updates skip rewriting the text when the quantity is
			// unchanged.
			_uiListItems.Add(itemLabel, count);
		}

		//we move the ui group to diff parent one if our categories are turned off
        if(_showCategories)
        {
			// Runs on every update so a label follows ShowCategories back and forth between its
			// category group and this section.
			RemoveItem(itemLabel, false);
			parentCategory.AddItem(itemLabel);
        }
        else
        {
			parentCategory.RemoveItem(itemLabel, false);
			AddItem(itemLabel);
        }
        
        //quanitity changed so update values regardless if visibile or not.
		if(itemLabelPair.Value != count)
		{
			itemLabel.SetDescriptor(count + " " + item.DisplayName);
			_uiListItems[itemLabel] = count;
		}
		//hide or show single item based on value.
		//we hide an empty item if the category for this item is set to not show zero qty or our section is not showing zero qty
		if ((!parentCategoryData.ShowZeroQuantity || !_showZeroQty) && count == 0)
        {
			if (itemLabel.gameObject.activeSelf)
				itemLabel.gameObject.SetActive(false);
		}
        else if (_showZeroQty || count > 0)
        {
			if (!itemLabel.gameObject.activeSelf)
				itemLabel.gameObject.SetActive(true);
		}
    }
}
