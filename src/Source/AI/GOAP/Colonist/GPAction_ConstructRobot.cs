using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colonist will feed materials to a robot assembler
/// </summary>
internal class GPActionConstructRobot : GDGOAPAction
{
    public GPActionConstructRobot() : base()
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
        // set next precondition state to have valid inventory
        var assComp = GetValidRobotAssembly();
        if (assComp != null)
        {
            // Requiring the assembler's materials as HasItems makes the planner fetch them before
            // this action runs.
            _preconditions.Set("HasItems", assComp.RequiredMaterials);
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
        if (GetValidRobotAssembly() == null)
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
        var assComp = GetValidRobotAssembly();
        if (assComp != null)
        {
            // Prepare settings for movement to the destination and the item
            _settings.UseYieldPerform = true;
            _settings.TargetEntity = assComp.ParentAsEntity;
            _settings.RequireInRange = true;
            // The assembler's "build" interact spot supplies both the interact spot and the
            // standing position.
            var interactSpot = assComp.ParentAsEntity.GetInteractSpot("build");
            _settings.InteractSpot = interactSpot;
            _settings.TargetPosition = interactSpot.PointPosition;
            _settings.ReservedEntity = assComp.ParentAsEntity;
            _settings.AnimationID = "InteractPanel";

            return _settings;
        }
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        ERobotAssembler targetAssembler = settings.TargetEntity as ERobotAssembler;
        if (targetAssembler == null)
        {
            AbortAction();
            yield break;
        }

        CColonistAssembly assComp = targetAssembler.AssemblyComponent;
        // Readiness is checked again on arrival, because the assembler found at planning time may
        // no longer accept materials.
        if (assComp == null || !assComp.ReadyForMaterials)
        {
            AbortAction();
            yield break;
        }

        // deliver the carried materials
        assComp.DeliverMaterials(Agent.ParentColonist.ColonistData);

        // wait some time before finishing up
        yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this) * 2.5f);

        ActionComplete();
    }

    private CColonistAssembly GetValidRobotAssembly()
    {
        // Find a robot assembler ready for materials
        List<ERobotAssembler> robAss = GameManager.Instance.WorldMgr.FindFacilityEntities<ERobotAssembler>();
        // Returns the first assembler that is built, operational, reservable and ready for
        // materials, or null when none is.
        if (robAss == null || robAss.Count == 0)
        {
            return null;
        }

        foreach (var robAssEnt in robAss)
        {
            if (!GenUtil.IsEntityBuilt(robAssEnt))
            {
                continue;
            }

            if (!GenUtil.IsEntityOperational(robAssEnt))
            {
                continue;
            }

            if (!CanReserve(robAssEnt))
            {
                continue;
            }

            CColonistAssembly assComp = robAssEnt.AssemblyComponent;
            if (assComp == null)
            {
                continue;
            }

            if (!assComp.ReadyForMaterials)
            {
                continue;
            }

            return assComp;
        }

        return null;
    }
}
