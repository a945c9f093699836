/*
 * Lets a hungry colonist eat food from its own inventory where it stands, satisfying "StayAlive".
 * Planning requires the hunger attribute to demand action and some food inventory near the agent.
 * It also chains "DropItems" and "GetBestFoodItem" first so the food is in hand. Execution eats
 * item after item, lowering hunger in one-second steps, until the inventory has no food or hunger
 * reaches zero. It then adds a standing-meal attribute effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GPActionEatStanding : GDGOAPAction
{
    public GPActionEatStanding()
    {    
    }

    // Override GetBaseCost. In this case we take base cost and multiply it by the current amount of hunger.
    public override int GetBaseCost()
    {
        // Cost rises as hunger falls, so eating is less attractive when barely hungry: with _cost
        // 10 and Current/Max at 0.25 the bonus is RoundToInt(7.5) = 8 and the cost 18, while at
        // full hunger the bonus is 0.
        GDAttribute hunger = this.Agent.ParentColonist.ColonistData.Hunger;
        int flatBonus = Mathf.RoundToInt(this._cost * (1.0f - (hunger.Current / hunger.Max)));
        return this._cost + flatBonus;
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        _preconditions.Set("DropItems", true);
        _preconditions.Set("GetBestFoodItem", true);
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (!this.Agent.ParentColonist.ColonistData.Hunger.RequireFullfillmentAction)
        {
            return false;
        }

        if (Singleton<GameManager>.Instance.InventoryMgr.BestQualityFoodInventory(this.Agent.WorldPosition) == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.AnimationID = "StandEat";
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        GDItem FoodItem = this.Agent.Inventory.ItemInventory.BestQualityFoodItem;
        if(FoodItem == null || !FoodItem.IsEdible)
        {
            AbortAction();
            yield break;
        }

        // Hunger's own change rate is paused for the meal and resumed after the loop, so only the
        // decrements below move it.
        Agent.ParentColonist.ColonistData.Hunger.PauseChangeRate();

        float eatTime = (this.HasPropertyValue("eat_time")) ? this.GetPropertyValue<float>("eat_time") : 2.0f;
        while (true)
        {
            float currentHungerLevel = Agent.ParentColonist.ColonistData.Hunger.Current;
            // Each one-second wait removes Max * SatiationPercent / eatTime, spreading one item's
            // satiation over eatTime: with Max 100, SatiationPercent 0.3 and the default eatTime
            // of 2, each wait subtracts 15, so 30 for the item.
            float totalFoodSatiation = Agent.ParentColonist.ColonistData.Hunger.Max * FoodItem.EdibleData.SatiationPercent;

            float amountChange = totalFoodSatiation/eatTime;

            float completedTime = Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds + eatTime;

            while(Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds < completedTime)
            {
                yield return new YTWaitForSeconds(1.0f, false);
                currentHungerLevel -= amountChange;
                Agent.ParentColonist.ColonistData.Hunger.SetCurrentValue(currentHungerLevel);
            }
                
            FoodItem.Consume(Agent.ParentColonist.ColonistData);
            Agent.Inventory.TakeItem(FoodItem.Name, 1);
            // One of the eaten kind is removed before the next best item is looked up; the loop
            // ends when none is left or hunger is at or below zero percent.
            FoodItem = this.Agent.Inventory.ItemInventory.BestQualityFoodItem;
            if (FoodItem == null || Agent.ParentColonist.ColonistData.Hunger.CurrentPercent <= 0.0f)
                break;
        }
            
        Agent.ParentColonist.ColonistData.Hunger.ResumeChangeRate();
        ActionComplete();

        // Add an attribute effect for eating while standing.
        Agent.ParentColonist.ColonistData.AddAttributeEffect("ae_eat_standing");

    }
}
