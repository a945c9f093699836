/*
 * Panel that lets the user pick which items an inventory accepts. SetInventory stores the
 * inventory before calling Init and Refresh. Apply writes every unchecked item as disallowed on
 * the inventory and closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWinFilterItems : UISectionPanel
{
	public Action<List<string>> CBApplyFilter;

	private CInventory _inventory;
	private UISectionItemFilterList _filterList;

	public void SetInventory(CInventory inventory)
	{
		_inventory = inventory;
		Init();
		Refresh();
	}

    protected override void BuildSections()
    {
        base.BuildSections();
		// With no inventory set, no filter list is added, and the select and apply handlers would
		// then have no list to use.
		if(_inventory == null)
		{
			return;
		}
		_filterList = AddSection<UISectionItemFilterList>("uisecheader.filteritems", string.Empty, _inventory);
    }

	public void OnSelectAll()
	{
		_filterList.SelectAll();
	}

	public void OnDeselectAll()
	{
		_filterList.DeselectAll();
	}

	public void OnApplyItemFilter()
	{
		// Only unchecked toggles are collected; for example, with bread checked and ore unchecked,
		// only ore is disallowed.
		var disallowedItems = new List<string>();
		foreach (var itemToggleGrp in _filterList.ToggleListGroups)
		{
			foreach (var itemToggle in itemToggleGrp.Items)
			{
				if (!itemToggle.Toggle.isOn)
				{
					disallowedItems.Add(itemToggle.Data);
				}
			}
		}
		_inventory.SetDisallowedItems(disallowedItems.ToArray());
		Destroy();
	}

	public void OnCancel()
	{
		Destroy();
	}
}
