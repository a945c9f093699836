/*
 * Debug info section that totals the resources spent on finished structures. Build prepares an
 * aggregate inventory and a list of row items, then adds a Calculate button. Each click runs
 * UpdateList, which removes the previous rows, rebuilds the total from the finished CBuildable
 * components and adds one icon row per item.
 */
using System.Collections.Generic;
using UnityEngine;
using MF.Core;

[UITabID("tab_debug_info")]
public class UISectionDbg_ResourceCalculator : UISectionContainer
{
	Inventory						_totalItemsInventory;
	List<UISectionItemIconText>		_materialsList;

	///////////////////////////////////////////////////////////////////////////////

	public UISectionDbg_ResourceCalculator() { }

	///////////////////////////////////////////////////////////////////////////////

	public override void Build()
	{
		base.Build();
		
		// Build can run again on the same instance, so existing containers are emptied rather than
		// replaced.
		if(_totalItemsInventory == null)
		{
			_totalItemsInventory = new Inventory();
		}
		else
		{
			_totalItemsInventory.ClearItems();
		}
		
		if(_materialsList == null)
		{
			_materialsList = new List<UISectionItemIconText>();
		}
		else
		{
			ClearItems();
		}

		var calcBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
		calcBtn.SetDescriptor("Calculate");
		calcBtn.OnButtonClick += OnCalcButtonClicked;
	}

	///////////////////////////////////////////////////////////////////////////////

	public override void Destroy()
	{
		base.Destroy();
		
		_totalItemsInventory.ClearItems();
		_totalItemsInventory = null;

		ClearItems();

		_materialsList.Clear();
	}

	///////////////////////////////////////////////////////////////////////////////
	// event handlers
	///////////////////////////////////////////////////////////////////////////////

	private void OnCalcButtonClicked(UISectionItemButton obj)
	{
		UpdateList();
	}

	///////////////////////////////////////////////////////////////////////////////
	// methods
	///////////////////////////////////////////////////////////////////////////////

	private void ClearTextItems()
	{
		foreach(var obj in _materialsList)
		{
			RemoveItem(obj, true);
		}

		_materialsList.Clear();
	}

	private void UpdateList()
	{
		ClearTextItems();

		// Emptied before summing so repeated clicks do not add onto the previous result.
		_totalItemsInventory.ClearItems();

		var buildables = GM.ComponentsMgr.FindComponents<CBuildable>();

		foreach(CBuildable b in buildables)
		{					
			// Skips components with no parent entity, blueprints not yet built, and buildables
			// whose work is not done, so only finished structures are counted.
			if(b.ParentAsEntity == null || b.ParentAsEntity.IsBuildBlueprint || !b.IsDoneWork())
				continue;
				
			// Adds this structure's required resources into the running inventory, merging them
			// with what earlier structures contributed.
			_totalItemsInventory.IncrementItems(b.RequiredResources);
		}

		foreach(var entry in _totalItemsInventory.Items)
		{
			GDItem data = GM.DB.FindDataByType<GDItem>(entry.Key, false);

			// An item ID with no GDItem data is logged and gets no row, and the remaining entries
			// are still listed.
			if(data == null)
			{
				Debug.LogError(this + " :: Error Finding Data Value For: " + entry.Key);
				continue;
			}

			

			var wtgItem = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
			wtgItem.SetLeftIcon(data.SpriteIcon);
			wtgItem.HideRightcon();
			wtgItem.SetDescriptor(entry.Value + " - " + data.DisplayName);

			// Tracked so ClearTextItems can remove this row before the next calculation.
			_materialsList.Add(wtgItem);
		}
	}
}
