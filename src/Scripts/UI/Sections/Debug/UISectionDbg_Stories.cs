/*
 * Debug spawner section that plays a chosen story with all current colonists passed as its data,
 * plus an editor-only button that opens the story editor window.
 */
using System.Collections.Generic;
using UnityEngine;
using MF.Core;
using static Enums;

[UITabID("tab_debug_spawners")]
public class UISectionDbg_Stories : UISectionContainer
{
	UISectionItemDropdown _storyDropdown;

	///////////////////////////////////////////////////////////////////////////////

	public UISectionDbg_Stories() { }

	///////////////////////////////////////////////////////////////////////////////
	
	public override void Build()
	{
		base.Build();

		SetHeader(ExtString.Translate("uisecheader.dgb_stories"));

		_storyDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_storyDropdown.SetDescriptor("Story");

		var stories = GM.DB.FindAllOfType<GDStory>();

		foreach(var s in stories)
		{
			// Stories are listed and keyed by Name, which the play handler passes on to
			// SpawnStory.
			_storyDropdown.AddOption(s.Name, null, s.Name);
		}

		var btnSpawn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
		btnSpawn.SetDescriptor("Play Story");
		btnSpawn.OnButtonClick += OnPlayStoryClicked;

		// The editor button is added only when running inside the Unity editor.
		if(Application.isEditor)
		{
			var btnEditor = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
			btnEditor.SetDescriptor("Editor");
			btnEditor.OnButtonClick += (editBtn) =>
			{
				GM.UIMgr.SpawnWindow("ui_winstoryeditorV2");
			};
		}
	}

	void OnPlayStoryClicked(UISectionItemButton btn)
	{
		// Each colonist is added to a GameData list to fit SpawnStory's parameter; the story is
		// spawned with EStoryType.None and null as its third argument.
		List<GameData> datas = new List<GameData>();

		foreach(var c in GM.ColonistMgr.Colonists)
		{
			datas.Add(c);
		}

		GM.UIMgr.SpawnStory(_storyDropdown.GetSelectedOption().data, EStoryType.None, null, datas);
	}

	
}
