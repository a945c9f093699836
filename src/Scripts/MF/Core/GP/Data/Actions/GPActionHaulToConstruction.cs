/*
 * Plans a work action that supplies construction sites. BuildHaulList gathers the haul requests of
 * buildables awaiting materials, chaining sites that lie close together until roughly a full load
 * is reached. GeneratePreconditions sets that list as HaulToOrder and on the blackboard.
 * CheckProceduralPreconditions also requires the construction manager to have something left to
 * build. YieldPerform only waits briefly, because delivery happens in the action that satisfies
 * HaulToOrder.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MF.Core;
using UnityEngine;

public class GPActionHaulToConstruction : GDGOAPAction
{
    private static string deliverListID = "ACTHC_HaulToBuildableList";

    private Inventory buildMaterials = new Inventory();
    public GPActionHaulToConstruction()
    {
        
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        List<CHaulItems> buildableList = BuildHaulList();
        if (buildableList.Count > 0)
        {
            _preconditions.Set("HaulToOrder", buildableList);
            Agent.Blackboard.Set(deliverListID, buildableList);
        }
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(deliverListID) == null)
        {
            return false;
        }

        if (GM.ConstructionMgr.EntitiesToBeBuild.Count == 0)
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

    /// <summary>
    /// Buildables are taken in the construction manager's order, after filtering to those that have
    /// a haul request, can be reserved and are ready for delivery by this colonist.
    /// </summary>
    private List<CHaulItems> BuildHaulList()
    {
        List<CHaulItems> list = new List<CHaulItems>();
        
        //determine how much we want to haul before we walk back to the target.
        int maxToCarry = Agent.ParentColonist.ColonistData.Inventory.MaxItems;
        int currentAmountToCarry = 0;
        
        //Prioritize based on how close the buildings are to each other.
        List<CBuildable> buildableCompList = GM.ConstructionMgr.EntitiesToBeBuild.Where(b => 
            b.HaulItems != null && CanReserve(b.ParentAsEntity) && 
            b.ReadyForMaterialDeliveryBy(Agent.ParentColonist)).ToList();

        CBuildable bTarget = null;
        for(int i = 0; i < buildableCompList.Count; i++)
        {
            CBuildable buildable = buildableCompList[i];
            CHaulItems haulReq = buildable.HaulItems;
            Inventory matsNeeded = haulReq.ItemsAvailableToHaul();
            // Sites that need nothing, or whose materials are absent from the world, are skipped
            // without ending the scan.
            if (matsNeeded.Empty || !GM.InventoryMgr.HasAnyInWorld(matsNeeded))
            {
                continue;
            }
            
            if (bTarget == null)
            {
                bTarget = buildable;
            }
            else
            {
                // Each accepted site must lie within 5 units of the previously accepted one. The
                // first site beyond that distance ends the scan instead of being skipped.
                if(Vector3.Distance(bTarget.ParentAsEntity.Transform.Position,
                    buildable.ParentAsEntity.Transform.Position) > 5.0f)
                {
                    break;
                }
                bTarget = buildable;
            }

            currentAmountToCarry += haulReq.ItemsAvailableToHaul().TotalNumItems;
            list.Add(haulReq);
            // The total can overshoot capacity. With room for 10 items, sites needing 6 and 6 give
            // 12 and stop the scan with both included; GPActionHaulTo later caps each request at
            // the agent's free space.
            if(currentAmountToCarry >= maxToCarry)
            {
                break;
            }
        }

        return list;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this) * 0.2f);
        ActionComplete();
    }
}
