/*
 * Moves an entity along A* paths from the Pathfinding library's Seeker, and draws the path as a
 * line while the entity is selected. OnAddedToEntity caches the transform and game object
 * components. The parent's update-visuals callback then adds and configures the Seeker and the
 * line renderers, and BuildPath does nothing until both have run. Path requests are asynchronous:
 * BuildPath or MoveTo starts one, OnPathFound stores it, and Update then advances the entity
 * segment by segment. At each waypoint Update re-checks walkability, and it raises the callbacks
 * for start, pause, resume, completion and failure. NavPathPreview uses the same Seeker to chain
 * paths through a list of waypoints and draw their joined line.
 */
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class CNavAgent : EntityComponent {
	public Action<CNavAgent> CBStartMoving;
	public Action<CNavAgent> CBMovingOnPath;
	public Action<CNavAgent> CBPathMoveComplete;
	public Action<CNavAgent> CBBuildPathError;
	public Action<CNavAgent> CBPathMoveFailed;
	public Action<CNavAgent> CBPathPaused;
	public Action<CNavAgent> CBPathResumed;
	public Action<CNavAgent> CBMovementStateChanged;

	public CNavAgent() {
		_updateFrequency = Enums.CUpdateFrequency.Realtime;
		_currentPath = null;
		_seeker = null;
	}

	private Seeker _seeker;
	private CTransform _transform;
	private CGameObject _gameObject;
	private Path _currentPath;

	private int _graphIndex;
	private int _pathIndex;

	private float _pathSegmentProgress;

	private float _holdPositionUntil;
	
	private Vector3 _startPosition;
	private Vector3 _endPosition;

	private bool _initialized;
	private bool _moveAferBuildPath;
	private bool _moveOnActivePath;

	private bool _pathPaused;

	private LineRenderer linePathRenderer;
	private LineRenderer _previewLinePath;

	public Vector3 StartPosition {
		get { return _startPosition; }
	}
	public Vector3 EndPosition {
		get { return _endPosition; }
	}

	public Seeker Seeker {
		get { return _seeker; }
	}

	/// <summary>
	/// Straight-line distance to the waypoint currently being walked to, plus the lengths of all
	/// later segments. Example: at (0,0,0) heading to (1,0,0) with (1,0,2) next gives 1 + 2 = 3.
	/// </summary>
	public float DistanceRemaining {
		get {
			if (_currentPath == null) {
				return 0;
			}
			if (_pathIndex < 0 || _pathIndex >= _currentPath.vectorPath.Count) {
				return 0f;
			}
			float totalDist = Vector3.Distance(ParentAsEntity.Transform.Position, _currentPath.vectorPath[_pathIndex]);
			for (int i = _pathIndex; i < _currentPath.vectorPath.Count; i++) {
				if (i+1 >= _currentPath.vectorPath.Count) {
					break;
				}
				totalDist += Vector3.Distance(_currentPath.vectorPath[i], _currentPath.vectorPath[i + 1]);
			}
			return totalDist;
		}		
	}
	/// <summary>
	/// Measured from the current position rather than the start, so the value changes during a
	/// move.
	/// </summary>
	public float TotalDistance {
		get {
			if (_currentPath == null || _currentPath.vectorPath.Count == 0) {
				return 0f;
			}
			float totalDist = Vector3.Distance(ParentAsEntity.Transform.Position, _currentPath.vectorPath[0]);
			for (int i = 0; i < _currentPath.vectorPath.Count; i++) {
				if (i + 1 >= _currentPath.vectorPath.Count) {
					break;
				}
				totalDist += Vector3.Distance(_currentPath.vectorPath[i], _currentPath.vectorPath[i + 1]);
			}
			return totalDist;
		}
	}

	public int GraphIndex {
		get { return _graphIndex; }
		set { _graphIndex = value; }
	}
	/// <summary>
	/// If either component is missing the method returns before setting _initialized, and BuildPath
	/// then stays inert.
	/// </summary>
	public override void OnAddedToEntity() {
		base.OnAddedToEntity();
		
		_transform = Parent.FindComponent<CTransform>();
		if (_transform == null) {
			Debug.LogError(this + " :: Error Finding CTransform. This component must be added after CTransform");
			return;
		}

		_gameObject = Parent.FindComponent<CGameObject>();
		if (_gameObject == null) {
			Debug.LogError(this + " :: Error Finding CGameObject. This component must be added after CGameObject");
			return;
		}
		ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
		ParentAsEntity.CBSelected += OnParentSelected;
		ParentAsEntity.CBDeselected += OnParentDeselected;
		_initialized = true;
	}

	void OnParentSelected(GameEntity parentEntity) {
		if (linePathRenderer == null) {
			return;
		}
		linePathRenderer.gameObject.SetActive(true);
		// need to re-draw based on new position if already moving
		RebuildLinePath();
	}
	void OnParentDeselected(GameEntity parentEntity) {
		if (linePathRenderer == null) {
			return;
		}
		linePathRenderer.gameObject.SetActive(false);
	}

	void OnParentUpdateVisuals(GameEntity e) {
		_seeker = _gameObject.GameObject.AddComponent<Seeker>();
		_seeker.startEndModifier.exactStartPoint = StartEndModifier.Exactness.ClosestOnNode;
		if (_parent is PlanetEntity) {
			_seeker.startEndModifier.exactEndPoint = StartEndModifier.Exactness.ClosestOnNode;
		} else {
			_seeker.startEndModifier.exactEndPoint = StartEndModifier.Exactness.ClosestOnNode;
		}
		// traversableTags is a bitmask, so 3 allows node tags 0 and 1, with tag 1 costing an extra
		// 1000 on each node.
		_seeker.tagPenalties[1] = 1000;
		_seeker.traversableTags = 3;


		// Limits searches to the single graph at _graphIndex, so GraphIndex has to be set before
		// the visuals update runs.
		_seeker.graphMask = 1 << _graphIndex;

		if (_parent is PlanetEntity) {
			SimpleSmoothModifier smoothModifier = _gameObject.GameObject.AddComponent<SimpleSmoothModifier>();
			smoothModifier.smoothType = SimpleSmoothModifier.SmoothType.Bezier;
			smoothModifier.bezierTangentLength = 0.1f;
		}

		// Init path visual
		var lpGo = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("Misc/ColonistLinePath");
		GameObject go = GameObject.Instantiate(lpGo, ParentAsEntity.GameObjectComp.transform);
		GameObject previewLp = GameObject.Instantiate(lpGo, ParentAsEntity.GameObjectComp.transform);
		previewLp.SetActive(false);
		go.SetActive(false);
		if (_parent is PlanetEntity) {
			go.layer = 17;
			previewLp.layer = 17;
		}
		go.transform.SetParent(ParentAsEntity.GameObjectComp.transform);
		previewLp.transform.SetParent(ParentAsEntity.GameObjectComp.transform);

		linePathRenderer = go.GetComponent<LineRenderer>();
		_previewLinePath = previewLp.GetComponent<LineRenderer>();
		_previewLinePath.startColor = Color.cyan;
		
	}

	public override void OnRemovedFromEntity(GameData OldParent) {
		base.OnRemovedFromEntity(OldParent);
		if (OldParent is GameEntity) {
			((GameEntity)OldParent).CBSelected -= OnParentSelected;
			((GameEntity)OldParent).CBDeselected -= OnParentDeselected;
		}
		// All listeners are dropped so nothing subscribed through the old parent is called by this
		// component afterwards.
		CBPathMoveComplete = null;
		CBMovingOnPath = null;
		CBBuildPathError = null;
		CBPathMoveFailed = null;
		CBStartMoving = null;
		CBPathPaused = null;
		CBPathResumed = null;
		CBMovementStateChanged = null;
	}

	/// <summary>
	/// Non-positive waits are ignored. It only pauses when already following a path, and Update
	/// resumes it once game time passes the hold time.
	/// </summary>
	public void SetWaitTime(float timeToWaitSeconds) {
		if (timeToWaitSeconds <= 0f) {
			return;
		}
		_holdPositionUntil = Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds + timeToWaitSeconds;
		if (_moveOnActivePath) {
			_pathPaused = true;
			if (CBPathPaused != null) {
				CBPathPaused(this);
			}
		}
	}

	/// <summary>
	/// A hold time of 0 makes Update wait with no end, so only UnpauseMovement lifts this kind of
	/// pause.
	/// </summary>
	public void PauseMovement() {
		_pathPaused = true;
		_holdPositionUntil = 0f;
	}

	public void UnpauseMovement() {
		_pathPaused = false;
	}

	public bool PathPaused {
		get { return _pathPaused; }
	}

	public Path CurrentPath {
		get { return _currentPath; }
	}

	public int CurrentPathIndex {
		get { return _pathIndex; }
	}

	/// <summary>
	/// True for any stored, unpaused path, including one built without moveTo that Update is not
	/// following.
	/// </summary>
	public bool IsMoving {
		get { return _currentPath != null && !_pathPaused; }
	}

	void ResetPathData() {
		_currentPath = null;
		_pathIndex = 0;
		_pathSegmentProgress = 0f;
		_startPosition = ExtVector3.InvalidGridPos();
		// The end position is set to an invalid grid position so MoveTo never matches the old
		// target against a cleared path.
		_endPosition = ExtVector3.InvalidGridPos();
		_moveAferBuildPath = false;
		_moveOnActivePath = false;
		RebuildLinePath();
	}

	/// <summary>
	/// Between waypoints only the first line point is moved to follow the entity; the full line is
	/// rebuilt when a waypoint is reached. Expects _currentPath to be non-null.
	/// </summary>
	void UpdateLinePath() {
		if (!ParentAsEntity.Selected) {
			return;
		}
		if (_pathIndex == _currentPath.vectorPath.Count) {
			return;
		}

		if (linePathRenderer.positionCount > 0) {
			linePathRenderer.SetPosition(0, ParentAsEntity.Transform.Position);
		}
	}

	void RebuildLinePath() {
		RebuildLinePath(null, null);
	}

	/// <summary>
	/// The first point is the entity's position, followed by the unwalked waypoints, all raised
	/// 0.15 units. Example: a 5-point current path at index 2 gives 4 positions: the entity, then
	/// points 2, 3 and 4. Other paths such as previews are drawn from index 0. A missing path or an
	/// unselected entity clears the line.
	/// </summary>
	void RebuildLinePath(Path path, LineRenderer lineRenderer) {
		if (path == null) {
			path = _currentPath;
		}
		if (lineRenderer == null) {
			if (linePathRenderer != null) {
				lineRenderer = linePathRenderer;
			} else {
				return;
			}
		}
		if (path == null || !ParentAsEntity.Selected) {
			lineRenderer.positionCount = 0;
			return;
		}
		int startIndex = path == _currentPath ? _pathIndex : 0;
		if (startIndex == path.vectorPath.Count) {
			lineRenderer.positionCount = 0;
			return;
		}

		Vector3 vectorOffset = new Vector3(0f, 0.15f, 0f);
		Vector3[] positions = new Vector3[path.vectorPath.Count - startIndex + 1];
		positions[0] = ParentAsEntity.Transform.Position + vectorOffset;
		for (int i=startIndex, j=1; i < path.vectorPath.Count; i++,j++) {
			positions[j] = path.vectorPath[i] + vectorOffset;
		}

		lineRenderer.positionCount = positions.Length;
		lineRenderer.SetPositions(positions);
	}

	// static methid to check given GraphIndex
	public static bool IsPathPossible(Vector3 startPos, Vector3 endPos, int graphIndex = 0) {
		// Both nodes are the nearest under the default constraint, and the test is only whether
		// they are connected in that graph, without regard to tags.
		NavGraph graph = AstarPath.active.data.graphs[graphIndex];
		GraphNode startNode = graph.GetNearest(startPos, NNConstraint.Default).node;
		GraphNode endNode = graph.GetNearest(endPos, NNConstraint.Default).node;

		if (startNode == null || endNode == null) {
			Debug.LogError("CNavAgent :: IsPathPossible Error. StartNode or EndNode is null!");
			return false;
		}

		if (PathUtilities.IsPathPossible(startNode, endNode)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Needs the Seeker created by the visuals callback. The end node is searched only among nodes
	/// whose tag the Seeker allows, and is rejected again if its tag is outside that mask. With
	/// useTagMask the reachability test respects the mask too.
	/// </summary>
	public bool IsPathPossible(Vector3 targetLocation, bool useTagMask = false) {
		NavGraph graph = AstarPath.active.data.graphs[_graphIndex];

		NNConstraint constraint = new NNConstraint();
		constraint.constrainTags = true;
		constraint.tags = _seeker.traversableTags;

		GraphNode startNode = graph.GetNearest(_transform.Position, NNConstraint.Default).node;
		GraphNode endNode = graph.GetNearest(targetLocation, constraint).node;

		if (startNode == null) {
			Debug.LogError("IsPathPossible Error. StartNode is null!");
			return false;
		}
		if (endNode == null) {
			Debug.LogError("IsPathPossible Error. EndNode is null!");
			return false;
		}
		if ((_seeker.traversableTags & (1 << (int)endNode.Tag)) == 0) {
			return false;
		}
		if (useTagMask) {
			return PathUtilities.IsPathPossible(new List<GraphNode>() { startNode, endNode }, _seeker.traversableTags);
		}
		else {
			return PathUtilities.IsPathPossible(startNode, endNode);
		}
	}
	
	/// <summary>
	/// The reset and the possible relocation onto a walkable cell must happen before the start
	/// position is read. An impossible target raises CBBuildPathError at once; search errors arrive
	/// later through OnPathFound.
	/// </summary>
	public void BuildPath(Vector3 targetLocation, bool moveTo = false) {
		if (_seeker == null || !_initialized) {
			return;
		}
		ResetPathData();
		CheckValidStart();

		if (IsPathPossible(targetLocation)) {
			_startPosition = _transform.Position;
			_endPosition = targetLocation;
			_moveAferBuildPath = moveTo;
			_seeker.StartPath(_startPosition, _endPosition, OnPathFound);
		} else {
			_currentPath = null;
			if (CBBuildPathError != null) {
				CBBuildPathError(this);
			}
		}
	}

	/// <summary>
	/// The result is drawn on the preview renderer and never stored as the current path.
	/// </summary>
	public void PreviewPath(Vector3 targetLocation) {
		if (IsPathPossible(targetLocation)) {
			_seeker.StartPath(_transform.Position, targetLocation, OnPreviewPathFound);
		} else {
			HidePreviewPath();
		}
	}

	public void HidePreviewPath() {
		_previewLinePath.gameObject.SetActive(false);
	}

	void OnPreviewPathFound(Path p) {
		_previewLinePath.gameObject.SetActive(true);
		RebuildLinePath(p, _previewLinePath);
	}

	/// <summary>
	/// In play mode, an entity on an unwalkable cell is moved to the first walkable cell of a
	/// radial selection of radius 4; if none is walkable it stays put.
	/// </summary>
	void CheckValidStart() {
		if (Singleton<GameManager>.Instance.Mode == GameMode.Editor) {
			return;
		}
		if (ParentAsEntity.PrimaryCell != null && !ParentAsEntity.PrimaryCell.IsWalkable()) {
			List<Cell> cellsToRandomStart = CellSelector.RadialSelect(ParentAsEntity.PrimaryCell.WorldPosition, 4);

			foreach (Cell c in cellsToRandomStart) {
				if (c.IsWalkable()) {
					_transform.Position = c.WorldPosition;
					_gameObject.SetTransform(_transform);
					break;
				}
			}
		}
	}

	/// <summary>
	/// A stored path to the same target is reused and only switched to active following. Any other
	/// target, or no stored path yet, starts a new request.
	/// </summary>
	public void MoveTo(Vector3 targetLocation) {
		if (_currentPath == null || _endPosition != targetLocation) {
			BuildPath(targetLocation, true);
		} else {
			_moveOnActivePath = true;
		}
	}

	/// <summary>
	/// Start callbacks fire only for requests made with moveTo; otherwise the path is kept but not
	/// followed until MoveTo.
	/// </summary>
	void OnPathFound(Path p) {
		if (!p.error) {
			_currentPath = p;
			if (_moveAferBuildPath) {
				_moveOnActivePath = true;
				if (CBStartMoving != null) {
					CBStartMoving(this);
				}
				if (CBMovementStateChanged != null) {
					CBMovementStateChanged(this);
				}
			}
		} else {
			Debug.LogError(this + " :: Path Error: " + p.errorLog);
			_currentPath = null;
			if (CBBuildPathError != null) {
				CBBuildPathError(this);
			}
		}
	}

	public void CancelMovement() {
		ResetPathData();
		if (CBMovementStateChanged != null) {
			CBMovementStateChanged(this);
		}
	}

	/// <summary>
	/// Editor mode and planet grid graphs skip the check. Otherwise every waypoint from the one
	/// just left to the end must map to an existing, walkable facility cell.
	/// </summary>
	public bool PathStillValid() {
		if (Singleton<GameManager>.Instance.Mode == GameMode.Editor) {
			return true;
		}
		if (AstarPath.active.data.graphs[_graphIndex] is PlanetMapGridGraph) {
			return true;
		}
		int startIndex = _pathIndex > 0 ? _pathIndex - 1 : _pathIndex;
		for (int i = startIndex; i < _currentPath.vectorPath.Count; i++) {
			Vector3 pathPos = _currentPath.vectorPath[i];
			Cell c = Singleton<GameManager>.Instance.WorldMgr.GetFacility().CellAt(pathPos);
			if (c == null) {
				return false;
			}
			if (!c.IsWalkable()) {
				return false;
			}
		}
		return true;
	}

	public bool PathMovementComplete() {
		return (_currentPath == null || (_pathIndex == _currentPath.vectorPath.Count || _transform.Position == _endPosition));
	}

	public override void Update(float deltaTime) {
		base.Update(deltaTime);

		if (_currentPath == null) {
			return;
		}

		if (_currentPath.vectorPath.Count == 0) {
			Debug.LogError(this + " :: Current Path Has Zero Points");
			CancelMovement();
			return;
		}

		// The line's head is updated before the follow and pause checks, so it tracks the entity
		// even while not moving along the path.
		UpdateLinePath();
		if (!_moveOnActivePath) {
			return;
		}
		if (_pathPaused) {
			if (_holdPositionUntil == 0f || Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds < _holdPositionUntil) {
				return;
			}
			_pathPaused = false;
			if (CBPathResumed != null) {
				CBPathResumed(this);
			}
		}

		// Completion is either running past the last waypoint or standing exactly on the end
		// position.
		if (_pathIndex == _currentPath.vectorPath.Count || _transform.Position == _endPosition) {
			ResetPathData();
			if (CBPathMoveComplete != null) {
				CBPathMoveComplete(this);
			}
			if (CBMovementStateChanged != null) {
				CBMovementStateChanged(this);
			}

			return;
		}

		Vector3 targetPosition = _currentPath.vectorPath[_pathIndex];
		
		Vector3 currPos = _transform.Position;
		currPos.y = 0f; // dont rotate up and down

		Vector3 fromTargetToCurrent = targetPosition - currPos;

		// Each segment interpolates from the previous waypoint, or the recorded start for the
		// first, to the current waypoint by a 0 to 1 progress value.
		Vector3 startSegmentPosition = _pathIndex == 0 ? _startPosition : _currentPath.vectorPath[_pathIndex - 1];
		float segmentMoveDistance = Vector3.Distance(startSegmentPosition, targetPosition);
		if (segmentMoveDistance > 0f) {
			if (fromTargetToCurrent != Vector3.zero
				&& fromTargetToCurrent.magnitude > Mathf.Epsilon) {

				// Turns at most 350 degrees per second toward the target.
				_transform.Rotation = Quaternion.RotateTowards(_transform.Rotation, 
					Quaternion.LookRotation(fromTargetToCurrent.normalized, Vector3.up),
					350f * deltaTime);
			}
			// The default rate covers one segment per second whatever its length. Colonists and
			// surface units scale by MoveSpeed over the segment length. Example: speed 2 on a
			// 4-unit segment with deltaTime 0.5 adds 0.25, so the segment takes four such frames.
			float deltaPercent = 1f * deltaTime;
			if (_parent is EColonist) {
				EColonist col = _parent as EColonist;
				deltaPercent = col.MoveSpeed() / segmentMoveDistance * deltaTime;
				_transform.SetPositionHeightOffset(col.PrimaryCell.WalkHeight);
			}
			if (_parent is ESurfaceUnit) {
				ESurfaceUnit unit = _parent as ESurfaceUnit;
				deltaPercent = unit.MoveSpeed / segmentMoveDistance * deltaTime;
			}

			_pathSegmentProgress += deltaPercent;
			Vector3 currPosition = _transform.Position;
			_transform.Position = Vector3.Lerp(startSegmentPosition, targetPosition, _pathSegmentProgress);
		} else {
		}
		_gameObject.SetTransform(_transform);
		if (CBMovingOnPath != null) {
			CBMovingOnPath(this);
		}

		// On reaching a waypoint the rest of the path is re-validated. A blocked path raises
		// CBPathMoveFailed and cancels. Otherwise progress resets to 0, dropping any overshoot,
		// and the next waypoint becomes the target.
		if (_transform.Position == targetPosition || _pathSegmentProgress >= 1f) {
			if (!PathStillValid()) {
				if (CBPathMoveFailed != null) {
					CBPathMoveFailed(this);
				}
				CancelMovement();
			} else {
				_pathSegmentProgress = 0f;
				_pathIndex++;
				RebuildLinePath();
			}
		}
	}


}

/// <summary>
/// Builds a preview through a series of waypoints by chaining one Seeker request per leg and
/// joining the results into PathPoints and TotalDistance.
/// </summary>
public class NavPathPreview {
	public enum EPathPreviewDisplayType {
		Simple,		// just a thin line 
		Directional	// direction arrows
	}
	EPathPreviewDisplayType _displayType;

	public delegate void OnNavPathPreviewComplete(NavPathPreview p);
	public List<Vector3> PathPoints;
	private Vector3[] _waypoints;
	private CNavAgent _navAgent;
	private LineRenderer _previewLinePathRenderer;
	private int _pathIndex;
	private float _pathDistance;

	private OnNavPathPreviewComplete _callback;

	/// <summary>
	/// The line object is created on the parent's next visuals update, or by Generate if it does
	/// not exist yet.
	/// </summary>
	public NavPathPreview(CNavAgent navAgent, EPathPreviewDisplayType defaultDisplayType = EPathPreviewDisplayType.Simple) {
		_navAgent = navAgent;
		_displayType = defaultDisplayType;
		_pathIndex = 0;
		PathPoints = new List<Vector3>();

		_navAgent.ParentAsEntity.RegisterUpdateVisualsCallback(OnNavParentUpdateVisuals);
	}

	void OnNavParentUpdateVisuals(GameEntity obj) {
		InitPathObject();
	}

	public void Show() {
		if (_previewLinePathRenderer != null) {
			_previewLinePathRenderer.gameObject.SetActive(true);
		}
	}

	public void Hide() {
		if (_previewLinePathRenderer != null) {
			_previewLinePathRenderer.gameObject.SetActive(false);
		}
	}

	public bool IsVisible() {
		if (_previewLinePathRenderer == null) {
			return false;
		}
		return _previewLinePathRenderer.gameObject.activeSelf;
	}

	public float TotalDistance {
		get { return _pathDistance; }
	}

	public void Destroy() {
		_navAgent.ParentAsEntity.UnregisterUpdateVisualsCallback(OnNavParentUpdateVisuals);
		_navAgent = null;
		PathPoints.Clear();
		PathPoints = null;
		UnityEngine.Object.Destroy(_previewLinePathRenderer.gameObject);
	}

	/// <summary>
	/// Fewer than two waypoints leaves PathPoints empty and hides the line; otherwise the first leg
	/// is requested here and OnPathComplete requests the rest.
	/// </summary>
	public void Generate(Vector3[] waypoints, EPathPreviewDisplayType displayType, OnNavPathPreviewComplete callback) {
		_callback = callback;
		_waypoints = waypoints;
		_displayType = displayType;
		_pathIndex = 0;
		_pathDistance = 0f;

		PathPoints.Clear();
		if (_waypoints == null || _waypoints.Length < 2) {
			UpdateLinePath();
			return;
		}

		InitPathObject();
		_navAgent.Seeker.StartPath(_waypoints[_pathIndex], _waypoints[_pathIndex+1], OnPathComplete);
	}

	/// <summary>
	/// Created only once, so a later Generate with another display type keeps the existing object.
	/// </summary>
	void InitPathObject() {
		if (_previewLinePathRenderer != null && _previewLinePathRenderer.gameObject != null) {
			return;
		}

		GameEntity e = _navAgent.ParentAsEntity;
		GameObject useObj;
		switch (_displayType) {
			case EPathPreviewDisplayType.Simple:
				useObj = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("Misc/ColonistLinePath");
				break;
			case EPathPreviewDisplayType.Directional:
				useObj = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("Misc/PathPreviewDirectional");
				break;
			default:
				useObj = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("Misc/ColonistLinePath");
				break;
		}
		var lpGo = useObj;

		GameObject pathPreviewObj = GameObject.Instantiate(lpGo, e.GameObjectComp.transform);
		pathPreviewObj.SetActive(false);
		if (e is PlanetEntity) {
			pathPreviewObj.layer = GLookup.CAMERA_LAYER_PLANET;
		}
		pathPreviewObj.transform.SetParent(e.GameObjectComp.transform);
		_previewLinePathRenderer = pathPreviewObj.GetComponent<LineRenderer>();
		_previewLinePathRenderer.startColor = Color.cyan;
	}

	/// <summary>
	/// With waypoints A, B, C, the legs A to B and B to C are requested, then a last leg from C to
	/// the traversable tile closest to C. When that leg completes, the index equals the waypoint
	/// count and the callback runs. If no tile is found, no further request is made and the
	/// callback does not run. The tile lookup casts the parent to ESurfaceUnit.
	/// </summary>
	void OnPathComplete(Path p) {
		PathPoints.AddRange(p.vectorPath);
		_pathDistance += p.GetTotalLength();
		_pathIndex++;
		// when you hit last index to endpoint then find closest to destination instead
		if (_pathIndex + 1 == _waypoints.Length) {
			// get closest walkable to endpoint then calc its path to use that as final move
			PlanetMapTile t = MF.Core.GM.PlanetMap.FacilityEntity.ClosestTraversableTileFrom(MF.Core.GM.PlanetMap.GetTileAtWorldPos(_waypoints[_pathIndex]), (ESurfaceUnit)_navAgent.ParentAsEntity);
			if (t != null) {
				_navAgent.Seeker.StartPath(_waypoints[_pathIndex], t.WorldCoords3, OnPathComplete);
			}
		} else if (_pathIndex == _waypoints.Length) {
			if (_callback != null) {
				_callback(this);
			}
			UpdateLinePath();
		} else {
			_navAgent.Seeker.StartPath(_waypoints[_pathIndex], _waypoints[_pathIndex+1], OnPathComplete);
		}
	}

	void UpdateLinePath() {
		if (PathPoints == null) {
			return;
		}
		if (_previewLinePathRenderer == null) {
			return;
		}
		// Fewer than two points cannot form a line, so the renderer is hidden instead.
		if (PathPoints.Count < 2) {
			_previewLinePathRenderer.gameObject.SetActive(false);
			return;
		}
		_previewLinePathRenderer.gameObject.SetActive(true);
		_previewLinePathRenderer.gameObject.SetActive(true);

		Vector3 vectorOffset = new Vector3(0f, 0.15f, 0f);
		Vector3[] positions = new Vector3[PathPoints.Count];
		for (int i = 0; i< PathPoints.Count; i++) {
			positions[i] = PathPoints[i] + vectorOffset;
		}

		_previewLinePathRenderer.positionCount = positions.Length;
		_previewLinePathRenderer.SetPositions(positions);
	}
}
