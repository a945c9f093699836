using System.Collections;
using UnityEngine;

/// <summary>
/// Colonist will interact with a spot on a mechanical generator to recharge it
/// </summary>
public class GPActionChargeMechanicalGen : GDGOAPAction
{
    private static string BB_TARGETGENERATOR_ID = "ACTHC_RechargeMechanicalGenerator";

    public GPActionChargeMechanicalGen() : base()
    { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        this._effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    /// <summary>
    /// Generate the precondition state to fulfill this action based on a given goal state
    /// </summary>
    /// <param name="goalState">Goal State we want to generate preconditions for</param>
    /// <returns></returns>
    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        var generator = GetTargetGenerator();
        if (generator != null)
        {
            Agent.Blackboard.Set(BB_TARGETGENERATOR_ID, generator);
        }
        else
        {
            // The entry is cleared when no generator qualifies. CheckProceduralPreconditions then
            // rejects this action instead of reusing a generator picked for an earlier plan.
            Agent.Blackboard.Set(BB_TARGETGENERATOR_ID, null);
        }

        return base.GeneratePreconditions(goalState);
    }

    /// <summary>
    /// Check procedural preconditions prior to performing this action
    /// </summary>
    /// <param name="goalState">GOAP goal state</param>
    /// <returns></returns>
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(BB_TARGETGENERATOR_ID) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    /// <summary>
    /// Gets the settings used by the post perform method to perform this action.
    /// </summary>
    /// <param name="goalState"></param>
    /// <returns>The settings.</returns>
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        // Prepare settings for movement to the destination and the item
        _settings.UseYieldPerform = true;

        CElectricCreatorMechanical comp = Agent.Blackboard.Get(BB_TARGETGENERATOR_ID) as CElectricCreatorMechanical;
        if (comp != null)
        {
            _settings.TargetEntity = comp.ParentAsEntity;
            _settings.ReservedEntity = comp.ParentAsEntity;

            // The generator's own work spot is used only when it exists and a path to it is
            // possible. Otherwise the colonist stands on the nearest walkable cell bordering the
            // generator.
            if (comp.WorkSpot != null && Agent.ParentColonist.NavAgent.IsPathPossible(comp.WorkSpot.PointPosition))
            {
                _settings.TargetPosition = comp.WorkSpot.PointPosition;
                _settings.InteractSpot = comp.WorkSpot;
            }
            else
            {
                _settings.TargetPosition = comp.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;
            }

            _settings.RequireInRange = true;
        }
        return base.GetSettings(goalState);
    }

    #region Do Work
    /// <summary>
    /// Get the generator needing recharge
    /// </summary>
    /// <returns></returns>
    private CElectricCreatorMechanical GetTargetGenerator()
    {
        // Returns the first generator that is not destroyed, needs recharge, is built, can be
        // reserved and has a walkable border cell. Returns null when none does.
        var generators = MF.Core.GM.ComponentsMgr.FindComponents<CElectricCreatorMechanical>();
        if (generators == null)
        {
            return null;
        }

        foreach (var generator in generators)
        {
            var gencomp = generator as CElectricCreatorMechanical;
            if (gencomp == null || gencomp.ParentAsEntity == null || gencomp.Parent.Destroyed)
            {
                continue;
            }

            if (!gencomp.NeedsRecharge())
            {
                continue;
            }

            if (!GenUtil.IsEntityBuilt(gencomp.ParentAsEntity))
            {
                continue;
            }

            if (!CanReserve(gencomp.ParentAsEntity))
            {
                continue;
            }

            // Requiring a border cell here means the fallback position in GetSettings has a cell
            // at planning time.
            if (gencomp.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
            {
                continue;
            }

            return gencomp;
        }

        return null;
    }

    public override void AbortAction()
    {
        // Reset Recharge mode if something fails
        var targetgenerator = Agent.Blackboard.Get(BB_TARGETGENERATOR_ID) as CElectricCreatorMechanical;
        if (targetgenerator != null)
        {
            // YieldPerform switches recharge mode on, and both abort and completion switch it off,
            // so the generator is not left in that mode.
            targetgenerator.SetRechargeMode(false);
        }

        base.AbortAction();
    }

    public override void ActionComplete()
    {
        // Reset Recharge mode
        var targetgenerator = Agent.Blackboard.Get(BB_TARGETGENERATOR_ID) as CElectricCreatorMechanical;
        if (targetgenerator != null)
        {
            targetgenerator.SetRechargeMode(false);
        }

        base.ActionComplete();
    }

    /// <summary>
    /// Overridable processing action used to end this action
    /// </summary>
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CElectricCreatorMechanical targetGen = Agent.Blackboard.Get(BB_TARGETGENERATOR_ID) as CElectricCreatorMechanical;
        if (targetGen == null)
        {
            AbortAction();
            yield break;
        }

        // get charge amount
        targetGen.SetRechargeMode(true);
        // The charge is split evenly over one-second ticks. For example, a max of 60 with a
        // recharge time of 10 gives 6 per tick across 10 ticks.
        var amountToChargePerSecond = targetGen.ChargeDurationMax / targetGen.RechargeTime;

        float rechargeTimeCurrent = 0f;
        while(rechargeTimeCurrent < targetGen.RechargeTime)
        {            
            targetGen.Charge(amountToChargePerSecond);
            yield return new YTWaitForSeconds(1f);
            // The counter counts ticks, one per one-second wait.
            rechargeTimeCurrent++;
        }

        ActionComplete();
    }
    #endregion

}
