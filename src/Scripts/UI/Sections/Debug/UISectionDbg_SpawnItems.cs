/*
 * Debug spawner section for dropping items on the floor at the elevator. A type dropdown filters a
 * second dropdown down to items of that GDItemType, and three buttons spawn 1, 10 or 100 of the
 * selected item through SpawnAtElevator.
 */
using UnityEngine;
using MF.Core;

[UITabID("tab_debug_spawners")]
public class UISectionDbg_SpawnItems : UISectionContainer
{
	UISectionItemDropdown		_itemTypeDrowndown;
	UISectionItemDropdown		_itemDropdown;
	UISectionItemButton			_spawnItem;	

	///////////////////////////////////////////////////////////////////////////////

	public UISectionDbg_SpawnItems() { }

	///////////////////////////////////////////////////////////////////////////////
	

	public override void Build()
	{
		base.Build();
		
		SetHeader(ExtString.Translate("uisecheader.dgb_spawnitems"));

		var itemTypes = GM.DB.GetAllOfType(typeof(GDItemType));
		_itemTypeDrowndown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_itemTypeDrowndown.SetDescriptor("Type");

		foreach(var data in itemTypes)
		{
			// Option data is the type's Name, which is compared against each item's ItemType.Name
			// when filtering.
			_itemTypeDrowndown.AddOption(data.DisplayName, null, data.Name);
		}

		// Hooked directly on the underlying dropdown, so the item list is rebuilt whenever the
		// type selection changes.
		_itemTypeDrowndown.DropDown.onValueChanged.AddListener(OnItemTypeSelected);


		//items
		_itemDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_itemDropdown.SetDescriptor("Item");
		// Called by hand so the item dropdown is filled for the initially selected type before the
		// user changes anything.
		OnItemTypeSelected(0);


		//buttons
		var howMany = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;

		// Added with a null owner and then placed into the horizontal group, so the three buttons
		// sit side by side.
		var smBtn = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
		smBtn.SetDescriptor("Spawn 1x");
		smBtn.OnButtonClick += OnSpawnOneClicked;
		howMany.AddItem(smBtn);

		var medBtn = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
		medBtn.SetDescriptor("Spawn 10x");
		medBtn.OnButtonClick += OnSpawnTenClicked;
		howMany.AddItem(medBtn);

		var lrgBtn = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
		lrgBtn.SetDescriptor("Spawn 100x");
		lrgBtn.OnButtonClick += OnSpawnHundredClicked;
		howMany.AddItem(lrgBtn);
	}

	private void OnItemTypeSelected(int idx)
	{
		// Reads the selected option rather than idx, so the manual call with 0 still uses whatever
		// type is currently selected.
		string dataName = _itemTypeDrowndown.GetSelectedOption().data;

		// Cleared first so items from the previous type do not remain.
		_itemDropdown.ClearOptions();

		var items = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDItem));

		foreach(var item in items)
		{
			if(((GDItem)item).ItemType.Name == dataName)
			{
				_itemDropdown.AddOption(item.DisplayName, item.SpriteIcon, item.Name);
			}
		}
	}

	private void OnSpawnOneClicked(UISectionItemButton btn)
	{
		string itemID = _itemDropdown.GetSelectedOption().data;

		SpawnAtElevator(itemID, 1);
	}

	private void OnSpawnTenClicked(UISectionItemButton btn)
	{
		string itemID = _itemDropdown.GetSelectedOption().data;

		SpawnAtElevator(itemID, 10);
	}

	private void OnSpawnHundredClicked(UISectionItemButton btn)
	{
		string itemID = _itemDropdown.GetSelectedOption().data;

		SpawnAtElevator(itemID, 100);
	}

	///////////////////////////////////////////////////////////////////////////////

	private void SpawnAtElevator(string itemID, int qty)
	{
		var elevator = Singleton<GameManager>.Instance.WorldMgr.FindFacilityEntity<EStructure>("elevator");

		if(elevator == null)
		{
			// Without an elevator there is no drop location, so the request is logged and
			// abandoned.
			Debug.LogError("Error Finding Elevator. Unable to spawn items.");
			return;
		}

		foreach(var kvp in elevator.Footprint)
		{
			if(kvp.Value == EFootprintCellType.Walkable)
			{
				Singleton<GameManager>.Instance.InventoryMgr.DropOnFloor(kvp.Key , itemID, qty);
				break;
			}
		}
	}
}
