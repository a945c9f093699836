/*
 * Debug spawner section with a dropdown of game data that carry a CAIController component, plus a
 * button that spawns the chosen entry at the elevator's first border cell.
 */
using UnityEngine;
using MF.Core;

[UITabID("tab_debug_spawners")]
public class UISectionDbg_SpawnColonist : UISectionContainer
{
	///////////////////////////////////////////////////////////////////////////////

	public UISectionDbg_SpawnColonist() { }

	///////////////////////////////////////////////////////////////////////////////
	

	public override void Build()
	{
		base.Build();

		SetHeader(ExtString.Translate("uisecheader.dbg_spawn_colonist"));

		//dropdown
		var compTypes = GM.DB.GetGameDatasWithComponent<CAIController>();
		var dropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		dropdown.SetDescriptor("Type");

		foreach(var o in compTypes)
		{
			// Entries that cast to EColonist are not added, so the dropdown offers only the
			// remaining AI-controlled data.
			var c = o as EColonist;

			if(c != null)
				continue;

			dropdown.AddOption(o.DisplayName, o.SpriteIcon, o.Name);
		}

		//buttons
		var spawnBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
		spawnBtn.SetDescriptor("Spawn Colonist");
		spawnBtn.OnButtonClick += (b) =>
		{
			string gdName = dropdown.GetSelectedOption().data;
			var gd = GM.DB.FindGameData(gdName);
			var elevator = GM.WorldMgr.FindFacilityEntity<EStructure>("elevator");

			// Colonist data go through the colonist manager and get an age from 25 to 44, because
			// the integer Random.Range excludes its upper bound. Any other data is instantiated
			// from the database and moved to the same cell.
			if(gd is EColonist)
			{
				var gdC = GM.ColonistMgr.SpawnColonist(elevator.BorderCells[0], EColonistSpawnSource.WorldGen, dropdown.GetSelectedOption().data);
				gdC.Age = Random.Range(25, 45);
			}
			else
			{
				var entity = GM.DB.GetInstanceOf(gdName) as GameEntity;
				entity.SetPosition(elevator.BorderCells[0].WorldPosition);
				entity.UpdateVisuals();
			}
		};
	}
}
