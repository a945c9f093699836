/*
 * Runs a harvest order for one resource tile. On start, if the vehicle has no waypoints, it opens
 * selection mode limited to tiles holding an ESurfaceResource and shows a distance tip. When
 * selection ends with a waypoint, the first resource on the first waypoint tile becomes the
 * target, the selection handlers and tip are removed, and the GOAP agent is limited to the harvest
 * and deposit actions. Each running tick then completes the order once the waypoints are gone, or
 * once the inventory is empty and the target has nothing left up to the max depth. Stop and
 * complete share Cleanup.
 */
using System.Xml;
using System.Collections.Generic;

using UnityEngine;
using System;
using System.Linq;

public class CVehicleActionMineTile : CVehicleAction
{
    CSurfaceUnitWaypoints	_waypoints;
	ESurfaceVehicle			_vehicle;
	ESurfaceResource		_targetResource;
	/// <summary>
	/// Set only from the max_depth XML element in SetFromXml. It keeps the enum's default when that
	/// element is absent.
	/// </summary>
	Enums.ESurfaceResDepth			_maxharvestDepth;
    bool					_selectionFinished;

    #region Event Overrides
    public override void OnActionStarted()
    {
        base.OnActionStarted();

        //init the waypoint selection system
        _selectionFinished = false;
        _waypoints = _parent.FindComponent<CSurfaceUnitWaypoints>();
        if (_waypoints == null)
        {
			Debug.LogError(this + " :: Error Starting Action. Missing CSurfaceUnitWaypoints");
            StopAction();
            return;
        }

		_vehicle = _parent as ESurfaceVehicle;

        //If we have waypoints just go onto mining straight away. otherwise allow the player to select
        if (_waypoints.Waypoints.Count == 0)
        {
            // Only tiles holding a resource pass the filter. The final 1 is passed through
            // unchanged to selection mode.
            _waypoints.StartSelectionMode(true, waypointFilterFunc, b => true, 1);
            _waypoints.CBTotalDistanceChanged += OnWaypointDistanceChanged;
            _waypoints.CBSelectionFinished += OnTileSelectionFinished;
            MF.Core.GM.PlanetMapUI.ShowControlTipInfo(ExtString.Translate("uisecselectminetile.selectinfo.label", 
				NumUtil.SurfaceDistanceToRealWorldStr(_waypoints.TotalDistance)));
        }
        else
        {
            // The argument is unused, so null is passed when waypoints already exist.
            OnTileSelectionFinished(null);
        }
    }

	void OnWaypointDistanceChanged(CSurfaceUnitWaypoints waypoints)
	{
		MF.Core.GM.PlanetMapUI.ShowControlTipInfo(ExtString.Translate("uisecselectminetile.selectinfo.label", 
			NumUtil.SurfaceDistanceToRealWorldStr(_waypoints.TotalDistance)));
	}

    void OnTileSelectionFinished(Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>> obj)
    {
		//No Waypoints Selecteds, Abort
		if (_waypoints.Waypoints.Count == 0)
		{
			MF.Core.GM.PlanetMapUI.HideControlTipInfo();
			ActionComplete();
			return;
		}

		//otherwise grab the target resource
		foreach(var entity in _waypoints.Waypoints.First().Key.Entities)
		{
			if (entity is ESurfaceResource)
			{
				_targetResource = entity as ESurfaceResource;
				break;
			}
		}

		// Set only once a tile is chosen, which keeps OnActionRunning's completion checks off
		// during selection.
		_selectionFinished = true;
		_waypoints.CBTotalDistanceChanged -= OnWaypointDistanceChanged;
		_waypoints.CBSelectionFinished -= OnTileSelectionFinished;
		MF.Core.GM.PlanetMapUI.HideControlTipInfo();

		//set up the vehicle agent
        List<GDGOAPAction> available = new List<GDGOAPAction>
		{
			Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("action_vehicleharvestresource") as GDGOAPAction,
			Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("action_vehicledeposititems") as GDGOAPAction
		};
		_vehicle.AIController.GOAPAgent.SetAllowableActions(available);
	}

	bool waypointFilterFunc(PlanetMapTile tile)
	{
		foreach(PlanetEntity e in tile.Entities)
		{
			if (e is ESurfaceResource)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Exposes the depth limit read from XML, which also bounds the resource check in
	/// OnActionRunning.
	/// </summary>
	public Enums.ESurfaceResDepth MaxHarvestDepth
	{
		get { return _maxharvestDepth; }
	}

    public override void OnActionComplete()
    {
        base.OnActionComplete();
		Cleanup();

    }

    public override void OnActionStopped()
    {
        base.OnActionStopped();
		Cleanup();
    }


	public override void OnActionRunning()
	{
		base.OnActionRunning();

		//completion cehcks
		if (_selectionFinished)
		{
			// With no waypoints left, the action ends.
			if (_waypoints.Waypoints.Count == 0)
			{
				ActionComplete();
				return;
			}

			// Both conditions must hold. With 0 resource left up to the depth but 3 items still
			// carried, the action keeps running until the inventory is empty.
			if (_vehicle.Inventory.ItemInventory.Empty)
			{
				if (_targetResource == null 
					|| _targetResource.Harvestable.ResourceAmountUpToDepth(_maxharvestDepth) <= 0)
				{
					ActionComplete();
				}
			}
		}
	}

	/// <summary>
	/// Clears the waypoints, so a later start returns to selection mode. It also empties the
	/// agent's allowed actions.
	/// </summary>
	void Cleanup()
	{
		Running = false;
		_vehicle.NavAgent.CancelMovement();
		_waypoints.ClearWaypoints();
		_waypoints.CBTotalDistanceChanged -= OnWaypointDistanceChanged;
		_waypoints.CBSelectionFinished -= OnTileSelectionFinished;
		_selectionFinished = false;
		_vehicle.AIController.GOAPAgent.SetAllowableActions(new List<GDGOAPAction>());
	}
	#endregion

    #region Xml Saving and Loading
    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
            return false;

		object ehrdval;
		// If max_depth is missing or doesn't parse as the enum, the field keeps its value and the
		// load still succeeds.
		if (XmlUtil.XmlNodeEnumValue(element, "max_depth", typeof(Enums.ESurfaceResDepth), out ehrdval))
			_maxharvestDepth = (Enums.ESurfaceResDepth)ehrdval;

        return true;
    }
    #endregion
}
