/*
 * Drives a facility or planet minimap. It shows the texture it is given, draws the tracked
 * camera's view as a closed outline, keeps one dot per shown entity, and lets the player click to
 * move the camera, drag to pan and scroll to zoom. SetData must run first: it stores the camera,
 * world size and texture and hooks the camera, vehicle and entity events, which OnDestroy unhooks.
 * World x and z map to minimap x and y by dividing by the world size and multiplying by the image
 * size. Clicks run that mapping in reverse.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine.EventSystems;
using MF;
using MF.Core;

public class UIMiniMap : MonoBehaviour {
	
	public EMiniMapType Type;
	public RawImage MinimapImage;
	public UILineRenderer ViewportLines;
	public GameObject EntityDotPrefab;

	/// <summary>
	/// Image size in minimap units, defaulting to 1. Clicks divide by these values, so they must
	/// not be zero.
	/// </summary>
	public int MinimapImageWidth = 1;
	public int MinimapImageHeight = 1;

	public float minZoom = 1f;
	public float maxZoom = 2f;
	public float ZoomSpeed = 5f;

	public Vector2 ClickLocationOffset = Vector2.zero;
	public Vector2 ViewportLinesOffset = Vector2.zero;
	
	/// <summary>
	/// Local scale of the minimap image, where 1 means unzoomed. ClampMiniMapPosition uses it to
	/// work out how far the image may pan.
	/// </summary>
	float currentZoom = 1f;	

	/// <summary>
	/// True between begin-drag and end-drag. The two start fields record where the pointer and the
	/// image were when the drag began.
	/// </summary>
	bool _dragging;
	Vector2 _startDragPos;
	Vector3 _startMinimapPos;
	/// <summary>
	/// Scratch output for the click conversion.
	/// </summary>
	Vector2 localRectCoords;
	
	Camera _trackCamera;
	MinimapTexture _minimapTexture;
	CameraMetrics _cameraMetrics;
	IntVec2 _worldPhysicalSize;
	
	/// <summary>
	/// Besides storing data and hooking events, this spawns dots for entities that already exist.
	/// Entities that arrive later get dots through the hooked events. Without a CameraMetrics
	/// component the view outline is never updated.
	/// </summary>
	public void SetData(Camera trackCamera, MinimapTexture miniMapTexture, int worldSizeX, int worldSizeY) {
	
		_trackCamera = trackCamera;
		_cameraMetrics = _trackCamera.GetComponent<CameraMetrics>();
		_worldPhysicalSize = new IntVec2(worldSizeX,worldSizeY);
		
		if (_cameraMetrics == null) {
			Debug.LogError(this + " :: Error Getting Camera Metrics Component For Camera '" + _trackCamera.name + "'");
		}
		else {
			_cameraMetrics.CBCameraMoved += OnCameraMoved;
		}
		
		if (Type == EMiniMapType.PlanetMap) {
			GM.PlanetMap.CBVehicleEmbarked += OnVehicleEmbarked;
		}
		
		GM.WorldMgr.OnEntityAddedCB += OnEntityAdded;
		
		_minimapTexture = miniMapTexture;
		MinimapImage.texture = _minimapTexture.GetTexture();

		InitEntityDots();

	}
	
	void InitEntityDots() {	
		// Facility maps show colonists and planet maps show surface vehicles. Any other type
		// starts with no dots.
		if (Type == EMiniMapType.FacilityMap) {
			foreach(GDColonist c in GM.ColonistMgr.Colonists) {
				SpawnEntityDot(c.ColonistEntity);
			}
		}
		
		if (Type == EMiniMapType.PlanetMap) {
			foreach(ESurfaceVehicle v in GM.PlanetMap.SurfaceVehicles) {
				SpawnEntityDot(v);
			}
		}
	}
	
	void OnDestroy() {
		GM.ColonistMgr.CBColonistSpawned -= OnColonistAdded;

		// PlanetMap may be null at teardown, so its unhook is guarded.
		if (GM.PlanetMap != null) {
			GM.PlanetMap.CBVehicleEmbarked -= OnVehicleEmbarked;
		}

		GM.WorldMgr.OnEntityAddedCB -= OnEntityAdded;		

		if (_cameraMetrics != null) {
			_cameraMetrics.CBCameraMoved -= OnCameraMoved;
		}
	}
	
	public void RefreshTexture() {
		if (_minimapTexture == null) {
			return;
		}
		
		_minimapTexture.RefreshMinimap();
	}
		
	public IntVec2 WorldPhysicalSize { get { return _worldPhysicalSize; } }

	void OnEntityAdded(GameEntity entity) {
		// Entities without a minimap_tag are never shown. When the tag exists it must equal the
		// map type name in lower case, so PlanetMap matches "planetmap".
		if (!entity.HasPropertyValue("minimap_tag")) {
			return;
		}
		
		string minimapTag = entity.GetPropertyValue<string>("minimap_tag");
		if (minimapTag == Type.ToString().ToLower()) {
			SpawnEntityDot(entity);
		}
	}
	
	void OnVehicleEmbarked(ESurfaceVehicle vehicle) {
		SpawnEntityDot(vehicle);
	}

	void OnColonistAdded(ColonistManager ColonistMgr, GDColonist colonist, EColonistSpawnSource source) {
	}
	
	void SpawnEntityDot(GameEntity e) {
		// If no dot prefab is assigned, dots are skipped.
		if (EntityDotPrefab == null) {
			return;
		}
		
		// The dot is parented to the minimap image, so it pans and scales with it.
		GameObject gobj = Instantiate(EntityDotPrefab,MinimapImage.transform);
		UIMinimapEntityDot dot = gobj.GetComponent<UIMinimapEntityDot>();
		dot.SetEntity(e, this);
	}
	
	void OnCameraMoved(Camera camera, Vector3 position) {
		if (GM.GameMgr.Mode != GameMode.GameWorld) {
			return;
		}
		// Five points trace the four view corners and return to the first corner to close the
		// outline, so ViewportLines needs at least five points.
		SetViewportLinePoint(0,_cameraMetrics.ViewportBottomLeftPoint);
		SetViewportLinePoint(1,_cameraMetrics.ViewportTopLeftPoint);
		SetViewportLinePoint(2,_cameraMetrics.ViewportTopRightPoint);
		SetViewportLinePoint(3,_cameraMetrics.ViewportBottomRightPoint);
		SetViewportLinePoint(4,_cameraMetrics.ViewportBottomLeftPoint);
		
		// Marks the line renderer dirty so the changed points get redrawn.
		ViewportLines.SetAllDirty();
	}
	
	void SetViewportLinePoint(int pointIdx, Vector3 ViewportWorldPoint) {
		// Points stay as they are outside the game world, while the world unloads, or when there
		// is no facility.
		if (GM.GameMgr.Mode != GameMode.GameWorld || GM.WorldMgr.UnLoading || GM.WorldMgr.GetFacility() == null) {
			return;
		}
		// Example: world x 50 on a world 100 wide with a 200-wide image gives 100, plus the
		// offset.
		ViewportLines.Points[pointIdx].x = (ViewportWorldPoint.x / _worldPhysicalSize.x * MinimapImageWidth) + ViewportLinesOffset.x;
		
		ViewportLines.Points[pointIdx].y = (ViewportWorldPoint.z / _worldPhysicalSize.y * MinimapImageHeight) + ViewportLinesOffset.y;
	}
	
	public void OnMinimapPointerUp(BaseEventData eventData) {
		PointerEventData pointer = eventData as PointerEventData;
		
		//If the mouse button up came from a drag just don't do anything.
		if (!_dragging && pointer.button == PointerEventData.InputButton.Left)
		{
			GM.SelectionMgr.SetSelectedClickEntity(null);
			
			RectTransform myRect = MinimapImage.GetComponent<RectTransform>();
			Vector2 localCursor = pointer.position;

			// Working in the image's own local space already undoes the current zoom and pan.
			// Example: local x 100 on a 200-wide image with zero offset gives 0.5, which on a
			// world 100 wide is world x 50.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(myRect, Input.mousePosition, pointer.pressEventCamera, out localRectCoords);

			localRectCoords.x = localRectCoords.x / MinimapImageWidth;
			localRectCoords.x += ClickLocationOffset.x;

			localRectCoords.y = localRectCoords.y / MinimapImageHeight;
			localRectCoords.y += ClickLocationOffset.y;

			Vector3 clickPos = new Vector3(
				localRectCoords.x * _worldPhysicalSize.x
				, 0
				, localRectCoords.y * _worldPhysicalSize.y
			);
			
			// Facility maps move the facility camera; every other type moves the planet map
			// camera.
			if (Type == EMiniMapType.FacilityMap) {
				GM.FacilityCamera.SetPosition(clickPos);
			}
			else {				
				GM.PlanetMapCamera.SetPosition(clickPos);
			}
			
		}
	}
	
	public void OnMiniMapScroll(BaseEventData eventData) {
		PointerEventData pointer = eventData as PointerEventData;
		if (pointer == null || pointer.scrollDelta.y == 0) {
			return;
		}
		
		// The zoom step is scroll amount times frame time times ZoomSpeed, then clamped. Example:
		// scroll 1 at 0.02 s with speed 5 adds 0.1.
		currentZoom += pointer.scrollDelta.y * GM.TimeMgr.DeltaTimeRaw * ZoomSpeed;
		currentZoom = Mathf.Clamp(currentZoom,minZoom, maxZoom);
		
		MinimapImage.GetComponent<RectTransform>().localScale = Vector3.one * currentZoom;
		
		// Clamp again because a lower zoom shrinks the range the image may pan.
		ClampMiniMapPosition();
	}
	
	public void OnMinimapBeginDrag(BaseEventData eventData) {
		PointerEventData pointer = eventData as PointerEventData;
		
		if (pointer == null) {
			return;
		}
		
		_startDragPos = pointer.position;
		// Start positions are kept so each drag frame applies the pointer's total offset since the
		// drag began, instead of adding up per-frame deltas.
		_startMinimapPos = MinimapImage.transform.position;
		
		_dragging = true;
		
	}
	
	public void OnMinimapEndDrag(BaseEventData eventData) {
		_dragging = false;
	}
	
	public void OnMinimapDrag(BaseEventData eventData) {

		PointerEventData pointer = eventData as PointerEventData;
		
		if (pointer == null) {
			return;
		}

		Vector2 cursorPos = pointer.position;		
		cursorPos.x = _startMinimapPos.x + (cursorPos.x - _startDragPos.x);
		cursorPos.y = _startMinimapPos.y + (cursorPos.y - _startDragPos.y);

		// Assigning a Vector2 sets z to 0.
		MinimapImage.transform.position = cursorPos;
		
		ClampMiniMapPosition();
	}
	
	/// <summary>
	/// Holds the image's local position between 0 and minus the extra size the zoom adds. Example:
	/// a 200-wide image at zoom 1.5 can move from x 0 to -100, and at zoom 1 it cannot move at all.
	/// </summary>
	void ClampMiniMapPosition() {
		Vector3 pos = MinimapImage.rectTransform.localPosition;
		
		if (pos.x > 0) {
			pos.x = 0;
		}
		
		if (pos.y > 0) {
			pos.y = 0;
		}
		
		float xMax = -(MinimapImage.rectTransform.rect.size.x * currentZoom - MinimapImage.rectTransform.rect.size.x);
		if (pos.x <= xMax) {
			pos.x = xMax;
		}
		
		float yMax = -(MinimapImage.rectTransform.rect.size.y * currentZoom - MinimapImage.rectTransform.rect.size.y);
		if (pos.y <= yMax) {
			pos.y = yMax;
		}
		
		MinimapImage.rectTransform.localPosition = pos;
	}
	
}
