/*
 * Tracks whether a colonist is riding a surface vehicle and keeps that link across save and load.
 * Boarding marks the passenger, ties the owner's hunger to the vehicle's movement and food, and
 * raises CBBoarded. Unboarding removes those hooks and raises CBUnboarded. Saves record the
 * boarded flag and the vehicle's instance ID. On load, the ID is held until the game mode becomes
 * GameWorld; then the matching vehicle prepares for this passenger and, if the passenger was
 * boarded, boards it.
 */
using System;
using System.Xml;
using UnityEngine;

public class CVehiclePassenger : EntityComponent
{		
	//################################################
	// INSTANCE VARIABLES
	//################################################
	// Vehicle
	public ESurfaceVehicle TargetVehicle;
	
	// Load
	private uint _instanceIdToLoad;
	
	private bool _boarded;
	
	// Callbacks
	public System.Action<CVehiclePassenger> CBBoarded;
	public System.Action<CVehiclePassenger> CBUnboarded;
	
	
	//################################################
	// CONSTRUCTORS
	//################################################
	public CVehiclePassenger() : base()
	{
	}
	//################################################
	// OVERRIDE METHODS
	//################################################
	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();
		
		// Only components added while the world is loading wait for the mode change. The handler
		// unsubscribes itself after the first change it sees, whatever the new mode is.
		if (MF.Core.GM.GameMgr.Mode == GameMode.LoadingWorld)
		{
			MF.Core.GM.GameMgr.CBGameModeChanged += OnGameModeChanged;
		}
	}
	
	public override void OnRemovedFromEntity(GameData OldParent)
	{
		base.OnRemovedFromEntity(OldParent);
		
		CBBoarded = null;
		CBUnboarded = null; 
	}
	
	//################################################
	// ENTITY COMPONENT METHODS
	//################################################	
	private void OnGameModeChanged(GameMode mode) 
	{
		if (mode == GameMode.GameWorld)
		{
			// Loaded Load | New Load With No Vehicle | New Load With No Character | Just New
			if (_instanceIdToLoad > 0)
			{
				// Linear search over the planet's surface vehicles by instance ID. If nothing
				// matches, the passenger stays unattached and keeps its loaded _boarded flag.
				foreach (ESurfaceVehicle vehicleEntity in MF.Core.GM.PlanetMap.SurfaceVehicles)
				{
					if (vehicleEntity.InstanceID == _instanceIdToLoad)
					{
						vehicleEntity.FindComponent<CVehiclePassengers>().PrepareForBoarding(this);
						if (_boarded)
						{
							vehicleEntity.FindComponent<CVehiclePassengers>().BoardPassenger(this);
						}
						break;
					}
				}
			}
			else if (_instanceIdToLoad == 0 && _boarded)
			{
				// Error This shouldn't happen, if it happens clear values and try to continue
				_boarded = false;
			}
		}
		
		MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;
	}
	
	public void BoardVehicle()
	{
		_boarded = true;

		// Possess Hunger Changes
		GDColonist ownerData = (Parent as GDColonist);
		
		GDAttribute attrHunger = ownerData.Hunger;
		if (attrHunger != null)
		{
			attrHunger.CBValueChanged += OnHungerValueChanged;
		}

		if (TargetVehicle != null)
		{
			TargetVehicle.NavAgent.CBMovementStateChanged += OnVehicleMovementChanged;
		}

		if (CBBoarded != null)
		{
			CBBoarded(this);
		}
	}

	private void OnVehicleMovementChanged(CNavAgent nav)
	{
		if (nav == null)
			return;

		GDColonist ownerData = (Parent as GDColonist);
		
		GDAttribute attrHunger = ownerData.Hunger;
		if (attrHunger == null)
			return;
		
		// Hunger runs only while the vehicle moves: a stopped vehicle pauses the change rate, and
		// moving again resumes it.
		if (nav.IsMoving)
		{
			attrHunger.ResumeChangeRate();
		}
		else
		{
			attrHunger.PauseChangeRate();
		}
	}

	private void OnHungerValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
	{
		// Acts only on changes to the current value while the attribute reports that it needs
		// fulfilling. It then takes one of the vehicle's best-quality food items and lowers hunger
		// by that food's share of the maximum. For example, Max 100 with SatiationPercent 0.25
		// lowers Current by 25.
		if (target == Enums.EAttrEffectTarget.Current && attribute.RequireFullfillmentAction)
		{
			GDItem mealData = TargetVehicle.Inventory.ItemInventory.BestQualityFoodItem;
			if (mealData != null)
			{
				TargetVehicle.Inventory.TakeItem(mealData.Name, 1);
				
				float restoreAmount = attribute.Max * mealData.EdibleData.SatiationPercent;
				attribute.SetCurrentValue(attribute.Current - restoreAmount);
				mealData.Consume(attribute.ParentData as GDColonist);
			}
		}
	}
	
	public void UnBoardVehicle()
	{
		if (TargetVehicle != null)
		{
			// The movement hook is removed before TargetVehicle is cleared, because removing it
			// needs the vehicle reference.
			TargetVehicle.NavAgent.CBMovementStateChanged -= OnVehicleMovementChanged;
		}
		
		TargetVehicle = null;
		if (_boarded)
		{
			_boarded = false;
			GDColonist ownerData = (Parent as GDColonist);

			GDAttribute attrHunger = ownerData.Hunger;
			if (attrHunger != null)
			{
				// Resuming undoes any pause left over from a stopped vehicle, so hunger runs
				// normally again off the vehicle.
				attrHunger.ResumeChangeRate();
				attrHunger.CBValueChanged -= OnHungerValueChanged;
			}
		}
		
		if (CBUnboarded != null)
		{
			CBUnboarded(this);
		}
	}
	
	public bool IsBoarded()
	{
		return _boarded;
	}
	
	//################################################
	// SAVE GAME METHODS
	//################################################
	public override void OnSaveGame(XmlWriter writer)
	{
		base.OnSaveGame(writer);		
		WriteSaveStartElement(writer);

		// A passenger with no TargetVehicle saves as not boarded with vehicle ID 0, which
		// OnGameModeChanged treats as nothing to reattach.
		writer.WriteElementString("boarded", (TargetVehicle == null ? false.ToString() : _boarded.ToString()));
		writer.WriteElementString("v_id", (TargetVehicle == null ? "0" : TargetVehicle.InstanceID.ToString()));
		
		writer.WriteEndElement();
	}
	
	public override void OnLoadGame(XmlNode node)
	{
		base.OnLoadGame(node);
		
		XmlElement element = node as XmlElement;
		
		if (!XmlUtil.XmlNodeBoolValue(element, "boarded", out _boarded))
		{
			_boarded = false;
		}
		
		// The ID is kept here rather than resolved; OnGameModeChanged looks it up once the mode
		// reaches GameWorld.
		if (!XmlUtil.XmlNodeUIntValue(element, "v_id", out _instanceIdToLoad))
		{
			_instanceIdToLoad = 0;
		}
	}
}
