/*
 * Builds the window that loads a vehicle with chosen colonists and food items. Show builds the
 * colonist, item and detail sections, and SetVehicleData must follow it, because SetVehicleData
 * sets the colonist selection limit from the vehicle's passenger count. Embark spawns the vehicle
 * next to the facility, hauls the chosen items into the vehicle's inventory and queues each
 * selected colonist for boarding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIWinEmbarkVehicle : UIWindowPanel, IGameInitNotifier
{
    public UISectionPanelGeneric colonistList;
	public UISectionPanelGeneric itemList;
	public UISectionPanelGeneric detailsSection;
    public UISectionItemButton CancelBtn;
    public UISectionItemButton EmbarkBtn;

    private UISectionEmbarkDetails _embarkDetails;
	private UISectionSelectColonists _colonistSelection;
	private UISectionItemQtyList _itemsList;
	private GDVehicle _vehicle;

	/// <summary>
	/// Call only after Show, because both sections it touches are created there.
	/// </summary>
	public void SetVehicleData(GDVehicle vehicle)
	{
		_vehicle = vehicle;
		_embarkDetails.SetVehicleData(_vehicle);
		_colonistSelection.MaxSelectionCount = _vehicle.NumPassengers;
	}

	/// <summary>
	/// There is no guard, so every call adds new sections and subscribes the button handlers again.
	/// </summary>
	public override void Show()
	{
		base.Show();
		colonistList.Init();
		_colonistSelection = colonistList.AddSection<UISectionSelectColonists>("Choose Colonists", string.Empty);
		_colonistSelection.CBSelectionChanged += OnColonistSelectionChanged;
		itemList.Init();
		_itemsList = itemList.AddSection<UISectionItemQtyList>("Choose Items", string.Empty);
		_itemsList.CBInventoryChanged += OnItemInventoryChanged;
		var filterItemTypes = new string[] { "it_food" };
		_itemsList.ItemTypeFilter(filterItemTypes);
		detailsSection.Init();
		_embarkDetails = detailsSection.AddSection<UISectionEmbarkDetails>("Details", string.Empty);
		
		CancelBtn.OnButtonClick += OnCancelBtnClicked;
		EmbarkBtn.OnButtonClick += OnEmbarkBtnClicked;
	}

	private void OnEmbarkBtnClicked(UISectionItemButton btn)
	{
		if(_colonistSelection.GetSelectedColonists().Count == 0)
		{
			return;
		}
		// Spawns on the facility tile's first neighbor; its 2D coords map to x and z with height
		// 0, so a neighbor at (12, 7) gives (12, 0, 7).
		var depot = Singleton<GameManager>.Instance.WorldMgr.GetPlanetMap().SpawnVehicle(_vehicle, new Vector3(MF.Core.GM.PlanetMap.FacilityTile.Neighbors[0].WorldCoords.x, 0f, MF.Core.GM.PlanetMap.FacilityTile.Neighbors[0].WorldCoords.y));
		// A haul component is added only when items were chosen, and it moves them into the
		// vehicle's inventory.
		if(!_itemsList.Inventory.Empty)
		{
			var haulComp = depot.AddComponent(new CHaulItems(), true) as CHaulItems;
			haulComp.HaulTo(depot.Inventory, _itemsList.Inventory);
		}
		var vehPassengers = depot.FindComponent<CVehiclePassengers>();
		// Each selected colonist's passenger component is handed to the vehicle to prepare for
		// boarding.
		foreach(var c in _colonistSelection.GetSelectedColonists())
		{
			var vehPassenger = c.FindComponent<CVehiclePassenger>();
			vehPassengers.PrepareForBoarding(vehPassenger);
		}
		Destroy();
	}

	private void OnCancelBtnClicked(UISectionItemButton btn)
	{
		Destroy();
	}

	public override void Destroy()
	{
		base.Destroy();
        colonistList.Destroy();
		itemList.Destroy();
		detailsSection.Destroy();
        CancelBtn.Destroy();
		EmbarkBtn.Destroy();
	}

	void OnColonistSelectionChanged(UISectionSelectColonists select, List<GDColonist> colonistList)
	{
	}

	void OnItemInventoryChanged(UISectionItemQtyList qtyList, Inventory inventory)
	{
		_embarkDetails.UpdateItemGrid(inventory);
	}

	public void OnGameManagerInit(GameManager gm)
	{
		Show();
	}


}
