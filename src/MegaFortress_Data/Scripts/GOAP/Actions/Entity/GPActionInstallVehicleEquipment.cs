/*
 * Plans and performs installing the next pending equipment item into a vehicle that sits in a bay.
 * The agent works at a nearby elevator or shipping container structure rather than at the vehicle
 * itself. SetValidInstallTarget, called from GeneratePreconditions, stores the chosen vehicle and
 * structure on the blackboard, and CheckProceduralPreconditions needs both. GetSettings walks the
 * agent to the structure and reserves it, and YieldPerform installs the item after a three-second
 * wait. The vehicle's next item is read again at perform time, so the item installed is whatever
 * is pending then.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GPActionInstallVehicleEquipment : GDGOAPAction
{
    /// <summary>
    /// Blackboard keys; the second holds the elevator or shipping container chosen as the work
    /// site.
    /// </summary>
    private static string targetVehicleID = "ACTInstallVehicleEquipment_targetvehicle";
    private static string targetShipContainer = "ACTInstallVehicleEquipment_targetassemblystation";

    public GPActionInstallVehicleEquipment()
    {

    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // SetValidInstallTarget writes the vehicle entry just before returning true, so reading it
        // back here yields the vehicle it selected.
        if (SetValidInstallTarget())
        {
            GDVehicle targetVehicle = Agent.Blackboard.Get(targetVehicleID) as GDVehicle;
            Inventory inv = new Inventory();
            // One unit of the vehicle's pending item becomes the HasItems precondition.
            inv.IncrementItem(targetVehicle.Equipment.NextEquipmentToInstall.Name, 1);
            _preconditions.Set("HasItems", inv);
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        GDVehicle vehicle = Agent.Blackboard.Get(targetVehicleID) as GDVehicle;

        EStructure shipContainer = Agent.Blackboard.Get(targetShipContainer) as EStructure;

        if(vehicle == null || shipContainer == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        EStructure shipContainer = Agent.Blackboard.Get(targetShipContainer) as EStructure;

        if (shipContainer != null)
        {
            _settings.UseYieldPerform = true;
            _settings.RequireInRange = true;
            _settings.TargetEntity = shipContainer;
            _settings.ReservedEntity = shipContainer;
            CInteractSpot intSpot = shipContainer.GetInteractSpot("assemble");
            // TargetPosition is set only when a border cell is reachable from the agent's current
            // position; otherwise it is left unchanged here.
            var borderCell = shipContainer.ClosestWalkableBorderCell(Agent.WorldPosition);
            if (borderCell != null)
            {
                _settings.TargetPosition = borderCell.WorldPosition;
            }

            _settings.AnimationID = "InteractPanel";
        }

        return base.GetSettings(goalState);
    }

    // Immediately find a target and store it for further usage
    private bool SetValidInstallTarget()
    {
        PlanetMap pm = MF.Core.GM.WorldMgr.GetPlanetMap();

        // A vehicle qualifies only while the planet map reports it in a bay and it still has an
        // item to install. The first one in CreatedVehicles order is used.
        List<GDVehicle> validTargets = pm.CreatedVehicles.Where(v => pm.IsVehicleInBay(v) && v.Equipment.NextEquipmentToInstall != null).ToList();
        
        if(validTargets == null || validTargets.Count == 0)
        {
            return false;
        }

        // Picks the closest facility named elevator or shippingcontainer that is a built,
        // operational, non-blueprint structure with a walkable border cell. If there is none,
        // planning fails even when vehicles are waiting.
        EStructure shipContainer = MF.Core.GM.WorldMgr.FindClosestFacilityEntity<EStructure>(null, Agent.WorldPosition, e => (e.Name == "elevator" || e.Name == "shippingcontainer")
                                                                                                         && e.IsBuildBlueprint == false && GenUtil.IsEntityBuilt(e) == true && GenUtil.IsEntityOperational(e) == true
                                                                                                         && e.ClosestWalkableBorderCell(Agent.WorldPosition) != null);

        if (shipContainer == null)
        {
            return false;
        }
        

        // This method writes the two entries only after both searches succeed, never one without
        // the other.
        Agent.Blackboard.Set(targetVehicleID, validTargets.First());
        Agent.Blackboard.Set(targetShipContainer, shipContainer);

        return true;
    }
    
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // Make sure the vehicle is still good to go
        GDVehicle v = Agent.Blackboard.Get(targetVehicleID) as GDVehicle;
        EStructure shipContainer = Agent.Blackboard.Get(targetShipContainer) as EStructure;

        // If the vehicle doesn't exist, then something has gone wrong and we cannot continue
        if (v == null || shipContainer == null)
        {
            AbortAction();
            yield break;
        }

        // Get the item to install
        GDEquipmentItem itemToInstall = v.Equipment.NextEquipmentToInstall;

        // Check to ensure we still have the item in our inventory
        if (itemToInstall == null || !Agent.Inventory.ItemInventory.HasItem(itemToInstall.Name))
        {
            // Aborts when nothing is pending anymore or the agent no longer carries the pending
            // item. That item can differ from the planned one if the vehicle's queue has moved on.
            AbortAction();
            yield break;
        }

        // Wait for install time
        yield return new YTWaitForSeconds(3.0f);

        // Install the equipment
        if(v.Equipment.InstallEquipment(itemToInstall) == false)
        {
            // A failed install aborts before TakeItem, so the agent keeps the item.
            AbortAction();
            yield break;
        }

        // Take the item from our inventory
        Agent.Inventory.TakeItem(itemToInstall.Name, 1);

        // Complete the action, we've established the job
        ActionComplete();
        yield break;
    }
}
