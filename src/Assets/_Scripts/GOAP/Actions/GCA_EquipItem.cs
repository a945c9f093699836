/*
 * Installs the equipment item that the colonist's CEquipment component has queued next.
 * Precondition generation asks for one of that item under "HasItems", the goal key
 * GPActionGetItems reads. It also parks the item on the blackboard, where the precondition check
 * and the coroutine read it back. After a three-second wait the item is installed, and only on
 * success is one copy removed from the agent's inventory.
 */
using System.Collections;
using System.Collections.Generic;

public class GPActionEquipItem : GDGOAPAction
{
    private static string equipmentToInstallID = "ACTColonistEquipItem_EquipmentToInstallID";

    public GPActionEquipItem()
    {
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        CEquipment equipmentComp = Agent.ParentColonist.ColonistData.FindComponent<CEquipment>();

        if (equipmentComp != null && equipmentComp.NextEquipmentToInstall != null)
        {
            Inventory requestedItems = new Inventory();
            requestedItems.IncrementItem(equipmentComp.NextEquipmentToInstall.Name, 1);
            _preconditions.Set("HasItems", requestedItems);
            Agent.Blackboard.Set(equipmentToInstallID, equipmentComp.NextEquipmentToInstall);
        }
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // When no component or no queued item existed, nothing was stored, so the action is ruled
        // out.
        if (Agent.Blackboard.Get(equipmentToInstallID) == null)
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
        GDEquipmentItem equipItem = Agent.Blackboard.Get(equipmentToInstallID) as GDEquipmentItem;

        // The item has to still be carried at execution time, not only when the plan was built.
        if (equipItem == null || !Agent.Inventory.ItemInventory.HasItem(equipItem.Name))
        {
            AbortAction();
            yield break;
        }

        // Some ticks to represent action begin time. 
        yield return new YTWaitForSeconds(3.0f, false);

        CEquipment equipTarget = Agent.ParentColonist.ColonistData.FindComponent<CEquipment>();
        // A failed install aborts before anything is taken from the inventory, so the item stays
        // with the agent.
        if (equipTarget == null || !equipTarget.InstallEquipment(equipItem))
        {
            AbortAction();
            yield break;
        }

        Agent.Inventory.TakeItem(equipItem.Name, 1);
        ActionComplete();
    }
}
