/*
 * Plans a work action that loads an expedition vehicle. GeneratePreconditions sets HaulToOrder to
 * a one-element list holding the haul component of the first expedition vehicle that has one.
 * CheckProceduralPreconditions rejects the plan when that precondition holds no list or an empty
 * one. YieldPerform only waits one frame before completing.
 */
using System.Collections;
using System.Collections.Generic;
using MF.Core;

class GPActionHaulToExpedition : GDGOAPAction
{
    public GPActionHaulToExpedition()
    {
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        foreach (GDExpedition exp in GM.PlanetMap.Expeditions)
        {
            if (exp.VehicleEntity != null)
            {
                CHaulItems haulItemsComp = exp.VehicleEntity.FindComponent<CHaulItems>();
                if (haulItemsComp != null)
                {
                    _preconditions.Set("HaulToOrder", new List<CHaulItems>() { haulItemsComp });                    
                    break;
                }
            }
        }
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // Unlike the other haul actions, this check reads the precondition itself rather than a
        // blackboard entry.
        List<CHaulItems> haulToOrder = _preconditions.Get("HaulToOrder") as List<CHaulItems>;        
        if (haulToOrder == null || haulToOrder.Count == 0)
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
        yield return null;
        ActionComplete();
    }
}
