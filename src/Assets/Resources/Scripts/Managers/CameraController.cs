using UnityEngine;
using UnityEngine.EventSystems;
using MF.Core;

/// <summary>
/// The facility camera rig of the world scene (found by the CameraManager). It looks down at a point on the
/// facility floor (ViewPosition) from ViewDistance away, at a fixed pitch, turned around the vertical axis.
/// The player moves it with W/A/S/D or the arrow keys (and the screen edges when edge scrolling is on), turns it
/// with Q/E or by dragging with the middle mouse button and zooms with the mouse wheel. When object tracking is on
/// it follows TrackObject. The main, power and water cameras (set up in the scene) all take the rig's view.
/// </summary>
public class CameraController : MonoBehaviour
{
	// cameras of the rig: the facility view and the power / water overlay views
	public Camera MainCamera;
	public Camera PowerCamera;
	public Camera WaterCamera;

	// player settings
	public float CameraMoveSpeed = 10f;				// world units per second at the nearest zoom
	public float MouseRotationSpeed = 500f;			// thousandths of a degree per pixel of mouse movement
	public bool InvertCameraRotation = false;
	public bool EdgeScrollEnabled = true;
	public bool UseTrackObject = false;

	[SerializeField] private float _pitch = 55f;
	[SerializeField] private float _minViewDistance = 4f;
	[SerializeField] private float _maxViewDistance = 40f;
	[SerializeField] private float _zoomStep = 2f;				// view distance per mouse wheel step
	[SerializeField] private float _keyRotationSpeed = 90f;		// degrees per second
	[SerializeField] private float _edgeScrollSize = 10f;		// pixels

	private Vector3 _viewPosition;
	private float _viewDistance = 10f;
	private float _yaw;
	private GameEntity _trackObject;
	private Vector3 _lastMousePosition;
	// brightness (-1 to 1) and post-processing level the cameras' image is rendered with
	private float _brightness;
	private ECameraPostProcessLevel _postProcessLevel;

	void Awake()
	{
		_viewPosition = transform.position;
		_yaw = transform.eulerAngles.y;
		_lastMousePosition = Input.mousePosition;
		ApplyView();
	}

	// public properties
	public Vector3 ViewPosition
	{
		get { return _viewPosition; }
	}

	public float ZoomPercent
	{
		get { return Mathf.InverseLerp( _minViewDistance, _maxViewDistance, _viewDistance ); }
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
		_viewPosition = ClampToFacility( position );
		ApplyView();
	}

	public void SetViewDistance( float distance )
	{
		_viewDistance = Mathf.Clamp( distance, _minViewDistance, _maxViewDistance );
		ApplyView();
	}

	public void SetEnabled( bool enable )
	{
		enabled = enable;
		if( MainCamera != null )
		{
			MainCamera.enabled = enable;
		}
		_lastMousePosition = Input.mousePosition;
	}

	public void SetBrightness( float brightness )
	{
		_brightness = Mathf.Clamp( brightness, -1f, 1f );
	}

	public void SetPostProcessLevel( ECameraPostProcessLevel level )
	{
		_postProcessLevel = level;
	}

	// unity messages
	void Update()
	{
		float deltaTime = Time.unscaledDeltaTime;
		Vector3 mousePosition = Input.mousePosition;
		Vector3 mouseDelta = mousePosition - _lastMousePosition;
		_lastMousePosition = mousePosition;

		if( Singleton<GameManager>.Instance.Mode != GameMode.GameWorld || TextInputFocus() )
		{
			return;
		}

		bool overUI = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

		// move
		Vector3 move = Vector3.zero;
		if( Input.GetKey( KeyCode.W ) || Input.GetKey( KeyCode.UpArrow ) ) { move.z += 1f; }
		if( Input.GetKey( KeyCode.S ) || Input.GetKey( KeyCode.DownArrow ) ) { move.z -= 1f; }
		if( Input.GetKey( KeyCode.D ) || Input.GetKey( KeyCode.RightArrow ) ) { move.x += 1f; }
		if( Input.GetKey( KeyCode.A ) || Input.GetKey( KeyCode.LeftArrow ) ) { move.x -= 1f; }

		if( EdgeScrollEnabled && MouseOnScreen( mousePosition ) )
		{
			if( mousePosition.y >= Screen.height - _edgeScrollSize ) { move.z += 1f; }
			if( mousePosition.y <= _edgeScrollSize ) { move.z -= 1f; }
			if( mousePosition.x >= Screen.width - _edgeScrollSize ) { move.x += 1f; }
			if( mousePosition.x <= _edgeScrollSize ) { move.x -= 1f; }
		}

		if( move != Vector3.zero )
		{
			// moving the camera by hand stops tracking
			_trackObject = null;
			float speed = CameraMoveSpeed * Mathf.Lerp( 1f, 3f, ZoomPercent );
			Vector3 direction = Quaternion.Euler( 0f, _yaw, 0f ) * move.normalized;
			_viewPosition = ClampToFacility( _viewPosition + direction * speed * deltaTime );
		}

		// turn
		if( Input.GetKey( KeyCode.Q ) ) { _yaw -= _keyRotationSpeed * deltaTime; }
		if( Input.GetKey( KeyCode.E ) ) { _yaw += _keyRotationSpeed * deltaTime; }
		if( Input.GetMouseButton( 2 ) && !Input.GetMouseButtonDown( 2 ) )
		{
			float turn = mouseDelta.x * MouseRotationSpeed * 0.001f;
			_yaw += InvertCameraRotation ? -turn : turn;
		}
		_yaw = Mathf.Repeat( _yaw, 360f );

		// zoom
		if( !overUI && Input.mouseScrollDelta.y != 0f )
		{
			_viewDistance = Mathf.Clamp( _viewDistance - Input.mouseScrollDelta.y * _zoomStep, _minViewDistance, _maxViewDistance );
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
				_viewPosition = ClampToFacility( _trackObject.Transform.Position );
			}
		}

		ApplyView();
	}

	// private functions
	private void ApplyView()
	{
		Quaternion rotation = Quaternion.Euler( _pitch, _yaw, 0f );
		Vector3 cameraPosition = _viewPosition - rotation * Vector3.forward * _viewDistance;

		transform.position = _viewPosition;
		transform.rotation = Quaternion.Euler( 0f, _yaw, 0f );

		PlaceCamera( MainCamera, cameraPosition, rotation );
		PlaceCamera( PowerCamera, cameraPosition, rotation );
		PlaceCamera( WaterCamera, cameraPosition, rotation );
	}

	private void PlaceCamera( Camera cam, Vector3 position, Quaternion rotation )
	{
		if( cam == null )
		{
			return;
		}
		cam.transform.position = position;
		cam.transform.rotation = rotation;
	}

	private Vector3 ClampToFacility( Vector3 position )
	{
		FaciltyData facility = GM.WorldMgr.GetFacility();
		if( facility == null )
		{
			return position;
		}
		position.x = Mathf.Clamp( position.x, 0f, facility.Size.x - 1 );
		position.z = Mathf.Clamp( position.z, 0f, facility.Size.y - 1 );
		return position;
	}

	private bool MouseOnScreen( Vector3 mousePosition )
	{
		return mousePosition.x >= 0f && mousePosition.y >= 0f && mousePosition.x <= Screen.width && mousePosition.y <= Screen.height;
	}

	private bool TextInputFocus()
	{
		return EventSystem.current != null && GM.UIMgr != null && GM.UIMgr.InputFocus;
	}
}
