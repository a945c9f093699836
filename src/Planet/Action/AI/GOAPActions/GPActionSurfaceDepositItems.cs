/*
 * Has a surface vehicle that carries items find the nearest operational outpost with a receiving
 * inventory, then unload its cargo one unit at a time. GeneratePreconditions scans receiving
 * inventories by distance and stores the first usable one on the blackboard, and
 * CheckProceduralPreconditions fails without it. GetSettings targets that outpost's closest
 * interaction point, and YieldPerform empties the vehicle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GPActionSurfaceDepositItems : GDGOAPAction
{
    const string BB_DEPOSIT_TARGET = "ACTSurfaceDepositItems_TargetDeposit";

    public GPActionSurfaceDepositItems() : base() { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        var vehicle = Agent.Parent as ESurfaceVehicle;
        // An empty cargo hold returns before any deposit target is written.
        if(vehicle.Inventory.ItemInventory.Empty)
        {
            return base.GeneratePreconditions(goalState);
        }

        var receivingInventories = MF.Core.GM.ComponentsMgr.FindComponents<CReceivingInventory>();
        if(receivingInventories != null)
        {
            // Sorted by tile distance from the vehicle, so the first inventory that passes the
            // checks below is the nearest usable one.
            var filteredInventories = receivingInventories.Where(i => i.Parent is PlanetEntity).ToList().
                OrderBy(i => ((i.Parent as PlanetEntity).ActiveTile.DistanceTo(vehicle.ActiveTile)));

            foreach (var inv in filteredInventories)
            {
                if (inv == null)
                {
                    continue;
                }

                var targetOutpost = inv.Parent as ESurfaceOutpost;
                if (!GenUtil.IsEntityBuilt(targetOutpost) || !GenUtil.IsEntityOperational(targetOutpost))
                {
                    continue;
                }

                // Outposts with no valid interaction point from the vehicle's tile are skipped and
                // logged.
                if (targetOutpost == null ||
                    targetOutpost.ClosestInteractionPoint(vehicle.ActiveTile, vehicle) == ExtVector3.InvalidGridPos())
                {
                    Debug.Log(this + " :: Closest Point is invalid");
                    continue;
                }
                
                // Only the first valid inventory is stored, and the break ends the scan.
                Agent.Blackboard.Set(BB_DEPOSIT_TARGET, inv);
                break;
            }
            
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if(Agent.Blackboard.Get(BB_DEPOSIT_TARGET) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var inv = Agent.Blackboard.Get(BB_DEPOSIT_TARGET) as CReceivingInventory;
        var vehicle = Agent.Parent as ESurfaceVehicle;


        if (inv != null && vehicle != null)
        {
            var targetEntity = inv.Parent as PlanetEntity;
            _settings.UseYieldPerform = true;
            _settings.TargetPosition = targetEntity.ClosestInteractionPoint(vehicle.ActiveTile, vehicle);
            _settings.RequireInRange = true;
        }

        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        var inv = Agent.Blackboard.Get(BB_DEPOSIT_TARGET) as CReceivingInventory;
        var vehicle = Agent.Parent as ESurfaceVehicle;

        if(inv == null || vehicle == null)
        {
            AbortAction();
            yield break;
        }

        // Each 0.1 s step moves one unit of the first listed item type, so 3 carried items take
        // three passes, about 0.3 s. The unit goes to InventoryMgr.DepositItemIntoFacility, which
        // is not given the stored inventory, and is then taken from the vehicle.
        while (vehicle.Inventory.ItemInventory.TotalNumItems > 0)
        {
            yield return new YTWaitForSeconds(.1f);
            var item = vehicle.Inventory.ItemInventory.Items.First();
            MF.Core.GM.InventoryMgr.DepositItemIntoFacility(item.Key, 1);
            vehicle.Inventory.TakeItem(item.Key, 1);
        }

        ActionComplete();
    }
}
