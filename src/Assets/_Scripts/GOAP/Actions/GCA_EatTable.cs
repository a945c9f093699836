/*
 * Has a hungry colonist eat from its own inventory at the nearest free, built interact spot named
 * "eatseat", satisfying "StayAlive". Planning needs hunger demanding action, a food inventory near
 * the agent and an available seat. It chains "DropItems" and "GetBestFoodItem" first. The seat
 * search runs in both the precondition check and GetSettings, which points the agent at that seat.
 * Eating works as in the standing variant, and afterwards an attribute effect depending on the
 * seat's room is applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class GPActionEatTable : GDGOAPAction
{
    public GPActionEatTable()
    {    
    }

    // Override GetBaseCost. In this case we take base cost and multiply it by the current amount of hunger.
    public override int GetBaseCost()
    {
        // Same hunger-scaled cost as eating standing: _cost 10 with Current/Max at 0.5 gives 10 +
        // RoundToInt(5) = 15.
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
        // Every precondition requires an eat table to be used.

        if (!this.Agent.ParentColonist.ColonistData.Hunger.RequireFullfillmentAction)
        {
            return false;
        }

        if (Singleton<GameManager>.Instance.InventoryMgr.BestQualityFoodInventory(this.Agent.WorldPosition) == null)
        {
            return false;
        }

        // Running the seat search here means the action is unavailable while every seat is
        // reserved, occupied or unbuilt.
        if(GetEatSeat() == null)
        {
            return false;
        }

        return true;
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        // The seat is searched again here, so it can differ from the one found in the precondition
        // check if seats changed in between; with none found, only the base settings are returned.
        CInteractSpot eatSeat = GetEatSeat();
        if (eatSeat != null)
        {
            _settings.TargetEntity = eatSeat.ParentAsEntity;
            _settings.UseYieldPerform = true;
            _settings.InteractSpot = eatSeat;
            _settings.AnimationID = "TableEat";
            _settings.RequireInRange = true;
            _settings.TargetPosition = eatSeat.PointPosition;
        }
        return base.GetSettings(goalState);
    }

    private CInteractSpot GetEatSeat()
    {
        // Candidates are every CInteractSpot named "eatseat" on a non-destroyed entity, sorted by
        // distance from the agent, so the loop returns the closest one that is neither reserved
        // nor occupied and whose entity is built.
        List<EntityComponent> InteractSpots = MF.Core.GM.ComponentsMgr.FindComponents<CInteractSpot>().Where(s => s.ParentAsEntity != null && !s.ParentAsEntity.Destroyed && s.UniqueName == "eatseat").OrderBy(s => Vector3.Distance(this.Agent.WorldPosition, s.ParentAsEntity.Transform.Position)).ToList();

        foreach (CInteractSpot spot in InteractSpots)
        {
            // Bad Conditions
            if (spot.Reserved || spot.Occupied || !GenUtil.IsEntityBuilt(spot.ParentAsEntity))
            {
                continue;
            }

            return spot;
            
        }

        return null;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        GDItem FoodItem = this.Agent.Inventory.ItemInventory.BestQualityFoodItem;
        if(FoodItem == null || !FoodItem.IsEdible)
        {
            AbortAction();
            yield break;  
        }

        Agent.ParentColonist.ColonistData.Hunger.PauseChangeRate();

        while (true)
        {
            float currentHungerLevel = Agent.ParentColonist.ColonistData.Hunger.Current;
            // eat_time is read again for each item, and without that property each item takes 2
            // seconds; each one-second wait below subtracts Max * SatiationPercent / eatTime from
            // hunger.
            float eatTime = (this.HasPropertyValue("eat_time")) ? this.GetPropertyValue<float>("eat_time") : 2.0f;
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
            FoodItem = this.Agent.Inventory.ItemInventory.BestQualityFoodItem;
            if (FoodItem == null || Agent.ParentColonist.ColonistData.Hunger.CurrentPercent <= 0.0f)
                break;  
        }
            
        Agent.ParentColonist.ColonistData.Hunger.ResumeChangeRate();

        // Account for Room buffs when eating at the cafeteria
        if (settings.TargetEntity != null)
        {
            // The seat entity's cell decides the buff. Inside a room floored "rm_floor_cafeteria",
            // the effect ID is built from the lowercased decor level, for example a level named
            // High gives "ae_eat_meal_room_high", and it is applied only if that ID exists in the
            // game data. Any other room, or no room, gives "ae_eat_meal_notinroom".
            GDRoom foundRoom = MF.Core.GM.RoomMgr.GetRoomAtCell(settings.TargetEntity.PrimaryCell);
            if (foundRoom != null && foundRoom.FloorNameID == "rm_floor_cafeteria")
            {
                string attributeEffectID = "ae_eat_meal_room_" + foundRoom.DecorLevel.ToString().ToLower();
                
                if(MF.Core.GM.DB.HasGameData(attributeEffectID))
                {
                    Agent.ParentColonist.ColonistData.AddAttributeEffect(attributeEffectID);
                }
            }else
            {
                Agent.ParentColonist.ColonistData.AddAttributeEffect("ae_eat_meal_notinroom");
            }
            
        }

        ActionComplete();
    }
}
