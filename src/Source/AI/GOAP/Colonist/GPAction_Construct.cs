using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Enums;

/// <summary>
/// Colonist will construct an entity over a period of time until its construction is completed
/// </summary>
public class GPActionConstruct : GDGOAPAction
{    
    public GPActionConstruct() : base()
    { }

    public override string ActionDescription()
    {
        if (_settings.TargetEntity == null)
        {
            return Name;
        }

        // Description is used as a format string, with the target's display name as argument {0}.
        return string.Format(Description, _settings.TargetEntity.DisplayName);
    }

    /// <summary>
    /// Gets the settings used by the post perform method to perform this action.
    /// </summary>
    /// <param name="goalState"></param>
    /// <returns>The settings.</returns>
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        CBuildable buildTarget = GetValidBuildTarget();
        if (buildTarget == null)
        {
            return base.GetSettings(goalState);
        }

        // With no walkable border cell, _settings are left unchanged and only the base settings
        // are returned.
        Cell walkableAdjCell = buildTarget.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition);

        if (walkableAdjCell != null)
        {
            // Prepare settings for movement to the destination and the item
            _settings.UseYieldPerform = true;
           
            _settings.TargetEntity = buildTarget.ParentAsEntity;
            _settings.ReservedEntity = buildTarget.ParentAsEntity;

            _settings.RequireInRange = true;
            _settings.TargetPosition = walkableAdjCell.WorldPosition;

            // construction specific :) 
            _settings.UseLookTarget = true;
            _settings.LookTarget = buildTarget.ParentAsEntity.Transform.Position;

            _settings.AnimationID = "Mine";
            _settings.AttachPointID = "utility";
            _settings.AttachObjectID = "construction_tool";

            _settings.AudioID = "Audio/FX/sndfx_loop_deconstruct";
            _settings.AudioLoop = true;
            _settings.AudioVolume = 0.2f;
        }

        return base.GetSettings(goalState);
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        this._effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    #region Check Valid Targets
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (GetValidBuildTarget() == null)
        {
            // If zero, return false
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    private CBuildable GetValidBuildTarget()
    {
        List<CBuildable> buildEntities = GameManager.Instance.ConstructionMgr.EntitiesToBeBuild;
        if (buildEntities == null || buildEntities.Count == 0)
        {
            // If zero, return null
            return null;
        }

        foreach (var buildTarget in buildEntities)
        {
            if (IsValidBuildTarget(buildTarget))
            {
                return buildTarget;
            }
        }

        return null;
    }
    
    private bool IsValidBuildTarget(CBuildable b)
    {
        // Finished, missing and destroyed entities are rejected before the reservation check. The
        // colonist-specific check runs last.
        if (b.IsDoneWork() || (b.ParentAsEntity == null || b.ParentAsEntity.Destroyed))
        {
            return false;
        }

        if (!CanReserve(b.ParentAsEntity))
        {
            return false;
        }

        return b.CanBeConstructedBy(Agent.ParentColonist);
    }
    #endregion

    public override void OnMoveToTarget(GOAPActionSettings settings)
    {
        base.OnMoveToTarget(settings);

        if (settings.TargetEntity == null)
        {
            // cant construct structure target is null
            AbortAction();
            return;
        }

        // Check to make sure there is no structure entity at the target position because of 
        // the possibility of a race condition (for instance actionComplete -> this, new structure entity -> actionComplete)
        Cell cellAtConstruct = GameManager.Instance.GetFacilityData().CellAt(settings.TargetPosition);
        if(cellAtConstruct == null)
        {
            AbortAction();
            return;
        }

        // If the planned standing cell now holds a structure, the colonist is rerouted to the
        // target's nearest walkable border cell. If there is none, the action aborts.
        if (cellAtConstruct.GetCellLayer(ECellLayer.Structure).EntityCount > 0)
        {
            cellAtConstruct = settings.TargetEntity.ClosestWalkableBorderCell(Agent.WorldPosition);
            if (cellAtConstruct == null)
            {
                // no walkable adj cell
                AbortAction();
                return;
            }

            settings.TargetPosition = cellAtConstruct.WorldPosition;
        }
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        if (settings.TargetEntity == null || settings.TargetEntity.Destroyed)
        {
            AbortAction();
            yield break;
        }

        CBuildable BuildTarget = settings.TargetEntity.BuildInfo;
        if (BuildTarget == null)
        {
            AbortAction();
            yield break;
        }

        // Each tick waits the agent's work delay, rechecks the target and then rolls a result.
        // Only Success adds work, so 10 work with every roll succeeding takes 10 ticks, and
        // failures add ticks.
        while (!BuildTarget.IsDoneWork())
        {
            yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));

            // Failsafe, just check to see if cell found was null, if so, return failure
            if (settings.TargetEntity == null || settings.TargetEntity.Destroyed)
            {
                AbortAction();
                yield break;
            }

            // Determines if the colonist will work as they are supposed to or if an accident will be made
            Enums.EActionSuccessResult workResult = Agent.ActionSuccessResult(this);
            switch (workResult)
            {
                case EActionSuccessResult.Success:
                    {
                        BuildTarget.AddWork(1f);

                        // Increase experience if all went well
                        Agent.UpdateActionExperience(this, 1f);
                    }
                    break;

                case EActionSuccessResult.Fail:
                    {
                        // A failed roll adds no work but still gives a quarter of the experience.
                        Agent.UpdateActionExperience(this, 0.25f);
                    }
                    break;

                case EActionSuccessResult.CriticalFail:
                    {
                        // A critical fail applies the damage effect and the loop keeps going
                        // rather than aborting.
                        Agent.ParentColonist.ColonistData.AddAttributeEffect("dmg_critfail_construct");
                    }
                    break;
            }
        }

        ActionComplete();
    }
}
