using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Enums;

/// <summary>
/// Moves item piles lying on the occupied footprint cells of unbuilt structure-layer entities into
/// the colonist's inventory.
/// </summary>
public class GPActionClearConstructionSite : GDGOAPAction
{
    public GPActionClearConstructionSite() : base()
    { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (GetValidInventoryToMove() == null)
        {
            // if inventory is null then there is no valid target
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        // get target inventory
        CInventory targetInventory = GetValidInventoryToMove();
        if (targetInventory == null || targetInventory.ParentAsEntity == null)
        {
            return base.GetSettings(goalState);
        }

        GameEntity parentEnt = targetInventory.ParentAsEntity;
        Cell walkableAdjCell = parentEnt.ClosestWalkableBorderCell(Agent.WorldPosition);
        if (walkableAdjCell == null)
        {
            // if there is no walkable adjacent cell then there is no valid target
            return base.GetSettings(goalState);
        }
        
        _settings.UseYieldPerform = true;
        _settings.TargetEntity = parentEnt;
        _settings.ReservedEntity = parentEnt;
        _settings.TargetPosition = walkableAdjCell.WorldPosition;
        _settings.RequireInRange = true;
        // YieldPerform reads the chosen inventory back from this key instead of searching again.
        _settings.Data.Set("Inventory", targetInventory);

        return _settings;
    }

    private CInventory GetValidInventoryToMove()
    {
        var unbuiltEntities = GameManager.Instance.ConstructionMgr.EntitiesToBeBuild;
        if (unbuiltEntities == null || unbuiltEntities.Count == 0)
        {
            // If zero, return null
            return null;
        }

        foreach (var entComp in unbuiltEntities)
        {
            // Only structure-layer entities that are not blueprints have their footprint cleared.
            if (entComp.ParentAsEntity == null || entComp.ParentAsEntity.CellLayer != ECellLayer.Structure)
            {
                continue;
            }

            // do not do anything to entities that are blueprints
            if (entComp.ParentAsEntity.IsBuildBlueprint)
            {
                continue;
            }

            // Loop through cell footprint to find an inventory to move
            var footprint = entComp.ParentAsEntity.Footprint;
            foreach (var cellpair in footprint)
            {
                // Only occupied footprint cells are checked. Other footprint cell types are
                // skipped.
                if (cellpair.Value != EFootprintCellType.Occupied)
                {
                    continue;
                }

                var cell = cellpair.Key;

                var inventory = GameManager.Instance.InventoryMgr.InventoryOnGround(cell);
                if (inventory == null)
                {
                    continue;
                }

                // A pile needs a walkable border cell and must be reservable, matching what
                // GetSettings needs to set a target position.
                if (inventory.ParentAsEntity == null || inventory.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
                {
                    continue;
                }

                if (!CanReserve(inventory.ParentAsEntity))
                {
                    continue;
                }

                return inventory;
            }
        }

        return null;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        // Settings returns you the same thing that you calculated in GetSettings
        // in the base class. So the settings here is the one that we calculated.

        // This is the inventory retrieved from the settings
        CInventory targetInv = settings.Data.Get("Inventory") as CInventory;
        if (targetInv == null)
        {
            Debug.LogError($"{_name} :: Target Inventory Is null! Action Failed.");
            AbortAction();
            yield break;
        }

        yield return new YTWaitForSeconds(0.1f);

        // The whole pile is added to the colonist first and is then taken from the ground pile.
        Agent.Inventory.Additems(targetInv.ItemInventory);
        targetInv.TakeItems(targetInv.ItemInventory);

        // Increase experience if all went well
        Agent.UpdateActionExperience(this, 1f);

        ActionComplete();
    }
}
