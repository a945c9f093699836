/*
 * Planning step that finds a food-holding inventory near a creature and records it on the
 * blackboard so a later consume action can use it. Its food_nearby effect is what that consume
 * action requires, and GetSettings sends the creature to the closest walkable cell bordering the
 * inventory's entity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GPAction_Bug_FoodNearBy : GDGOAPAction
{
    /// <summary>
    /// Public so other actions read the same blackboard entry.
    /// </summary>
    public static string BB_FoodTargetSourceInv = "ACTBug_FoodNearBy_targetfoodinv";

    public GPAction_Bug_FoodNearBy() : base()
    {

    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("food_nearby", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        CInventory target = FindValidFoodSource();
        if(target != null)
        {
            Debug.Log(this + " :: Food Nearby");
            Agent.Blackboard.Set(BB_FoodTargetSourceInv, target);
        }
        else
        {
            Debug.Log(this + " :: No Food Nearby");
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // Without a stored food source the action cannot be planned.
        if (Agent.Blackboard.Get(BB_FoodTargetSourceInv) == null)
            return false;

        return base.CheckProceduralPreconditions(goalState);
    }

    CInventory FindValidFoodSource()
    {
        // Takes the first inventory, in the order returned, that has a parent entity, a best
        // quality food item and a walkable border cell; 4 is the range passed to
        // InventoriesInRange.
        List<CInventory> invs = MF.Core.GM.InventoryMgr.InventoriesInRange(Agent.WorldPosition, 4);
        foreach(CInventory inv in invs)
        {
            if (inv.ParentAsEntity == null)
                continue;

            if (inv.ItemInventory.BestQualityFoodItem == null)
                continue;

            if (inv.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
                continue;

            return inv;
        }
        
        return null;
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CInventory source = Agent.Blackboard.Get(BB_FoodTargetSourceInv) as CInventory;
        if(source == null)
        {
            return base.GetSettings(goalState);
        }

        _settings.UseYieldPerform = true;
        _settings.RequireInRange = true;
        _settings.TargetPosition = source.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;

        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        Debug.Log(this + " :: Yield Perform");

        yield return null;

        ActionComplete();
    }
}
