/*
 * Debug spawner section that lists every GDGameEvent in a dropdown, with a button that triggers
 * the selected event by name through the game event manager.
 */
using System.Collections.Generic;
using UnityEngine;
using MF.Core;

[UITabID("tab_debug_spawners")]
public class UISectionDbg_Triggers : UISectionContainer
{	
	UISectionItemDropdown	_eventDropdown;
	UISectionItemButton		_triggerEventBtn;

	///////////////////////////////////////////////////////////////////////////////

	public UISectionDbg_Triggers() { }

	///////////////////////////////////////////////////////////////////////////////
	

	public override void Build()
	{
		base.Build();

		//gameevent dropdown
		_eventDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_eventDropdown.SetDescriptor("Trigger Event");

		List<GameData> data = GM.DB.GetAllOfType(typeof(GDGameEvent));

		// A null result leaves the dropdown empty instead of failing.
		if(data != null)
		{
			// The foreach casts each GameData to GDGameEvent, so it relies on GetAllOfType
			// returning only that type.
			foreach(GDGameEvent gameEvent in data)
			{
				_eventDropdown.AddOption(gameEvent.DisplayName, null, gameEvent.Name);
			}
		}

		//buttons
		_triggerEventBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
		_triggerEventBtn.SetDescriptor("Trigger Event");
		_triggerEventBtn.OnButtonClick += OnTriggerEventBtnClicked;
	}

	///////////////////////////////////////////////////////////////////////////////
	// event handlers
	///////////////////////////////////////////////////////////////////////////////

	private void OnTriggerEventBtnClicked(UISectionItemButton btn)
	{
		// The option data holds the event's Name, set when the dropdown was filled.
		string eventName = _eventDropdown.GetSelectedOption().data;
		GM.GameEventMgr.TriggerEvent(eventName);
	}
}
