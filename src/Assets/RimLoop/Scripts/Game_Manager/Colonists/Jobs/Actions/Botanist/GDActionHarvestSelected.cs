/*
 * Lets a colonist harvest plants the player marked for harvest. While preconditions are generated
 * it picks the nearest selected entity it can reserve and path to, and stores its CHarvestable on
 * the agent's blackboard; the procedural check fails without that entry, and GetSettings reads it
 * to target, reserve and approach the plant. YieldPerform then repeats harvest animations,
 * applying each attempt's outcome, until the plant loses its parent or is no longer selected for
 * harvest.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GDActionHarvestSelected : GDGOAPAction
{
    /// <summary>
    /// Blackboard key that carries the chosen target from precondition generation to settings and
    /// performance.
    /// </summary>
    const string BB_HARVESTTARGET_ID = "ACTHARVESTSELECTED_HarvestTarget";

    public GDActionHarvestSelected() : base()
    {

    }

    #region Properties

    public override string ActionDescription()
    {
        if (_settings.TargetEntity == null)
            return Name;

        return string.Format(Description, _settings.TargetEntity.DisplayName);
    }

    #endregion

    #region Procedural Pre/Post Conditions

    public override GOAPState GetEffects(GOAPState goalState)
    {
        // Harvesting satisfies the generic DoWork goal.
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        CHarvestable target = GetHarvestTarget();
        if (target != null)
            Agent.Blackboard.Set(BB_HARVESTTARGET_ID, target);

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(BB_HARVESTTARGET_ID) == null)
            return false;

        return base.CheckProceduralPreconditions(goalState);
    }

    #endregion

    #region Settings

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CHarvestable target = Agent.Blackboard.Get(BB_HARVESTTARGET_ID) as CHarvestable;
        if (target == null)
        {
            return base.GetSettings(goalState);
        }

        _settings.UseYieldPerform = true;
        _settings.TargetEntity = target.ParentAsEntity;
        _settings.TargetPosition = target.ParentAsEntity.Transform.Position;
        _settings.ReservedEntity = target.ParentAsEntity;
        _settings.RequireInRange = true;
        return base.GetSettings(goalState);
    }

    #endregion

    #region Helper Methods

    CHarvestable GetHarvestTarget()
    {
        List<GameEntity> selectedCrops = MF.Core.GM.SelectionMgr.GetSelectedEntities(SelectionManager.EMultiSelectType.HarvestPlant);
        if (selectedCrops == null)
            return null;

        // Nearest crops are tried first, by straight-line distance from the agent.
        selectedCrops = selectedCrops.OrderBy(e => Vector3.Distance(e.Transform.Position, Agent.WorldPosition)).ToList();

        foreach(GameEntity e in selectedCrops)
        {
            if (!CanReserve(e))
                continue;

            // Skipping unreachable crops keeps the agent from targeting a plant it cannot walk to.
            if (!Agent.ParentColonist.NavAgent.IsPathPossible(e.Transform.Position))
                continue;

            return e.FindComponent<CHarvestable>();
        }

        return null;
    }

    #endregion

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        CHarvestable harvestTarget = Agent.Blackboard.Get(BB_HARVESTTARGET_ID) as CHarvestable;
        if (harvestTarget == null)
        {
            Debug.LogError(this + " :: Error During YieldPerform. Missing Harvest Target Entity!");
            AbortAction();
            yield break;
        }

        GDJobRole botanistJob = Agent.ParentColonist.ColonistData.JobRolesController.GetJobRoleWithAction(_name);
        int jobLvl = (int)Agent.ParentColonist.ColonistData.JobRolesController.JobRoleLevel(botanistJob.Name);
        // Each job level adds 5% loot: level 4 yields a 1.2 multiplier.
        float lvlLootMultiplier = 1f + (0.05f * jobLvl);

        while (true)
        {
            // The loop keeps harvesting the same plant until it is removed or deselected.
            if (harvestTarget.Parent == null)
                break;

            if (!Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(harvestTarget.ParentAsEntity, SelectionManager.EMultiSelectType.HarvestPlant))
                break;

            // The outcome is rolled before the animation and applied after it finishes.
            Enums.EActionSuccessResult successResult = Agent.ActionSuccessResult(this);

            yield return new YTPlayAndWaitAnimation(Agent.ParentColonist, Enums.EBaseAnimation.HarvestCropField.ToString());

            switch (successResult)
            {
                case Enums.EActionSuccessResult.Success:
                    Agent.UpdateActionExperience(this, 1f);
                    harvestTarget.DoHarvest(Agent.ParentColonist, lvlLootMultiplier);
                    break;

                // A failed attempt still grants a quarter of the experience but no loot.
                case Enums.EActionSuccessResult.Fail:
                    Agent.UpdateActionExperience(this, 0.25f);
                    break;

                // A critical fail destroys the plant itself; the next pass then checks whether it
                // still has a parent.
                case Enums.EActionSuccessResult.CriticalFail:
                    harvestTarget.ParentAsEntity.Destroy();
                    break;

                default:
                    break;
            }
        }

        ActionComplete();
    }
}
