/*
 * Pops an icon over a target entity for a short time: SetData sets the sprite and target and a 0.6
 * second expiry, or destroys the icon if either is null, and Update keeps it on the entity's
 * screen position, scales it with camera zoom and destroys it once expired.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColonistPopIcon : MonoBehaviour {

	public Image Icon;
	public GameEntity _targetEntity;
	public float MinScale = 1f;
	public float MaxScale = 1.3f;

	private Vector3 _trackPosition = Vector3.zero;
	private float _killTimer;

	private RectTransform _rectTransform;

	public void SetData(Sprite icon, GameEntity TargetEntity) {
		if (icon == null || TargetEntity == null) {
			Destroy(gameObject);
			return;
		}

		Icon.sprite = icon;
		_targetEntity = TargetEntity;
		_rectTransform = GetComponent<RectTransform>();
		_trackPosition = _targetEntity.Transform.Position;
		_trackPosition.y = 1;

		_killTimer = MF.Core.GM.TimeMgr.TotalTimeSecondsRaw + 0.6f;

		return;
	}

	void Update() {
		if (_targetEntity == null || Camera.main == null) {
			return;
		}

		float perc = MF.Core.GM.CameraMgr.FacilityCamController.ZoomPercent;
		// ZoomPercent 0 gives MaxScale and 1 gives MinScale; 0.5 gives 1.15 with the defaults.
		_rectTransform.localScale = Vector3.Lerp(Vector3.one * MaxScale, Vector3.one * MinScale, perc);

		_trackPosition = _targetEntity.Transform.Position;
		_trackPosition.y = 1;
		Vector2 screenPos = Camera.main.WorldToScreenPoint(_trackPosition);
		transform.position = screenPos;

		if (MF.Core.GM.TimeMgr.TotalTimeSecondsRaw > _killTimer)
			Destroy(gameObject);
	}

}
