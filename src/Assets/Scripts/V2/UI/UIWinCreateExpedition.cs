/*
 * Builds the window that assembles an expedition: waypoints chosen as POIs, food items, a vehicle
 * and its passengers. Show builds the sections once, guarded by _initialized, and creates an
 * on-foot vehicle that is registered with the planet map as the default choice. The window hides
 * while POIs are being picked and shows again when picking ends. Changes to items, vehicle or
 * passengers refresh the details section and the embark button, which is enabled only when there
 * are items and at least one passenger. Embark spawns the expedition on the planet map, and
 * Destroy removes the on-foot vehicle unless an expedition now uses it.
 */
using UnityEngine;

public class UIWinCreateExpedition : UIWindowPanel
{
    public UISectionPanelGeneric colonistList;
	public UISectionPanelGeneric itemList;
	public UISectionPanelGeneric detailsSection;
    public UISectionItemButton CancelBtn;
    public UISectionItemButton EmbarkBtn;

    private UISectionEmbarkDetails _embarkDetails;
	private UISectionPOIList _poiList;
	private UISectionItemQtyList _itemsList;
	private GDVehicle _vehicle;
	private GDVehicle _onFootVehicle;
	private GDExpedition _expedition;
	private ESurfacePOI _targetPOI;
	private bool _initialized;

	/// <summary>
	/// Needs _embarkDetails and _poiList, which exist only after the first Show.
	/// </summary>
	public void SetVehicleData(GDVehicle vehicle)
	{
		_vehicle = vehicle;
		_embarkDetails.SetVehicleData(_vehicle);
		_poiList.SetVehicleData(_vehicle);
	}

	public void SetTargetPOI(ESurfacePOI targetPOI)
	{
		_targetPOI = targetPOI;
		if (_targetPOI != null)
		{
			Debug.Log(this + " :: Target POI Set: " + targetPOI.Name);
		}
	}

	public override void Show()
	{
		base.Show();
		// Show runs again after each POI selection; this guard stops the sections and
		// subscriptions from being added a second time.
		if(_initialized)
		{
			return;
		}
        SetHeaderText(ExtString.Translate("uiwinheader.createexpedition"));
        colonistList.Init();
        itemList.Init();

		_poiList = itemList.AddSection<UISectionPOIList>(ExtString.Translate("uisecheader.expchoosepois"), string.Empty);
		_poiList.CBSelectStarted += OnPOISelectionStarted;
		_poiList.CBSelectFinished += OnPOISelectionFinished;
		_itemsList = itemList.AddSection<UISectionItemQtyList>("uisecheader.expchooseitems", string.Empty);
		_itemsList.CBInventoryChanged += OnItemInventoryChanged;

		// Only items of type it_food are listed.
		var filterItemTypes = new string[] { "it_food" };
		_itemsList.ItemTypeFilter(filterItemTypes);
		_itemsList.UnCollapseAll();

		detailsSection.Init();
		_embarkDetails = detailsSection.AddSection<UISectionEmbarkDetails>("uisecheader.expdetails", string.Empty);
		_embarkDetails.CBSelectedVehicleChanged += OnSelectedVehicleChanged;
		_embarkDetails.CBPassengersSelected += OnPassengerCountChanged;

		CancelBtn.Init();
		CancelBtn.SetDescriptor(ExtString.Translate("uigen.cancel"));
		CancelBtn.OnButtonClick += OnCancelBtnClicked;
		EmbarkBtn.Init();
		EmbarkBtn.SetDescriptor(ExtString.Translate("uicreateexp.embark.btn"));
		EmbarkBtn.OnButtonClick += OnEmbarkBtnClicked;

		// The on-foot vehicle is the default when no vehicle is chosen, and it has to be
		// registered with the planet map before it is used.
		_onFootVehicle = MF.Core.GM.DB.GetInstanceOf("pmvd_onfoot") as GDVehicle;
		MF.Core.GM.PlanetMap.AddVehicleData(_onFootVehicle);
		SetVehicleData(_onFootVehicle);
		UpdateEmbarkButton();
		_initialized = true;
	}

	void OnPOISelectionFinished(UISectionPOIList obj)
	{
		// Brings the window back after it was hidden in OnPOISelectionStarted, then refreshes the
		// food days, travel info and button for the new route.
		Show();
		_embarkDetails.UpdateFoodDays(_itemsList.Inventory);
		_embarkDetails.UpdateTravelInfo(_poiList.TotalDistance, _poiList.TravelTime);
		UpdateEmbarkButton();
	}

	void OnPOISelectionStarted(UISectionPOIList obj)
	{
		Hide();
	}

	/// <summary>
	/// Accepts only living colonists who are not already assigned to a vehicle.
	/// </summary>
	private bool ColonistSelectFilter(GDColonist c)
	{
		if (c == null || c.IsDead)
		{
			return false;
		}
		var vehPsnrComp = c.FindComponent<CVehiclePassenger>();
		if (vehPsnrComp.TargetVehicle != null)
		{
			return false;
		}
		return true;
	}

	void OnSelectedVehicleChanged(GDVehicle vehicle)
	{
		// Clearing the vehicle selection falls back to the on-foot vehicle.
		if (vehicle == null)
		{
			SetVehicleData(_onFootVehicle);
		}
		else
		{
			SetVehicleData(vehicle);
		}
		UpdateEmbarkButton();
	}

	void OnPassengerCountChanged(UISectionEmbarkDetails obj)
	{
		_embarkDetails.UpdateFoodDays(_itemsList.Inventory);
		UpdateEmbarkButton();
	}

	private void OnEmbarkBtnClicked(UISectionItemButton btn)
	{
		// Repeats the button's conditions, so an enabled-looking click with no passengers or no
		// items does nothing.
		if (_embarkDetails.PassengerList.Count == 0)
		{
			return;
		}
		if(_itemsList.Inventory.Empty)
		{
			return;
		}

		// The fourth argument is true when the expedition travels on foot.
		MF.Core.GM.PlanetMap.SpawnExpedition(_vehicle, _embarkDetails.PassengerList, _itemsList.Inventory, _vehicle == _onFootVehicle, _poiList.Waypoints);
		Destroy();
	}

	private void OnCancelBtnClicked(UISectionItemButton btn)
	{
		// Cancelling removes the on-foot vehicle from the map and destroys it.
		if(_onFootVehicle != null)
		{
			MF.Core.GM.PlanetMap.RemoveVehicle(_onFootVehicle, true);
			_onFootVehicle.Destroy();
		}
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

		// After Embark, an expedition uses the on-foot vehicle and it is kept; otherwise it is
		// removed from the map.
		if(_onFootVehicle != null && !MF.Core.GM.PlanetMap.HasExpeditionForVehicle(_onFootVehicle))
		{
			MF.Core.GM.PlanetMap.RemoveVehicle(_onFootVehicle, true);
		}

		// Cleared so that later calls skip the vehicle cleanup.
		_onFootVehicle = null;
	}

	void OnItemInventoryChanged(UISectionItemQtyList qtyList, Inventory inventory)
	{
		_embarkDetails.UpdateItemGrid(inventory);
		_embarkDetails.UpdateFoodDays(inventory);
		UpdateEmbarkButton();
	}

	public void OnGameManagerInit(GameManager gm)
	{
		Show();
	}

	private void UpdateEmbarkButton()
	{
		// For example, with food in the inventory and 0 passengers the button stays disabled; with
		// 1 passenger it becomes enabled.
		if(_itemsList.Inventory == null || _itemsList.Inventory.Empty || _embarkDetails.NumSelectedPassengers == 0)
		{
			EmbarkBtn.SetEnabled(false);
			return;
		}
		EmbarkBtn.SetEnabled(true);
	}


}
