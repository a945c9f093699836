/*
 * Switches the game view between the facility's normal, power, water, decor, zone and room views
 * and the planet map. It does this by toggling which of the facility controller's cameras are
 * active, swapping a replacement shader on the main camera, flipping the "MoodVis" layer in its
 * culling mask, and showing or hiding zones and rooms. Both camera controllers are looked up in
 * the scene on demand and cached while non-null. On entering GameWorld, OnGameModeChange looks
 * them up again and reapplies the stored mode. UpdateRaw polls view hotkeys each frame and routes
 * them through SetCameraMode, which then notifies CBModeChanged subscribers.
 */
using UnityEngine;
using System.Xml;
using MF.Core;


public class CameraManager : IManager, IManagerUpdate, IManagerSaveLoad
{
	/// <summary>
	/// Facility, Zones, RoomAreas and Decor all render through the facility main camera, Power and
	/// Water add their own cameras, and PlanetMap hands control to the planet controller.
	/// </summary>
	public enum CameraMode
	{
		Facility,
		Power,
		Water,
		Decor,
		Zones,
		RoomAreas,
		PlanetMap
	}

	// private attributes
	private CameraController _facilityCamController = null;
	private PlanetMapCameraController _planetCamController = null;
	/// <summary>
	/// Kept across controller lookups, so OnGameModeChange can reapply the last chosen view after a
	/// world loads.
	/// </summary>
	private CameraMode _mode = CameraMode.Facility;
	/// <summary>
	/// Shader.Find returns null when no shader of that name is available; the shader is applied to
	/// the main camera only in Power and Water modes.
	/// </summary>
	private Shader _transparentCameraShader = null;
	// public delegates
	public System.Action<CameraManager, CameraMode> CBModeChanged;

	// constructors
	public CameraManager()
	{
		_facilityCamController = null;
		_mode = CameraMode.Facility;
		_transparentCameraShader = Shader.Find( "Mercury Fallen/TransparentCameraShader" );
	}

	/// <summary>
	/// Each lookup runs only in GameWorld or LoadingWorld mode; in any other mode both fields keep
	/// whatever they held.
	/// </summary>
	private void GetCameraControllers()
	{
		if( Singleton<GameManager>.Instance.Mode == GameMode.GameWorld 
			|| Singleton<GameManager>.Instance.Mode == GameMode.LoadingWorld )
		{
			_facilityCamController = GameObject.FindObjectOfType< CameraController >();
		}
		if( Singleton<GameManager>.Instance.Mode == GameMode.GameWorld 
			|| Singleton<GameManager>.Instance.Mode == GameMode.LoadingWorld )
		{
			_planetCamController = GameObject.FindObjectOfType< PlanetMapCameraController >();
		}
	}
	
	// public properties
	public CameraMode Mode
	{
		get { return _mode; }
	}
	
	public CameraController FacilityCamController
	{
		get 
		{ 
			// Unity's overloaded == also treats a destroyed controller as null, so after a scene
			// change the next access searches the scene again.
			if( _facilityCamController == null )
			{
				GetCameraControllers();
			}
			return _facilityCamController; 
		}
	}
	public PlanetMapCameraController PlanetCamController
	{
		get 
		{ 
			if( _planetCamController == null )
			{
				GetCameraControllers();
			}
			return _planetCamController; 
		}
	}
	
	/// <summary>
	/// Returns null when no facility controller exists, and also in PlanetMap mode, which has no
	/// case here.
	/// </summary>
	public Camera Main 
	{ 
		get 
		{ 
			if( FacilityCamController == null )
			{
				return null;
			}
			Camera c = null;
			switch( _mode )
			{
			case CameraMode.Facility:
				c = _facilityCamController.MainCamera;
				break;
				
			case CameraMode.Zones:
				c = _facilityCamController.MainCamera;
				break;
			case CameraMode.RoomAreas:
				c = _facilityCamController.MainCamera;
				break;
				
			case CameraMode.Power:
				c = _facilityCamController.PowerCamera;
				break;
				
			case CameraMode.Water:
				c = _facilityCamController.WaterCamera;
				break;

			case CameraMode.Decor:
				c = _facilityCamController.MainCamera;
				break;
			}
			
			return c;
		}
	}
	
	public GameEntity TrackObject 
	{ 
		get 
		{
			if( Mode == CameraMode.PlanetMap )
			{
				return _planetCamController.TrackObject;
			}
			return _facilityCamController.TrackObject; 
		}
		// When the mode is PlanetMap but no planet controller is cached, the else branch passes
		// the value to the facility controller.
		set 
		{
			if( _planetCamController != null && Mode == CameraMode.PlanetMap )
			{
				_planetCamController.TrackObject = value; 
			}
			else if( _facilityCamController != null )
			{
				_facilityCamController.TrackObject = value; 
			}
		}
	}
	
	/// <summary>
	/// If no facility controller can be found, this returns before storing the mode, so the
	/// requested mode is dropped.
	/// </summary>
	public void SetCameraMode( CameraMode m )
	{
		if( FacilityCamController == null )
		{
			return;
		}
		_mode = m;
		switch( _mode )
		{
		case CameraMode.Facility:
			_facilityCamController.SetEnabled( true );
			if( _planetCamController != null )
			{
				_planetCamController.SetEnabled( false );
			}
			MF.Core.GM.ZonesMgr.HideZones();
			MF.Core.GM.RoomMgr.HideRooms();
			
			_facilityCamController.MainCamera.gameObject.SetActive( true );
			_facilityCamController.MainCamera.SetReplacementShader( null, string.Empty );
			_facilityCamController.PowerCamera.gameObject.SetActive( false );
			_facilityCamController.WaterCamera.gameObject.SetActive( false );
			// Clears the MoodVis bit; with that layer at index 9, for example, the mask is ANDed
			// with ~512, leaving every other layer untouched.
			_facilityCamController.MainCamera.cullingMask &= ~( 1 << LayerMask.NameToLayer( "MoodVis" ) );
			break;
			
		case CameraMode.Power:
			_facilityCamController.SetEnabled( true );
			MF.Core.GM.ZonesMgr.HideZones();
			MF.Core.GM.RoomMgr.HideRooms();
			if( _planetCamController != null )
			{
				_planetCamController.SetEnabled( false );
			}
			
			_facilityCamController.MainCamera.gameObject.SetActive( true );
			// An empty tag replaces every shader on the main camera with the transparent one while
			// the power camera is also rendering.
			_facilityCamController.MainCamera.SetReplacementShader( _transparentCameraShader, string.Empty );
			_facilityCamController.PowerCamera.gameObject.SetActive( true );
			_facilityCamController.WaterCamera.gameObject.SetActive( false );
			_facilityCamController.MainCamera.cullingMask &= ~( 1 << LayerMask.NameToLayer( "MoodVis" ) );
			break;
			
		case CameraMode.Water:
			_facilityCamController.SetEnabled( true );
			MF.Core.GM.ZonesMgr.HideZones();
			MF.Core.GM.RoomMgr.HideRooms();
			if( _planetCamController != null )
			{
				_planetCamController.SetEnabled( false );
			}
			
			_facilityCamController.MainCamera.gameObject.SetActive( true );
			_facilityCamController.MainCamera.SetReplacementShader( _transparentCameraShader, string.Empty );
			_facilityCamController.PowerCamera.gameObject.SetActive( false );
			_facilityCamController.WaterCamera.gameObject.SetActive( true );
			_facilityCamController.MainCamera.cullingMask &= ~( 1 << LayerMask.NameToLayer( "MoodVis" ) );
			break;

		case CameraMode.Decor:
			_facilityCamController.SetEnabled( true );
			MF.Core.GM.ZonesMgr.HideZones();
			MF.Core.GM.RoomMgr.HideRooms();
			if( _planetCamController != null )
			{
				_planetCamController.SetEnabled( false );
			}
			
			_facilityCamController.MainCamera.gameObject.SetActive( true );
			_facilityCamController.MainCamera.SetReplacementShader( null, string.Empty );
			_facilityCamController.PowerCamera.gameObject.SetActive( false );
			_facilityCamController.WaterCamera.gameObject.SetActive( false );
			// Decor is the only mode that adds the MoodVis layer to the main camera; every other
			// case clears it.
			_facilityCamController.MainCamera.cullingMask |= ( 1 << LayerMask.NameToLayer( "MoodVis" ) );
			break;
			
		case CameraMode.Zones:
			_facilityCamController.SetEnabled( true );
			if( _planetCamController != null )
			{
				_planetCamController.SetEnabled( false );
			}
			MF.Core.GM.ZonesMgr.ShowZones();
			
			_facilityCamController.MainCamera.gameObject.SetActive( true );
			_facilityCamController.MainCamera.SetReplacementShader( null, string.Empty );
			_facilityCamController.PowerCamera.gameObject.SetActive( false );
			_facilityCamController.WaterCamera.gameObject.SetActive( false );
			_facilityCamController.MainCamera.cullingMask &= ~( 1 << LayerMask.NameToLayer( "MoodVis" ) );
			break;
			
		case CameraMode.RoomAreas:
			_facilityCamController.SetEnabled( true );
			if( _planetCamController != null )
			{
				_planetCamController.SetEnabled( false );
			}
			MF.Core.GM.ZonesMgr.HideZones();
			MF.Core.GM.RoomMgr.ShowRooms();
			
			_facilityCamController.MainCamera.gameObject.SetActive( true );
			_facilityCamController.MainCamera.SetReplacementShader( null, string.Empty );
			_facilityCamController.PowerCamera.gameObject.SetActive( false );
			_facilityCamController.WaterCamera.gameObject.SetActive( false );
			_facilityCamController.MainCamera.cullingMask &= ~( 1 << LayerMask.NameToLayer( "MoodVis" ) );
			break;
			
		case CameraMode.PlanetMap:
			// The facility controller is disabled before the planet controller is enabled.
			_facilityCamController.SetEnabled( false );
			MF.Core.GM.ZonesMgr.HideZones();
			MF.Core.GM.RoomMgr.HideRooms();
			if( _planetCamController != null )
			{
				_planetCamController.SetEnabled( true );
			}
			
			_facilityCamController.PowerCamera.gameObject.SetActive( false );
			_facilityCamController.WaterCamera.gameObject.SetActive( false );
			_facilityCamController.MainCamera.cullingMask &= ~( 1 << LayerMask.NameToLayer( "MoodVis" ) );
			break;
		}
		
		// Fires after the cameras are reconfigured, including when the new mode equals the
		// previous one.
		if( CBModeChanged != null )
		{
			CBModeChanged( this, _mode );
		}
	}

	public void SetPostProcessLevel( ECameraPostProcessLevel level )
	{
		// Reads the field rather than the property, so this does nothing until some other call has
		// found the controller.
		if( _facilityCamController == null )
		{
			return;
		}
		_facilityCamController.SetPostProcessLevel( level );
	}
	
	public void OnGameModeChange( GameMode mode )
	{
		if( mode == GameMode.GameWorld )
		{
			GetCameraControllers();
			// Reapplies the stored mode so the view chosen before loading is restored.
			SetCameraMode( _mode );
		}
	}
	
	public void SetBrightness( float brightness )
	{
		// Forces a fresh lookup so both controllers receive the brightness even if they were never
		// accessed before.
		GetCameraControllers();

		if( _facilityCamController != null )
		{	
			_facilityCamController.SetBrightness( brightness );
		}

		// Relies on Unity's implicit bool conversion, which is false for null or destroyed
		// objects.
		if( _planetCamController )
		{	
			_planetCamController.SetBrightness( brightness );
		}
	}

	public void Reset()
	{
		// Only subscribers are cleared; the mode and cached controllers stay.
		CBModeChanged = null;
	}

	public void Update( float deltaTime )
	{
	}
	
	/// <summary>
	/// Each view key toggles: pressing power while in Power returns to Facility, while pressing it
	/// in Water switches to Power. If several keys are released in one frame, they are applied in
	/// order and the last one wins.
	/// </summary>
	public void UpdateRaw( float deltaTime )
	{
		if( FacilityCamController == null )
		{
			return;
		}

		if( _mode != CameraMode.PlanetMap )
		{
			if( Singleton<GameManager>.Instance.InputMgr.GetButtonUp( "ink_viewnormal" ) )
			{
				SetCameraMode( CameraMode.Facility );
			}
			if( Singleton<GameManager>.Instance.InputMgr.GetButtonUp( "ink_viewpower" ) )
			{
				SetCameraMode( _mode == CameraMode.Power ? CameraMode.Facility : CameraMode.Power );
			}
			if( Singleton<GameManager>.Instance.InputMgr.GetButtonUp( "ink_viewwater" ) )
			{
				SetCameraMode( _mode == CameraMode.Water ? CameraMode.Facility : CameraMode.Water );
			}
			if( Singleton<GameManager>.Instance.InputMgr.GetButtonUp( "ink_viewdecor" ) )
			{
				SetCameraMode( _mode == CameraMode.Decor ? CameraMode.Facility : CameraMode.Decor );
			}
			if( Singleton<GameManager>.Instance.InputMgr.GetButtonUp( "ink_viewrooms" ) )
			{
				SetCameraMode( _mode == CameraMode.RoomAreas ? CameraMode.Facility : CameraMode.RoomAreas );
			}
		}
		// Centering works in every mode, including PlanetMap, where the view keys above are
		// ignored.
		if( Singleton<GameManager>.Instance.InputMgr.GetButtonUp( "ink_centerfacility" ) )
		{
			if( _mode == CameraMode.PlanetMap )
			{
				// go to the planet's facility tile
				PlanetMapTile tile = MF.Core.GM.WorldMgr.GetPlanetMap().FacilityTile;
				// Does nothing when the planet map has no facility tile.
				if( tile != null )
				{
					_planetCamController.SetPosition( tile.WorldCoords3 );
				}
			}
			else
			{
				// center facility
				GameEntity elevator = MF.Core.GM.WorldMgr.FindFacilityEntity< EStructure >( "elevator" );
				// Centers on the first facility structure found under the "elevator" id; without
				// one, the camera stays put.
				if( elevator != null )
				{
					FacilityCamController.SetPosition( elevator.Transform.Position );
				}
			}
		}
	}

	#region IManager Save/Load

	public string XmlId()
	{
		// Element id that identifies this manager's block in the save file.
		return "mgr_camera";
	}

	public void OnSaveGame(XmlWriter writer)
	{
		// Both controllers are read through their properties, so each is looked up if not yet
		// cached.
		writer.WriteElementString( "fc_pos", FacilityCamController.ViewPosition.ToXml() );
		writer.WriteElementString( "pm_pos", PlanetCamController.ViewPosition.ToXml() );
	}

	public void OnLoadGame(XmlNode node)
	{
		// Starts from the invalid grid position, which FromXml then replaces with the parsed
		// value.
		Vector3 pos = ExtVector3.InvalidGridPos();
		pos = pos.FromXml( node.SelectSingleNode( "fc_pos" ).InnerXml );
		// Only the facility position is restored; the saved "pm_pos" is not read back.
		_facilityCamController.SetPosition( pos );
	}

	#endregion IManager Save/Load
}
