/*
 * Walkable item-layer container whose lifetime follows its inventory. On placement it requires a
 * CInventory component and hooks the add, remove and change events. While in the game world it
 * plays drop-off or pickup sounds through one reused audio component. Once the inventory becomes
 * empty, the container unregisters its change handler and destroys itself.
 */
using MF;

using UnityEngine;

public class EItemContainer : GameEntity
{
    private CInventory      _inventory;
    private CAudioOneShot   _audio;
    private string          _audioPickupPath = "Audio/FX/sfx_itempickup";
    private string          _audioDropOffPath = "Audio/FX/sfx_itemdropoff";

    public EItemContainer() : 
        base()
    {
        _cellLayer = Enums.ECellLayer.Item;
        _walkable = true;
        _allowEnableDisable = false;
    }

    public override void PlaceEntity(Cell c, bool updateVisuals)
    {
        base.PlaceEntity(c, updateVisuals);

        _inventory = FindComponent<CInventory>();

        // Placement without an inventory logs an error and destroys the new entity.
        if(_inventory == null)
        {
            Debug.LogError(this + " :: Error On Place Entity. Missing Inventory Component or item inventory is empty.");
            Destroy();
            return;
        }

        _inventory.SetPriority(EInventoryPriority.NONE);

        _inventory.ItemInventory.RegisterItemIncrementedCallBack(OnInventoryItemAdded);
        _inventory.ItemInventory.RegisterItemDecrementedCallBack(OnInventoryItemRemoved);
        _inventory.ItemInventory.RegisterChangedCallBack(OnInventoryChanged);

        _audio = FindComponent<CAudioOneShot>();
        // An existing one-shot audio component is reused; otherwise one is added with no clip.
        // Each event sets the clip before playing.
        if (_audio == null)
            _audio = AddComponent(new CAudioOneShot(null), true) as CAudioOneShot;
    }

    public CInventory Inventory
    {
        get { return _inventory; }
    }

    public override Cell ClosestWalkableBorderCell(Vector3 fromPos)
    {
        if (_primaryCell == null)
            return null;

        // When the container's own cell is walkable, colonists stand on it directly if a path
        // exists. If no path exists, the method returns null rather than falling back to a border
        // cell.
        if (!_primaryCell.IsWalkable())
            return base.ClosestWalkableBorderCell(fromPos);

        if (!CNavAgent.IsPathPossible(fromPos, _primaryCell.WorldPosition, 0))
            return null;

        return _primaryCell;
    }

    private void OnInventoryItemRemoved(string itemID, int qty)
    {
        // Sounds play only in game world mode.
        if (MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
            return;

        _audio.SetClip(_audioPickupPath);
        _audio.Play(false);
    }

    private void OnInventoryItemAdded(string itemID, int qty)
    {
        if (MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
            return;

        _audio.SetClip(_audioDropOffPath);
        _audio.Play(false);
    }

    private void OnInventoryChanged(Inventory inv, string itemID)
    {
        if (inv.Empty)
        {
            // Unregistering first keeps this handler from running again for the destroyed
            // container.
            inv.UnregisterChangedCallBack(OnInventoryChanged);
            Destroy();
        }
    }
}
