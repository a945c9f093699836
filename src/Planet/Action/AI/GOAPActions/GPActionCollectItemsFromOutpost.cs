/*
 * Lets a surface vehicle with free cargo space choose an outpost that holds output items and pull
 * items from it one unit at a time. Planning first calls GeneratePreconditions, which stores the
 * chosen inventory on the agent blackboard under one key. CheckProceduralPreconditions rejects the
 * action while that key is empty, GetSettings turns the stored inventory into a movement target,
 * and YieldPerform does the transfer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GPActionCollectItemsFromOutpost : GDGOAPAction
{
    /// <summary>
    /// Blackboard key shared by the methods below; GeneratePreconditions is the only one that
    /// writes it, and the others only read it.
    /// </summary>
    const string BB_INVENTORY_TARGET = "ACTCollectFromOutpost_TargetOutpost";

    public GPActionCollectItemsFromOutpost() : base() { }

    public override string ActionDescription()
    {
        // Until a target is chosen the plain display name is shown; after that, the description
        // format gets the outpost's display name as its first argument.
        var targetInv = (Agent.Blackboard.Get(BB_INVENTORY_TARGET) as CInventory);
        if (targetInv == null)
        {
            return DisplayName;
        }

        return string.Format(Description, targetInv.Parent.DisplayName);
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        // Advertises StayAlive as true so the planner can choose this action for a goal that asks
        // for that state.
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // Surface Vehicles Only
        var vehicle = Agent.Parent as ESurfaceVehicle;
        // A non-vehicle agent or a full inventory returns before any blackboard write.
        if(vehicle == null || vehicle.Inventory.IsFull)
        {
            return base.GeneratePreconditions(goalState);
        }

        // Verify outputs have any items and are not empty
        // Order by closest first
        var outputInventories = MF.Core.GM.ComponentsMgr.FindComponents<CInventory>().Cast<CInventory>().
            Where(i => i.Parent is ESurfaceOutpost && GenUtil.IsEntityBuilt(i.ParentAsEntity) &&
                (i.ItemInventory.IOType == InventoryIOType.Output || i.ItemInventory.IOType == InventoryIOType.InputOutput) && !i.ItemInventory.Empty && !i.GetType().IsSubclassOf(typeof(CInventory))).OrderBy(i => vehicle.ActiveTile.DistanceTo((i.Parent as PlanetEntity).ActiveTile)).ToList();

        // The query above keeps only inventories on built outposts that have the Output or
        // InputOutput IO type, are not empty, and whose runtime type is not a subclass of
        // CInventory. They are sorted nearest tile first, and an empty result writes no target.
        if (outputInventories == null || outputInventories.Count() == 0)
        {
            return base.GeneratePreconditions(goalState);
        }

        // Prioritize resources from stations to which the vehicle is already assigned.
        var inventory = outputInventories.Where(i => i.Parent.FindComponent<CAssignable>() != null && i.Parent.FindComponent<CAssignable>().AssignedEntities.Contains(vehicle.VehicleData)).FirstOrDefault();

        // The first outpost in distance order that this vehicle is assigned to wins, so if the
        // nearest is unassigned and the third is assigned, the third is chosen; with no assigned
        // match the nearest one is used.
        if (inventory == null)
        {
            inventory = outputInventories.FirstOrDefault();
        }

        Agent.Blackboard.Set(BB_INVENTORY_TARGET, inventory);

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(BB_INVENTORY_TARGET) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var surfInventory = Agent.Blackboard.Get(BB_INVENTORY_TARGET) as CInventory;
        var vehicle = Agent.Parent as ESurfaceVehicle;

        if (surfInventory == null || vehicle == null)
        {
            return base.GetSettings(goalState);
        }

        _settings.UseYieldPerform = true;
        _settings.RequireInRange = true;
        // The movement target is the outpost interaction point closest to the vehicle's current
        // tile.
        _settings.TargetPosition = (surfInventory.Parent as PlanetEntity).ClosestInteractionPoint(vehicle.ActiveTile, vehicle);
        
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        var targetInventory = Agent.Blackboard.Get(BB_INVENTORY_TARGET) as CInventory;
        var vehicle = Agent.Parent as ESurfaceVehicle;

        if(vehicle == null)
        {
            Debug.Log(this + " :: Vehicle Entity Not Found For Vehicle Data");
            AbortAction(); 
            yield break;
        }

        // Transfers only as many units as both sides allow: 12 items in the outpost and 5 free
        // slots give 5 passes of one unit each, 0.1 s apart.
        var amtToPickup = Math.Min(targetInventory.ItemInventory.TotalNumItems, vehicle.Inventory.ItemSpaceRemaining());
        for(int i = 0; i < amtToPickup; i++)
        {
            var itemId = targetInventory.ItemInventory.GetRandomItemKey();

            // Stops early if the outpost has no keys left before the count is reached.
            if (itemId == null)
                break;
            targetInventory.TakeItem(itemId, 1);
            vehicle.Inventory.AddItem(itemId, 1);
            yield return new YTWaitForSeconds(.1f);
        }

        ActionComplete();
    }
}
