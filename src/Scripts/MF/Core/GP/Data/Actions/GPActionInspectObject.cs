/*
 * Sends a colonist to work on a structure until its reliability reaches a level set by the
 * colonist's technician job level. CheckProceduralPreconditions asks the world manager for a
 * candidate and stores it on the blackboard. PostPlanSetup removes it from the shared inspection
 * pool, and AbortAction puts it back. During YieldPerform the reliability change rate is paused,
 * and the paused component is remembered so that an abort can resume it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

/// <summary>
/// The action for inspecting objects to increase Durability and the InspectionTime
/// of the object.
/// </summary>
public class GPActionInspectObject : GDGOAPAction
{
    private static string BB_OBJECTFORINSPECT_ID = "ACTInspectObject_ObjectToInspect";
    /// <summary>
    /// Reliability whose change rate YieldPerform has paused. It is non-null only while the work
    /// loop runs, so AbortAction knows what to resume.
    /// </summary>
    private CReliability _pausedReliability;

    public GPActionInspectObject()
    {
        
    }

    public override string ActionDescription()
    {
        EStructure objForInspect =
            Agent.Blackboard.Get(BB_OBJECTFORINSPECT_ID) as EStructure;
        if (objForInspect == null)
        {
            return DisplayName;
        }
        return String.Format(Description, objForInspect.DisplayName);
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // The target is chosen here, during the procedural check, and overwrites any earlier
        // blackboard value.
        EStructure objForInspect = GM.WorldMgr.GetValidObjectForInspection(Agent.ParentColonist);
        if (objForInspect == null)
        {
            return false;
        }

        Agent.Blackboard.Set(BB_OBJECTFORINSPECT_ID, objForInspect);
        return base.CheckProceduralPreconditions(goalState);
    }

    public override void AbortAction()
    {
        EStructure objForInspect =
            Agent.Blackboard.Get(BB_OBJECTFORINSPECT_ID) as EStructure;
        // Returning the object to the pool lets another colonist claim it after this one gives up.
        GM.WorldMgr.AddObjectForInspection(objForInspect);
        if (_pausedReliability != null)
        {
            _pausedReliability.ReliabilityAttribute.ResumeChangeRate();
            _pausedReliability = null;
        }
        base.AbortAction();
    }

    /// <summary>
    /// Runs once a plan is chosen. From then on, the object stays out of the pool unless
    /// AbortAction returns it.
    /// </summary>
    public override void PostPlanSetup(GOAPActionSettings settings)
    {
        base.PostPlanSetup(settings);
        EStructure objForInspect =
            Agent.Blackboard.Get(BB_OBJECTFORINSPECT_ID) as EStructure;
        //We've claimed the object. Other colonists can't pick it up.
        GM.WorldMgr.RemoveObjectForInspection(objForInspect);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        EStructure objForInspect =
            Agent.Blackboard.Get(BB_OBJECTFORINSPECT_ID) as EStructure;
        if (objForInspect != null)
        {
            _settings.TargetEntity = objForInspect;
            _settings.RequireInRange = true;
            // The colonist stands on the closest walkable border cell and faces the structure,
            // with a construct animation, an attached torch and a looping blowtorch sound.
            _settings.TargetPosition = objForInspect.ClosestWalkableBorderCell(Agent.WorldPosition).WorldPosition;
            _settings.ReservedEntity = objForInspect;
            //turn to look at the worked on object
            _settings.UseLookTarget = true;
            _settings.LookTarget = objForInspect.Transform.Position;
            _settings.UseYieldPerform = true;

            _settings.AnimationID = "Construct";
            _settings.AttachPointID = "utility";
            _settings.AttachObjectID = "builder_torch";
            _settings.AudioID = "Audio/FX/sndfx_loop_blowtorch";
            _settings.AudioLoop = true;
            _settings.AudioVolume = 0.22f;
        }
        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        if (settings.TargetEntity == null || settings.TargetEntity.Destroyed)
        {
            AbortAction();
            yield break;
        }

        EStructure inspectTarget = _settings.TargetEntity as EStructure;
        if (inspectTarget == null)
        {
            AbortAction();
            yield break;
        }
        //The things that change based on the action status:
        CReliability durability = inspectTarget.FindComponent<CReliability>();

        // The level is truncated to an integer before dividing: level 3 with a cap of 10 gives a
        // reliability target of 0.3.
        float jobLvl = (int) Agent.ParentColonist.ColonistData.JobRolesController.JobRoleLevel("prof_technician");
        float maxReliability = jobLvl / Agent.ParentColonist.ColonistData.JobLevelCap;
        
        durability.ReliabilityAttribute.PauseChangeRate();
        _pausedReliability = durability;
        // If reliability already meets the target, the loop is skipped and only the inspection
        // time is updated.
        while (durability.ReliabilityPercent < maxReliability)
        {
            yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));
            var successResult = Agent.ActionSuccessResult(this);
            // A success raises reliability by 1, a critical fail costs the structure 5% damage,
            // and a fail changes nothing. Experience is granted on every tick whatever the result.
            switch (successResult)
            {
                case Enums.EActionSuccessResult.Fail:
                {
                    break;
                }
                case Enums.EActionSuccessResult.Success:
                {
                    durability.Increment(1.0f);
                    break;
                }
                case Enums.EActionSuccessResult.CriticalFail:
                {
                    //damage inspected object
                    inspectTarget.TakeDamagePercent(0.05f);
                    break;
                }
                
            }
            Agent.UpdateActionExperience(this, 1.0f);
            
        }
        // Resuming and clearing happen before completion, matching what AbortAction does on an
        // early exit.
        durability.ReliabilityAttribute.ResumeChangeRate();
        _pausedReliability = null;
        //Update the Inspection Time once the Durability value is close to being maxed.
        durability.UpdateInspectionTime(); 
        
        ActionComplete();
    }
}
