/*
 * Plans and performs placing one bait into an unbaited water trap. The constructor prepares a
 * one-bait inventory that becomes the HasItems precondition, so the plan must first give the agent
 * a bait. GeneratePreconditions stores the chosen trap on the blackboard, where
 * CheckProceduralPreconditions, GetSettings and YieldPerform read it. YieldPerform retries on
 * plain fails and uses up the bait on success or critical fail.
 */
using System.Collections;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

public class GPActionHaulBait : GDGOAPAction
{
    private static string BB_BAITEDTRAPTARGET = "ACTHaulBait_HaulTarget";

    /// <summary>
    /// Fixed inventory holding a single res_bait, built once and reused for every plan.
    /// </summary>
    private Inventory _baitInv;
    public GPActionHaulBait()
    {
        _baitInv = new Inventory();
        _baitInv.IncrementItem("res_bait", 1);
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(BB_BAITEDTRAPTARGET) == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // GetValidTrap may return null; that is stored too, and it makes
        // CheckProceduralPreconditions reject the plan.
        Agent.Blackboard.Set(BB_BAITEDTRAPTARGET, GetValidTrap());
        _preconditions.Set("HasItems", _baitInv);
        return base.GeneratePreconditions(goalState);
    }
    
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CWaterTrap trap = Agent.Blackboard.Get(BB_BAITEDTRAPTARGET) as CWaterTrap;
        if (trap == null)
        {
            return base.GetSettings(goalState);
        }
        _settings.UseYieldPerform = true;
        _settings.TargetEntity = trap.ParentAsEntity;
        _settings.ReservedEntity = trap.ParentAsEntity;
        _settings.RequireInRange = true;
        _settings.InteractSpot = trap.WorkTarget;
        _settings.TargetPosition = _settings.InteractSpot.PointPosition;
        _settings.AnimationID = "InteractPanel";
        return base.GetSettings(goalState);
    }

    /// <summary>
    /// Returns the first trap that is operational, built, reservable, passes the roster check and
    /// has no bait yet, or null.
    /// </summary>
    public CWaterTrap GetValidTrap()
    {
        var allTraps = GM.ComponentsMgr.FindComponents<CWaterTrap>();
        foreach (CWaterTrap trap in allTraps)
        {
            if (!GenUtil.IsEntityOperational(trap.ParentAsEntity))
            {
                continue;
            }
            if (!GenUtil.IsEntityBuilt(trap.ParentAsEntity))
            {
                continue;
            }
            if (!CanReserve(trap.ParentAsEntity))
            {
                continue;
            }
            if (!RosterCheck(trap.ParentAsEntity))
            {
                continue;
            }
            if (trap.HasBait)
            {
                continue;
            }

            return trap;
        }
        return null;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CWaterTrap trapTarget = Agent.Blackboard.Get(BB_BAITEDTRAPTARGET) as CWaterTrap;
        if (trapTarget == null)
        {
            AbortAction();
            yield break;
        }
        // One work delay passes before the loop and each attempt waits another, so even an
        // immediate success takes two delays.
        yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));
        bool refilling = true;
        while(refilling)
        {
            yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));
            var successResult = Agent.ActionSuccessResult(this);
            switch (successResult)
            {
                case Enums.EActionSuccessResult.Fail:
                {
                    // Inside the switch, continue moves straight to the next attempt of the while
                    // loop.
                    continue;
                }
                case Enums.EActionSuccessResult.Success:
                {
                    trapTarget.AddBait("res_bait");
                    Agent.UpdateActionExperience(this, 1f);
                    Agent.Inventory.TakeItem("res_bait", 1);
                    refilling = false;
                    break;
                }
                case Enums.EActionSuccessResult.CriticalFail:
                {
                    // A critical fail uses up the bait without adding it to the trap, and gives no
                    // experience.
                    Agent.Inventory.TakeItem("res_bait", 1);
                    refilling = false;
                    break;
                }
            }
        }

        ActionComplete();
    }
}
