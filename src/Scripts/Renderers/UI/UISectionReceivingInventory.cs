/*
 * Shows a receiving inventory's items as a grid of icon-and-quantity entries that is rebuilt
 * whenever the inventory reports a change. Build binds to the data object once and registers
 * OnInventoryChanged, and Destroy unregisters it. Each rebuild clears the grid and re-adds one
 * entry per item that the game data database knows.
 */
using System.Collections.Generic;

/// <summary>
/// The facility's receiving inventory (items delivered to the facility and waiting to be stored), shown on
/// every receiving building as a grid of items with their quantities. Follows the inventory's changes.
/// </summary>
public class UISectionReceivingInventory : UISectionContainer
{
    CReceivingInventory _receiving;
    UISectionItemGrid _itemsGrid;

    public UISectionReceivingInventory() { }

    public override void Build()
    {
        base.Build();

        // Binding only when nothing is bound yet keeps a repeated Build from registering the
        // callback twice. If the data object is not a CReceivingInventory or has no item
        // inventory, Build returns before any grid is added.
        if (_receiving == null)
        {
            _receiving = _dataObject as CReceivingInventory;
            if (_receiving == null || _receiving.ItemInventory == null)
            {
                return;
            }
            _receiving.ItemInventory.RegisterChangedCallBack(OnInventoryChanged);
        }

        _itemsGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _itemsGrid.ShowProgress(false);

        UpdateItemGrid();
    }

    public override void Destroy()
    {
        if (_receiving != null && _receiving.ItemInventory != null)
        {
            _receiving.ItemInventory.UnregisterChangedCallBack(OnInventoryChanged);
        }
        base.Destroy();
    }

    void OnInventoryChanged(Inventory inventory, string itemID)
    {
        UpdateItemGrid();
    }

    void UpdateItemGrid()
    {
        // Clearing first means each change redraws the grid from scratch rather than adding
        // duplicate entries.
        _itemsGrid.ClearItems();

        Inventory inventory = _receiving.ItemInventory;
        if (inventory.Empty)
        {
            _itemsGrid.SetDescriptor(ExtString.Translate("uigen.empty"));
            return;
        }

        _itemsGrid.SetDescriptor(string.Empty);
        foreach (KeyValuePair<string, int> kvp in inventory.Items)
        {
            GDItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(kvp.Key);
            if (item == null)
            {
                // Item IDs with no GDItem data are left out of the grid.
                continue;
            }

            UISectionItemEntityItemQty entityQty = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
            entityQty.SetDescriptor(kvp.Value.ToString());
            entityQty.SetIcon(item.SpriteIcon);
            // Entries are display only; the tooltip still shows the item's text.
            entityQty.button.interactable = false;
            entityQty.TooltipData.Type = ToolTipType.WordWrap;
            entityQty.TooltipData.Text = item.TooltipText;
            _itemsGrid.AddGridItem(entityQty);
        }
    }
}
