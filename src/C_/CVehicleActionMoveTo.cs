/*
 * Moves a surface vehicle to a tile. A normal start waits for the player: the planet map shows a
 * move-to cursor, hovering previews the path, and a click sets the vehicle's target location and
 * listens for the nav agent's complete or failed callback, either of which completes the action.
 * Selecting another entity before moving begins stops it. While running, progress follows the nav
 * agent's remaining distance, and movement pauses during recharge. A save stores the path's end
 * position, and loading keeps the tile under it so movement restarts without player input.
 */
using System;

using UnityEngine;
using System.Diagnostics;
using System.Xml;

public class CVehicleActionMoveTo : CVehicleAction
{
	/// <summary>
	/// Found in OnActionStarted and null before it. Handlers that run earlier have nothing to work
	/// with.
	/// </summary>
	CNavAgent	nav;
	ESurfaceVehicle _vehicle;
	/// <summary>
	/// Tile restored from a save. OnActionStarted uses it and then sets it to null.
	/// </summary>
	PlanetMapTile   _loadedTargetTile;

	public CVehicleActionMoveTo()
	{
	}

	public override bool CanStartAction()
	{
		return base.CanStartAction();
	}

	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();
		_vehicle = _parent as ESurfaceVehicle;

		// Template objects skip the loading hook, as they never enter the game world.
		if (_parent.IsTemplateObject)
			return;

		//if we're in the process of loading it means our target entity was cleared 
		//when we added ourselves to the vehicle and we momentarily have no pos. We'll wait until we're fully in the game world then 
		//continue setting our move_to action running
		if (MF.Core.GM.GameMgr.Mode == GameMode.LoadingWorld)
			MF.Core.GM.GameMgr.CBGameModeChanged += OnGameModeChanged;
	}

    /// <summary>
    /// Runs once and unsubscribes itself whatever the new mode is. Only a switch to GameWorld with
    /// a loaded tile restarts the action.
    /// </summary>
    private void OnGameModeChanged(GameMode mode)
    {
        if (mode == GameMode.GameWorld && _loadedTargetTile != null)
			StartAction(true);
		MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;
	}

	public override void OnActionStarted()
	{
		base.OnActionStarted();

		//grab our nav comopnent
		nav = _parent.FindComponent<CNavAgent>();

		//if we have an oaded target tile then kick off our movement
		if (_loadedTargetTile != null)
		{
			// The load path skips player selection and heads straight for the saved tile.
			StartMovement(_loadedTargetTile);
			_loadedTargetTile = null;
		}
		else
		{
			//otherwise set the map hover cursor back to the move to look and listen for tile clicks
			UIFacManagerSectionPlanetMap map = MF.Core.GM.PlanetMapUI;
			map.SetHoverCursor(ESurfaceHoverTileCursor.MoveTo);
			map.CBMapTileClicked += OnMapTileClicked;
			map.CBHoverTileChanged += OnMapHoverTileChanged;
			MF.Core.GM.SelectionMgr.RegisterSelectionChangedCB(OnSelectionChanged);
			// No power is drawn while waiting for a click; StartMovement turns the drain on.
			ConsumePower = false;
		}
	}

	#region Event Handlers
    /// <summary>
    /// Any selection change unsubscribes this handler. Selecting another entity while not moving
    /// cancels the order, and reselecting the vehicle keeps it.
    /// </summary>
    void OnSelectionChanged(GameEntity entity)
    {
        if (entity != _parent && !nav.IsMoving)
			StopAction();

		MF.Core.GM.SelectionMgr.UnregisterSelectionChangedCB(OnSelectionChanged);
	}


	/// <summary>
	/// Undoes the setup from either start path. Removing handlers that were never added does
	/// nothing.
	/// </summary>
	public override void OnActionStopped()
	{
		base.OnActionStopped();
		if (nav != null)
			nav.HidePreviewPath();

		Running = false;
		UIFacManagerSectionPlanetMap map = MF.Core.GM.PlanetMapUI;
		map.SetHoverCursor(ESurfaceHoverTileCursor.Normal);
		map.CBMapTileClicked -= OnMapTileClicked;
		map.CBHoverTileChanged -= OnMapHoverTileChanged;

		if (nav != null)
		{
			nav.CBPathMoveComplete -= OnMoveComplete;
			nav.CBPathMoveFailed -= OnMoveComplete;
			nav.CancelMovement();
		}
	}

	private void OnMapHoverTileChanged(PlanetMapTile tile)
	{
		// Asks the nav agent to preview a path to the hovered tile's centre.
		nav.PreviewPath(tile.WorldCoords3);
	}

	private void OnMapTileClicked(PlanetMapTile tile)
	{
		// The click and hover listeners are removed before anything else, so a second click can't
		// start another move.
		nav.HidePreviewPath();

		MF.Core.GM.PlanetMapUI.SetHoverCursor(ESurfaceHoverTileCursor.Normal);
		MF.Core.GM.PlanetMapUI.CBMapTileClicked -= OnMapTileClicked;
		MF.Core.GM.PlanetMapUI.CBHoverTileChanged -= OnMapHoverTileChanged;

		//make sure we have a valid tile
		if (tile == null)
		{
			Running = false;
			return;

		}

		//make sure we can still move
		if (nav == null)
		{
			Running = false;
			return;
		}

		StartMovement(tile);
		
	}

	void StartMovement(PlanetMapTile tile)
	{
		if (_vehicle == null)
		{
			UnityEngine.Debug.Log("Vehicle Is null!");
			StopAction();
			return;
		}

		if (tile == null)
		{
			UnityEngine.Debug.Log("Tile Is null!");
			StopAction();
			return;
		}
		ConsumePower = true;
		// The vehicle's own target-location call drives the movement, and this action only listens
		// for how it ends.
		_vehicle.SetTargetLocation(tile.WorldCoords3);
		nav.CBPathMoveComplete += OnMoveComplete;
		// A failed path is treated like a finished one: both complete the action.
		nav.CBPathMoveFailed += OnMoveComplete;
	}

	public override void OnActionRunning()
	{
		base.OnActionRunning();

		if (nav == null)
		{
			UnityEngine.Debug.Log("Nav Is null!");
			StopAction();
			return;
		}

		// Example: with a total of 200 and 50 remaining, progress is 1 - 0.25 = 0.75.
		Progress = 1f - (nav.DistanceRemaining / nav.TotalDistance);

		// The nav agent is paused while recharging and unpaused once recharge ends. The
		// UnpauseMovement check stops it from being called every tick.
		if (PausedForRecharge)
			nav.PauseMovement();
		else if (nav.PathPaused)
			nav.UnpauseMovement();
	}

	void OnMoveComplete(CNavAgent nav)
	{
		nav.CBPathMoveComplete -= OnMoveComplete;
		nav.CBPathMoveFailed -= OnMoveComplete;

		// The notification is pushed only when the vehicle is off camera and the planet map is
		// hidden. Clicking it opens the map and selects the vehicle.
		if (ParentAsEntity != null && !ParentAsEntity.GameObjectComp.VisibleInCameraView() && !MF.Core.GM.PlanetMapUI.Visible) 
		{
			MF.Core.GM.UIMgr.PushNotification("notice_world_vehiclepathcomplete", 
				(GDNotifyEvent data, UIHUDNoticeButton button) => 
				{
					MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.ShowToSection("planet_map");
					MF.Core.GM.SelectionMgr.SetSelectedClickEntity(ParentAsEntity);
				}, ParentAsEntity.DisplayName);
		}
		ActionComplete();
	}
	#endregion

	#region Xml Savings & Loading

	public override void OnSaveGame(XmlWriter writer)
	{
		base.OnSaveGame(writer);

		if (!IsActiveAction())
			return;

		WriteSaveStartElement(writer);
		// Only the destination is saved, not the path or progress.
		writer.WriteElementString("move_to", ExtVector3.ToXml(nav.EndPosition));

		writer.WriteEndElement();
	}

	public override void OnLoadGame(XmlNode node)
	{
		base.OnLoadGame(node);

		XmlElement element = node as XmlElement;
		string sendPos;
		if (XmlUtil.XmlNodeStringValue(element, "move_to", out sendPos))
		{
			// If no tile lies at the saved position, the field stays null and the move isn't
			// resumed.
			Vector3 worldPos = ExtVector3.FromXml(new Vector3(), sendPos);
			PlanetMapTile tile = MF.Core.GM.PlanetMap.GetTileAtWorldPos(worldPos);
			if (tile != null)
			{
				_loadedTargetTile = tile;
			}
		}
	}
	#endregion
}
