/*
 * Tracks the build of one vehicle on the parent entity. StartAssembly picks a recipe,
 * DeliverMaterials takes the recipe's ingredients from a colonist and starts a coroutine, and each
 * second the coroutine advances progress until it reaches the recipe's craft time. At that point
 * the vehicle goes into the planet map data and a notification is pushed. Progress only advances
 * while the parent is operational, and every counted tick damages the parent. The callbacks report
 * delivery, progress, stop and finish, and are cleared when the component leaves its entity.
 * Construction flag, progress, materials flag and recipe name are saved and restored.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using UnityEngine;

public class CVehicleAssembly : EntityComponent
{
	/// <summary>
	/// Null when no assembly is chosen; set by StartAssembly and cleared by ResetConstruction.
	/// </summary>
	private GDRecipe _activeRecipe;
	private YieldRoutine _buildRoutine;
	/// <summary>
	/// Counts operational one-second ticks of BuildRoutine and is compared against the recipe's
	/// CraftTime.
	/// </summary>
	private int _buildProgress;
	private bool _hasMaterials;
	private bool _constructing;
	private CInteractSpot _buildSpot;

	public System.Action<CVehicleAssembly> CBMaterialsDelivered;
	public System.Action<CVehicleAssembly> CBConstructionStarted;
	public System.Action<CVehicleAssembly, float> CBConstructionProgress;
	public System.Action<CVehicleAssembly> CBConstructionStopped;
	public System.Action<CVehicleAssembly> CBConstructionFinished;

	public CVehicleAssembly() : base()
	{

	}

	public override string SectionUIClass
	{
		get { return "UISectionVehicleAssembly"; }
	}

	public override string SectionUIHeaderStrID
	{
		get { return "uisecheader.vehicleassembly"; }
	}

	public override string SectionGuideTopicID
	{
		get { return "guidetopic_vehicleassembly"; }
	}

	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();
		ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
	}

	public override void OnRemovedFromEntity(GameData OldParent)
	{
		base.OnRemovedFromEntity(OldParent);
		((GameEntity)OldParent).UnregisterUpdateVisualsCallback(OnParentUpdateVisuals);
		this.CBMaterialsDelivered = null;
		this.CBConstructionStarted = null;
		this.CBConstructionProgress = null;
		this.CBConstructionStopped = null;
		this.CBConstructionFinished = null;
	}
	private void OnParentUpdateVisuals(GameEntity parentEntity)
	{
		// Refreshed on every visual update of the parent from its "assemble" interact spot.
		_buildSpot = parentEntity.GetInteractSpot("assemble");
	}

	/// <summary>
	/// True only when a recipe is chosen, materials are not yet delivered, and some delivery cell
	/// is reachable from the colonist's position.
	/// </summary>
	public bool ReadyForMaterialsDeliveryBy(EColonist c)
	{
		if (_activeRecipe == null || _hasMaterials)
		{
			return false;
		}

		if (this.MaterialDeliveryCell(c.Transform.Position) == null) {
			return false;
		}

		return true;
	}

	public Cell MaterialDeliveryCell(Vector3 fromPosition)
	{
		// Finds the closest elevator or shipping container that is not a blueprint, is built and
		// is operational; the result is its nearest walkable border cell, or null when none
		// qualifies.
		EStructure struc = MF.Core.GM.WorldMgr.FindClosestFacilityEntity<EStructure>(null, fromPosition, delegate (GameEntity e)
		{
			if (e.Name != "elevator" && e.Name != "shippingcontainer")
			{
				return false;
			}

			if (e.IsBuildBlueprint || !GenUtil.IsEntityBuilt(e) || !GenUtil.IsEntityOperational(e))
			{
				return false;
			}

			return true;
		});


		return struc == null ? null : struc.ClosestWalkableBorderCell(fromPosition);
	}

	public bool HasMaterials
	{
		get { return _hasMaterials; }
	}

	public bool Constructing
	{
		get { return _constructing; }
	}

	public GDRecipe ActiveRecipe
	{
		get { return _activeRecipe; }
	}

	public CInteractSpot WorkSpot()
	{
		return ParentAsEntity.GetInteractSpot("assemble");
	}

	public float ProgressPercent
	{
		get
		{
			if (_activeRecipe == null)
			{
				return 0.0f;
			}

			// A fraction rather than a percentage: CraftTime 120 and progress 30 give 0.25.
			return _buildProgress / (float)_activeRecipe.CraftTime;
		}
	}

	public void StartAssembly(string vehicleRecipeId)
	{
		GDRecipe recipe = MF.Core.GM.DB.FindDataByType<GDRecipe>(vehicleRecipeId, false);
		// An unknown id leaves any previously chosen recipe in place.
		if (recipe != null)
		{
			_activeRecipe = recipe;
		}
	}

	public Inventory BuildMaterials
	{
		get { return _activeRecipe == null ? null : _activeRecipe.IngredientsInventory; }
	}

	public void DeliverMaterials(EColonist c)
	{
		// Needs a chosen recipe, so callers are expected to check ReadyForMaterialsDeliveryBy
		// first.
		c.ColonistData.Inventory.TakeItems(_activeRecipe.IngredientsInventory);
		_hasMaterials = true;
		_constructing = true;
		if (CBMaterialsDelivered != null)
		{
			CBMaterialsDelivered(this);
		}

		StartConstruction();
	}

	private void StartConstruction()
	{
		_buildRoutine = new YieldRoutine(BuildRoutine());
	}

	public void CancelConstruction()
	{
		// Ingredients go back to the facility only once they were delivered and construction is
		// under way.
		if (_constructing)
		{
			MF.Core.GM.InventoryMgr.DepositItemsIntoFacility(_activeRecipe.IngredientsInventory);
		}

		if (_buildRoutine != null)
		{
			_buildRoutine.Cancel();
			_buildRoutine = null;
		}

		this.ResetConstruction();
		if (CBConstructionStopped != null)
		{
			CBConstructionStopped(this);
		}
	}

	private IEnumerator BuildRoutine()
	{
		// Exits after ResetConstruction clears the flag, on finish or on cancel.
		while (_constructing)
		{
			yield return new YTWaitForSeconds(1.0f);

			// A non-operational parent still costs the one-second wait but adds no progress and
			// takes no damage.
			if (!GenUtil.IsEntityOperational(ParentAsEntity))
			{
				continue;
			}

			_buildProgress++;
			ParentAsEntity.TakeDamage(0.1f);

			if (CBConstructionProgress != null)
			{
				CBConstructionProgress(this, ProgressPercent);
			}

			// With CraftTime 60 the vehicle appears after 60 operational ticks, and the parent has
			// taken 6.0 damage in total.
			if (_buildProgress >= _activeRecipe.CraftTime)
			{
				GDVehicle vehicle = MF.Core.GM.DB.GetInstanceOf(_activeRecipe.OutputItemID) as GDVehicle;
				Singleton<GameManager>.Instance.PlanetMapData.AddVehicleData(vehicle);
				// Clicking the notice opens the planet_map section and selects this entity.
				MF.Core.GM.UIMgr.PushNotification("notice_world_vehicleconstructed", vehicle.SpriteIcon, (GDNotifyEvent data, UIHUDNoticeButton button) =>
				{
					MF.Core.GM.UIMgr.GameHUD.UIFacilityManagement.ShowToSection("planet_map");
					MF.Core.GM.SelectionMgr.SetSelectedClickEntity(ParentAsEntity);
				}, vehicle.DisplayName);

				// Clearing _constructing here ends the loop after this pass.
				ResetConstruction();

				if (CBConstructionFinished != null)
				{
					CBConstructionFinished(this);
				}
			}
		}
	}

	private void ResetConstruction()
	{
		_hasMaterials = false;
		_constructing = false;
		_buildProgress = 0;
		_activeRecipe = null;
	}

	public override void OnSaveGame(XmlWriter writer)
	{
		base.OnSaveGame(writer);
		WriteSaveStartElement(writer);
		writer.WriteElementString("construction", _constructing.ToString());
		writer.WriteElementString("cprogress", _buildProgress.ToString());
		writer.WriteElementString("has_mats", _hasMaterials.ToString());
		if (_activeRecipe != null)
		{
			// Written only when a recipe is active; on load the name is passed back through
			// StartAssembly.
			writer.WriteElementString("av_id", _activeRecipe.Name);
		}
		writer.WriteEndElement();
	}

	public override void OnLoadGame(XmlNode node)
	{
		base.OnLoadGame(node);
		XmlElement element = node as XmlElement;

		if (XmlUtil.XmlNodeBoolValue(element, "construction", out _constructing))
		{
			if (_constructing)
			{
				// The coroutine's first wait gives the rest of this method time to restore
				// progress and recipe before the first tick.
				this.StartConstruction();
			}
		}
		else
		{
			_constructing = false;
		}

		if (!XmlUtil.XmlNodeBoolValue(element, "has_mats", out _hasMaterials))
		{
			_hasMaterials = false;
		}

		if (!XmlUtil.XmlNodeIntValue(element, "cprogress", out _buildProgress))
		{
			_buildProgress = 0;
		}

		string recipeId = string.Empty;
		_activeRecipe = null;
		if (XmlUtil.XmlNodeStringValue(element, "av_id", out recipeId))
		{
			this.StartAssembly(recipeId);
		}
		else
		{
			// With no saved recipe, every field just loaded is cleared again.
			this.ResetConstruction();
		}
	}
}
