/*
 * Plans and performs repairs on a structure from the world's repair list, which counts as DoWork.
 * GeneratePreconditions picks the structure and stores it on the agent's blackboard, and
 * ActionDescription, the precondition check, GetSettings and the perform coroutine all read it
 * from there. PostPlanSetup takes the structure off the shared repair list so that other colonists
 * skip it. AbortAction and ActionCleanup put it back while it is still marked for repair. When the
 * agent carries a repair kit, the repair uses one kit; otherwise the agent works by hand in fixed
 * steps until durability is full.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GPActionRepairObject : GDGOAPAction
{
    /// <summary>
    /// Blackboard key for the structure chosen for repair, read by every method that needs the
    /// target.
    /// </summary>
    const string BB_OBJECTFORREPAIR_ID = "ACTRepairObject_ObjectToRepair";
    /// <summary>
    /// Blackboard key for the flag stored once other agents' actions on the same structure have
    /// been aborted.
    /// </summary>
    const string BB_CLEAREDACTIONSFORREPAIROBJECT = "ACTRepairObject_ClearedOtherActions";
    #region Constructors
    public GPActionRepairObject() : base() { }
    #endregion
    #region Base Methods
    /// <summary>
    /// Description is used as a format string, with the structure's display name as its first
    /// argument.
    /// </summary>
    public override string ActionDescription()
    {
        var structure = Agent.Blackboard.Get(BB_OBJECTFORREPAIR_ID) as EStructure;
        if (structure == null)
            return DisplayName;
        return string.Format(Description, structure.DisplayName);
    }
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }
    /// <summary>
    /// If a best kit is available, the planner must first satisfy a HasItems precondition holding
    /// one of that kit. When no structure is found, the blackboard entry is left as it was.
    /// </summary>
    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        var structure = MF.Core.GM.WorldMgr.GetValidObjectForRepair(Agent.ParentColonist);
        if (structure != null)
        {
            var kit = structure.BestRepairKitAvailable(Agent.ParentColonist);
            if (kit != null)
            {
                Inventory inv = new Inventory();
                inv.IncrementItem(kit.Name, 1);
                _preconditions.Set("HasItems", inv);
            }
            Agent.Blackboard.Set(BB_OBJECTFORREPAIR_ID, structure);
        }
        return base.GeneratePreconditions(goalState);
    }
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        var structure = Agent.Blackboard.Get(BB_OBJECTFORREPAIR_ID) as EStructure;
        if (structure == null)
            return false;
        return base.CheckProceduralPreconditions(goalState);
    }
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var structure = Agent.Blackboard.Get(BB_OBJECTFORREPAIR_ID) as EStructure;
        if (structure != null)
        {
            _settings.TargetEntity = structure;
            _settings.RequireInRange = true;
            _settings.TargetPosition = structure.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;
            _settings.ReservedEntity = structure;
            _settings.UseLookTarget = true;
            _settings.LookTarget = structure.Transform.Position;
            _settings.UseYieldPerform = true;
            _settings.AnimationID = "Mine";
            _settings.AttachPointID = "utility";
            _settings.AttachObjectID = "construction_tool";
            _settings.AudioID = "Audio/FX/sndfx_loop_deconstruct";
            _settings.AudioLoop = true;
            _settings.AudioVolume = 0.25f;
        }
        return base.GetSettings(goalState);
    }
    /// <summary>
    /// With no structure on the blackboard, this returns before base.AbortAction runs.
    /// </summary>
    public override void AbortAction()
    {
        // return durability to list if not complete
        var structure = Agent.Blackboard.Get(BB_OBJECTFORREPAIR_ID) as EStructure;
        if (structure == null)
            return;
        var dura = structure.FindComponent<CDurability>();
        if (dura.MarkedForRepair)
            MF.Core.GM.WorldMgr.AddObjectForRepair(structure);
        base.AbortAction();
    }
    /// <summary>
    /// Applies the same return-to-list rule as AbortAction when the action is cleaned up, and
    /// returns early if the agent or its blackboard is gone.
    /// </summary>
    protected override void ActionCleanup(GOAPActionSettings settings)
    {
        if (Agent == null || Agent.Blackboard == null)
            return;
        var structure = Agent.Blackboard.Get(BB_OBJECTFORREPAIR_ID) as EStructure;
        if (structure == null)
            return;
        var dura = structure.FindComponent<CDurability>();
        if (dura.MarkedForRepair)
            MF.Core.GM.WorldMgr.AddObjectForRepair(structure);
        base.ActionCleanup(settings);
    }
    public override void PostPlanSetup(GOAPActionSettings settings)
    {
        base.PostPlanSetup(settings);
        // remove from the manager so others don't try to repair it while
        // we're going
        var structure = Agent.Blackboard.Get(BB_OBJECTFORREPAIR_ID) as EStructure;
        MF.Core.GM.WorldMgr.RemoveObjectFromRepairList(structure);
    }
    /// <summary>
    /// Once fewer than 5 units of nav path remain, every other agent listed by ExistingOwnersFor
    /// for this structure has its current action aborted. The cleared flag is then stored on the
    /// blackboard.
    /// </summary>
    public override void OnMoveToTarget(GOAPActionSettings settings)
    {
        base.OnMoveToTarget(settings);
        var cleared = Agent.Blackboard.Get(BB_CLEAREDACTIONSFORREPAIROBJECT) == null ? false : (bool)Agent.Blackboard.Get(BB_CLEAREDACTIONSFORREPAIROBJECT);
        if (Agent.ParentColonist.NavAgent.DistanceRemaining < 5f)
        {
            // remove any conflicting actions that are about to repair or construct this thing
            // because they are stuck on this repair object
            var structure = Agent.Blackboard.Get(BB_OBJECTFORREPAIR_ID) as EStructure;
            var conflictingOwners = ExistingOwnersFor(structure).Where(o => o.OwnerAgent != Agent).ToList();
            foreach (var owner in conflictingOwners)
            {
                if (owner.OwnerAgent.CurrentAction != null)
                {
                    owner.OwnerAgent.CurrentAction.Action.AbortAction();
                }
            }
            Agent.Blackboard.Set(BB_CLEAREDACTIONSFORREPAIROBJECT, true);
        }
    }
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        if (settings.TargetEntity == null || settings.TargetEntity.Destroyed)
        {
            AbortAction();
            yield break;
        }
        EStructure repairTarget = _settings.TargetEntity as EStructure;
        if (repairTarget == null)
        {
            AbortAction();
            yield break;
        }
        var kits = Agent.Inventory.FindItemsWithTag("repair_kit");
        // check inventory if there are any repair kits
        if (kits != null && kits.Count > 0)
        {
            var kit = kits[0];
            // The first tagged kit is used. Fail grants 0.25 experience and retries with the same
            // kit. CriticalFail calls TakeDamagePercent with 0.05 and consumes the kit. Success
            // repairs by the kit's Value, consumes the kit and grants 1.0 experience. The last two
            // set kit to null, which ends the loop, so one run uses at most one kit.
            while (kit != null)
            {
                yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));
                var successResult = Agent.ActionSuccessResult(this);
                switch (successResult)
                {
                    case Enums.EActionSuccessResult.Fail:
                        {
                            Agent.UpdateActionExperience(this, 0.25f);
                            continue;
                        }
                    case Enums.EActionSuccessResult.CriticalFail:
                        {
                            repairTarget.TakeDamagePercent(0.05f);
                            Agent.Inventory.TakeItem(kit.Name, 1);
                            kit = null;
                        }
                        break;// exit out
                    case Enums.EActionSuccessResult.Success:
                        {
                            repairTarget.RepairDamage(kit.Value);
                            Agent.Inventory.TakeItem(kit.Name, 1);
                            kit = null;
                            Agent.UpdateActionExperience(this, 1.0f);
                            continue;
                        }
                }
            }

            // One kit may not restore full durability, so the structure goes back on the repair
            // list for another pass.
            if (repairTarget.Durability.CurrentPercent < 1.0f)
            {
                MF.Core.GM.WorldMgr.AddObjectForRepair(repairTarget);
            }
        }
        else
        {
            // Without kits, the agent keeps working until durability is full. Each Success passes
            // 5 to RepairDamage, Fail only grants experience, and CriticalFail calls
            // TakeDamagePercent with 0.01. The CriticalFail break leaves only the switch, so the
            // loop carries on.
            while (repairTarget.Durability.CurrentPercent < 1.0f)
            {
                yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));
                var successResult = Agent.ActionSuccessResult(this);
                switch (successResult)
                {
                    case Enums.EActionSuccessResult.Fail:
                        {
                            Agent.UpdateActionExperience(this, 0.25f);
                            continue;
                        }
                    case Enums.EActionSuccessResult.CriticalFail:
                        {
                            repairTarget.TakeDamagePercent(0.01f);
                        }
                        break;
                    case Enums.EActionSuccessResult.Success:
                        {
                            repairTarget.RepairDamage(5f);
                            Agent.UpdateActionExperience(this, 1.0f);
                            continue;
                        }
                }
            }
        }
        ActionComplete();
    }
    #endregion
    #region Methods
    #endregion
}
