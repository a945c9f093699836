/*
 * Plans a work action that refuels solid-fuel electricity generators. GetRefuelTarget picks the
 * enabled, built generator with the lowest fuel percentage that has a haul request.
 * GeneratePreconditions wraps that request in a one-element HaulToOrder list for the hauling
 * action to satisfy, and stores the request itself on the blackboard for
 * CheckProceduralPreconditions. YieldPerform only waits a fifth of the work delay before
 * completing.
 */
using System.Collections.Generic;
using System.Linq;
using MF.Core;

public class GPActionHaulFuelToGenerator : GDGOAPAction
{
    private static string deliverListID = "ACTHC_HaulToElectricCreatorRefuel";
    
    public GPActionHaulFuelToGenerator()
    {
        
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        CHaulItems refuelHaul = GetRefuelTarget();
        if (refuelHaul != null)
        {
            List<CHaulItems> haulList = new List<CHaulItems>();
            haulList.Add(refuelHaul);
            _preconditions.Set("HaulToOrder", haulList);
            // The blackboard holds the single request rather than the list, and
            // CheckProceduralPreconditions only tests it for null.
            Agent.Blackboard.Set(deliverListID, refuelHaul);
        }
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(deliverListID) == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    private CHaulItems GetRefuelTarget()
    {
        // Ascending FuelPercent puts the emptiest generator first: with generators at 0.2 and 0.7,
        // the 0.2 one is tried first.
        var list = GM.ComponentsMgr.FindComponents<CElectricCreatorSolidFuel>().Where(t => 
                ((CElectricCreatorSolidFuel) t).HaulItemsRequest != null 
                && t.ParentAsEntity != null 
                && t.ParentAsEntity.Enabled)
            .OrderBy(t => ((CElectricCreatorSolidFuel) t).FuelPercent).ToList();
        // The built check runs after sorting, so the first built generator in fuel order wins.
        foreach (CElectricCreatorSolidFuel refuelTarget in list)
        {
            if (!GenUtil.IsEntityBuilt(refuelTarget.ParentAsEntity))
            {
                continue;
            }

            return refuelTarget.HaulItemsRequest;
        }
        return null;
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }
    
    public override System.Collections.IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this) * 0.2f);
        ActionComplete();
    }
    
    /// <summary>
    /// Returns the first resource generator that is enabled, needs a fuel refill, is built and
    /// reservable, names an allowed fuel item and has a walkable border cell near the agent.
    /// Returns null if none does.
    /// </summary>
    private CResourceGen GetValidResGenerator()
    {
        var resGens = Singleton<GameManager>.Instance.CompMgr.FindComponents<CResourceGen>();
        foreach (CResourceGen resGen in resGens)
        {
            GameEntity ge = resGen.ParentAsEntity;
            if(ge == null)
            {
                continue;
            }
            if(!ge.Enabled)
            {
                continue;
            }

            if(!resGen.NeedsFuelRefill)
            {
                continue;
            }

            if(!GenUtil.IsEntityBuilt(ge))
            {
                continue;
            }

            if (!CanReserve(ge))
            {
                continue;
            }

            if(string.IsNullOrEmpty(resGen.AllowedFuelItem))
            {
                continue;
            }

            if (resGen.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
            {
                continue;
            }

            return resGen;
        }

        return null;
    }
}
