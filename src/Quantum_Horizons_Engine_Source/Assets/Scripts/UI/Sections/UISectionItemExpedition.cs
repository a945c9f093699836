/*
 * Fills an expedition row from a GDExpedition: the vehicle's name and icon, a seat count with the
 * seated colonists' names, and a status line picked from the vehicle's passenger and hauling
 * components. OnInit wires the two buttons once, and SetExpeditionData must run before a click
 * does anything, since both handlers return early while no expedition is held. Destroy unhooks the
 * handlers and drops the expedition reference.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An expedition in the expedition list: its vehicle, its passengers and what it is waiting for.
/// The vehicle button selects and follows the expedition's vehicle; the cancel button calls the expedition off.
/// </summary>
public class UISectionItemExpedition : UISectionItem
{
    [Header("Expedition")]
    public Image Icon;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI PassengersText;
    public TextMeshProUGUI StatusText;
    public UISectionItemButton VehicleButton;
    public UISectionItemButton CancelButton;

    /// <summary>
    /// Set by SetExpeditionData and cleared by Destroy; both click handlers check it for null.
    /// </summary>
    private GDExpedition _expedition;

    public override void OnInit()
    {
        base.OnInit();

        VehicleButton.Init();
        VehicleButton.OnButtonClick += OnVehicleButtonClicked;

        CancelButton.Init();
        CancelButton.SetDescriptor(ExtString.Translate("uigen.cancel"));
        CancelButton.OnButtonClick += OnCancelButtonClicked;
    }

    public void SetExpeditionData(GDExpedition expedition)
    {
        _expedition = expedition;

        // VehicleData is read without a null check, so an expedition must carry vehicle data even
        // when it has no vehicle entity.
        GDVehicle vehicle = _expedition.VehicleData;
        NameText.text = vehicle.DisplayName;
        Icon.sprite = vehicle.SpriteIcon;
        VehicleButton.SetIcon(vehicle.SpriteIcon);
        VehicleButton.TooltipData.Type = ToolTipType.WordWrap;
        VehicleButton.TooltipData.Text = vehicle.TooltipText;

        ESurfaceVehicle vehicleEntity = _expedition.VehicleEntity;
        // Without a vehicle entity both components stay null, which leaves the passengers text and
        // the status text empty.
        CVehiclePassengers passengers = vehicleEntity == null ? null : vehicleEntity.FindComponent<CVehiclePassengers>();
        CHaulItems haulItems = vehicleEntity == null ? null : vehicleEntity.FindComponent<CHaulItems>();

        if (passengers != null)
        {
            StringBuilder names = new StringBuilder();
            // Counts only filled seats whose parent is a GDColonist; for example, two colonists in
            // a vehicle with a limit of 4 show "2/4 " followed by their two names joined by a
            // comma.
            int seated = 0;
            foreach (CVehiclePassenger passenger in passengers.Passengers)
            {
                // empty seats are null
                GDColonist colonist = passenger == null ? null : passenger.Parent as GDColonist;
                if (colonist == null)
                {
                    continue;
                }
                if (names.Length > 0)
                {
                    names.Append(", ");
                }
                names.Append(colonist.ColonistName);
                seated++;
            }
            PassengersText.text = string.Format("{0}/{1} {2}", seated, passengers.PassengerLimit, names);
        }
        else
        {
            PassengersText.text = string.Empty;
        }

        // Passengers still boarding take precedence over supplies still to haul; the status is
        // cleared only when neither check applies.
        if (passengers != null && !passengers.AllPassengersBoarded())
        {
            StatusText.text = ExtString.Translate("expeditioninfo.waitforpassengers.label");
        }
        else if (haulItems != null && !haulItems.ItemsAvailableToHaul().Empty)
        {
            StatusText.text = ExtString.Translate("expeditioninfo.waitforsupplies.label");
        }
        else
        {
            StatusText.text = string.Empty;
        }
    }

    private void OnVehicleButtonClicked(UISectionItemButton button)
    {
        if (_expedition == null || _expedition.VehicleEntity == null)
        {
            return;
        }

        // Selects the vehicle entity and makes the planet map camera follow it.
        MF.Core.GM.SelectionMgr.SetSelectedClickEntity(_expedition.VehicleEntity);
        MF.Core.GM.PlanetMapCamera.TrackObject = _expedition.VehicleEntity;
    }

    private void OnCancelButtonClicked(UISectionItemButton button)
    {
        if (_expedition != null)
        {
            _expedition.CancelExpedition();
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        // Removing the handlers means a button click can no longer reach this item after it is
        // destroyed.
        VehicleButton.OnButtonClick -= OnVehicleButtonClicked;
        CancelButton.OnButtonClick -= OnCancelButtonClicked;
        _expedition = null;
    }
}
