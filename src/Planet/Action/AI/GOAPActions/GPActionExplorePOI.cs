/*
 * Sends a surface vehicle to the tile of its first waypoint, plays the story of a point of
 * interest there, and then clears that waypoint. GeneratePreconditions records the tile and the
 * POI on the blackboard, and CheckProceduralPreconditions needs both. GetSettings moves toward the
 * tile, and YieldPerform starts the story and polls until a story callback sets a shared flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GPActionExplorePOI : GDGOAPAction
{
    const string BB_POI_TARGETTILE = "ACTSurfaceExplorePOI_TargetTile";
    const string BB_POI_TARGETPOI = "ACTSurfaceExplorePOI_TargetPOI";

    /// <summary>
    /// Set by OnStoryComplete from the story callbacks and polled by YieldPerform; it is reset
    /// before each story starts.
    /// </summary>
    bool _storyComplete = false;

    public GPActionExplorePOI() : base() { }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        var vehicle = Agent.Parent as ESurfaceVehicle;

        if(vehicle != null)
        {
            var waypoints = vehicle.FindComponent<CSurfaceUnitWaypoints>();

            if (waypoints != null && waypoints.Waypoints.Count > 0)
            {
                // Only the first waypoint entry is considered.
                var targetTile = waypoints.Waypoints.FirstOrDefault().Key;
                Agent.Blackboard.Set(BB_POI_TARGETTILE, targetTile);

                // Set target POI
                foreach (var entity in targetTile.Entities)
                {
                    // If the tile holds several POIs the loop keeps overwriting the key, so the
                    // last one enumerated becomes the target.
                    var poi = entity as ESurfacePOI;
                    if (poi != null)
                        Agent.Blackboard.Set(BB_POI_TARGETPOI, poi);
                }
            }
        }

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        if(Agent.Blackboard.Get(BB_POI_TARGETTILE) == null ||
            Agent.Blackboard.Get(BB_POI_TARGETPOI) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        var targetTile = Agent.Blackboard.Get(BB_POI_TARGETTILE) as PlanetMapTile;
        if(targetTile != null)
        {
            _settings.UseYieldPerform = true;
            _settings.TargetPosition = targetTile.WorldCoords3;
            _settings.RequireInRange = true;
        }

        return base.GetSettings(goalState);
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        var targetTile = Agent.Blackboard.Get(BB_POI_TARGETTILE) as PlanetMapTile;
        var targetPOI = Agent.Blackboard.Get(BB_POI_TARGETPOI) as ESurfacePOI;
        var vehicle = Agent.Parent as ESurfaceVehicle;
        var waypoints = vehicle.FindComponent<CSurfaceUnitWaypoints>();

        if (targetTile == null || vehicle == null || waypoints == null ||
            waypoints.Waypoints.Count == 0)
        {
            AbortAction();
            yield break;
        }

        // Start Story
        if(targetPOI == null)
        {
            AbortAction();
            yield break;
        }

        _storyComplete = false;
        var story = targetPOI.StartStory(vehicle);
        // Either finishing or exiting the story ends the wait, which checks the flag once per
        // second.
        story.CBStoryFinished += OnStoryComplete;
        story.CBStoryExited += OnStoryComplete;

        while(!_storyComplete)
        {
            yield return new YTWaitForSeconds(1f);
        }

        waypoints.RemoveWaypoint(targetTile);
        // Clearing the last waypoint starts the CVehicleActionDock action on the vehicle.
        if (waypoints.Waypoints.Count == 0)
        {
            vehicle.StartAction("CVehicleActionDock");
        }

        ActionComplete();
    }

    void OnStoryComplete(GDStory story)
    {
        _storyComplete = true;
    }
}
