/*
 * Empties a water trap into the agent's inventory, satisfying "DoWork"; the trap must be built,
 * reservable and allowed by the colonist's roster. GeneratePreconditions picks the trap and stores
 * it on the blackboard, where the precondition check, GetSettings and the coroutine read it.
 * GetSettings reserves the trap and walks the agent to its work spot. The coroutine repeats skill
 * rolls until one succeeds or critically fails, then transfers the whole catch or half of it and
 * awards experience to match.
 */
using System.Collections.Generic;
using System.Collections;

public class GPActionGatherFromTrap : GDGOAPAction
{
    // Private properties that represent some stored value that the colonist is using.
    // For this type of action, colonist has specific marked water trap in mind.
    private const string BB_BAITEDTRAPTARGET = "ACTGATHERFROMTRAP_HaulTarget";

    public GPActionGatherFromTrap()
    {
    }
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if(Agent.Blackboard.Get(BB_BAITEDTRAPTARGET) == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // A null result from GetValidTrap is stored as is, so CheckProceduralPreconditions rejects
        // the action.
        Agent.Blackboard.Set(BB_BAITEDTRAPTARGET, GetValidTrap());
        return base.GeneratePreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CWaterTrap targetTrap = Agent.Blackboard.Get(BB_BAITEDTRAPTARGET) as CWaterTrap;

        if(targetTrap == null)
        {
            return base.GetSettings(goalState);
        }

        _settings.UseYieldPerform = true;
        _settings.TargetEntity = targetTrap.ParentAsEntity;
        _settings.ReservedEntity = targetTrap.ParentAsEntity;
        _settings.RequireInRange = true;
        // The agent stands at the trap's WorkTarget spot while the trap entity is reserved for it.
        _settings.InteractSpot = targetTrap.WorkTarget;
        _settings.TargetPosition = _settings.InteractSpot.PointPosition;
        _settings.AnimationID = "InteractPanel";
        return base.GetSettings(goalState);
    }

    public CWaterTrap GetValidTrap()
    {
        // Returns the first trap in the set's enumeration order that passes every filter; no
        // distance ordering is applied.
        HashSet<EntityComponent> candidates = MF.Core.GM.ComponentsMgr.FindComponents<CWaterTrap>();

        foreach(CWaterTrap candidate in candidates)
        {
            // No edge cases in this filter like foraging, etc.

            // No incomplete objects
            if(!GenUtil.IsEntityBuilt(candidate.ParentAsEntity))
            {
                continue;
            }
            
            // Block off anything that isn't cleared by the colonist's roster.
            if(!RosterCheck(candidate.ParentAsEntity))
            {
                continue;
            }

            if(!CanReserve(candidate.ParentAsEntity))
            {
                continue;
            }

            if(candidate.TrapInventory.Empty) 
            {
                continue;
            }

            // No point in pulling this trap if the current amount held is low and has bait.
            if(candidate.TrapInventory.TotalNumItems < 3 && candidate.HasBait)
            {
                // A baited trap holding fewer than three items is left to keep catching; an
                // unbaited one is emptied whatever it holds.
                continue;
            }
                
            return candidate;
        }

        return null;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CWaterTrap trapTarget = Agent.Blackboard.Get(BB_BAITEDTRAPTARGET) as CWaterTrap;

        if(trapTarget == null)
        {
            AbortAction();
            yield break;
        }

        // One work-time delay passes before the first roll, and another before each roll in the
        // loop.
        yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this), false);

        bool gathered = false;
        while (!gathered)
        {
		 	yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this), false);

            Enums.EActionSuccessResult successResult = Agent.ActionSuccessResult(this);
            // A plain Fail, or any result not listed, leaves gathered false, so the wait and roll
            // repeat.
            switch (successResult)
            {
                case Enums.EActionSuccessResult.Fail:
                    break;
                case Enums.EActionSuccessResult.CriticalFail:
                    // Partial amount.
                    Inventory partialInventory = trapTarget.TrapInventory * 0.5f;
                    // A critical failure gives the agent half the contents via the Inventory *
                    // 0.5f operator, yet the trap is cleared fully and only half experience is
                    // awarded.
                    if(!partialInventory.Empty)
                    {
                        Agent.Inventory.Additems(partialInventory);
                    }

                    trapTarget.TrapInventory.ClearItems();
                    Agent.UpdateActionExperience(this, 0.5f);
                    gathered = true;
                    break;
                case Enums.EActionSuccessResult.Success:
                    Agent.Inventory.Additems(trapTarget.TrapInventory);
                    trapTarget.TrapInventory.ClearItems();
                    Agent.UpdateActionExperience(this, 1.0f);
                    gathered = true;
                    break;
            }
		}

        ActionComplete();
    }
}
