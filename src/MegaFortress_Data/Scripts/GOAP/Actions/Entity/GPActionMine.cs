/*
 * Plans and runs mining of a target drawn from the agent's memory list of closest mineable
 * components. CheckProceduralPreconditions picks the first reservable entry and stores it on the
 * blackboard. GetSettings turns that target into walk, reservation, tool, animation and looping
 * audio settings. YieldPerform mines in repeated work cycles that drop resources on the floor,
 * until the target is gone or is no longer selected for mining or deep mining. Both the normal end
 * and AbortAction call StopMining on the stored component.
 */
using System.Collections;
using System.Collections.Generic;

public class GPActionMine : GDGOAPAction
{
    private static string miningTargetID = "ACTMine_MiningTarget";

    public GPActionMine()
    {

    }

    /// <summary>
    /// Uses Description as a format string with the target's display name as argument 0, and falls
    /// back to the plain Name before a target is set.
    /// </summary>
    public override string ActionDescription()
    {
        if(_settings.TargetEntity == null)
        {
            return Name;
        }

        return string.Format(Description, _settings.TargetEntity.DisplayName);
    }

    /// <summary>
    /// The defaults advertise DoWork as false; GetEffects sets it to true when the planner asks for
    /// effects.
    /// </summary>
    public override void SetDefaultEffects()
    {
        base.SetDefaultEffects();
        _effects.Set("DoWork", false);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        List<CMineable> miningTargets = Agent.Memory.State.Get("ClosestMiningTargets") as List<CMineable>;
        CMineable miningComp = Agent.Blackboard.Get(miningTargetID) as CMineable;


        if (miningComp == null)
        {
            return base.GetSettings(goalState);
        }

        _settings.Reset();

        if (miningComp == null)
        {
            return base.GetSettings(goalState);
        }

        _settings.TargetEntity = miningComp.ParentAsEntity;
        _settings.ReservedEntity = miningComp.ParentAsEntity;
        _settings.LookTarget = miningComp.ParentAsEntity.Transform.Position;
        _settings.UseLookTarget = true;
        _settings.UseYieldPerform = true;

        Cell walkCell = miningComp.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition);
        _settings.RequireInRange = true;

        if (walkCell != null)
        {
            _settings.TargetPosition = walkCell.WorldPosition;
        }
        else
        {
            // Without a reachable border cell the position is marked invalid; YieldPerform later
            // compares the colonist's position against this value.
            _settings.TargetPosition = ExtVector3.InvalidGridPos();
        }

        _settings.AttachPointID = "utility";
        _settings.AttachObjectID = "mining_laser";
        _settings.AnimationID = "Mine";

        _settings.AudioID = "Audio/FX/sndfx_loop_minelaser";
        _settings.AudioVolume = 1.0f;
        _settings.AudioLoop = true;

        return base.GetSettings(goalState);
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        List<CMineable> miningTargets = Agent.Memory.State.Get("ClosestMiningTargets") as List<CMineable>;
        if(miningTargets == null || miningTargets.Count == 0)
        {
            return false;
        }

        CMineable target = null;
        // List order decides priority: the first entry whose entity can be reserved wins, and if
        // none can, the action is not planned.
        foreach(CMineable c in miningTargets)
        {
            if(CanReserve(c.ParentAsEntity) == false)
            {
                continue;
            }

            target = c;
            break;
        }

        if(target == null)
        {
            return false;
        }

        // GetSettings, YieldPerform and AbortAction all read the target from this entry.
        Agent.Blackboard.Set(miningTargetID, target);
        return base.CheckProceduralPreconditions(goalState);
    }

    public override void AbortAction()
    {
        // Stops the mining started in YieldPerform before the base abort runs; if no target was
        // stored, nothing is stopped.
        CMineable miningTarget = Agent.Blackboard.Get(miningTargetID) as CMineable;
        if(miningTarget != null)
        {
            miningTarget.StopMining();
        }

        base.AbortAction();
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        GameEntity targetEntity = settings.TargetEntity;
        if (targetEntity == null || targetEntity.Destroyed)
        {
            UnityEngine.Debug.Log(_name + " :: Action Failed. Target Entity Null or Destroyed");
            AbortAction();
            yield break;
        }

        CMineable mineComp = Agent.Blackboard.Get(miningTargetID) as CMineable;
        if (mineComp == null)
        {
            UnityEngine.Debug.Log(_name + " :: Action Failed. Target Entity Doesn't Have a CMineable Component.");
            AbortAction();
            yield break;
        }
        // Must have a reservation on the target to interact with it
        if (!HaveReservation(targetEntity))
        {
            UnityEngine.Debug.Log(_name + " :: Action Failed. Target Entity Is Owned By Someone Else.");
            AbortAction();
            yield break;
        }

        // Verify we are in the walk cell
        if (Agent.ParentColonist.Transform.Position != settings.TargetPosition)
        {
            // Standing anywhere but exactly on the planned target position aborts before mining
            // starts.
            AbortAction();
            yield break;
        }

        // StartMining is matched by StopMining, either after the loop or in AbortAction.
        mineComp.StartMining();

        // There is no counter or time limit; the loop ends only through the two breaks below, so
        // mining goes on while the selection manager keeps the entity selected for Mining or
        // DeepMining.
        while (true)
        {
            if(mineComp.ParentAsEntity == null || mineComp.ParentAsEntity.Destroyed)
            {
                break;
            }

            if(Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(mineComp.ParentAsEntity, SelectionManager.EMultiSelectType.Mining) == false && Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(mineComp.ParentAsEntity, SelectionManager.EMultiSelectType.DeepMining) == false) 
            {
                break;
            }

            // Take the mining time
            yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));

            // Each cycle produces one result. Success mines with factor 1.0 and gives full
            // experience, and Fail gives a quarter, so two fails give 0.25 + 0.25 = 0.5.
            // CriticalFail adds an attribute effect with no experience, and any other result does
            // nothing that cycle.
            Enums.EActionSuccessResult successResult = Agent.ActionSuccessResult(this);

            if (successResult == Enums.EActionSuccessResult.Success)
            {
                int resourceMined = mineComp.Mine(Agent.ParentColonist, 1.0f);

                // Resources go onto the floor at the colonist's own cell, not into the agent's
                // inventory, and only when the mined amount is positive.
                if (resourceMined > 0)
                {
                    Singleton<GameManager>.Instance.InventoryMgr.DropOnFloor(Agent.ParentColonist.PrimaryCell, mineComp.ResourceDroppedID, resourceMined);
                }

                Agent.UpdateActionExperience(this, 1f);
            }

            else if (successResult == Enums.EActionSuccessResult.Fail)
            {
                // Partial success
                Agent.UpdateActionExperience(this, 0.25f);
            }

            else if (successResult == Enums.EActionSuccessResult.CriticalFail)
            {
                Agent.ParentColonist.ColonistData.AddAttributeEffect("dmg_critfail_mining");
            }
        }

        // Wait for colonist gear to go back down
        yield return new YTWaitForSeconds(0.3f);

        // Mining stops only after the 0.3 second wait above.
        mineComp.StopMining();

        // Complete the action
        ActionComplete();
        yield break;
    }
}
