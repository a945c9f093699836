/*
 * Sends a robot colonist that is ready for recycling to a free robot recycler, satisfying
 * "StayAlive". GeneratePreconditions searches for an operational, built, reservable recycler only
 * when the colonist data is a robot marked ready, and stores it on the blackboard. The
 * precondition check requires that entry. GetSettings reserves the recycler and targets its
 * "deconstruct" interact spot, and the coroutine hands the colonist data to the recycler. The
 * action aborts if the robot stops being ready while moving.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class GPActionGetRecycled : GDGOAPAction
{
    private static string targetRecyclerId = "ACTGetRecycled_TargetRecycler";

    public GPActionGetRecycled()
    {
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {

        GDColonistRobot robotInfo = Agent.ParentColonist.ColonistData as GDColonistRobot;

        // Non-robot colonists and robots not yet ready skip the recycler search.
        if(robotInfo == null || !robotInfo.ReadyForRecycle)
        {
            return base.GeneratePreconditions(goalState);
        }
        
        // Find a Recycler
        ERobotRecycler robotRecycler = GetRecycler();
        if(robotRecycler != null)
        {
            Agent.Blackboard.Set(targetRecyclerId, robotRecycler);
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if(Agent.Blackboard.Get(targetRecyclerId) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        ERobotRecycler recycler = Agent.Blackboard.Get(targetRecyclerId) as ERobotRecycler;
        
        if(recycler == null)
        {
            return base.GetSettings(goalState);
        }
        
        // If the recycler has no "deconstruct" spot, reading PointPosition throws; the exception
        // is logged and the partly filled settings are still returned.
        try
        {
            _settings.UseYieldPerform = true;
            _settings.TargetEntity = recycler;
            _settings.ReservedEntity = recycler;
            _settings.RequireInRange = true;
            _settings.InteractSpot = recycler.GetInteractSpot("deconstruct");
            _settings.TargetPosition = _settings.InteractSpot.PointPosition;
        }catch (Exception ex)
        {
            UnityEngine.Debug.LogError(this + " :: Error Getting Settings. Details: " + ex.ToString());
        }
        
        return base.GetSettings(goalState);
    }

    public ERobotRecycler GetRecycler()
    {
        // Recyclers are tried in list order, and the first that is non-null, operational, built
        // and reservable wins.
        List<ERobotRecycler> findRecyclers = MF.Core.GM.WorldMgr.FindFacilityEntities<ERobotRecycler>();
        if(findRecyclers == null || findRecyclers.Count == 0)
        {
            return null;
        }

        foreach (ERobotRecycler recycler in findRecyclers)
        {
            if (recycler == null)
            {
                continue;
            }

            // Is the recycler operational?
            if(!GenUtil.IsEntityOperational(recycler))
            {
                continue;
            }

            //Is it complete?
            if(!GenUtil.IsEntityBuilt(recycler))
            {
                continue;
            }

            // Is it reserved?
            if (!CanReserve(recycler))
            {
                continue;
            }

            return recycler; 
        }

        return null;

    }

    public override void OnMoveToTarget(GOAPActionSettings settings)
    {
        base.OnMoveToTarget(settings);

        // If power went offline? Abort.
        GDColonistRobot robotInfo = Agent.ParentColonist.ColonistData as GDColonistRobot;

        // When the move toward the target is handled, a robot that is no longer ready for
        // recycling aborts the action.
        if(robotInfo != null && !robotInfo.ReadyForRecycle)
        {
            AbortAction();
        }
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        ERobotRecycler recycler = Agent.Blackboard.Get(targetRecyclerId) as ERobotRecycler;
        if (recycler == null)
        {
            AbortAction();
            yield break;
        }

        recycler.RecycleRobot(Agent.ParentColonist.ColonistData);
    }
}
