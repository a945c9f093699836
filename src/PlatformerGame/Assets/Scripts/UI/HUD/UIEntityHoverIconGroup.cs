/*
 * Keeps a group of hover icons above one tracked entity. AddHoverIcon binds the group to the first
 * entity it receives, subscribes to its destroyed and position-changed events, and clones one icon
 * per distinct ID; RemoveHoverIcon destroys one by ID. Update hides icons not allowed before
 * construction while the entity is a blueprint or unfinished, turns hidden ones back on once work
 * is done, fades the group out when none is active, and follows the entity on screen. Destroy
 * unsubscribes, unregisters the group from the UI manager and removes its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Linq;

public class UIEntityHoverIconGroup : MonoBehaviour {

	public GameEntity EntityToTrack;
	public GameObject IconTemplate;

	private Vector3 _trackPosition = Vector3.zero;

	/// <summary>
	/// Maps each hover icon's data to its spawned icon object; created on the first add or remove.
	/// </summary>
	private Dictionary<GDEntityHoverIcon, GameObject> _icons;

	private CanvasGroup _canvasGroup;
	private float _nextTrackUpdateTime = 0;
	
	void Start() {
		_canvasGroup = GetComponent<CanvasGroup>();
		// The template stays inactive and only its clones are shown.
		IconTemplate.SetActive(false);
		// Outside the game world, the position refresh waits for the switch to GameWorld, after
		// which the handler unsubscribes itself.
		if (MF.Core.GM.GameMgr.Mode != GameMode.GameWorld) {
			MF.Core.GM.GameMgr.CBGameModeChanged += OnGameModeChanged;
		}
	}

	void OnGameModeChanged(GameMode mode) {
		if(mode == GameMode.GameWorld) {
			UpdateTrackPosition();
			MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;
		}
	}

	void Update() {
		if (EntityToTrack == null || Camera.main == null || MF.Core.GM.GameMgr.Mode != GameMode.GameWorld) {
			return;
		}

		foreach(var h in _icons.Keys) {
			if (EntityToTrack.IsBuildBlueprint || (EntityToTrack.BuildInfo != null && !EntityToTrack.BuildInfo.IsDoneWork())) {
				if(h.ShowBeforeConstructed) {
					_icons[h].SetActive(true);
				} else {
					_icons[h].SetActive(false);
				}
			} else if (!_icons[h].activeSelf && !EntityToTrack.IsBuildBlueprint && EntityToTrack.BuildInfo != null && EntityToTrack.BuildInfo.IsDoneWork()) {
				// Icons hidden during construction are turned back on once the build work is done.
				_icons[h].SetActive(true);
			}
		}

		bool anyIconActive = _icons.Values.Where(i => i.activeSelf).Any();
		if(!anyIconActive) {
			Hide();
			return;
		} else {
			Show();
		}

		if(Time.time >= _nextTrackUpdateTime) {
			// This polled refresh runs at most every 0.5 seconds and only while the cached
			// position is unset or has a negative x or z; otherwise the position-changed event and
			// icon adds refresh it.
			if (_trackPosition == Vector3.zero || _trackPosition.x < 0 || _trackPosition.z < 0) {
				UpdateTrackPosition();
				_nextTrackUpdateTime = Time.time + 0.5f;
			}			
		}

		Vector2 screenPos = Camera.main.WorldToScreenPoint(_trackPosition);
		transform.position = screenPos;
	}

	void Hide() {
		if (_canvasGroup != null && _canvasGroup.alpha > 0) {
			_canvasGroup.alpha = 0;
		}
	}

	void Show() {
		if(_canvasGroup != null && _canvasGroup.alpha < 1) {
			_canvasGroup.alpha = 1;
		}
	}

	void UpdateTrackPosition() {
		if (EntityToTrack != null) {
			_trackPosition = EntityToTrack.Transform.Position;
			// Height comes from the entity's bounds half-height, not its own y.
			_trackPosition.y = EntityToTrack.GameObjectComp.Bounds.extents.y;
		}
	}

	bool HasIconID(string hoverIconId) {
		if(_icons == null || _icons.Count == 0) {
			return false;
		}
		return _icons.Where(h => h.Key != null && h.Key.Name == hoverIconId).Any();
	}

	public void AddHoverIcon(GameEntity entity, string hoverIconID) {
		if (entity == null) {
			return;
		}

		if(EntityToTrack == null) {
			EntityToTrack = entity;
			EntityToTrack.CBDestroyed += OnTrackEntityDestroyed;
			EntityToTrack.Transform.CBPositionChanged += OnTrackEntityPositionChanged;
		}

		// A group serves one entity; icons for any other entity are rejected.
		if(EntityToTrack != entity) {
			Debug.Log(this + " :: Error adding Entity Hover Icon. Passed in entity does not match existing entity.");
			return;
		}

		if(_icons == null) {
			_icons = new Dictionary<GDEntityHoverIcon, GameObject>();
		}

		UpdateTrackPosition();

		// Duplicate IDs are ignored, so each ID has at most one icon.
		if(HasIconID(hoverIconID)) {
			return;
		}

		GDEntityHoverIcon icon = MF.Core.GM.DB.FindDataByType<GDEntityHoverIcon>(hoverIconID);
		if(icon == null) {
			Debug.LogError("Error Adding Hover Icon. '" + hoverIconID + "' does not exist.");
			return;
		}

		GameObject newIcon = Instantiate(IconTemplate,transform);
		newIcon.GetComponent<Image>().sprite = icon.SpriteIcon;

		newIcon.SetActive(true);
		_icons.Add(icon, newIcon);
	}

	void OnTrackEntityPositionChanged(CTransform arg1, Vector3 arg2) {
		UpdateTrackPosition();
	}

	public void RemoveHoverIcon(string hoverIconID) {
		if (_icons == null) {
			_icons = new Dictionary<GDEntityHoverIcon, GameObject>();
		}

		if (!HasIconID(hoverIconID)) {
			return;
		}

		GDEntityHoverIcon icon = MF.Core.GM.DB.FindDataByType<GDEntityHoverIcon>(hoverIconID);

		// The icon data is fetched again by ID to serve as the dictionary key.
		Destroy(_icons[icon]);
		_icons.Remove(icon);
	}


	void OnTrackEntityDestroyed(GameData data) {
		data.CBDestroyed -= OnTrackEntityDestroyed;
		Destroy();
	}

	public void Destroy() {
		_icons.Clear();

		if (EntityToTrack != null) {
			EntityToTrack.Transform.CBPositionChanged -= OnTrackEntityPositionChanged;
			EntityToTrack.CBDestroyed -= OnTrackEntityDestroyed;
		}

		GameManager.Instance.UIMgr.RemoveEntityHoverIconGroup(EntityToTrack);
		EntityToTrack = null;

		Destroy(gameObject);
	}

}
