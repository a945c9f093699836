/*
 * Lets a robot colonist plan and carry out recharging at a recharge station, which satisfies the
 * StayAlive goal. Planning first checks that the robot's power has fallen to its threshold and
 * that a usable station exists. GetSettings then looks up the nearest usable station again,
 * reserves it and points the agent at its "charge" interact spot. Once the agent is there,
 * YieldPerform runs as a coroutine that adds power once per second until the robot is full,
 * healing the colonist and wearing down the station as it goes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GPActionRechage : GDGOAPAction
{
    #region Constructors
    public GPActionRechage() : base() { }
    #endregion
    #region Base Methods
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }
    /// <summary>
    /// Only robots qualify, and only once power is at or below ActionThreshold. A robot at 0.3 with
    /// a threshold of 0.25 will not plan this action.
    /// </summary>
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        GDColonistRobot robotData = Agent.ParentColonist.ColonistData as GDColonistRobot;
        if (robotData == null)
            return false;
        if (robotData.Power.CurrentPercent > robotData.Power.ActionThreshold)
            return false;

        if (GetValidRechargeStation() == null)
            return false;

        return base.CheckProceduralPreconditions(goalState);
    }
    /// <summary>
    /// The station is looked up again here rather than cached, so it can differ from the one found
    /// during the precondition check. If the station has no "charge" spot, the agent still gets the
    /// target and the reservation, but no range or position requirement.
    /// </summary>
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var station = GetValidRechargeStation();
        if (station != null)
        {
            _settings.UseYieldPerform = true;
            _settings.TargetEntity = station;
            _settings.ReservedEntity = station;
            var spot = station.GetInteractSpot("charge");
            if (spot == null)
            {
                return base.GetSettings(goalState);
            }
            _settings.RequireInRange = true;
            _settings.TargetPosition = spot.PointPosition;
            _settings.InteractSpot = spot;
            _settings.AnimationID = "Idle";
        }
        return base.GetSettings(goalState);
    }
    #endregion
    #region Methods
    /// <summary>
    /// Candidates are sorted by straight-line distance from each station's primary cell to the
    /// agent. The first one that is built, operational and reservable, and has a walkable border
    /// cell for the agent, is returned. Null means no station qualifies.
    /// </summary>
    ERobotRechargeStation GetValidRechargeStation()
    {
        var rechargeStations = GameManager.Instance.WorldMgr.FindFacilityEntities<ERobotRechargeStation>();
        if (rechargeStations == null || rechargeStations.Count == 0)
            return null;
        rechargeStations = rechargeStations.Where(c => c != null).OrderBy(c => Vector3.Distance(c.PrimaryCell.WorldPosition, Agent.WorldPosition)).ToList();
        foreach (var station in rechargeStations)
        {
            if (!GenUtil.IsEntityBuilt(station) || !GenUtil.IsEntityOperational(station))
                continue;
            if (!CanReserve(station))
                continue;
            // make sure we can actually reach the station
            if(station.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
                continue;
            return station;
        }
        return null;
    }
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        var robot = Agent.ParentColonist.ColonistData as GDColonistRobot;
        var cs = settings.TargetEntity as ERobotRechargeStation;
        if (robot == null || cs == null)
        {
            AbortAction();
            yield break;
        }
        // Each pass takes one second. Suppose full power were 100, RechargeRate were 5 and the
        // robot held 40: power is full after 12 passes, and the station takes 0.2 damage on each
        // of the 11 passes before that.
        while (true)
        {
            // A station that stops operating ends the action as complete rather than aborted, so
            // the robot keeps whatever charge it has gained.
            if (!GenUtil.IsEntityOperational(cs))
            {
                ActionComplete();
                break;
            }
            float newValue = robot.Power.CurrentRaw + cs.RechargeRate;
            robot.Power.SetCurrentValue(newValue); // set direct, don't use modifier
            if (Agent.ParentColonist.ColonistData.Health != null && Agent.ParentColonist.ColonistData.Health.CurrentPercent < 1f)
                Agent.ParentColonist.ColonistData.Health.IncrementValue(1f); // restore to health too
            if (robot.Power.CurrentPercent >= 1.0f)
            {
                ActionComplete();
                break;
            }
            cs.TakeDamage(0.2f);
            yield return new YTWaitForSeconds(1.0f);
        }
    }
    #endregion
}
