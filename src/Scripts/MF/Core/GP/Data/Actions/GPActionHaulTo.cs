/*
 * Delivers items the agent is carrying to one or more haul targets. Its effect echoes whatever
 * HaulToOrder list the goal asks for, so it satisfies the haul-ordering actions. Planning turns
 * that list into haul groups, each pairing a haul component with the items meant for it, and
 * requires the combined items through the HasItems precondition. YieldPerform walks the agent to
 * each group's delivery cell in turn, transfers the items and reports completion. Abort and
 * cleanup release the haul requests recorded in the groups.
 */
using System.Collections;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

public class GPActionHaulTo : GDGOAPAction
{
    /// <summary>
    /// Blackboard keys for the planned haul groups and for the index of the group being delivered.
    /// ActionDescription reads the index to name the current target.
    /// </summary>
    private static string haulCompGroupsId = "ACTHC_HaulTo_HaulCompGroups";
    private static string haulGroupIdxId = "ACTHC_HaulTo_HaulGroupIdx";
    private struct HaulGroup
    {
        public CHaulItems HaulComp;
        public Inventory ItemsToHaul;

        public HaulGroup(CHaulItems haulComp, Inventory itemsToHaul)
        {
            HaulComp = haulComp;
            ItemsToHaul = itemsToHaul;
        }
    }

    public GPActionHaulTo()
    {
        
    }

    public override string ActionDescription()
    {
        object hgIdx = Agent.Blackboard.Get(haulGroupIdxId);
        List<HaulGroup> hgList = Agent.Blackboard.Get(haulCompGroupsId) as List<HaulGroup>;
        if (hgIdx == null || hgList == null)
        {
            return DisplayName;
        }

        // The method falls back to DisplayName when nothing is planned. The catch covers an index
        // past the end of the list or a group whose haul component has no parent.
        int idx = (int) hgIdx;
        try
        {
            HaulGroup hg = hgList[idx];
            return string.Format(Description, hg.HaulComp.Parent.DisplayName);
        }
        catch
        {
            return DisplayName;
        }
    }
    
    public override GOAPState GetEffects(GOAPState goalState)
    {
        // Copies the goal's own HaulToOrder list into the effects, so any goal asking for that
        // list can be met by this action.
        List<CHaulItems> HaulList = goalState.Get("HaulToOrder") as List<CHaulItems>;
        _effects.Set("HaulToOrder", HaulList);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        List<CHaulItems> haulItems = goalState.Get("HaulToOrder") as List<CHaulItems>;
        if(haulItems != null && haulItems.Count > 0)
        {
            //Lets add the colonist inventory refill precondition for their needed inventory if there is enough items
            Inventory itemInv = BuildHaulGroups(haulItems);
            // HasItems is required only when groups produced items. Otherwise no item precondition
            // is added.
            if (itemInv != null)
            {
                _preconditions.Set("HasItems", itemInv);
            } 

        }

        return base.GeneratePreconditions(goalState);
    }

    /// <summary>
    /// Builds the groups in list order and returns the total inventory the agent must carry, or
    /// null when no group got any items.
    /// </summary>
    private Inventory BuildHaulGroups(List<CHaulItems> haulItems)
    {
        List<HaulGroup> haulGroups = new List<HaulGroup>();
        Inventory totalItems = new Inventory();

        foreach (CHaulItems haulComp in haulItems)
        {
            // Requests that are gone, empty or of another haul type are skipped, as are targets
            // with no delivery cell or no path from the colonist.
            if (haulComp == null || haulComp.Parent == null || haulComp.ItemsAvailableToHaul().Empty)
            {
                continue;
            }

            if (haulComp.HaulType !=  CHaulItems.EHaulType.HaulTo)
            {
                continue;
            }

            Cell matireDeliveryCell = haulComp.TargetInventory.MaterialDeliveryCell(Agent.ParentColonist);
            if (matireDeliveryCell == null || 
                !Agent.ParentColonist.NavAgent.IsPathPossible(matireDeliveryCell.WorldPosition, false))
            {
                continue;
            }

            // Free space counts both what the agent holds and what earlier groups already claimed.
            // With MaxItems 10, 2 carried and 5 planned, 3 slots remain. At zero, the rest of the
            // list is not considered.
            int availSpace = Agent.Inventory.MaxItems - (Agent.Inventory.ItemInventory + totalItems).TotalNumItems;
            if (availSpace <= 0)
            {
                break;
            }
            
            // The request is capped at the free space, so the groups together never exceed what
            // the agent can still carry.
            Inventory hauledInv = haulComp.ItemRequest(Agent.ParentColonist, availSpace);
            if (hauledInv != null && !hauledInv.Empty)
            {
                Inventory combinedInv = totalItems + hauledInv;
                // If the combined items are not all in the world, the total is trimmed to what
                // exists, and only what this request adds beyond the previous total becomes the
                // group. For example, with 3 wood already planned, 4 requested and 5 in the world,
                // the group gets 2. If it adds nothing, the request is released.
                if (!GM.InventoryMgr.ItemsExistInWorld(combinedInv))
                {
                    combinedInv = GM.InventoryMgr.TrimUnavailableItems(combinedInv);
                    Inventory invDiff = combinedInv - totalItems;
                    if (!invDiff.Empty)
                    {
                        HaulGroup haulGroup = new HaulGroup(haulComp, invDiff);
                        haulGroups.Add(haulGroup);
                        totalItems = combinedInv;
                    }
                    else
                    {
                        haulComp.RemoveHaulRequest(Agent.ParentColonist);
                    }
                }
                else
                {
                    HaulGroup haulGroup = new HaulGroup(haulComp, hauledInv);
                    haulGroups.Add(haulGroup);
                    totalItems = combinedInv;
                }
            }
            else
            {
                continue;
            }
        }

        // Groups are stored only together with a non-empty total. Otherwise every group's request
        // is released and null is returned.
        if (haulGroups.Count > 0 && !totalItems.Empty)
        {
            Agent.Blackboard.Set(haulCompGroupsId, haulGroups);
            return totalItems;
        }
        if(haulGroups.Count > 0)
        {
            foreach(HaulGroup hg in haulGroups)
            {
                hg.HaulComp.RemoveHaulRequest(Agent.ParentColonist);
            }
        }

        return null;
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(haulCompGroupsId) == null)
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
    /// Both abort and normal cleanup call ClearHaulGroups before the base handling.
    /// </summary>
    public override void AbortAction()
    {
        ClearHaulGroups();
        base.AbortAction();
    }

    protected override void ActionCleanup(GOAPActionSettings settings)
    {
        ClearHaulGroups();
        base.ActionCleanup(settings);
    }

    /// <summary>
    /// Returns without doing anything when there is no agent, no blackboard or no stored groups.
    /// </summary>
    void ClearHaulGroups()
    {
        //Failed, Aborted and Completed action need to have 
        //HaulRequests cleaned up
        if (Agent == null || Agent.Blackboard == null)
        {
            return;
        }
        List<HaulGroup> haulCompGroups = Agent.Blackboard.Get(haulCompGroupsId) as List<HaulGroup>;
        if (haulCompGroups == null || haulCompGroups.Count == 0)
        {
            return;
        }

        foreach(HaulGroup hg in haulCompGroups)
        {
            hg.HaulComp.RemoveHaulRequest(Agent.ParentColonist);
        }
    }

    /// <summary>
    /// Delivers the groups in stored order and publishes the current index on the blackboard after
    /// each delivery, so ActionDescription follows progress.
    /// </summary>
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        List<HaulGroup> haulGroups = Agent.Blackboard.Get(haulCompGroupsId) as List<HaulGroup>;
        int haulGroupIdx = 0;
        Agent.Blackboard.Set(haulGroupIdxId, haulGroupIdx);

        while (haulGroupIdx < haulGroups.Count)
        {
            HaulGroup hg = haulGroups[haulGroupIdx];
            // A group whose component or target inventory is gone is skipped after a short wait,
            // but a missing delivery cell aborts the whole action.
            if (hg.HaulComp == null || hg.HaulComp.TargetInventory == null)
            {
                haulGroupIdx += 1;
                yield return new YTWaitForSeconds(0.1f);
                continue; //skip to the next group.
            }
            Cell targetCell = hg.HaulComp.TargetInventory.MaterialDeliveryCell(Agent.ParentColonist);
            if (targetCell == null)
            {
                AbortAction();
                yield break;
            }
            // The single yield lets a frame pass after the new TargetPosition is set, before the
            // Moving state is polled below.
            if (settings.TargetPosition != targetCell.WorldPosition)
            {
                settings.RequireInRange = true;
                settings.TargetPosition = targetCell.WorldPosition;
                //move to target pos
                yield return null;
            }

            // The target is rechecked on every frame of movement and again after the drop-off,
            // since it can disappear at any time.
            while(Agent.GetState() == CGOAPAgent.EAgentState.Moving)
            {
                if (hg.HaulComp == null || hg.HaulComp.Parent == null)
                {
                    AbortAction();
                    yield break;
                }

                yield return null;
            }

            if (hg.HaulComp == null || hg.HaulComp.Parent == null)
            {
                AbortAction();
                yield break;
            }
            yield return new YTLookAt(Agent.ParentAsEntity, hg.HaulComp.ParentAsEntity.Transform.Position, 8f);
            yield return new YTPlayAndWaitAnimation(Agent.ParentAsEntity, "ItemDropOff");
            
            yield return new YTWaitForSeconds(0.2f);

            if (hg.HaulComp == null || hg.HaulComp.Parent == null)
            {
                AbortAction();
                yield break;
            }
            //assume success.
            hg.HaulComp.TargetInventory.Additems(hg.ItemsToHaul);
            // Items are added to the target before being taken from the agent, and
            // ItemHaulRequestComplete receives the delivered items.
            Agent.Inventory.TakeItems(hg.ItemsToHaul);
            hg.HaulComp.ItemHaulRequestComplete(Agent.ParentAsEntity, hg.ItemsToHaul);

            haulGroupIdx += 1;
            Agent.Blackboard.Set(haulGroupIdxId, haulGroupIdx);
        }
        ActionComplete();
    }
}
