/*
 * Runs a surface vehicle's explore-POI order. On start it finds the vehicle's expedition and
 * waypoint component. If no waypoints exist, it opens tile selection limited to tiles holding an
 * ESurfacePOI and shows the route distance in a control tip that updates as the route changes.
 * When selection ends, or at once if waypoints were already set, the tip is hidden and the
 * vehicle's GOAP agent is limited to the action_vehicleexplorepoi action. Stopping or completing
 * clears the waypoints, cancels movement, drops the event subscriptions and empties the allowed
 * action list.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class CVehicleActionExplorePOI : CVehicleAction
{
	CNavAgent               _nav;
	NavPathPreview          _pathPreview;
	CSurfaceUnitWaypoints   _waypointsComp;
	ESurfaceVehicle			_vehicle;
	UIFacManagerSectionPlanetMap	_planetMapUI;
	GDExpedition			_expedition;
	CSurfaceUnitWaypoints	_waypoints;
	bool					_selectionFinished;
	PlanetMapTile			_nextTargetTile;
	bool					_selectionMode;

	public override void OnActionStarted()
	{
		base.OnActionStarted();

		// The cast gives null when the parent isn't an ESurfaceVehicle, and the method then
		// returns with nothing set up.
		_vehicle = _parent as ESurfaceVehicle;
		_waypointsComp = _vehicle.FindComponent<CSurfaceUnitWaypoints>();
		if (_vehicle == null)
			return;

		// A vehicle with no expedition logs an error and returns, so no selection or agent setup
		// happens.
		_expedition = MF.Core.GM.PlanetMap.GetExpeditionForVehicle(_vehicle.VehicleData);
		if (_expedition == null)
		{
			Debug.LogError(this + " :: Error Getting Expedition From Vehicle Data!");
			return;
		}

        //init the waypoint selection system
        _selectionFinished = false;
        // Both _waypoints and _waypointsComp come from FindComponent on the same parent. The tip
        // text reads the distance from _waypointsComp, and the events are subscribed through
        // _waypoints.
        _waypoints = _parent.FindComponent<CSurfaceUnitWaypoints>();
        if (_waypoints == null)
        {
			Debug.LogError(this + " :: Error Starting Action. Missing CSurfaceUnitWaypoints");
            StopAction();
            return;
        }

        //If we have waypoints just go onto moving. otherwise allow the player to select
        if (_waypoints.Waypoints.Count == 0)
        {
            // The filter passes only tiles with at least one POI entity, and the second predicate
            // accepts every tile.
            _waypoints.StartSelectionMode(true, waypointFilterFunc, b => true);
            _waypoints.CBTotalDistanceChanged += OnWaypointDistanceChanged;
            _waypoints.CBSelectionFinished += OnTileSelectionFinished;

			MF.Core.GM.PlanetMapUI.ShowControlTipInfo(ExtString.Translate("uisecselectpois.selectinfo.label", 
				NumUtil.SurfaceDistanceToRealWorldStr(_waypointsComp.TotalDistance)));
        }
        else
        {
			// The handler ignores its argument, so null is passed when existing waypoints skip
			// selection.
			OnTileSelectionFinished(null);
		}
    }

	void OnWaypointDistanceChanged(CSurfaceUnitWaypoints waypoints)
	{
		MF.Core.GM.PlanetMapUI.ShowControlTipInfo(ExtString.Translate("uisecselectpois.selectinfo.label", 
			NumUtil.SurfaceDistanceToRealWorldStr(_waypointsComp.TotalDistance)));
	}


	/// <summary>
	/// Unsubscribes itself so a later selection finish can't run it again. The distance handler
	/// stays attached until CleanUp.
	/// </summary>
	void OnTileSelectionFinished(Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>> obj)
	{
		_selectionFinished = true;
		_waypoints.CBSelectionFinished -= OnTileSelectionFinished;

		MF.Core.GM.PlanetMapUI.HideControlTipInfo();

        List<GDGOAPAction> available = new List<GDGOAPAction>
		{
			Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("action_vehicleexplorepoi") as GDGOAPAction
		};
		// With a one-item list this is the only action the agent may pick until CleanUp sets an
		// empty list.
		_vehicle.AIController.GOAPAgent.SetAllowableActions(available);
	}

	/// <summary>
	/// Returns true at the first POI found, so a tile with no entities gives false.
	/// </summary>
	bool waypointFilterFunc(PlanetMapTile tile)
	{
		foreach(PlanetEntity e in tile.Entities)
		{
			if (e is ESurfacePOI)
				return true;
		}
		return false;
	}

	public override void OnActionStopped()
	{
		base.OnActionStopped();
		CleanUp();
	}
	public override void OnActionComplete()
	{
		base.OnActionComplete();
		CleanUp();
	}

	/// <summary>
	/// Shared by stop and complete. Clearing the waypoints means the next start goes back to
	/// selection mode, and removing a handler that isn't attached does nothing.
	/// </summary>
	void CleanUp()
	{
		Running = false;
		_vehicle.NavAgent.CancelMovement();
		_waypoints.ClearWaypoints();
		_waypoints.CBTotalDistanceChanged -= OnWaypointDistanceChanged;
		_waypoints.CBSelectionFinished -= OnTileSelectionFinished;
		_selectionFinished = false;
		_vehicle.AIController.GOAPAgent.SetAllowableActions(new List<GDGOAPAction>());
	}

	/// <summary>
	/// For every ESurfacePOI on the vehicle's current tile, this starts its story and routes both
	/// exit and finish to OnStoryExit.
	/// </summary>
	void OnMovementComplete(CNavAgent nav)
	{
		//Start the story of each POI on the active tile
		foreach(PlanetEntity entity in _vehicle.ActiveTile.Entities)
		{
			ESurfacePOI poi = entity as ESurfacePOI;
			if (poi != null)
			{
				GDStory story = poi.StartStory(_vehicle);
				story.CBStoryExited += OnStoryExit;
				story.CBStoryFinished += OnStoryExit;
			}
		}
	}

	/// <summary>
	/// Removes both subscriptions, so whichever story event fires first, this runs only once per
	/// story.
	/// </summary>
	void OnStoryExit(GDStory story)
	{
		story.CBStoryExited -= OnStoryExit;
		story.CBStoryFinished -= OnStoryExit;
		_waypointsComp.RemoveWaypoint(_nextTargetTile);
		_nextTargetTile = null;
	}
}
