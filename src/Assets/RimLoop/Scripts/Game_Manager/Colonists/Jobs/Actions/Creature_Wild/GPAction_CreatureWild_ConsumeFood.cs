/*
 * Eating step for wild creatures: it requires food_nearby, so the planner chains it after the
 * action that stores a food inventory on the blackboard, then waits and takes one food item from
 * that inventory to satisfy StayAlive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GPAction_CreatureWild_ConsumeFood : GDGOAPAction
{
    public GPAction_CreatureWild_ConsumeFood() : base()
    {

    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        _preconditions.Set("food_nearby", true);

        return base.GeneratePreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CInventory targetFoodInv = Agent.Blackboard.Get(GPAction_Bug_FoodNearBy.BB_FoodTargetSourceInv) as CInventory;

        _settings.UseYieldPerform = true;

        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        Debug.Log(this + " :: Performing");

        CInventory targetFoodInv = Agent.Blackboard.Get(GPAction_Bug_FoodNearBy.BB_FoodTargetSourceInv) as CInventory;

        yield return new YTWaitForSeconds(3, false);

        // Rechecked after the wait because the food may have been taken meanwhile; the action
        // still completes rather than aborting.
        if (targetFoodInv == null || targetFoodInv.ItemInventory.BestQualityFoodItem == null)
        {
            Debug.Log(this + " :: Best Quality Food Item is null");

            ActionComplete();
            yield break;
        }

        // Consumes one unit of the currently best quality food, looked up by name.
        targetFoodInv.TakeItem(targetFoodInv.ItemInventory.BestQualityFoodItem.Name, 1);
        ActionComplete();
    }
}
