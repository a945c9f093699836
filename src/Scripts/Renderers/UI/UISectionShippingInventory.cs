/*
 * Shows the merged contents of all shipping inventories as a grid of read-only item icons with
 * quantities, or an empty label when nothing is held. UpdateInventory sums every inventory in
 * InventoryMgr.ShippingInventories into one local Inventory. The shipping-change callback merges
 * again and redraws the grid.
 */
using System.Collections.Generic;

public class UISectionShippingInventory : UISectionContainer
{
    UISectionItemGrid _itemsGrid;
    Inventory _inventory;

    public UISectionShippingInventory() {}

    public override void Build()
    {
        base.Build();
        // _inventory is null only on the first Build, so the merge and the subscription happen
        // once; UpdateInventory creates the inventory, and later Builds skip this block.
        if (_inventory == null) {
            UpdateInventory();
            MF.Core.GM.InventoryMgr.CBShippingInventoryChanged += OnInventoryChanged;
        }

        _itemsGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _itemsGrid.ShowProgress(false);

        UpdateItemGrid();
    }

    public override void Destroy() 
    {        
        MF.Core.GM.InventoryMgr.CBShippingInventoryChanged -= OnInventoryChanged;
        base.Destroy();
    }

    void OnInventoryChanged(GameData data, Inventory inv)
    {
        UpdateInventory();
        UpdateItemGrid();
    }

    void UpdateItemGrid()
    {
        _itemsGrid.ClearItems();

        if (_inventory.Empty) {
            _itemsGrid.SetDescriptor(ExtString.Translate("uigen.empty"));
        }
        else {
            _itemsGrid.SetDescriptor(string.Empty);
            // Item IDs with no GDItem record are skipped, so the grid can show fewer cells than
            // the inventory has keys.
            foreach (KeyValuePair<string, int> kvp in _inventory.Items) {
                GDItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(kvp.Key);
                if (item != null) {
                    UISectionItemEntityItemQty entityQty = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
                    entityQty.SetDescriptor(kvp.Value.ToString());
                    entityQty.SetIcon(item.SpriteIcon);
                    entityQty.button.interactable = false;
                    entityQty.TooltipData.Type = ToolTipType.WordWrap;
                    entityQty.TooltipData.Text = item.TooltipText;
                    _itemsGrid.AddGridItem(entityQty);
                }
            }
        }
    }

    void UpdateInventory()
    {
        Dictionary<GameData, Inventory> invs = MF.Core.GM.InventoryMgr.ShippingInventories;

        if (_inventory == null) {
            _inventory = new Inventory();
        }

        // Clearing before the merge keeps counts from adding up across updates; two shipments
        // holding 3 of an item each show 6.
        _inventory.ClearItems();

        foreach (KeyValuePair<GameData, Inventory> kvp in invs) {
            _inventory.IncrementItems(kvp.Value);
        }

    }
}
