/*
 * Builds the embark panel used to prepare a trip: travel distance and time labels, a food
 * estimate, a vehicle dropdown, a vehicle attribute grid, a passenger picker and a cargo grid.
 * Picking a vehicle in the dropdown only raises CBSelectedVehicleChanged. The stored vehicle
 * changes only through SetVehicleData, and the passenger list, the passenger selector and the
 * cargo grid all read that stored vehicle. Travel and inventory changes come in through
 * UpdateTravelInfo, UpdateItemGrid and UpdateFoodDays. Passenger choices come back from a colonist
 * selector window and are reported through CBPassengersSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class UISectionEmbarkDetails : UISectionContainer
{
    private UISectionItemDropdown _vehicleList = null;
    private UISectionItemIconText _passengersLabel = null;
    private UISectionItemButton _managePassengersBtn = null;
    private UISectionItemText _travelDistanceLabel = null;
    private UISectionItemText _travelTimeLabel = null;
    private UISectionItemText _foodDaysProvided = null;
    private UISectionItemListGroup _passengerListGroup = null;
    /// <summary>
    /// Passengers chosen in the colonist selector; the whole list is replaced on each completed
    /// selection and exposed through PassengerList and NumSelectedPassengers.
    /// </summary>
    private List<GDColonist> _selectedPassengers = null;
    private UISectionItemGrid _itemsGrid = null;
    private UISectionItemGrid _vehicleDetails = null;

    public Action<GDVehicle> CBSelectedVehicleChanged = null;
    public Action<UISectionEmbarkDetails> CBPassengersSelected = null;

    /// <summary>
    /// Vehicle set by SetVehicleData; it stays null until then, and both OnManagePassengers and
    /// UpdateItemGrid dereference it.
    /// </summary>
    private GDVehicle _vehicleData;
    public UISectionEmbarkDetails() : base()
    {
    }

    public override void Build()
    {
        base.Build();

        // A fresh empty list on each Build, so counts start at zero and UpdateFoodDays can
        // enumerate it before any passenger is picked.
        _selectedPassengers = new List<GDColonist>(); 

        // Travel Time
        _travelDistanceLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _travelTimeLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;

        _foodDaysProvided = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        _foodDaysProvided.SetDescriptor(ExtString.Translate("uisecembarkdetails.fooddaysnone.label"));

        // Must run after both travel labels exist; with zero distance the time label shows "0"
        // rather than a converted time.
        UpdateTravelInfo(0.0f, 0.0f);

        _parentWin.AddSpace(5, this);

        // Build Toggle For Selecting no vehicle;
        _vehicleList = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _vehicleList.SetDescriptor(ExtString.Translate("uisecembarkdetails.vehicle.label"));
        // The on-foot option carries an empty data string, which OnVehicleSelectChanged treats as
        // choosing no vehicle.
        _vehicleList.AddOption(ExtString.Translate("uisecembarkdetails.onfoot.label"), null, string.Empty);

        foreach (GDVehicle vehicle in MF.Core.GM.PlanetMap.CreatedVehicles)
        {
            // Right now we'll just skip those without passenger capacity..
            if (vehicle.NumPassengers == 0 || !MF.Core.GM.PlanetMap.IsVehicleInBay(vehicle))
            {
                continue;
            }

            // Each listed vehicle stores its InstanceID as text in the option data, and that text
            // is parsed back when the selection changes; vehicles outside a bay are never offered.
            _vehicleList.AddOption(vehicle.DisplayName, vehicle.SpriteIcon, vehicle.InstanceID.ToString());
        }
        _vehicleList.CBValueChanged += OnVehicleSelectChanged;

        _vehicleDetails = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _vehicleDetails.SetDescriptor(ExtString.Translate("uisecembarkdetails.vehicledetails.label"));
        _vehicleDetails.LayoutGrid.cellSize = new Vector2(120, 25);
        _vehicleDetails.ClearItems();

        _parentWin.AddSeparator(this);

        // passenger btn
        _managePassengersBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _managePassengersBtn.SetDescriptor(ExtString.Translate("uisecembarkdetails.managepassengers.label"));
        _managePassengersBtn.OnButtonClick += OnManagePassengers;
        _passengerListGroup = _parentWin.AddItem(UISectionItemType.ListGroup, this) as UISectionItemListGroup;
        _parentWin.AddSeparator(this);

        _itemsGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _itemsGrid.SetDescriptor(ExtString.Translate("uisecembarkdetails.items.label"));
        _itemsGrid.ShowProgress(true);
        _itemsGrid.Progress.maxValue = 30.0f;
        _itemsGrid.ClearItems();
    }

    public override void Destroy()
    {
        base.Destroy();
        CBSelectedVehicleChanged = null;
    }

    private void OnManagePassengers(UISectionItemButton btn)
    {
        GameObject winObj = MF.Core.GM.UIMgr.SpawnWindow("ui_wincolonistselector");
        
        // Look for current colonists on the ship and queue them up in the colonist selector.
        UIWinColonistSelector colonistSelectWin = winObj.GetComponent<UIWinColonistSelector>();
        // The selector is seeded with the current picks and capped at the stored vehicle's
        // passenger count, so SetVehicleData must have run before this button is used.
        colonistSelectWin.Init(ColonistSelectionFilter, _selectedPassengers, _vehicleData.NumPassengers, true);
        colonistSelectWin.CBSelectionComplete += OnSelectionComplete;
    }

    private bool ColonistSelectionFilter(GDColonist colonist)
    {
        // Only living colonists who are inside a facility qualify.
        if (colonist == null || colonist.IsDead || !colonist.IsInFacility)
        {
            return false;
        }

        CVehiclePassenger vehiclePassengerComp = colonist.FindComponent<CVehiclePassenger>();
        // Colonists already assigned to a vehicle are excluded; the component is dereferenced
        // without a check, so every candidate must carry a CVehiclePassenger.
        if(vehiclePassengerComp.TargetVehicle != null)
        {
            return false;
        }

        return true;
    }

    private void OnSelectionComplete(List<GDColonist> selectedColonists)
    {
        // The selector's list replaces the stored one, and the seat list is redrawn before
        // listeners are told.
        _selectedPassengers = selectedColonists;
        UpdatePassengerDetails();
        if(CBPassengersSelected != null)
        {
            CBPassengersSelected(this);
        }
    }

    private void UpdatePassengerDetails()
    {
        // Clearing first means that a call with no vehicle or no passenger list leaves the group
        // empty.
        _passengerListGroup.ClearItems();

        if(_selectedPassengers == null || _vehicleData == null)
        {
            return;
        }

        // One row per seat: with 4 seats and 2 passengers, rows 0 and 1 show names and rows 2 and
        // 3 show empty seats; passengers beyond the seat count are not listed.
        for(int index = 0; index < _vehicleData.NumPassengers; index ++)
        {
            // no more colonists, continue..
            GDColonist colonist = index >= _selectedPassengers.Count ? null : _selectedPassengers[index];
            // Rows are created without a parent section and handed to the list group instead.
            UISectionItemEntityLabel passengerItem = _parentWin.AddItem("UI/SectionItems/UISectionItemEntityLabel", null) as UISectionItemEntityLabel;
            if(colonist == null)
            {
                passengerItem.SetDescriptor(ExtString.Translate("uisec.passengerinfo.emptyseat"));
                passengerItem.HideIcon();
            }
            else
            {
                passengerItem.SetEntity(colonist);
                passengerItem.ShowIcon();
                passengerItem.SetDescriptor(colonist.ColonistName);
            }
            _passengerListGroup.AddItem(passengerItem);
        }
    }

    public int NumSelectedPassengers
    {
        get { return _selectedPassengers == null ? 0 : _selectedPassengers.Count; }
    }
    private void OnVehicleSelectChanged(UISectionItemDropdown dropdown, int idx)
    {
        // Reads the selected option's data string rather than using idx, so the mapping depends
        // only on what was stored when each option was added.
        string vehicleInstanceIDStr = _vehicleList.GetSelectedOption().data;

        if (string.IsNullOrEmpty(vehicleInstanceIDStr))
        {
            if (CBSelectedVehicleChanged != null)
            {
                CBSelectedVehicleChanged(null);
            }
            return;
        }

        int instanceID = 0;
        // If the string is not a number, or no vehicle has that instance id, no callback fires.
        if (int.TryParse(vehicleInstanceIDStr, out instanceID))
        {
            GDVehicle vehicle = MF.Core.GM.PlanetMap.GetVehicleDataFromInstanceID(instanceID);
            if (vehicle != null && CBSelectedVehicleChanged != null)
            {
                CBSelectedVehicleChanged(vehicle);
            }
        }
    }


    public List<GDColonist> PassengerList
    {
        get { return _selectedPassengers; }
    }

    public void UpdateItemGrid(Inventory inventory)
    {
        _itemsGrid.ClearItems();
        _itemsGrid.SetProgress(inventory.TotalNumItems / _vehicleData.CargoCapacity, 0.0f, 1.0f);
        
        foreach (var item in inventory.Items)
        {
            // Inventory keys are item ids; ids with no GDItem are skipped, and each entry that is
            // shown is a non-clickable icon with its quantity.
            GDItem itemData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(item.Key, false);
            if(itemData != null)
            {
                UISectionItemEntityItemQty itemEntry = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
                itemEntry.SetDescriptor(item.Value.ToString());
                itemEntry.SetIcon(itemData.SpriteIcon);
                itemEntry.button.interactable = false;
                itemEntry.TooltipData.Type = ToolTipType.WordWrap;
                itemEntry.TooltipData.Text = itemData.TooltipText;
                _itemsGrid.AddGridItem(itemEntry);
            }
        }
    }


    public void UpdateTravelInfo(float totalDistance, float travelTimeRealSeconds)
    {
        string travelTimeStr = totalDistance == 0.0f ? "0" : MF.Core.GM.TimeMgr.RealSecondsToGameSecondsString(travelTimeRealSeconds);
        _travelTimeLabel.SetDescriptor(ExtString.Translate("uisecembarkdetails.traveltime.label", travelTimeStr));
        _travelDistanceLabel.SetDescriptor(ExtString.Translate("uisecembarkdetails.traveldist.label", NumUtil.SurfaceDistanceToRealWorldStr(totalDistance)));
    }

    public void UpdateFoodDays(Inventory inventory)
    {
        float totalSatiationPossible = 0.0f; // satsisfying power available...

        // Only passengers with a Hunger value count toward the food estimate.
        int numColonists = _selectedPassengers.Where(c => c.Hunger != null).Count();

        // Seconds of hunger satisfied per unit of satiation
        float hungerAmount = 80.0f;
        float hungerPerSec = 0.16f;
        // 80 / 0.16 gives 500 seconds of hunger covered per point of an item's satiation value.
        float satiation = hungerAmount / hungerPerSec;

        foreach (var item in inventory.Items)
        {
            GDItem itemData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(item.Key, false);
            if(itemData == null)
            {
                continue;
            }
            
            if (itemData != null && itemData.IsEdible)
            {
                // how many calories en masse
                float totalCalories = itemData.GetValue(GLookup.ITEM_ID_VALUE_SATIATION);
                float totalSatiation = satiation * totalCalories; // How many seconds of hunger this food satisfies..
                // Worked through: an item with satiation value 2 held 3 times adds 500 * 2 * 3 =
                // 3000 seconds to the pool.
                totalSatiationPossible += totalSatiation * item.Value;
            }
        }

        // Without any counted passenger, the no-estimate text is shown instead of a duration.
        if(numColonists == 0)
        {
            _foodDaysProvided.SetDescriptor(ExtString.Translate("uisecembarkdetails.fooddaysnone.label"));
        }
        else
        {
            // The pooled seconds are split evenly across the counted colonists before conversion;
            // 3000 seconds shared by 2 colonists becomes 1500 real seconds shown as game time.
            string totalFoodDays = numColonists == 0 ? "0" : MF.Core.GM.TimeMgr.RealSecondsToGameSecondsString(totalSatiationPossible / numColonists);
            _foodDaysProvided.SetDescriptor(ExtString.Translate("uisecembarkdetails.fooddays.label", totalFoodDays));
        }
    }


    public void SetVehicleData(GDVehicle vehicle)
    {
        // Stored first because UpdatePassengerDetails below reads its seat count.
        _vehicleData = vehicle;
        _vehicleDetails.ClearItems();

        // Build Icon Text Item for each attribute on our vehicle
        foreach (var item in _vehicleData.Attributes.Values)
        {
            UISectionItemIconText attribute = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
            attribute.SetLeftIcon(item.SpriteIcon);
            // Attributes with active effectors show their value wrapped in green rich-text markup.
            if (item.Effectors.Count == 0)
            {
                attribute.SetDescriptor(item.DisplayName + "\n" + item.CurrentValueFormatStr);
            }
            else
            {
                attribute.SetDescriptor(item.DisplayName + "\n<color=green>" + item.CurrentValueFormatStr + "</color>");
            }
            attribute.TooltipData.Type = ToolTipType.WordWrap;
            attribute.TooltipData.Text = item.TooltipText;
            _vehicleDetails.AddGridItem(attribute);
        }

        UpdatePassengerDetails();
        // Syncs the dropdown to the new vehicle by its instance id string, which matches the data
        // stored when the options were built.
        _vehicleList.SetSelectedOptionFromData(_vehicleData.InstanceID.ToString(), true);
    }
}
