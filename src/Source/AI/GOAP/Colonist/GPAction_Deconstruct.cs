using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colonist will deconstruct an entity over a period of time until its no longer placed in the world
/// </summary>
public class GPActionDeconstruct : GDGOAPAction
{
    private static string deconstructTargetId = "ACT_Deconstruct_DeconstructTarget";

    public GPActionDeconstruct() : base()
    {}

    public override string ActionDescription()
    {
        if (_settings.TargetEntity == null)
        {
            return Name;
        }

        return string.Format(Description, _settings.TargetEntity.DisplayName);
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        GameEntity buildTarget = GetValidDeconstructTarget();
        if (buildTarget != null)
        {
            // The target is written only when one is found. CheckProceduralPreconditions and
            // GetSettings read it from the blackboard.
            Agent.Blackboard.Set(deconstructTargetId, buildTarget);
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if (Agent.Blackboard.Get(deconstructTargetId) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    private GameEntity GetValidDeconstructTarget()
    {
        // Candidates come from the agent's memory state, and the first reservable one is taken.
        List<GameEntity> deconstructTargets = Agent.Memory.State.Get("DeconstructTargets") as List<GameEntity>;
        if (deconstructTargets == null || deconstructTargets.Count == 0)
        {
            return null;
        }

        foreach (GameEntity des in deconstructTargets)
        {
            if (!CanReserve(des))
            {
                continue;
            }

            return des;
        }

        return null;
    }

    /// <summary>
    /// Gets the settings used by the post perform method to perform this action.
    /// </summary>
    /// <param name="goalState"></param>
    /// <returns>The settings.</returns>
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        GameEntity desconstructTarget = Agent.Blackboard.Get(deconstructTargetId) as GameEntity;
        
        if (desconstructTarget == null)
        {
            return base.GetSettings(goalState);
        }

        // Deconstructing Specific
        _settings.AnimationID = "Mine";
        _settings.AttachPointID = "utility";
        _settings.AttachObjectID = "deconstruct_tool";

        _settings.AudioID = "Audio/FX/sndfx_loop_deconstruct";
        _settings.AudioVolume = 0.25f;
        _settings.AudioLoop = true;
        
        // Prepare settings for movement to the destination and the item
        _settings.TargetEntity = desconstructTarget;
        _settings.UseYieldPerform = true;
        _settings.ReservedEntity = desconstructTarget;
        _settings.RequireInRange = true;
        // The colonist stands on the target's walkable border cell closest to the agent.
        _settings.TargetPosition = desconstructTarget.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;

        // look at for decon
        _settings.UseLookTarget = true;
        _settings.LookTarget = desconstructTarget.Transform.Position;

        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        if (settings.TargetEntity == null || settings.TargetEntity.Destroyed)
        {
            AbortAction();
            yield break;
        }

        // The target is held in a local so the cancel branch can still add work back after
        // settings.TargetEntity has gone null.
        GameEntity target = settings.TargetEntity;

        // Remove work over time
        while (target.BuildInfo.WorkCompleted > 0f)
        {
            float workTime = Agent.ActionWorkTimeDelay(this);
            yield return new YTWaitForSeconds(workTime);

            // If a colonist deconstruct the model and the player cancels the deconstruct after the colonist has reserved it
            // what do we do to colonist? - abort work since target entity is now null
            if (settings.TargetEntity == null || settings.TargetEntity.Destroyed || 
                !Singleton<GameManager>.Instance.SelectionMgr.IsEntitySelectedFor(settings.TargetEntity, SelectionManager.EMultiSelectType.Deconstruction))
            {
                // if the deconstruction target is cancelled then add the work amount back to the original entity
                target.BuildInfo.AddWork(target.BuildInfo.WorkAmount);

                AbortAction();
                yield break;
            }

            target.BuildInfo.RemoveWork(1f);

            // Increase experience
            Agent.UpdateActionExperience(this, 1f);
        }
        
        // BuildInfo.Deconstruct runs before Destroy, while the entity still exists.
        settings.TargetEntity.BuildInfo.Deconstruct();
        settings.TargetEntity.Destroy();

        ActionComplete();
    }
}
