using System;
using UnityEngine;
using MF.Core;

/// <summary>
/// The planet map camera of the world scene (found by the CameraManager). It renders the planet map into the
/// planet map window and looks down at a point on the map (ViewPosition) from ViewDistance away. While its input
/// is enabled the player moves it with W/A/S/D or the arrow keys and zooms with the mouse wheel; the planet map
/// window drags it (Translate) and the minimap moves it (SetPosition). When object tracking is on it follows
/// TrackObject. CBCameraMoved tells when the view changed.
/// </summary>
public class PlanetMapCameraController : MonoBehaviour
{
	public Action<PlanetMapCameraController> CBCameraMoved;

	public bool UseTrackObject = false;

	[SerializeField] private float _pitch = 60f;
	[SerializeField] private float _minZoomDistance = 10f;
	[SerializeField] private float _maxZoomDistance = 120f;
	[SerializeField] private float _zoomStep = 5f;			// view distance per mouse wheel step
	[SerializeField] private float _moveSpeed = 20f;		// world units per second at the nearest zoom

	private Camera _camera;
	private Vector3 _viewPosition;
	private float _viewDistance = 40f;
	private GameEntity _trackObject;
	private bool _inputEnabled = true;
	// brightness (-1 to 1) the map's image is rendered with
	private float _brightness;

	private Vector3 _appliedPosition;
	private float _appliedDistance;

	void Awake()
	{
		_viewPosition = transform.position;
		ApplyView();
	}

	// public properties
	public Camera Camera
	{
		get
		{
			if( _camera == null )
			{
				_camera = GetComponentInChildren<Camera>( true );
			}
			return _camera;
		}
	}

	public bool InputEnabled
	{
		get { return _inputEnabled; }
		set { _inputEnabled = value; }
	}

	public Vector3 ViewPosition
	{
		get { return _viewPosition; }
	}

	public float ViewDistance
	{
		get { return _viewDistance; }
	}

	public float MaxZoomDistance
	{
		get { return _maxZoomDistance; }
	}

	public GameEntity TrackObject
	{
		get { return _trackObject; }
		set { _trackObject = value; }
	}

	// public functions
	public void SetPosition( Vector3 position )
	{
		_trackObject = null;
		_viewPosition = ClampToMap( position );
		ApplyView();
	}

	public void Translate( Vector3 move )
	{
		_trackObject = null;
		_viewPosition = ClampToMap( _viewPosition + move );
		ApplyView();
	}

	public void SetEnabled( bool enable )
	{
		enabled = enable;
		if( Camera != null )
		{
			Camera.enabled = enable;
		}
	}

	public void SetBrightness( float brightness )
	{
		_brightness = Mathf.Clamp( brightness, -1f, 1f );
	}

	// unity messages
	void Update()
	{
		if( !_inputEnabled || Singleton<GameManager>.Instance.Mode != GameMode.GameWorld || TextInputFocus() )
		{
			return;
		}

		Vector3 move = Vector3.zero;
		if( Input.GetKey( KeyCode.W ) || Input.GetKey( KeyCode.UpArrow ) ) { move.z += 1f; }
		if( Input.GetKey( KeyCode.S ) || Input.GetKey( KeyCode.DownArrow ) ) { move.z -= 1f; }
		if( Input.GetKey( KeyCode.D ) || Input.GetKey( KeyCode.RightArrow ) ) { move.x += 1f; }
		if( Input.GetKey( KeyCode.A ) || Input.GetKey( KeyCode.LeftArrow ) ) { move.x -= 1f; }

		if( move != Vector3.zero )
		{
			_trackObject = null;
			float speed = _moveSpeed * ( _viewDistance / _minZoomDistance );
			_viewPosition = ClampToMap( _viewPosition + move.normalized * speed * Time.unscaledDeltaTime );
		}

		if( Input.mouseScrollDelta.y != 0f )
		{
			_viewDistance = Mathf.Clamp( _viewDistance - Input.mouseScrollDelta.y * _zoomStep, _minZoomDistance, _maxZoomDistance );
		}
	}

	void LateUpdate()
	{
		if( UseTrackObject && _trackObject != null )
		{
			if( _trackObject.Destroyed || _trackObject.Transform == null )
			{
				_trackObject = null;
			}
			else
			{
				_viewPosition = ClampToMap( _trackObject.Transform.Position );
			}
		}

		ApplyView();
	}

	// private functions
	private void ApplyView()
	{
		Quaternion rotation = Quaternion.Euler( _pitch, 0f, 0f );
		Vector3 cameraPosition = _viewPosition - rotation * Vector3.forward * _viewDistance;

		Camera cam = Camera;
		if( cam != null )
		{
			cam.transform.position = cameraPosition;
			cam.transform.rotation = rotation;
		}

		if( _appliedPosition != _viewPosition || _appliedDistance != _viewDistance )
		{
			_appliedPosition = _viewPosition;
			_appliedDistance = _viewDistance;
			if( CBCameraMoved != null )
			{
				CBCameraMoved( this );
			}
		}
	}

	private Vector3 ClampToMap( Vector3 position )
	{
		PlanetMap map = GM.PlanetMap;
		if( map == null )
		{
			return position;
		}
		position.x = Mathf.Clamp( position.x, 0f, map.MapPhysicalWidth );
		position.z = Mathf.Clamp( position.z, 0f, map.MapPhysicalHeight );
		return position;
	}

	private bool TextInputFocus()
	{
		return UnityEngine.EventSystems.EventSystem.current != null && GM.UIMgr != null && GM.UIMgr.InputFocus;
	}
}
