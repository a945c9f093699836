/*
 * Puts food in the agent's hands for the eating actions, which list "GetBestFoodItem" as a
 * precondition. If the agent already carries food, the action succeeds without moving. Otherwise
 * GetSettings targets the best food inventory near the agent and passes it to the coroutine
 * through settings.Data under "food_inventory". There the agent faces the container and takes as
 * many of its best item as hunger warrants, recording that count on the blackboard under
 * numItemsToEatId.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GPActionGetBestFoodItem : GDGOAPAction
{
    
    public static string numItemsToEatId = "ACTGetBestFoodItem_numItemstoEat";

    public GPActionGetBestFoodItem()
    {
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("GetBestFoodItem", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // Food already carried satisfies the action outright, without consulting the base check.
        if (Agent.Inventory.ItemInventory.BestQualityFoodItem != null)
            return true;

        if (Singleton<GameManager>.Instance.InventoryMgr.BestQualityFoodInventory(Agent.WorldPosition) == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        if (Agent.Inventory.ItemInventory.BestQualityFoodItem != null)
        {
            _settings.UseYieldPerform = true;
            return base.GetSettings(goalState);
        }

        CInventory foodInventory = Singleton<GameManager>.Instance.InventoryMgr.BestQualityFoodInventory(Agent.WorldPosition);
        if (foodInventory != null)
        {
            _settings.UseYieldPerform = true;
            _settings.Data.Set("food_inventory", foodInventory);
            _settings.TargetEntity = foodInventory.ParentAsEntity;
            _settings.RequireInRange = true;
            // The agent is sent to the container's walkable border cell nearest to it.
            _settings.TargetPosition = foodInventory.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;
        }
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        if(Agent.Inventory.ItemInventory.BestQualityFoodItem != null)
        {
            ActionComplete();
            yield break;
        }

        CInventory foodInv = settings.Data.Get("food_inventory") as CInventory;
        if(foodInv == null)
        {
            AbortAction();
            yield break;
        }

        GDItem foodItem = foodInv.ItemInventory.BestQualityFoodItem;
        if(foodItem == null)
        {
            AbortAction();
            yield break;
        }

        

        if (foodInv.ParentAsEntity != null)
        {
            yield return new YTLookAt(Agent.ParentAsEntity, foodInv.ParentAsEntity.Transform.Position, 8.0f);
        }
        
        // Counts are read after arriving, so stock taken meanwhile gives zero and an abort.
        int totalNumFoodItems = foodInv.ItemInventory.ItemQuantity(foodItem.Name);
        if(totalNumFoodItems <= 0)
        {
            AbortAction();
            yield break;
        }

        float currentHunger = Agent.ParentColonist.ColonistData.Hunger.CurrentPercent;
        float actionThreshold = 0.05f;

        // Starting from one, include additional items of the same type only if it does not surpass the high action threshold.
        int itemQty = 1;
        // Items are added one at a time until their total satiation would take hunger below 0.05
        // or stock runs out, and the item that crosses the threshold is included: with
        // CurrentPercent 0.8, SatiationPercent 0.3 and five in stock, 1 leaves 0.5, 2 leaves 0.2,
        // 3 would leave -0.1, so 3 are taken.
        while(itemQty < totalNumFoodItems)
        {
        float totalFoodSatiation = (itemQty) * foodItem.EdibleData.SatiationPercent;

        if(currentHunger - totalFoodSatiation < actionThreshold)
        {
            break;
        }
        itemQty += 1;
        }
        
        foodInv.TakeItem(foodItem.Name, itemQty);
        Agent.Inventory.AddItem(foodItem.Name, itemQty);

        Agent.Blackboard.Set(numItemsToEatId, itemQty);
        
        ActionComplete();
    }
}
