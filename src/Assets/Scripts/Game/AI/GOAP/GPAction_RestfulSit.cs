/*
 * Gives a colonist a chance to sit on a free, reachable seat for a few seconds. This produces the
 * Relaxed state that GPActionRelax requires and leaves a relaxed attribute effect afterwards.
 * GetSettings sends the agent to the seat's interact spot. The coroutine then plays the sit-down
 * animation, holds the sitting pose and plays the stand-up animation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GPActionRestfulSit : GDGOAPAction
{
    #region Constructors
    public GPActionRestfulSit() : base()
    {

    }
    #endregion
    #region Base Methods
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("Relaxed", true);
        return base.GetEffects(goalState);
    }
    /// <summary>
    /// A 20 percent roll gates the action, so even when a free seat exists it is offered on roughly
    /// one check in five.
    /// </summary>
    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        bool chance = NumUtil.RandomChanceTriggerPercentThreadSafe(20f);
        if (!chance || GetValidSeatSpot() == null)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }
    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var targetSpot = GetValidSeatSpot();
        if (targetSpot != null)
        {
            _settings.TargetEntity = targetSpot.ParentAsEntity;
            _settings.UseYieldPerform = true;
            _settings.InteractSpot = targetSpot;
            _settings.AnimationID = "BenchSit";
            _settings.RequireInRange = true;
            _settings.TargetPosition = targetSpot.PointPosition;
        }
        return base.GetSettings(goalState);
    }
    /// <summary>
    /// Seats are sorted nearest-first by transform position. The first spot on a built seat that is
    /// neither reserved nor occupied, and that the nav agent can path to, is returned.
    /// </summary>
    CInteractSpot GetValidSeatSpot()
    {
        var seats = GameManager.Instance.WorldMgr.FindFacilityEntities<ESeatEntity>();
        if (seats == null || seats.Count == 0)
            return null;
        // sort by distance
        seats = seats.OrderBy(e => Vector3.Distance(e.Transform.Position, Agent.WorldPosition)).ToList();
        foreach (var seat in seats)
        {
            if (seat == null || !GenUtil.IsEntityBuilt(seat))
                continue;
            var seatSpots = seat.GetInteractSpots();
            if (seatSpots == null || seatSpots.Count == 0)
                continue;
            foreach (var spot in seatSpots)
            {
                // is not reserved
                if (spot.Reserved || spot.Occupied)
                    continue;
                // and we can still get there
                if (Agent.ParentColonist.NavAgent.IsPathPossible(spot.PointPosition, false))
                    return spot;
            }
        }
        return null;
    }
    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        yield return new YTPlayAndWaitAnimation(Agent.ParentColonist, "StandToSitBench");
        Agent.AnimComp.Play("BenchSit", 0f, 1f);
        // The hold is counted in whole seconds. A roll of 7.3 gives 8 one-second waits, because 7
        // is still below 7.3, and the effect is added only after the full hold.
        float totalSitTime = UnityEngine.Random.Range(5.0f, 10.0f);
        float activeSitTime = 0.0f;
        float destressAmt = Mathf.Max(0.5f, 1f + Agent.ParentColonist.PrimaryCell.DecorLevel);
        while(activeSitTime < totalSitTime)
        {
            yield return new YTWaitForSeconds(1.0f);
            activeSitTime += 1.0f;
        }
        Agent.ParentColonist.ColonistData.AddAttributeEffect("ae_relaxed_satdown");
        yield return new YTPlayAndWaitAnimation(Agent.ParentColonist, "SitToStandBench");
        ActionComplete();
    }
    #endregion
    #region Methods
    #endregion
}
