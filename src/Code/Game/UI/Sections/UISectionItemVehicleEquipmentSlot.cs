/*
 * Adjusts an equipment slot's display for vehicles after the base update. An empty slot shows its
 * background tinted with ColorSlotBackgroundNotInstalled and a hint tooltip. A filled slot hides
 * the background and uses the item's tooltip. If that item is still waiting for installation, the
 * icon is drawn at 60% alpha and the tooltip gains a small "Waiting For Installation" line.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISectionItemVehicleEquipmentSlot : UISectionItemEquipmentSlot
{
    public Color        ColorSlotBackgroundNotInstalled;
    public Color        ColorSlotBackgroundWaitingForInstall;

    
    protected override void UpdateElements()
    {
        base.UpdateElements();

        // Word wrap is set on every update, so the tooltip wraps in each of the cases below.
        this.TooltipData.Type = ToolTipType.WordWrap;

        if(_equipmentItem == null)
        {
            SlotBackgroundIcon.enabled = true;
            SlotBackgroundIcon.color = ColorSlotBackgroundNotInstalled;
            this.TooltipData.Text = "No Equipment Installed. Click to select from available equipment.";
        }
        else
        {
            SlotBackgroundIcon.enabled = false;

            if(_waitingForInstall)
            {
                // White at 0.6 alpha dims a pending item. The else branch restores full white, so
                // the dimming does not linger once the item is installed.
                IconImage.color = new Color(1, 1, 1, 0.6f);
                this.TooltipData.Text = string.Format("{0}\n<size=12>{1}</size>", _equipmentItem.TooltipText,  "Waiting For Installation");
            }
            else
            {
                IconImage.color = Color.white;
                this.TooltipData.Text = _equipmentItem.TooltipText;
            }

        }
    }
}
