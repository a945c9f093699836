/*
 * Shows construction control hints while an object is being placed, following the construction
 * manager's start and stop placement events and unsubscribing on destroy.
 */
using UnityEngine;

public class UIHUDConstructionControlInfo : MonoBehaviour {

	public GameObject RotateControlInfo;
	public CanvasGroup CanvasGroup;

	void Start() {
		MF.Core.GM.ConstructionMgr.CBStartObjectPlacement += OnObjectPlacementStarted;
		MF.Core.GM.ConstructionMgr.CBStopObjectPlacement += OnObjectPlacementStopped;

		Hide();
	}

	void OnDestroy() {
		MF.Core.GM.ConstructionMgr.CBStartObjectPlacement -= OnObjectPlacementStarted;
		MF.Core.GM.ConstructionMgr.CBStopObjectPlacement -= OnObjectPlacementStopped;
	}

	void OnObjectPlacementStarted(GameEntity entity) {
		// A null entity still shows the panel but leaves the rotate hint as it was.
		if (entity != null) {
			if (entity.AllowPlacementRotate()) {
				RotateControlInfo.SetActive(true);
			} else {
				RotateControlInfo.SetActive(false);
			}
		}
		Show();
	}
	void OnObjectPlacementStopped(GameEntity entity) {
		Hide();
	}

	void Show() {
		CanvasGroup.alpha = 1;
		CanvasGroup.blocksRaycasts = true;
	}

	void Hide() {
		CanvasGroup.alpha = 0;
		// Stops the hidden panel from catching pointer clicks.
		CanvasGroup.blocksRaycasts = false;
	}

}
