using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

/// <summary>
/// Generator component that pushes one resource type through a distributer on each update. It
/// tracks which consumers were reached and which actually received output, and burns fuel per
/// delivery when a fuel item is set.
/// </summary>
public class CResourceGen : EntityComponent
{		
	//################################################
	// INSTANCE VARIABLES
	//################################################
	//---------------------------------
	// SAVED
	//---------------------------------
	
	//---------------------------------
	// NOT SAVED
	//---------------------------------
	private Enums.EResourceType _resourceType = Enums.EResourceType.Power;
	private Enums.EResourceFuelType _resourceFuelType = Enums.EResourceFuelType.None;
	private YieldRoutine _sendPacketsRoutine = null;

	private GDResourceDistributer _resDistributer = null;
	
	/// <summary>
	/// This is the default cap. SetFromXml overwrites it, and on non-template parents the
	/// attribute's current value takes its place in MaxResourceOutput.
	/// </summary>
	private int _maxResourceOutput = 800;
	private GDAttribute _attrMaxResOutput = null;
	private int _currentResourceOutput = 0;
	/// <summary>
	/// Sum of consumption handed out during the distribution in progress. It is copied to
	/// _currentResourceOutput and reset to zero when the run completes.
	/// </summary>
	private int _runningResourceOutput = 0;

	// Fuel Vars
	private string _allowedFuelItem = null;
	private int _currentFuelLevel = 0;
	private int _maxFuelLevel = 0;
	private int _fuelRefillLevel = 0;
	private bool _disabledFuelRefill = false;
	private bool _needsRefill = false;

	// Connected Consumer Data
	public System.Action<CResourceGen, int> CBFuelLevelChanged = null;
	public System.Action<CResourceGen> CBOutputLevelChanged = null;
	public List<CResourceConsumer> _connectedConsumers = null;				// Consumers that we are providing resources too and they are close enough to us that we don't have to run a packet distribution to get our resources to them.
	public List<CResourceConsumer> _runningConnectedConsumers = null;		// Same as Above, but used a temp container for when a new resource packet completes and we determine the list of currently connected consumers fresh
	public List<CResourceConsumer> _deliveredConsumers = null;				// Consumers that have actually been successfully handed our resource from a distribution packet. These may or may not be contained in _connectedConsumers and a packet will clear the connected list if the consumer is no longer reachable.
	public List<CResourceConsumer> _runningDeliveredConsumers = null;		// Temp container counterpart to the one above.
	
	//################################################
	// CONSTRUCTORS
	//################################################
	public CResourceGen() : base()
	{
		_updateFrequency = Enums.CUpdateFrequency.Low;
		
		_maxResourceOutput = 800;
		_currentResourceOutput = 0;
		_disabledFuelRefill = false;
	}

	//################################################
	// OVERRIDE METHODS
	//################################################
	public override string SectionUIClass { get { return "UISectionPowerGen"; } }
	public override string SectionUIHeaderStrID { get { return "RESGEN"; } }
	
	public override string SectionGuideTopicID 
	{ 
		get
		{
			string topic = string.Empty;
			switch(ResourceType)
			{	
				case Enums.EResourceType.Power:
					topic = "guidetopic_power";
					break;
				case Enums.EResourceType.Water:
					topic = "guidetopic_water";
					break;
			}
			
			return topic;
		}
	}
	
	//################################################
	// PROPERTIES
	//################################################
	// GENERATOR
	public Enums.EResourceType ResourceType { get { return _resourceType; } }
	
	public Sprite SpriteIcon
	{
		get { 
			string icon_tag_name = string.Empty;
			switch(_resourceType)
			{
				case Enums.EResourceType.Power:
					icon_tag_name = "IconPower";
					break;
				case Enums.EResourceType.Water:
					icon_tag_name = "IconWater";
					break;
			}
			
			return GameManager.Instance.UIMgr.GetSprite("GenUI", icon_tag_name);
		}
	}

	// Fuel
	public string AllowedFuelItem { get{ return _allowedFuelItem; } }
	public int MaxFuelLevel { get { return _maxFuelLevel; } }
	public int CurrentFuelLevel{ get{ return _currentFuelLevel; } }

	public int CurrentResourceOutput{ get{ return _currentResourceOutput; } }
	/// <summary>
	/// Fraction of the cap in use. For example, 200 of 800 gives 0.25. Zero output returns 0
	/// without dividing.
	/// </summary>
	public float CurrentResourceOutputPercent{ get{ return (_currentResourceOutput == 0 ? 0 : ((float)_currentResourceOutput / (float)MaxResourceOutput)); } }
	public int MaxResourceOutput
	{ 
		get
		{
			// Templates never get the attribute, because OnParentEntityCreated returns early for
			// them, so they read the XML value instead.
			if (Parent != null && !Parent.IsTemplateObject)
			{
				return (int)_attrMaxResOutput.Current;
			}
			
			return _maxResourceOutput;
		}
	}
	
	public List<CResourceConsumer> ConnectedConsumers { get { return _connectedConsumers; } }
	public List<CResourceConsumer> DeliveredConsumers { get { return _deliveredConsumers; } }

	public float RefillLevelPercent { get { return (float)_fuelRefillLevel / (float)_maxFuelLevel; } }
	public void SetRefillLevelPercent(float percent)
	{
		// Stored as whole fuel units. For example, 0.3 of a 100 max stores 30, so the percent read
		// back is rounded.
		_fuelRefillLevel = Mathf.RoundToInt(percent * _maxFuelLevel);
	}
	
	public bool FuelRequired{ get { return !string.IsNullOrEmpty(_allowedFuelItem); } }
	/// <summary>
	/// Disabling refill only hides the need and leaves _needsRefill as it is, so re-enabling
	/// reports it again.
	/// </summary>
	public bool NeedsFuelRefill{ get { return (_disabledFuelRefill ? false : _needsRefill); } }

	public bool DisableFuelRefill
	{
		get { return _disabledFuelRefill; }
		set { _disabledFuelRefill = value; }
	}
	
	private void UpdateNeedFuelRefill()
	{
		_needsRefill = (_currentFuelLevel <= _fuelRefillLevel);
	}
	
	public void SetFuelAmount(int amt)
	{
		// Adds to the level rather than setting it. The amount may be negative, and the result is
		// clamped to 0..max.
		_currentFuelLevel += amt;
		_currentFuelLevel = Mathf.Clamp(_currentFuelLevel, 0, _maxFuelLevel);
		
		UpdateNeedFuelRefill();
		
		if (CBFuelLevelChanged != null)
		{
			CBFuelLevelChanged(this, _currentFuelLevel);
		}
	}
	
	public void Refuel()
	{
		GDItem itemData = GameManager.Instance.GameDataDB.FindDataByType<GDItem>(_allowedFuelItem);
		if (itemData != null)
		{
			_currentFuelLevel += itemData.FuelAmount;
			_currentFuelLevel = Mathf.Clamp(_currentFuelLevel, 0, _maxFuelLevel);
			// A refuel clears the refill flag only when the tank is full. A partial refill leaves
			// the flag set.
			if (_currentFuelLevel == _maxFuelLevel)
			{
				_needsRefill = false;
			}
			
			// New Level Set, Signal to UI
			if (CBFuelLevelChanged != null)
			{
				CBFuelLevelChanged(this, _currentFuelLevel);
			}
		}
	}
	
	/// <summary>
	/// Lowers the level without touching the refill flag. CheckRefuelNeed raises the flag on the
	/// next Update.
	/// </summary>
	public void ConsumeFuel(int amount)
	{
        if (!FuelRequired)
        {
            return;
        }

	    _currentFuelLevel -= amount;
        if (_currentFuelLevel < 0)
        {
            _currentFuelLevel = 0;
        }
		
		// New Level Set, Signal to UI
		if (CBFuelLevelChanged != null)
		{
			CBFuelLevelChanged(this, _currentFuelLevel);
		}
	}

	/// <summary>
	/// This only ever sets the flag. Clearing it happens in UpdateNeedFuelRefill or on a full
	/// Refuel.
	/// </summary>
	private void CheckRefuelNeed()
	{
		if (_currentFuelLevel <= _fuelRefillLevel)
		{
			_needsRefill = true;
		}
	}
	//################################################
	// SETTER
	//################################################
	
	//################################################
	// ENTITY COMPONENT METHODS
	//################################################
	public override void OnAddedToEntity()
	{
		base.OnAddedToEntity();

		if (_resourceType == Enums.EResourceType.Power || _resourceType == Enums.EResourceType.None)
		{
			Parent.RemoveComponent(this);
			return;
		}
		
		// Do not subscribe to sample state changes, templates do not have attribute meters or the ability to update events
		if(_parent.IsTemplateObject)
		{
			return;
		}
		
		// Set Consumer Dictionaries
		_connectedConsumers = new List<CResourceConsumer>();
		_runningConnectedConsumers = new List<CResourceConsumer>();
		_deliveredConsumers = new List<CResourceConsumer>();
		_runningDeliveredConsumers = new List<CResourceConsumer>();
		
		_parent.CBEnabled += OnParentEnabled;
		_parent.CBDisabled += OnParentDisabled;

		ParentAsEntity.CBSelected += OnParentSelected;
		ParentAsEntity.CBDeselected += OnParentDeselected;
		
		// Create Resource Distributer
		_resDistributer = GameManager.Instance.GameDataDB.GetInstanceOf("power_distributer", -1) as GDResourceDistributer;
		_resDistributer.Init(this);
		
		_resDistributer.CBFoundConsumer += OnDistributerFoundConsumer;
		_resDistributer.CBDistributionComplete += OnDistributionComplete;

		if (_resourceFuelType == Enums.EResourceFuelType.Solar)
		{
			// The routine ends by itself once the parent is null or destroyed.
			YieldRoutine routine = new YieldRoutine(HandleSolarOutput());
		}
	}

	IEnumerator HandleSolarOutput()
	{
		while (Parent != null && !Parent.Destroyed)
		{
			yield return new YTWaitForSeconds(1.0f);
			// Once a second, the current output is reset from the attribute's max through
			// NumUtil.SolarChargeRange.
			_attrMaxResOutput.SetCurrentValue(NumUtil.SolarChargeRange(_attrMaxResOutput.Max));
		}
	}
		
	public override void OnParentEntityCreated()
	{
		base.OnParentEntityCreated();
		
		// Do not subscribe to sample state changes, templates do not have attribute meters or the ability to update events
		if(Parent.IsTemplateObject)
		{
			return;
		}
		
		// For example, Water gives "cresgen_water_output".
		string attrStr = string.Format("cresgen_{0}_output", _resourceType.ToString().ToLower());
		_attrMaxResOutput = Parent.AddOrGetAttribute(attrStr);
		
		if (_attrMaxResOutput != null)
		{
			// Max and current both start at the XML output value.
			_attrMaxResOutput.SetMaxValue(_maxResourceOutput);
			_attrMaxResOutput.SetCurrentValue(_maxResourceOutput);
		} 
		else
		{
			Debug.LogError(this + " :: Error Generating Attribute '" + attrStr + "' For Parent Object: " + Parent.Name);
		}
	}

    private void OnParentSelected(GameEntity obj)
    {
        foreach (var consumer in _deliveredConsumers)
        {
            consumer.ParentAsEntity.GameObjectComp.SetMaterialHighlight(true, GColors.ConnectedResConsumerColor);
            consumer.ParentAsEntity.Selected = true;
        }
    }

    private void OnParentDeselected(GameEntity obj)
    {
        foreach (var consumer in _deliveredConsumers)
        {
            consumer.ParentAsEntity.GameObjectComp.SetMaterialHighlight(false);
            consumer.ParentAsEntity.Selected = false;
        }
    }

    private void OnParentEnabled(GameData obj)
	{
	}
	
	private void OnParentDisabled(GameData obj)
	{
		DisconnectAllConsumers();
	}

	public override void OnRemovedFromEntity(GameData OldParent)
	{
		base.OnRemovedFromEntity(OldParent);
		
		if (OldParent.IsTemplateObject)
		{
			return;
		}
		
		DisconnectAllConsumers();
		
		// Clean Yield Routine
		if (_sendPacketsRoutine != null)
		{
			_sendPacketsRoutine.Cancel();
			_sendPacketsRoutine = null;
		}
		
		if (_resDistributer != null)
		{
			_resDistributer.CBDistributionComplete -= OnDistributionComplete;
			_resDistributer.Destroy();
			_resDistributer = null;
		}
	}
	
	private string ConduitTypeName()
	{
		string strName = string.Empty;
		switch(_resourceType)
		{
			case Enums.EResourceType.Power:
				strName = "power_conduit";
				break;
			
			case Enums.EResourceType.Water:
				strName = "water_conduit";
				break;
		}
		
		return strName;
	}

	private Enums.ECellLayer ConduitCellLayer()
	{
		Enums.ECellLayer conLayer = Enums.ECellLayer.PowerConduit;
		switch(_resourceType)
		{
			case Enums.EResourceType.Power:
				conLayer = Enums.ECellLayer.PowerConduit;
				break;	
			
			case Enums.EResourceType.Water:
				conLayer = Enums.ECellLayer.WaterConduit;
				break;
		}

		return conLayer;
	}
	
	private bool HasCellConduits()
	{
		// Only occupied footprint cells count. A cell qualifies only when every conduit entity in
		// its layer is built, and one qualifying cell is enough.
		foreach(KeyValuePair<Cell, EFootprintCellType> kvp in ParentAsEntity.Footprint)
		{
			if (kvp.Value == EFootprintCellType.Occupied && kvp.Key.GetCellLayer(ConduitCellLayer()).EntityCount > 0)
			{
				// Check Built
				bool builtEntity = true;
				foreach (GameEntity entity in kvp.Key.GetCellLayer(ConduitCellLayer()).Entities)
				{
					if (!GenUtil.IsEntityBuilt(entity))
					{
						builtEntity = false;
						break;
					}
				}
				
				if (builtEntity)
				{
					return true;
				}
			}
		}
		
		return false;
	}

	private void DisconnectAllConsumers()
	{
		// 1st - Disconnect Any Delivered Consumer
		if (_deliveredConsumers != null && _deliveredConsumers.Count > 0)
		{
			// Only consumers still pointing at this generator are released, so a consumer already
			// taken over by another provider keeps its new provider.
			foreach (CResourceConsumer consumer in _deliveredConsumers)
			{
				// The consumer cleans itself up already
				if (consumer.Provider == this)
				{
					consumer.Provider = null;

					// Undoes the highlight applied in OnParentSelected while the generator is
					// selected.
					if (ParentAsEntity == null || ParentAsEntity.Selected)
					{
                        consumer.ParentAsEntity.GameObjectComp.SetMaterialHighlight(false);
                        consumer.ParentAsEntity.Selected = false;
					}
				}
			}

		    _deliveredConsumers.Clear();
		}
		
		// 2nd - Connected Consumers
		if (_connectedConsumers != null && _connectedConsumers.Count > 0)
		{
			_connectedConsumers.Clear();
		}
		
		// 3rd - Power Output
		if (_currentResourceOutput > 0)
		{
			_currentResourceOutput = 0;
			if (CBOutputLevelChanged != null)
			{
				CBOutputLevelChanged(this);
			}
		}
		
	}
		
	public bool CanOutputResource()
	{
        // The generator must be built
		// The generator must have conduits laid out under it
		// The generator must be operational

		if (ParentAsEntity == null || !GenUtil.IsEntityBuilt(ParentAsEntity) || !ParentAsEntity.Enabled 
            || !GenUtil.IsEntityOperational(ParentAsEntity) || !HasCellConduits())
        {
            return false;    
        }
			
		return true;
	}
	//################################################
	// METHODS
	//################################################
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		
		// Any failed condition drops every consumer on each update until the generator can output
		// again.
		bool outputResource = CanOutputResource();
		if (!outputResource)
        {
			DisconnectAllConsumers();
			return;
		}
		
        // Runs before the empty-tank check so the refill flag is raised even when output stops.
        CheckRefuelNeed();
		if (FuelRequired && _currentFuelLevel == 0)
        {
			DisconnectAllConsumers();
			return;
		}

        // Every update that reaches distribution costs the parent a small fixed amount of damage.
        ParentAsEntity.TakeDamage(0.01f);
        // Run reports consumers through OnDistributerFoundConsumer and ends with
        // OnDistributionComplete, which commits the running lists.
        _resDistributer.Run();
    }
	
	private void DeliverResourceToConsumer(CResourceConsumer consumer, int amount)
	{
		consumer.Provider = this;
		
		// 1st - Pump Out to consumer
		_runningDeliveredConsumers.Add(consumer);
		
		// 2nd - Fuel consumption
		ConsumeFuel(1);
	}
	
	private void OnDistributerFoundConsumer(GDResourceDistributer distributer, CResourceConsumer consumer)
	{
		// Consumers already supplied by another generator are ignored, so each consumer has at
		// most one provider.
		if (consumer.Provider == null || consumer.Provider == this)
		{
			// Skip consumers already handled in this run
			if (_runningConnectedConsumers.Contains(consumer) || _runningDeliveredConsumers.Contains(consumer))
			{
				return;
			}
			
			// NOTE - Running List will get added too regardless of potential power deficit.
			// this is ok because we will address which consumers are really provided with resource at the end of the run.
			_runningConnectedConsumers.Add(consumer);
			
			// Check For Enough Power
			int resourceAvailable = MaxResourceOutput - _runningResourceOutput;
			
			// Consumers are served greedily in discovery order. With a cap of 800 and consumers of
			// 500, 400 and 300, the 500 and the 300 are served, the 400 is skipped, and output
			// totals 800.
			if (resourceAvailable >= consumer.ResourceConsumption)
			{
				DeliverResourceToConsumer(consumer, consumer.ResourceConsumption);
				_runningResourceOutput += consumer.ResourceConsumption;
			}
		}
	}
	
	private void OnDistributionComplete(GDResourceDistributer distributer, List<CResourceConsumer> consumersFound)
	{
		// Finished Distirbution, swap to running lists.
		// Any node that was connected but not found any more needs their Provider entry removed if they were us
		foreach(CResourceConsumer consumer in _connectedConsumers)
		{
			if (consumer.Provider == this && !_runningConnectedConsumers.Contains(consumer))
			{
				consumer.Provider = null;
			}
		}
		
		// Update Data Containers
		_connectedConsumers.Clear();
		_connectedConsumers.AddRange(_runningConnectedConsumers);
		_runningConnectedConsumers.Clear();

        _deliveredConsumers.Clear();
		_deliveredConsumers.AddRange(_runningDeliveredConsumers);
		_runningDeliveredConsumers.Clear();
		
		// If the running results are different, then trigger a power output change
		if (_runningResourceOutput != _currentResourceOutput)
		{
			_currentResourceOutput = _runningResourceOutput;
			if (CBOutputLevelChanged != null)
			{
				CBOutputLevelChanged(this);
			}
		}

        // Reset so the next run starts counting from zero.
        _runningResourceOutput = 0;
	}
	
	//################################################
	// IGAME DATA METHODS
	//################################################
	public override bool SetFromXml(XmlElement element)
	{
		if (!base.SetFromXml(element))
		{
			return false;
		}
		
		// Resource Type
		object objRes;
		if (XmlUtil.XmlNodeEnumValue(element, "type", typeof(Enums.EResourceType), out objRes))
		{
			_resourceType = (Enums.EResourceType)objRes;
		}
		
		object objFuel;
		if (XmlUtil.XmlNodeEnumValue(element, "fuel_type", typeof(Enums.EResourceFuelType), out objFuel))
		{
			_resourceFuelType = (Enums.EResourceFuelType)objFuel;
		}
		else
		{
			_resourceFuelType = Enums.EResourceFuelType.None;
		}

		// Fuel Data
		if (!XmlUtil.XmlNodeStringValue(element, "fuel_item", out _allowedFuelItem))
		{
			_allowedFuelItem = string.Empty;
		}
		
		// Without max_fuel, the tank is 100 and refill triggers at 50. Otherwise refill triggers
		// at half, using integer division, so 75 gives 37.
		if (!XmlUtil.XmlNodeIntValue(element, "max_fuel", out _maxFuelLevel))
		{
			_maxFuelLevel = 100;
			_fuelRefillLevel = 50;
		}
        else
        {
			_fuelRefillLevel = _maxFuelLevel / 2;       
        }

		// Resoruce Output
		if (!XmlUtil.XmlNodeIntValue(element, "output", out _maxResourceOutput))
		{
			_maxResourceOutput = 800;
		}
			
		return true;
	}
	//################################################
	// SAVE GAME METHODS
	//################################################
	public override void OnSaveGame(XmlWriter writer)
	{
		base.OnSaveGame(writer);		
		WriteSaveStartElement(writer);
		
		// Only fuel state is saved. Output and consumer lists are rebuilt by distribution runs
		// after loading.
		writer.WriteElementString("cf_lvl", _currentFuelLevel.ToString());
		writer.WriteElementString("rf_lvl", _fuelRefillLevel.ToString());
		writer.WriteElementString("rf_disable", _disabledFuelRefill.ToString());
		
		writer.WriteEndElement();
	}
	
	public override void OnLoadGame(XmlNode node)
	{
		base.OnLoadGame(node);
		
		XmlElement element = node as XmlElement;

		// Parse failures are only logged, and loading continues.
		if (!XmlUtil.XmlNodeIntValue(element, "cf_lvl", out _currentFuelLevel))
		{
			Debug.Log(this + " :: Error Parsing Current Fuel Level From Save Game");
		}
		
		if (!XmlUtil.XmlNodeIntValue(element, "rf_lvl", out _fuelRefillLevel))
		{
			Debug.Log(this + " :: Error Parsing Fuel Refill Level From Save Game");
		}
		
		if (!XmlUtil.XmlNodeBoolValue(element, "rf_disable", out _disabledFuelRefill))
		{
			_disabledFuelRefill = false;
		}
	}
}
