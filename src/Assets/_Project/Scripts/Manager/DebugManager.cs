/*
 * Holds global debug toggles and a debug mode flag whose setter notifies CBDebugModeChange, and
 * opens or closes a debug options window when F3 is pressed.
 */
using System;
using MF.Core;
using UnityEngine;

public class DebugManager : IManager, IManagerUpdate
{
	public bool _debugOn = false;
	public Action<bool> CBDebugModeChange = null;

	public bool IgnoreRequiredResearch = false;
	public bool IgnoreRequiredFloor = false;
	public bool AutoBuild = false;
	public bool AutoDeconstruct = false;
	public bool AutoMine = false;
	public bool IgnoreFoundDiscoveries = false;
	
	private GameObject _uiGameObject = null;

	public DebugManager()
	{
	}

	public bool DebugOn
	{
		get { return _debugOn; }
		set
		{
			_debugOn = value;
			if (CBDebugModeChange != null)
			{
				CBDebugModeChange(_debugOn);
			}
		}
	}

	public void OnGameModeChange(GameMode mode)
	{
	}
	
	public void Reset()
	{
		// Writes the field directly, so CBDebugModeChange is not raised on reset.
		_debugOn = false;
	}

	public void Update(float deltaTime)
	{
	}

	public void UpdateRaw(float deltaTime)
	{
		if (Input.GetKeyDown(KeyCode.F3))
		{
			// Unity's overloaded null check also treats a destroyed GameObject as null, so once
			// the window object is destroyed, F3 spawns a new one.
			if (_uiGameObject != null)
			{
				_uiGameObject.GetComponent<UIWindowPanel>().Destroy();
			}
			else
			{
				_uiGameObject = Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_debugoptionsV2");
			}
		}
	}
}
