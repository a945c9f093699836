/*
 * Has a colonist operate a surface scanner machine to scan sub-surface tiles on the planet map,
 * which counts as DoWork. GeneratePreconditions finds a usable scanner and stores it on the
 * blackboard, and the precondition check, GetSettings and the coroutine read it from there. The
 * coroutine performs one scan per successful work tick. It stops when no sub-surface tiles remain,
 * when the machine stops operating, or after a critical failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GPActionScanSurface : GDGOAPAction
{
    /// <summary>
    /// Blackboard key under which the chosen scanner component is kept between planning and
    /// performing.
    /// </summary>
    const string BB_SURFACESCANNERMACHINE_ID = "ACTScanSurface_TargetScanMachine";
    #region Constructors
    public GPActionScanSurface() : base() { }
    #endregion
    #region Base Methods
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }
    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // make sure there is a scan machine, we can reserve it and its built
        CSurfaceScanner scanner = ValidSurfaceScanner();
        if (scanner != null)
        {
            Agent.Blackboard.Set(BB_SURFACESCANNERMACHINE_ID, scanner);
        }
        return base.GeneratePreconditions(goalState);
    }
    /// <summary>
    /// Requires sub-surface tiles still available to scan and a scanner stored by
    /// GeneratePreconditions.
    /// </summary>
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (!MF.Core.GM.PlanetMap.ResourceScanController.AnyAvailableTilesToScanForDepth(Enums.ESurfaceResDepth.SubSurface))
            return false;
        // bb variable is set in the generate preconds
        CSurfaceScanner scanner = Agent.Blackboard.Get(BB_SURFACESCANNERMACHINE_ID) as CSurfaceScanner;
        if (scanner == null)
            return false;
        return base.CheckProceduralPreconditions(goalState);
    }

    /// <summary>
    /// Returns the first scanner whose entity exists, can be reserved, is operational and built,
    /// and has an unoccupied work spot with a possible nav path. Returns null when the component
    /// lookup returns null or no scanner passes.
    /// </summary>
    CSurfaceScanner ValidSurfaceScanner()
    {
        var scanners = MF.Core.GM.ComponentsMgr.FindComponents<CSurfaceScanner>();
        if (scanners == null)
            return null;
        foreach (CSurfaceScanner scanner in scanners)
        {
            if (scanner.ParentAsEntity == null)
                continue;
            // make sure we can reserve it first
            if (!CanReserve(scanner.ParentAsEntity) || !GenUtil.IsEntityOperational(scanner.ParentAsEntity))
                continue;
            if (!GenUtil.IsEntityBuilt(scanner.ParentAsEntity))
                continue;
            if (scanner.WorkSpot() == null || scanner.WorkSpot().Occupied)
                continue;
            // See if we can get to it like this too, make sure there isn't some blockage
            if (!Agent.ParentColonist.NavAgent.IsPathPossible(scanner.WorkSpot().PointPosition, false))
                continue;
            return scanner;
        }
        return null;
    }
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CSurfaceScanner scanner = Agent.Blackboard.Get(BB_SURFACESCANNERMACHINE_ID) as CSurfaceScanner;
        if (scanner != null)
        {
            _settings.UseYieldPerform = true;
            _settings.TargetEntity = scanner.ParentAsEntity;
            _settings.ReservedEntity = scanner.ParentAsEntity;
            _settings.AnimationID = "ResearchBench";
            _settings.InteractSpot = scanner.WorkSpot();
            _settings.RequireInRange = true;
            _settings.TargetPosition = scanner.WorkSpot().PointPosition;
        }
        return base.GetSettings(goalState);
    }
    /// <summary>
    /// The scanner is read from the blackboard once at the start. The scanner and its entity's
    /// operation are then checked after every wait.
    /// </summary>
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CSurfaceScanner scanner = Agent.Blackboard.Get(BB_SURFACESCANNERMACHINE_ID) as CSurfaceScanner;
        while (true)
        {
            yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this)); // put this before the continues, its common misstakes
            // A missing or non-operational scanner aborts the action before the loop is left.
            if (scanner == null || !GenUtil.IsEntityOperational(scanner.ParentAsEntity))
            {
                AbortAction();
                break;
            }
            // Running out of tiles ends the loop normally, and the action completes.
            if (!MF.Core.GM.PlanetMap.ResourceScanController.AnyAvailableTilesToScanForDepth(Enums.ESurfaceResDepth.SubSurface))
                break;
            var successResult = Agent.ActionSuccessResult(this);
            // Fail deals the machine 0.1 damage and grants 0.25 experience. Success deals 0.02
            // damage, runs a sub-surface scan with a value of 1 and grants 1.0 experience.
            switch (successResult)
            {
                case Enums.EActionSuccessResult.Fail:
                    {
                        if (settings.TargetEntity != null)
                            settings.TargetEntity.TakeDamage(0.1f);
                        Agent.UpdateActionExperience(this, 0.25f);
                        continue;
                    }
                // A critical failure tries to add brainfog and posts a notice only when the effect
                // was newly added, then deals the machine 2.0 damage.
                case Enums.EActionSuccessResult.CriticalFail:
                    {
                        if(Agent.ParentColonist.ColonistData.AddAttributeEffect("ail_brainfog"))
                        {
                            var ailment = MF.Core.GM.DB.FindDataByType<GDAilment>("ail_brainfog");
                            Agent.ParentColonist.PostAilmentNotice(ailment.DisplayName, this.DisplayName);
                        }
                        if (settings.TargetEntity != null)
                            settings.TargetEntity.TakeDamage(2.0f);
                    }
                    break;
                case Enums.EActionSuccessResult.Success:
                    {
                        if (settings.TargetEntity != null)
                            settings.TargetEntity.TakeDamage(0.02f);
                        MF.Core.GM.PlanetMap.ResourceScanController.PerformScan(Enums.ESurfaceResDepth.SubSurface, (1f));
                        Agent.UpdateActionExperience(this, 1.0f);
                        continue;
                    }
            }
            // The break inside the switch leaves only the switch, so this check is what ends the
            // loop after a critical failure.
            if (successResult == Enums.EActionSuccessResult.CriticalFail)
                break;
        }
        ActionComplete();
    }
    #endregion
    #region Methods
    #endregion
}
