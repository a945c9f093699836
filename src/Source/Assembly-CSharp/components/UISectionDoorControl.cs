/*
 * Builds the door panel: a single lock button for this door, plus a horizontal group of buttons
 * that lock or unlock every door entity the world manager finds. Each action changes door state
 * and then calls Refresh.
 */
using System.Collections.Generic;
using UnityEngine;


public class UISectionDoorControl : UISectionContainer
{
	CDoorControl _doorControl;


	// Constructor
	public UISectionDoorControl()
	{
	}

	//-------------------------------------------------------
	public override void Build()
	{
		base.Build();



		if (_doorControl == null)
		{
			// The data object is cast once; the cast must yield a CDoorControl, because its Door
			// is read below.
			_doorControl    = _dataObject as CDoorControl;
		}

		SetHeader("uisecheader.doorcontrol".Translate());

		UISectionItemButton btnLock = (UISectionItemButton)_parentWin.AddItem(UISectionItemType.Button, this);
		// The label names the opposite of the current state: a locked door offers "unlock", and an
		// unlocked door offers "lock".
		btnLock.SetDescriptor( _doorControl.Door.Locked ? "uisecdoorctrl.unlock".Translate() : "uisecdoorctrl.lock".Translate() );
		btnLock.OnButtonClick += OnLockButtonClicked;


		// Lock and Unlock Buttons
		UISectionItemHGroup btnGrp = (UISectionItemHGroup)_parentWin.AddItem(UISectionItemType.HorizontalGroup, this);

		// Both group buttons are created with no owning section and then placed into the
		// horizontal group.
		UISectionItemButton btnLockAll = (UISectionItemButton)_parentWin.AddItem(UISectionItemType.Button, null);
		btnLockAll.SetDescriptor("uisecdoorctrl.lockall".Translate());
		btnLockAll.OnButtonClick += OnLockAllBTnClicked;
		btnGrp.AddItem(btnLockAll);

		UISectionItemButton btnUnLockAll = (UISectionItemButton)_parentWin.AddItem(UISectionItemType.Button, null);
		btnUnLockAll.SetDescriptor("uisecdoorctrl.unlockall".Translate());
		btnUnLockAll.OnButtonClick += OnUnLockAllBTnClicked;
		btnGrp.AddItem(btnUnLockAll);

	}
	//-------------------------------------------------------
	void OnUnLockAllBTnClicked(UISectionItemButton obj)
	{
		List<EDoor> doors = MF.Core.GM.WorldMgr.FindFacilityEntities<EDoor>();
		// A null or empty door list returns before Refresh, so nothing is redrawn.
		if (doors == null || doors.Count == 0) { return; }

		foreach (EDoor door in doors)
		{
			door.Locked = false;
		}
		Refresh();
	}
	//-------------------------------------------------------
	void OnLockAllBTnClicked(UISectionItemButton obj)
	{
		// Same as unlock-all, but sets every found door to locked.
		List<EDoor> doors = MF.Core.GM.WorldMgr.FindFacilityEntities<EDoor>();
		if (doors == null || doors.Count == 0) { return; }

		foreach (EDoor door in doors)
		{
			door.Locked = true;
		}
		Refresh();
	}
	//-------------------------------------------------------

	//-------------------------------------------------------
	void OnLockButtonClicked(UISectionItemButton btn)
	{
		// Flips only this door's lock state.
		_doorControl.ToggleLockState();
		Refresh();
	}
	//-------------------------------------------------------

}
