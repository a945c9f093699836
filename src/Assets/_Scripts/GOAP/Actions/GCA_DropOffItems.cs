/*
 * Moves everything in the agent's item inventory to the destinations chosen by
 * ItemMoveOrderUtility.DropOffOrdersFor, satisfying the planner's "DoWork" state. It is offered
 * only while the agent carries something. It runs as a coroutine that takes the orders in list
 * order. For each one it redirects the move target, waits until the agent stops moving, faces the
 * destination and plays the drop-off animation, then transfers the order's items onto the floor at
 * a dump cell or into a target inventory. Any failure aborts the remaining orders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class GPActionDropOffItems : GDGOAPAction
{
    public GPActionDropOffItems()
    {
    }
   
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Inventory.ItemInventory.Empty)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // An empty list means no destination can take the items, so the action aborts instead of
        // completing with nothing done.
        List<ItemMoveOrder> orders = ItemMoveOrderUtility.DropOffOrdersFor(Agent, Agent.Inventory.ItemInventory);

        if (orders.Count == 0)
        {
            AbortAction();
            yield break;
        }

        int orderIdx = 0;
        while (orderIdx < orders.Count)
        {
            ItemMoveOrder currentOrder = orders[orderIdx];
            // Changing TargetPosition and yielding once lets the agent's movement pick up the new
            // destination before the Moving wait below; consecutive orders at the same location
            // skip the move.
            if (settings.TargetPosition != currentOrder.TargetLocation)
            {
                settings.RequireInRange = true;
                settings.TargetPosition = currentOrder.TargetLocation;
                // Request Move/Wait for Move and then start a new set of wait conditions.
                yield return null;
            }

            while (Agent.GetState() == CGOAPAgent.EAgentState.Moving)
            {
                yield return null;
            }

            // Once we're at our destination, look at the place we're dropping items off at 
            // for a satisfying analogue action.

            if (currentOrder.Inventory != null && currentOrder.Inventory.ParentAsEntity != null)
            {
                yield return new YTLookAt(Agent.ParentAsEntity, currentOrder.Inventory.ParentAsEntity.Transform.Position, 8.0f);
            }

            yield return new YTPlayAndWaitAnimation(Agent.ParentAsEntity, "ItemDropOff");

            foreach (KeyValuePair<string, int> kvp in currentOrder.Items)
            {
                // Assume its a drop item request for now.
                if (currentOrder.Inventory == null)
                {
                    // An order without an inventory is a floor drop, which needs a DumpCell to
                    // place the items on.
                    if (currentOrder.DumpCell == null)
                    {
                        Debug.LogError("MoveItemOrder Has No Inventory and DumpCell is not defined!");
                        AbortAction();
                        yield break;
                    }

                    Singleton<GameManager>.Instance.InventoryMgr.DropOnFloor(currentOrder.DumpCell, kvp.Key, kvp.Value);
                    Agent.Inventory.TakeItem(kvp.Key, kvp.Value);
                }
                else
                {
                    // If the inventory has no space, just abort the action.
                    if (currentOrder.Inventory.ItemSpaceRemaining() == 0 || !currentOrder.Inventory.HasSpaceFor(kvp.Key, kvp.Value))
                    {
                        AbortAction();
                        yield break;
                    }

                    // Items leave the agent only after the space check passes; entries and orders
                    // already handled in this run stay transferred even if a later one aborts.
                    Agent.Inventory.TakeItem(kvp.Key, kvp.Value);
                    currentOrder.Inventory.AddItem(kvp.Key, kvp.Value);
                }
            }

            orderIdx++;
            yield return null;
        }
        ActionComplete();
    }
}
