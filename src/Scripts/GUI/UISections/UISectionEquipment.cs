/*
 * Shows one clickable slot per equipment slot of a CEquipment component and drives installing and
 * removing equipment. Clicking an empty slot hides the slot grid and builds a chooser of available
 * equipment with a back button. Picking an item queues it for install on both the slot widget and
 * the component, then tears the chooser down. Clicking a slot that is still waiting for install
 * cancels it at once, while clicking an installed slot opens an OK/Cancel dialog whose OK removes
 * the item. _selectedSlot carries the clicked slot across these steps and is cleared when each
 * flow ends.
 */
using System.Collections.Generic;

using UnityEngine;

public class UISectionEquipment : UISectionContainer
{
    // Member Variables
    private CEquipment _equipmentComp = null;
    private UISectionItemGrid _equipmentChooserGrid = null;
    /// <summary>
    /// Slot that the open chooser or confirmation dialog will act on; null when no flow is pending.
    /// </summary>
    private UISectionItemEquipmentSlot _selectedSlot = null;
    private UISectionItemButton _equipmentSelectBackBtn = null;

    // UI Elements
    private UISectionItemEquipmentSlot[] _equipmentSlots = null;
    private UISectionItemGrid _equipmentGrid = null;
    /// <summary>
    /// At most one removal dialog exists at a time; clicks on installed slots are ignored until the
    /// open dialog is answered.
    /// </summary>
    private UIWinOKCancel _confirmRemovalDialog = null;

    public UISectionEquipment() : base() { }

    public override void Build()
    {
        base.Build();
        if (_equipmentComp == null)
        {
            _equipmentComp = _dataObject as CEquipment;
        }

        _equipmentGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _equipmentGrid.ShowProgress(false);
        _equipmentGrid.SetCellSize(36, 36);
        _equipmentGrid.LayoutGrid.spacing = new Vector2(8,8);

        _equipmentGrid.SetDescriptor(string.Empty);
        // The array length matches the component's slot count, and each slot widget is bound to
        // its own index.
        _equipmentSlots = new UISectionItemEquipmentSlot[_equipmentComp.NumEquipmentSlots];
        for (int i = 0; i < _equipmentComp.NumEquipmentSlots; i++)
        {
            _equipmentSlots[i] = BuildEquipmentSlot(i);
            _equipmentGrid.AddGridItem(_equipmentSlots[i]);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        _equipmentGrid.ClearItems();
        for(int i = 0; i < _equipmentSlots.Length; i ++)
        {
            _equipmentSlots[i] = null;
        }

        // An open removal dialog is destroyed along with the section.
        if (_confirmRemovalDialog != null)
        {
            _confirmRemovalDialog.Destroy();
        }

        _equipmentSlots = null;
    }

    private UISectionItemEquipmentSlot BuildEquipmentSlot(int index)
    {
        UISectionItemEquipmentSlot equipSlot = (_parentWin.AddItem(UISectionItemType.EquipmentSlot, this)) as UISectionItemEquipmentSlot;
        equipSlot.SetData(_equipmentComp, index);
        equipSlot.CBClicked += OnEquipmentItemClicked;

        return equipSlot;
    }

    private void OnEquipmentItemClicked(UISectionItemEquipmentSlot equipmentSlot)
    {
        if (equipmentSlot.EquipmentItem == null)
        {
            // The slot grid stays hidden until the back button or an equipment pick shows it
            // again.
            _equipmentGrid.Hide();
            _selectedSlot = equipmentSlot;
            BuildEquipmentChooserList();
        }
        else if (equipmentSlot.WaitingForInstall)
        {
            // Cancel Install
            _selectedSlot = equipmentSlot;
            // A pending install is cancelled through the same removal call used for installed
            // items, without asking for confirmation.
            ClearSelectedEquipmentSlot();
        }
        else if (_confirmRemovalDialog == null)
        {
            _confirmRemovalDialog = MF.Core.GM.UIMgr.SpawnOKCancelWin(
                ExtString.Translate("uisecequipment.removeequipment.label",equipmentSlot.EquipmentItem.DisplayName),
                UIWinOKCancel.EWinOkCancelMode.OKCancel);

            _confirmRemovalDialog.CBOkButtonClicked += OnConfirmedEquipmentRemoval;
            _confirmRemovalDialog.CBCancelButtonClicked += OnCancelEquipmentRemoval;
            _selectedSlot = equipmentSlot;
        }
    }

    private void OnConfirmedEquipmentRemoval(UIWinOKCancel winOkCancel)
    {
        ClearSelectedEquipmentSlot();
        _confirmRemovalDialog = null;
    }

    private void OnCancelEquipmentRemoval(UIWinOKCancel winOkCancel)
    {
        _selectedSlot = null;
        _confirmRemovalDialog = null;
    }

    private void ClearSelectedEquipmentSlot()
    {
        if (_selectedSlot == null)
        {
            return;
        }

        // Passes both the item and the slot index, so the component is told which slot to clear.
        _equipmentComp.RemoveEquipment(_selectedSlot.EquipmentItem, _selectedSlot.Index);
        _selectedSlot = null;
    }

    private void BuildEquipmentChooserList()
    {
        _equipmentSelectBackBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _equipmentSelectBackBtn.SetDescriptor(ExtString.Translate("uisecequipment.back.btn"));
        _equipmentSelectBackBtn.OnButtonClick += OnBackBtnClicked;

        _equipmentChooserGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _equipmentChooserGrid.ShowProgress(false);
        _equipmentChooserGrid.SetDescriptor(ExtString.Translate("uisecequipment.chooserselect.label"));
        _equipmentChooserGrid.LayoutGrid.cellSize = new Vector2(45, 45);

        List<GameData> equipments = MF.Core.GM.DB.GetAllOfType(typeof(GDEquipmentItem));
        foreach (GDEquipmentItem equipment in equipments)
        {
            // The available count is world quantity minus what is already reserved; for example, 5
            // in the world with 2 reserved shows 3, and a count of 0 or less hides the item.
            int count = MF.Core.GM.InventoryMgr.ItemQuantityInWorld(equipment.Name);
            count -= MF.Core.GM.InventoryMgr.ReservedEquipmentCountFor(equipment.Name);
            if(count <= 0)
            {
                continue;
            }

            // is it valid to be installed here?
            if(!equipment.IsValidTarget(_equipmentComp.Parent))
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
            
            // Items that pass the target check but fail the tag check stay visible but are
            // disabled, dimmed to 60% alpha and given an extra tooltip line.
            if(equipment.ValidTags(_equipmentComp.Parent))
            {
                itemEntry.CBButtonClicked += OnEquipmentSelected;
            }
            else
            {
                itemEntry.button.interactable = false;
                itemEntry.IconSprite.color = new Color(1,1,1,0.6f);
                itemEntry.TooltipData.Text += ExtString.Translate("uisecequipment.similarequipment.label");
            }
            _equipmentChooserGrid.AddGridItem(itemEntry);
        }

        // An empty grid swaps its heading for the no-equipment text.
        if(_equipmentChooserGrid.Items.Count == 0)
        {
            _equipmentChooserGrid.SetDescriptor(ExtString.Translate("uisecequipment.choosernoequipment.label"));
        }
    }

    private void OnBackBtnClicked(UISectionItemButton btn)
    {
        _equipmentGrid.Show();
        _selectedSlot = null;
        HideEquipmentSelectionElements();
    }

    private void OnEquipmentSelected(UISectionItemEntityItemQty item, string data)
    {
        _equipmentGrid.Show();
        // The entry's CustomData holds the equipment name, which comes back as data and is
        // resolved through the game database.
        GDEquipmentItem equipItem = MF.Core.GM.DB.FindGameData(data) as GDEquipmentItem;

        if (_selectedSlot != null)
        {
            // Both the slot widget and the component record the pending install for the selected
            // index.
            _selectedSlot.SetEquipmentForInstall(equipItem);
            _equipmentComp.SetEquipmentForInstall(equipItem, _selectedSlot.Index);
            _selectedSlot = null;
        }

        HideEquipmentSelectionElements();
    }

    private void HideEquipmentSelectionElements()
    {
        // Removing the chooser items and clearing the fields lets the next empty-slot click build
        // a fresh chooser.
        RemoveItem(_equipmentSelectBackBtn, true);
        _equipmentSelectBackBtn = null;

        RemoveItem(_equipmentChooserGrid, true);
        _equipmentChooserGrid = null;
    }
}
