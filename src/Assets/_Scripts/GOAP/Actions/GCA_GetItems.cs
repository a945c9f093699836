using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Fetches required items, and optionally extra items, by walking to each pickup order's inventory.
/// </summary>
public class GPActionGetItems : GDGOAPAction
{
    
    private static string orderListID = "ACTGetItems_OrdersList";
    private static string orderListOptionalID = "ACTGetItems_OptionalOrdersList";

    // To allow the handling of optional movements, we need to track wether
    // the agent moved to a place where an item they're taking no longer exists.

    private bool _actionError;

    public GPActionGetItems()
    {
    }

    // We assume that the Goal State has been set with a InventoryRequest.
    public override GOAPState GetEffects(GOAPState goalState)
    {
        // A required request takes precedence. An optional request is used only when there is no
        // required one.
        Inventory itemRequest = goalState.Get("HasItems") as Inventory;
        Inventory optionRequest = goalState.Get("HasItemsOptional") as Inventory;
        if (itemRequest != null)
        {
            _effects.Set("HasItems", itemRequest);
        }
        
        else if (optionRequest != null)
        {
            _effects.Set("HasItemsOptional", optionRequest);
        }else
        {
            SetDefaultEffects();
        }
        return base.GetEffects(goalState);
    }


    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        Inventory itemRequest = goalState.Get("HasItems") as Inventory;
        Inventory optionRequest = goalState.Get("HasItemsOptional") as Inventory;
        if (itemRequest != null)
        {
            List<ItemMoveOrder> orders = MF.Core.GM.InventoryMgr.RequestItemPickupOrder(Agent.ParentColonist.Transform.Position, itemRequest);
            if(orders != null && orders.Count > 0)
            {
                Agent.Blackboard.Set(orderListID, orders);
            }
        }

        if(optionRequest != null)
        {
            List<ItemMoveOrder> optionalOrders = MF.Core.GM.InventoryMgr.RequestItemPickupOrder(Agent.ParentColonist.Transform.Position, optionRequest);

            if(optionalOrders != null && optionalOrders.Count > 0)
            {
                Agent.Blackboard.Set(orderListOptionalID, optionalOrders);
            }
        }
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // Only required orders make this action valid. Optional orders alone never do.
        if (Agent.Blackboard.Get(orderListID) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.AnimationID = "Idle";
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    /// <summary>
    /// Only the required order list is destroyed here. The optional list is destroyed in
    /// YieldPerform before it aborts.
    /// </summary>
    public override void AbortAction()
    {
        if (Agent.Blackboard == null)
        {
            return;
        }

        List<ItemMoveOrder> orders = Agent.Blackboard.Get(orderListID) as List<ItemMoveOrder>;

        if (orders != null)
        {
            DestroyOrders(orders);
        }

        base.AbortAction();
    }

    /// <summary>
    /// The result of one of these actions is its constant 
    /// attempt to resolve any amount of item pickup orders
    /// </summary>
    protected override void ActionCleanup(GOAPActionSettings settings)
    {
        // The action may be cleaned up after the agent or its blackboard is gone, so this returns
        // early in that case.
        if (Agent == null || Agent.Blackboard == null)
        {
            return;
        }

        List<ItemMoveOrder> orders = Agent.Blackboard.Get(orderListID) as List<ItemMoveOrder>;

        if (orders != null)
        {
            DestroyOrders(orders);
        }

        base.ActionCleanup(settings);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        List<ItemMoveOrder> orders = Agent.Blackboard.Get(orderListID) as List<ItemMoveOrder>;

        if (orders == null || orders.Count == 0)
        {        
            Debug.Log(_name + " :: Orders is null");
            AbortAction();
            yield break;
        }

        // Required Items processing...
        for (int i = 0; i < orders.Count; i++)
        {
            ItemMoveOrder currentOrder = orders[i];
            
            // Stock is checked before moving and again on arrival, since another agent may take it
            // in between.
            if (!currentOrder.InventoryStillHasItems())
            {
                Debug.Log(_name + " :: Target Inventory No Longer has items");
                DestroyOrders(orders);
                orders.Clear();
                orders = null;
                AbortAction();
                yield break;
            }

            // The yield lets the agent take up the new target before its Moving state is polled.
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

            // Once we're at our destination, look at the place we're picking up items from 
            // for a satisfying analogue action.

            if (currentOrder.Inventory != null && currentOrder.Inventory.ParentAsEntity != null)
            {
                yield return new YTLookAt(Agent.ParentAsEntity, currentOrder.Inventory.ParentAsEntity.Transform.Position, 8.0f);
            }
                

            //Checking here, after the colonist has reached their destination, what the status of the inventory is.
            if (!currentOrder.InventoryStillHasItems())
            {
                Debug.Log(_name + " :: Target Inventory No Longer has items. Aborting.");
                DestroyOrders(orders);
                orders.Clear();
                orders = null;
                AbortAction();
                yield break;
            }

            foreach (KeyValuePair<string, int> kvp in currentOrder.Items)
            {
                // Items are taken from the source first and then added to the agent.
                currentOrder.Inventory.TakeItem(kvp.Key, kvp.Value);
                Agent.Inventory.AddItem(kvp.Key, kvp.Value);
            }

            // Each order is destroyed once it has been fulfilled.
            currentOrder.Destroy();
        }

        orders.Clear();
        orders = null;

        // The error flag is reset so that a value left from an earlier run cannot abort the
        // optional pass.
        _actionError = false;

        // Optional Items processing...
        orders = Agent.Blackboard.Get(orderListOptionalID) as List<ItemMoveOrder>;

        if (orders != null && orders.Count > 0)
        {
            foreach (ItemMoveOrder currentOrder in orders)
            {
                yield return HandleOrder(currentOrder, settings);

                // A failed optional order aborts the whole action. Required items already picked
                // up stay with the agent.
                if (_actionError)
                {
                    DestroyOrders(orders);
                    orders.Clear();
                    orders = null;
                    AbortAction();
                    yield break;
                }
            }
        }


        _actionError = false;
        ActionComplete();
    }

    /// <summary>
    /// Same steps as a required order, but failure is reported through _actionError and the caller
    /// decides to abort.
    /// </summary>
    private IEnumerator HandleOrder(ItemMoveOrder currentOrder, GOAPActionSettings settings)
    {
        if (!currentOrder.InventoryStillHasItems())
        {
            _actionError = true;
            yield break;
        }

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

        // Once we're at our destination, look at the place we're picking up items from 
        // for a satisfying analogue action.

        if (currentOrder.Inventory != null && currentOrder.Inventory.ParentAsEntity != null)
        {
            yield return new YTLookAt(Agent.ParentAsEntity, currentOrder.Inventory.ParentAsEntity.Transform.Position, 8.0f);
        }

        //Checking here, after the colonist has reached their destination, what the status of the inventory is.
        if (!currentOrder.InventoryStillHasItems())
        {
            _actionError = true;
            yield break;
        }

        foreach (KeyValuePair<string, int> kvp in currentOrder.Items)
        {
            currentOrder.Inventory.TakeItem(kvp.Key, kvp.Value);
            Agent.Inventory.AddItem(kvp.Key, kvp.Value);
        }

        currentOrder.Destroy();
    }

    /// <summary>
    /// Null entries are skipped.
    /// </summary>
    private void DestroyOrders(List<ItemMoveOrder> orders)
    {
        foreach (ItemMoveOrder o in orders)
        {
            if (o == null)
            {
                continue;
            }

            o.Destroy();
        }
    }
}
