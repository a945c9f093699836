using UnityEngine;

/// <summary>
/// Represents a planet surface based entity that is placed through the normal planet entity place process, but is
/// just a container for items and has no other interaction. Will disappear once its items have been emptied out.
/// </summary>
public class ESurfaceContainer : PlanetEntity
{
    public ESurfaceContainer() : base()
    {
    }

    /// <summary>
    /// Get the container's inventory component.
    /// </summary>
    public CInventory Inventory
    {
        get; private set;
    }

    /// <summary>
    /// Override to find our inventory component and to setp callbacks to monitor for state changes.
    /// </summary>
    public override void PlaceEntity(Cell c, bool updateVisuals)
    {
        base.PlaceEntity(c, updateVisuals);

        UnityEngine.Debug.Log(this + " :: Placed.");
        // Inventory stays null until the entity is placed.
        Inventory = FindComponent<CInventory>();

        // Make sure we found a valid component and valid inventory item config.
        if (Inventory == null)
        {
            UnityEngine.Debug.LogError(this + " :: Error On Place Entity. Missing Inventory Component or item inventory is empty.");
            // Without an inventory nothing could ever empty the container, so it removes itself.
            Destroy();
            return;
        }

        Inventory.SetPriority( EInventoryPriority.NONE );
        Inventory.ItemInventory.RegisterChangedCallBack( OnInventoryChanged );
    }

    /// <summary>
    /// Callback for when the inventory's state has changed. We use this to determine if we should destroy the container if it's emptied.
    /// </summary>
    void OnInventoryChanged(Inventory inv, string itemID )
    {
        // When empty, destroy.
        if (inv.Empty)
        {
            // Unregister before Destroy so a later change cannot run Destroy a second time.
            inv.UnregisterChangedCallBack(OnInventoryChanged);
            Destroy();
        }
    }
}
