/*
 * Mines for a surface vehicle in timed cycles. Each OnActionRunning call adds one to a counter,
 * and when the counter reaches the vehicle's MineTime, one roll of the biome's ore loot table goes
 * into the vehicle's inventory and the counter restarts. This repeats until the inventory has no
 * room left or no loot table is found. A looping laser sound component is added on start, paused
 * and resumed with the action, and removed on stop or complete.
 */
using System;
using System.Xml;



using UnityEngine;
public class CVehicleActionMine : CVehicleAction
{
	/// <summary>
	/// Default cycle length, replaced by VehicleData.MineTime in OnActionStarted.
	/// </summary>
	float			_totalMineSeconds = 15;
	/// <summary>
	/// Counts running ticks in the current cycle. It is an int compared against the float total.
	/// </summary>
	int				_currentMineSeconds = 0;
	CAudioOneShot				_actionAudio;

	public CVehicleActionMine()
	{
	}

	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();
		
		_actionAnimName_In = "anim_vaction_mine_in";
		_actionAnimName_Loop = "anim_vaction_mine_loop";
		_actionAnimName_Out = "anim_vaction_mine_out";
	}

	#region Override & Event Functions

	public override bool CanStartAction()
	{
		if (!base.CanStartAction())
			return false;

		var vehilce = _parent as ESurfaceVehicle;
		// Fails when there is no inventory or biome, or when the biome's AvailableToScan returns
		// true. Otherwise the biome's CanMine decides.
		if (vehilce == null || vehilce.Inventory == null || vehilce.ActiveTile.Biome == null || vehilce.ActiveTile.Biome.AvailableToScan())
			return false;

		return vehilce.ActiveTile.Biome.CanMine();
	}

	public override void OnActionStarted()
	{
		base.OnActionStarted();

		var vehicle = _parent as ESurfaceVehicle;
		_totalMineSeconds = vehicle.VehicleData.MineTime;

		// Stop and complete set the field to null, so each fresh start adds one new audio
		// component.
		if (_actionAudio == null)
		{
			_actionAudio = (CAudioOneShot)ParentAsEntity.AddComponent(new CAudioOneShot("Audio/FX/sndfx_loop_minelaser"));
			_actionAudio.SetProperties(1f, true, false);
		}
		
		ConsumePower = true;
		_stopAnimSequenceOnPause = true;
	}

	public override void OnActionStopped()
	{
		base.OnActionStopped();
		
		if (_actionAudio != null)
		{
			ParentAsEntity.RemoveComponent(_actionAudio);
			_actionAudio = null;
		}
		
		_currentMineSeconds = 0;
	}

	public override void OnActionPaused()
	{
		base.OnActionPaused();
		
		if (_actionAudio != null) _actionAudio.Pause();
	}
	
	public override void OnActionResumed()
	{
		base.OnActionResumed();
		
		if (_actionAudio != null) _actionAudio.UnPause();
	}
	
	public override void OnActionRunning()
	{
		base.OnActionRunning();

		var vehicle = _parent as ESurfaceVehicle;
		// A full inventory ends mining before any tick is counted, including in the middle of a
		// cycle.
		if (vehicle.Inventory.ItemSpaceRemaining() == 0)
		{
			ActionComplete();
			return;
		}

		// While recharging, the counter doesn't advance, so the cycle resumes where it left off.
		if (PausedForRecharge)
			return;
		
		if (_currentMineSeconds < _totalMineSeconds)
		{
			_currentMineSeconds++;
			// Example: with MineTime 15, the 6th tick gives 6 / 15 = 0.4. Completion needs a
			// further call after the counter reaches 15.
			Progress = _currentMineSeconds == 0 ? 0 : (float)_currentMineSeconds / (float)_totalMineSeconds;
			return;
		}

		//complete
		var lootTable = MF.Core.GM.DB.FindDataByType<GDLootTable>(vehicle.ActiveTile.Biome.OreLootTable);
		if (lootTable == null)
		{
			ActionComplete();
			return;
		}

		// The biome's ore multiplier for this tile scales the roll, and the result is applied to
		// the item inventory.
		var results = lootTable.Result(vehicle.ActiveTile.Biome.OreMultiplier(vehicle.ActiveTile));
		lootTable.ApplyResult(results, vehicle.Inventory.ItemInventory);

		// Starts the next cycle, which first rechecks inventory space on the following call.
		_currentMineSeconds = 0;
	}

	public override void OnActionComplete()
	{
		base.OnActionComplete();
		
		if (_actionAudio != null)
		{
			ParentAsEntity.RemoveComponent(_actionAudio);
			_actionAudio = null;
		}
		
		// The notification is pushed only when the vehicle is off camera. Clicking it opens the
		// planet map and makes the camera track the vehicle.
		if (ParentAsEntity != null && !ParentAsEntity.GameObjectComp.VisibleInCameraView())
		{
			MF.Core.GM.UIMgr.PushNotification("notice_world_surfaceminingcomplete", 
				(GDNotifyEvent data, UIHUDNoticeButton button) => 
				{
					MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.ShowToSection("planet_map");
					MF.Core.GM.PlanetMapCamera.TrackObject = ParentAsEntity;
				}, ParentAsEntity.DisplayName);
		}
	}
	#endregion

	#region Saving & Loading
	public override void OnSaveGame(XmlWriter writer)
	{
		base.OnSaveGame(writer);

		// Only the active action writes an element, and the element has no cycle progress in it.
		if (!IsActiveAction())
			return;

		WriteSaveStartElement(writer);
		writer.WriteEndElement();
	}

	public override void OnLoadGame(XmlNode node)
	{
		base.OnLoadGame(node);

		// The counter isn't saved, so after loading, mining starts its cycle over.
		StartAction(true);
	}
	#endregion
}
