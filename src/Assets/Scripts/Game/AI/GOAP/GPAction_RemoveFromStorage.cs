/*
 * Sends a colonist to a storage container that holds items it no longer allows and moves those
 * items into the colonist's own inventory, which counts as DoWork. The inventory is chosen from
 * the storage manager's set. GetSettings stores it under "TargetInventory" in the action settings,
 * and YieldPerform reads it back from there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GPActionRemoveFromStorage : GDGOAPAction
{
    #region Constructors
    public GPActionRemoveFromStorage() : base()
    {

    }
    #endregion
    #region Base Methods
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (GetValidStorageInventory() == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var targetInv = GetValidStorageInventory();
        if (targetInv != null)
        {
            _settings.UseYieldPerform = true;
            _settings.TargetEntity = targetInv.ParentAsEntity;
            _settings.ReservedEntity = targetInv.ParentAsEntity;
            _settings.RequireInRange = true;
            // This relies on ValidInventory having already confirmed a walkable border cell for
            // this inventory.
            _settings.TargetPosition = targetInv.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;
            _settings.Data.Set("TargetInventory", targetInv);
        }
        return base.GetSettings(goalState);
    }
    /// <summary>
    /// Returns the first storage inventory that passes ValidInventory. Because the set is a
    /// HashSet, which qualifying inventory comes first is not determined by its contents.
    /// </summary>
    CInventory GetValidStorageInventory()
    {
        HashSet<CInventory> inventories = MF.Core.GM.InventoryMgr.StorageInventories;
        foreach (var inv in inventories)
        {
            if (!ValidInventory(inv))
                continue;
            return inv;
        }
        return null;
    }
    /// <summary>
    /// An inventory qualifies only if it holds disallowed items, has a walkable border cell for the
    /// agent and its entity can be reserved.
    /// </summary>
    bool ValidInventory(CInventory inv)
    {
        if (!inv.HasDisallowedItems())
            return false;
        // also see if we can do it pathing wise
        if (inv.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
            return false;
        if (!CanReserve(inv.ParentAsEntity))
            return false;
        return true;
    }
    /// <summary>
    /// The whole transfer happens in a single step, with no waits in between.
    /// </summary>
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        var targetInventory = settings.Data.Get("TargetInventory") as CInventory;
        if (targetInventory == null)
        {
            AbortAction();
            yield break;
        }
        if (!targetInventory.HasDisallowedItems())
        {
            AbortAction();
            yield break;
        }
        var items = targetInventory.DisallowedItems;
        // Each disallowed item moves as much as fits. With 12 in storage and 5 space remaining, 5
        // move, the agent is full and the action completes early. With 20 space remaining, all 12
        // move and the loop goes on to the next item.
        foreach (var item in items)
        {
            int qty = targetInventory.ItemInventory.ItemQuantity(item);
            int space = Agent.Inventory.ItemSpaceRemaining();
            var minQty = Mathf.Min(qty, space);
            Agent.Inventory.AddItem(item, minQty);
            targetInventory.TakeItem(item, minQty);
            if (Agent.Inventory.ItemSpaceRemaining() <= 0)
            { 
                ActionComplete();
                yield break;
            }
        }
        ActionComplete();
    }
    #endregion
}
