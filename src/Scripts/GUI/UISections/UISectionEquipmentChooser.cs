/*
 * Lists equipment that could be installed on a CEquipment component's parent and reports the
 * player's pick through CBEquipmentSelected. Build resolves the component once, hides the section
 * header and fills a single grid. Each entry's CustomData holds the equipment name, which the
 * click handler resolves back to a GDEquipmentItem. The section installs nothing itself; acting on
 * the pick is left to the callback's listener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UISectionEquipmentChooser : UISectionContainer
{
    // Public members
    public Action<UISectionEquipmentChooser, GDEquipmentItem> CBEquipmentSelected = null;

    // UI Parts
    private UISectionItemGrid _equipmentGrid = null;

    // Member Variables
    private CEquipment _equipmentComp = null;

    // Public
    public UISectionEquipmentChooser() : base() { }

    // Build
    public override void Build()
    {
        base.Build();
        if (_equipmentComp == null)
        {
            _equipmentComp = _dataObject as CEquipment;
        }

        HideHeader();
        BuildEquipmentList();
    }

    // Destroy
    public override void Destroy()
    {
        base.Destroy();
        // Clearing the callback drops the reference to its listener once the section is gone.
        CBEquipmentSelected = null;
    }

    private void BuildEquipmentList()
    {
        _equipmentGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _equipmentGrid.ShowProgress(false);
        _equipmentGrid.SetDescriptor(ExtString.Translate("uisecequipment.chooserselect.label"));
        _equipmentGrid.LayoutGrid.cellSize = new Vector2(45, 45);

        List<GameData> equipments = MF.Core.GM.DB.GetAllOfType(typeof(GDEquipmentItem));
        foreach (GDEquipmentItem equipment in equipments)
        {
            // The shown count is world quantity minus reserved count; entries at 0 or below are
            // skipped, as are items that cannot target the component's parent.
            int count = MF.Core.GM.InventoryMgr.ItemQuantityInWorld(equipment.Name);
            count -= MF.Core.GM.InventoryMgr.ReservedEquipmentCountFor(equipment.Name);
            if (count <= 0)
            {
                continue;
            }

            // is it valid to be installed here?
            if (!equipment.IsValidTarget(_equipmentComp.Parent))
            {
                continue;
            }

            UISectionItemEntityItemQty itemEntry = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
            itemEntry.SetDescriptor(count.ToString());
            itemEntry.SetIcon(equipment.SpriteIcon);
            itemEntry.button.interactable = true;
            itemEntry.CustomData = equipment.Name;
            itemEntry.TooltipData.Type = ToolTipType.WordWrap;
            itemEntry.TooltipData.Text = equipment.TooltipText;

            // Only items that pass the tag check get a click handler; the rest stay listed but are
            // disabled, dimmed and given an extra tooltip line.
            if (equipment.ValidTags(_equipmentComp.Parent))
            {
                itemEntry.CBButtonClicked += OnEquipmentSelected;
            }
            else
            {
                itemEntry.button.interactable = false;
                itemEntry.IconSprite.color = new Color(1, 1, 1, 0.6f);
                itemEntry.TooltipData.Text += ExtString.Translate("uisecequipment.similarequipment.label");
            }
            _equipmentGrid.AddGridItem(itemEntry);
        }

        if (_equipmentGrid.Items.Count == 0)
        {
            _equipmentGrid.SetDescriptor(ExtString.Translate("uisecequipment.choosernoequipment.label"));
        }
    }

    private void OnEquipmentSelected(UISectionItemEntityItemQty item, string data)
    {
        // The as cast yields null when the name does not resolve to a GDEquipmentItem, and that
        // null is passed on to the listener.
        GDEquipmentItem equipItem = MF.Core.GM.DB.FindGameData(data) as GDEquipmentItem;
        if(CBEquipmentSelected != null)
        {
            CBEquipmentSelected(this, equipItem);
        }
    }
}
