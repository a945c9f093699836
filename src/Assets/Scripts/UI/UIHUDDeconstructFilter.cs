/*
 * Lets the player pick which cell layer to deconstruct, then starts a deconstruction multi-select
 * on it. Each toggle carries an id in its UIHUDButton CustomData, and SetDeconstructID maps that
 * id to a cell layer and a camera mode. Show lines the panel up with the deconstruct button and
 * re-applies the last id, and the panel hides itself when multi-select stops.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIHUDDeconstructFilter : UIWindowPanel
{
	public ToggleGroup toggleGroup;
	public UIHUDButton DeconstructBtn;
	private Toggle[] _toggles;
	/// <summary>
	/// Kept across Show and Hide, so reopening the panel resumes the layer chosen last time.
	/// </summary>
	private string deconstructID = "structure";

	void Start()
	{
		Hide();
		Singleton<GameManager>.Instance.SelectionMgr.CBStopMultiSelect += OnStopMultiSelect;

		// Cached in hierarchy order, which sets the order ToggleNext cycles through.
		_toggles = GetComponentsInChildren<Toggle>();
	}

	public override void Show()
	{
		base.Show();
		RectTransform hudBtnTrans = DeconstructBtn.GetComponent<RectTransform>();
		Vector3 localpos = hudBtnTrans.position;
		RectTransform mypos = transform.GetComponent<RectTransform>();
		// Only x comes from the button; y and z stay as they are.
		Vector3 position = new Vector3(localpos.x, mypos.position.y, mypos.position.z); // this makes it exactly like the others
		mypos.position = position;
		MF.Core.GM.UIMgr.RegisterEscapeWindow(this);

		// Re-applying the id on every Show restarts the multi-select and the camera mode.
		SetDeconstructID(deconstructID);
	}

	public override void Hide()
	{
		base.Hide();

		// Leaving deconstruction puts the camera back to Facility, except on the planet map.
		if (MF.Core.GM.CameraMgr.Mode != CameraManager.CameraMode.PlanetMap)
		{
			Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);
		}

		MF.Core.GM.UIMgr.UnregisterEscapeWindow(this);
	}

	private void OnStopMultiSelect(SelectionManager.EMultiSelectType selectType, SelectionManager selectMgr)
	{
		Hide();
	}

	public void OnToggleChanged(bool value)
	{
		Toggle toggle = toggleGroup.ActiveToggles().First();
		UIHUDButton hudBtn = toggle.GetComponent<UIHUDButton>();
		SetDeconstructID(hudBtn.CustomData);
	}

	public void ToggleNext()
	{
		Toggle curToggle = toggleGroup.ActiveToggles().First();
		Toggle nextToggle = null;

		for (int i = 0; i < _toggles.Length; i++)
		{
			if (_toggles[i] == curToggle)
			{
				// Wraps around: with three toggles and index 2 active, desired is 3, which equals
				// the length, so index 0 is chosen.
				int desired = i + 1;
				if (desired == _toggles.Length)
				{
					nextToggle = _toggles[0];
				}
				else
				{
					nextToggle = _toggles[desired];
				}
				break;
			}
		}

		nextToggle.isOn = true;
	}

	private void SetDeconstructID(string id)
	{
		deconstructID = id;

		// An id that matches no case keeps the Structure layer and leaves the camera mode
		// unchanged.
		Enums.ECellLayer cellLayer = Enums.ECellLayer.Structure;
		switch (deconstructID)
		{
			case "structure":
				cellLayer = Enums.ECellLayer.Structure;
				Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);
				break;
			case "floor":
				cellLayer = Enums.ECellLayer.Floor;
				Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);
				break;
			case "power":
				cellLayer = Enums.ECellLayer.PowerConduit;
				Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Power);
				break;
			case "water":
				cellLayer = Enums.ECellLayer.WaterConduit;
				Singleton<GameManager>.Instance.CameraMgr.SetCameraMode(CameraManager.CameraMode.Water);
				break;
		}

		// Runs for every id, including unmatched ones.
		Singleton<GameManager>.Instance.SelectionMgr.StartMultiSelect(cellLayer, SelectionManager.EMultiSelectType.Deconstruction);
	}
}
