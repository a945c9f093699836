/*
 * Plans and performs installing a pending equipment item into a structure that carries a
 * CEquipment component. During planning, GeneratePreconditions picks a target and writes both the
 * component and its next item to the agent's blackboard. CheckProceduralPreconditions refuses the
 * plan if no target is stored. GetSettings turns the stored target into movement, reservation,
 * animation and audio settings, and YieldPerform reads the same blackboard entries. The item
 * required by the HasItems precondition is the one installed and then taken from the agent's
 * inventory.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GPActionInstallObjectEquipment : GDGOAPAction
{
    /// <summary>
    /// Blackboard keys shared by planning and YieldPerform; GeneratePreconditions writes both
    /// entries together.
    /// </summary>
    private static string targetCompID = "ACTInstallObjectEquipment_TargetComponent";
    private static string equipmentToInstallID = "ACTInstallObjectEquipment_EquipmentToInstallID";

    public GPActionInstallObjectEquipment()
    {

    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        CEquipment targetComp = GetValidInstallTarget();

        // If there is a valid target set the needed variables
        if(targetComp != null)
        {
            Inventory inv = new Inventory();
            // Requires exactly one unit of the pending item, so HasItems has to be satisfied
            // first, for example by fetching the item, before this action can run.
            inv.IncrementItem(targetComp.NextEquipmentToInstall.Name, 1);
            _preconditions.Set("HasItems", inv);
            Agent.Blackboard.Set(targetCompID, targetComp);
            // The item is captured now, so YieldPerform installs this planned item even if the
            // component's next item changes before the work starts.
            Agent.Blackboard.Set(equipmentToInstallID, targetComp.NextEquipmentToInstall);
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if(Agent.Blackboard.Get(targetCompID) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CEquipment targetComponent = Agent.Blackboard.Get(targetCompID) as CEquipment;

        if (targetComponent == null)
        {
            return base.GetSettings(goalState);
        }
     
        // Determine what position we need to be at to install the equipment
        Cell workCell = targetComponent.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition);

        // Install Settings
        _settings.UseYieldPerform = true;
        // The parent structure is both the entity walked to and the entity reserved.
        _settings.TargetEntity = targetComponent.ParentAsEntity;
        _settings.ReservedEntity = targetComponent.ParentAsEntity;
        _settings.RequireInRange = true;
        _settings.TargetPosition = workCell.WorldPosition;

        // Face the target while working
        _settings.UseLookTarget = true;
        _settings.LookTarget = targetComponent.ParentAsEntity.Transform.Position;

        _settings.AnimationID = "Construct";
        _settings.AttachPointID = "utility";
        _settings.AttachObjectID = "builder_torch";

        _settings.AudioID = "Audio/FX/sndfx_loop_blowtorch";
        _settings.AudioLoop = true;
        _settings.AudioVolume = 0.22f;

        return base.GetSettings(goalState);
    }

    CEquipment GetValidInstallTarget()
    {
        // Keeps only enabled, operational structures that can be reserved, still need an item and
        // have a walkable border cell from the agent's current position. The first match in the
        // component manager's order wins, not the nearest one.
        List<CEquipment> validTargets = MF.Core.GM.ComponentsMgr.FindComponents<CEquipment>()
            .Cast<CEquipment>()
            .Where(ce => ce.ParentAsEntity != null 
                         && (ce.Parent as EStructure) != null 
                         && ce.ParentAsEntity.Enabled 
                         && CanReserve(ce.ParentAsEntity, null) 
                         && GenUtil.IsEntityOperational(ce.ParentAsEntity)
                         && ce.NextEquipmentToInstall != null
                         && ce.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition) != null
                    )
            .ToList();

        if (validTargets.Count == 0)
        {
            return null;
        }

        return validTargets.First();
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CEquipment targetComponent = Agent.Blackboard.Get(targetCompID) as CEquipment;
        if (targetComponent == null)
        {
            AbortAction();
            yield break;
        }

        // Get the item to install
        GDEquipmentItem itemToInstall = Agent.Blackboard.Get(equipmentToInstallID) as GDEquipmentItem;

        // Check to ensure we still have the item in our inventory
        if (itemToInstall == null || !Agent.Inventory.ItemInventory.HasItem(itemToInstall.Name))
        {
            // Aborts when the item was lost between planning and performing, before any install
            // time is spent.
            AbortAction();
            yield break;
        }

        // Wait for install time
        yield return new YTWaitForSeconds(3.0f);

        // Install the equipment
        if (targetComponent.InstallEquipment(itemToInstall) == false)
        {
            // A failed install aborts before TakeItem runs, so the agent keeps the item.
            AbortAction();
            yield break;
        }

        // Take the item from our inventory
        Agent.Inventory.TakeItem(itemToInstall.Name, 1);

        // Complete the action, we've established the job
        ActionComplete();
        yield break;
    }
}
