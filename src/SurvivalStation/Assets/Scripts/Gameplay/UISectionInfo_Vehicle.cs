/*
 * Shows the details of the ESurfaceVehicle taken from the section's data object. These are its
 * description, a grid of its non-zero attributes, and, while the vehicle's expedition is not
 * ready, notes for boarding passengers and pending supplies plus a cancel button. While it waits,
 * the section subscribes to the passenger and haul components, and both handlers call Refresh.
 * Cleanup removes those subscriptions and runs from both Destroy and Refresh.
 */
using UnityEngine;

public class UISectionInfo_Vehicle : UISectionContainer
{
    private UISectionItemGrid _vehicleDetails;
    private UISectionItemButton _cancelExpeditionBtn;
    private ESurfaceVehicle _vehicle;
    private GDExpedition _expedition;
    private UISectionItemInventory _inventoryItemsToBeDelivered;

    public UISectionInfo_Vehicle()
      : base()
    {
    }


    public override void Build()
    {

        // The description item is added before the data check. When the data object is not a
        // vehicle, an empty text item remains and nothing else is built.
        UISectionItem description = _parentWin.AddItem(UISectionItemType.Text, this);

        _vehicle = _dataObject as ESurfaceVehicle;

        if (_vehicle == null)
        {
            return;
        }

        description.SetDescriptor(_vehicle.Description);

        _vehicleDetails = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _vehicleDetails.SetDescriptor(ExtString.Translate("uisecvehicle.detailsgrid.label"));
        _vehicleDetails.LayoutGrid.cellSize = new Vector2(120, 25);
        _vehicleDetails.ClearItems();

        //Add all the attributes on this vehicle.
        foreach (GDAttribute attribute in _vehicle.VehicleData.Attributes.Values)
        {
            //Make sure we want to show.
            if (attribute.Current == 0)
            {
                continue;
            }

            UISectionItemIconText item = _parentWin.AddItem(UISectionItemType.IconText) as UISectionItemIconText;
            item.SetLeftIcon(attribute.SpriteIcon);
            // Attributes with at least one effector show their value in green. Attributes without
            // effectors show it uncoloured.
            if (attribute.Effectors.Count == 0)
            {
                item.SetDescriptor(attribute.DisplayName + "\n" + attribute.CurrentValueFormatStr);
            }
            else
            {
                item.SetDescriptor(attribute.DisplayName + "\n<color=green>" + attribute.CurrentValueFormatStr + "</color>");
            }

            item.TooltipData.Type = ToolTipType.WordWrap;
            item.TooltipData.Text = attribute.TooltipText;
            _vehicleDetails.AddGridItem(item);
        }

        BuildExpeditionDetails();

    }

    public override void Destroy()
    {
        base.Destroy();
        Cleanup();
    }

    /// <summary>
    /// base.Refresh runs first, and then Cleanup removes the handlers registered on the expedition
    /// vehicle's components.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        Cleanup();
    }

    private void Cleanup()
    {
        // With no expedition stored, or no vehicle entity on it, there is nothing to unsubscribe.
        if (_expedition == null || _expedition.VehicleEntity == null)
        {
            return;
        }

        //Clean up any comp registrations we have.
        CVehiclePassengers passengers = _expedition.VehicleEntity.FindComponent<CVehiclePassengers>();
        if (passengers != null)
        {
            passengers.CBColonistAllBoarded -= OnAllColonistsBoarded;
        }

        CHaulItems haulItems = _expedition.VehicleEntity.FindComponent<CHaulItems>();
        if (haulItems != null)
        {
            haulItems.CBHaulRemainingAmountChanged -= OnHaulItemsInventoryChanged;
        }
    }

    private void BuildExpeditionDetails()
    {

        // The expedition is kept in a field so that Cleanup and the cancel button act on the same
        // expedition.
        _expedition = MF.Core.GM.PlanetMap.GetExpeditionForVehicle(_vehicle.VehicleData);

        if (_expedition == null)
        {
            return;
        }

        //if we are already ready then there isn't anything else to do.
        if (_expedition.ExpeditionReady)
        {
            return;
        }

        CVehiclePassengers passengers = _expedition.VehicleEntity.FindComponent<CVehiclePassengers>();
        CHaulItems haulItems = _expedition.VehicleEntity.FindComponent<CHaulItems>();

        if (!passengers.AllPassengersBoarded())
        {

            //Waiting for passengers to board.
            UISectionItemIconText waitForMemberSection = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            waitForMemberSection.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconInfo"));
            waitForMemberSection.SetDescriptor(ExtString.Translate("expeditioninfo.waitforpassengers.label"));
            // Once every passenger has boarded, OnAllColonistsBoarded refreshes the section so
            // this note can go away.
            passengers.CBColonistAllBoarded += OnAllColonistsBoarded;
        }

        // The supplies note and the pending inventory are shown only while the haul component
        // exists and still has items to haul.
        if (haulItems != null && !haulItems.ItemsToHaul.Empty)
        {
            UISectionItemIconText waitForSupplySection = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            waitForSupplySection.SetDescriptor(ExtString.Translate("expeditioninfo.waitforsupplies.label"));
            waitForSupplySection.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconInfo"));

            _inventoryItemsToBeDelivered = _parentWin.AddItem(UISectionItemType.Inventory, this) as UISectionItemInventory;
            _inventoryItemsToBeDelivered.HideDescriptor();
            _inventoryItemsToBeDelivered.SetInventory(haulItems.ItemsToHaul);

            // Each change in the remaining haul amount refreshes the section so the pending
            // inventory stays current.
            haulItems.CBHaulRemainingAmountChanged += OnHaulItemsInventoryChanged;
        }

        _cancelExpeditionBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _cancelExpeditionBtn.SetDescriptor("Cancel Expedition");
        _cancelExpeditionBtn.OnButtonClick += OnCancelBtnClicked;
    }

    private void OnCancelBtnClicked(UISectionItemButton obj)
    {
        _expedition.CancelExpedition();
    }

    private void OnAllColonistsBoarded(CVehiclePassengers passengers)
    {
        Refresh();
    }

    private void OnHaulItemsInventoryChanged(CHaulItems haulItemsComp)
    {
        Refresh();
    }
}
