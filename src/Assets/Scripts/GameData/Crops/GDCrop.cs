/*
 * Models a planted crop's lifecycle as game data. Loading reads the static properties, and
 * OnCreated sets up a growth attribute and the healthy condition state. Each Update advances
 * growth while the crop is active and switches the state to ready-for-harvest once growth is full.
 * Harvest resets growth and state, and HarvestOutput turns the loot table into an output inventory
 * scaled by growth and the harvester's botanist level. OnCreated must run before Update, SetState
 * or GrowthPercent, because it creates the attribute and initial state they read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using MF.Core;

public class GDCrop : GameData
{
    public const string CONDITION_STATE_HEALTHY_ID = "si_crop_healthy";
    public const string CONDITION_STATE_READYHARVEST_ID = "si_crop_readyforharvest";
    public const string CONDITION_STATE_DISEASED_ID = "si_crop_diseased";

    GDLootTable _outputLoot;
    string _outputLootTableId;
    float _growTime;
    bool _active;
    string _craftStationID;
    string _seedItemID;
    GDItem _seedItem;

    GDItem _nutrientItemApplied;
    protected bool _growing;
    int _cropLevel = 1;    

    public System.Action<GDCrop, GDStateInfo> CBConditionStateChanged;

    GDAttribute _growth;
    GDStateInfo _conditionState;
    CCropGrower _grower;

    /// <summary>
    /// Game time from GM.TimeMgr.TotalTimeSeconds when growth first reached full; zero means not
    /// yet full since the last Harvest.
    /// </summary>
    protected float _timeFullGrown;

    // Constructor:
    public GDCrop() : base()
    {
        
    }

    // Public Methods:
    public override void OnLoaded()
    {
        base.OnLoaded();        
        if(HasPropertyValue("output_loot_id"))
        {
            _outputLootTableId = GetPropertyValue<string>("output_loot_id");
        }
        else
        {
            _outputLootTableId = null;        
        }
        _growTime = GetPropertyValue<float>("grow_time");
        _cropLevel = GetPropertyValue<int>("crop_level");
        _craftStationID = GetPropertyValue<string>("craft_station");
        // seed_item is optional; without it _seedItemID stays null.
        if(HasPropertyValue("seed_item"))
        {
            _seedItemID = GetPropertyValue<string>("seed_item"); 
        }
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _growth = AddOrGetAttribute("attr_plantcrop_growth");
        // The rate is the inverse of GrowTime, e.g. a grow time of 120 gives 1/120; a grow time of
        // zero gives an infinite float rate.
        _growth.SetChangeRate(1f/GrowTime);
        _growth.SetCurrentValue(0, null);
        _growth.UseMaxValue = true;
        _growing = true;

        // The loot table is optional; without an id OutputLootTable stays null and HarvestOutput
        // returns an empty inventory.
        if(!string.IsNullOrEmpty(_outputLootTableId))
        {
            _outputLoot = GM.DB.FindDataByType<GDLootTable>(_outputLootTableId);
        }

        _conditionState = GM.DB.FindDataByType<GDStateInfo>(CONDITION_STATE_HEALTHY_ID);        
    }

    public override void Destroy()
    {
        base.Destroy();
        CBConditionStateChanged = null;
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        // Inactive crops (not yet planted, or already harvested) neither grow nor change state
        // here.
        if(!_active) return;
        if(_growing)
        {
            _growth.Update(deltaTime);
        }
        // Only the healthy state can advance to ready-for-harvest; a crop in any other state keeps
        // that state even at full growth.
        if(CropState.Name == CONDITION_STATE_HEALTHY_ID)
        {
            if(GrowthAttribute.CurrentPercent >= 1f)
            {
                // Records the first moment of full growth only once; GDCropPlant's wither timer
                // counts from this value.
                if(_timeFullGrown == 0)
                {
                    _timeFullGrown = GM.TimeMgr.TotalTimeSeconds;
                }
                SetState(CONDITION_STATE_READYHARVEST_ID);
            }
        }        
    }

    public virtual bool ReadyForHarvest()
    {
        // Readiness depends only on growth, not on the condition state.
        if(GrowthPercent < 1f) return false;
        return true;
    }

    public virtual void Harvest()
    {
        // Harvest deactivates the crop; Plant or SetActive must be called again before it grows.
        _active = false;
        _growth.SetCurrentValue(0, null);
        _timeFullGrown = 0f;               
        SetState(CONDITION_STATE_HEALTHY_ID);
        // Restoring _growing undoes any stop set by a subclass's dead or withered handling.
        _growing = true;
    }

    public virtual Inventory HarvestOutput(EColonist harvestBy, float OutputMultiplier, bool failure)
    {
        // Calculate final outputs:
        if (OutputLootTable != null)
        {
            // The harvester's botanist level feeds both the loot roll and the output bonus.
            int harvestByLevel = (int)harvestBy.ColonistData.JobRolesController.JobRoleLevel("prof_botonist");
            Dictionary<GameData, int> results = OutputLootTable.Result(harvestByLevel);                 
            Inventory outputInv = new Inventory(results);

            // Do math based off harvest materials and growth percent:   
            float outputPercentMultiplier = (GrowthPercent*OutputMultiplier) + (harvestByLevel * 0.05f);
            // The multiplier is growth times OutputMultiplier plus 5% per level, halved on
            // failure; e.g. full growth, multiplier 1 and level 2 give 1.1, or 0.55 on failure.
            outputInv = outputInv * ((failure == true) ? outputPercentMultiplier*0.5f : outputPercentMultiplier);
            // Return or add seeds:
            if(!outputInv.HasItem(_seedItemID))
            {
                // A seed is added only when the rolled loot contains none.
                outputInv.IncrementItem(_seedItemID, 1);
            }       
            return outputInv;
        }
        return new Inventory();
    }

    public virtual void Plant()
    {
        _active = true;
    }

    // Properties:
    public CCropGrower CropGrower
    {
        get { return _grower; } 
        // Assigning a non-null grower triggers OnGrowerAssigned, where subclasses create their
        // supply inventories; assigning null only clears the field.
        set 
        { 
            _grower = value;
            if(_grower != null) 
            {
                OnGrowerAssigned();
            }
        }
    }

    // Protected Methods:
    protected virtual void OnGrowerAssigned() {}

    protected void SetState(string stateId)
    {
        // Repeating the current state is ignored, so listeners only hear real changes;
        // _conditionState must already be set by OnCreated.
        if(_conditionState.Name == stateId) return;

        _conditionState = GM.DB.FindDataByType<GDStateInfo>(stateId);        
        if(CBConditionStateChanged != null)
        {
            CBConditionStateChanged(this, _conditionState);
        }
    }

    // Public Accessors:
    public float GrowTime
    {
        get 
        { 
            // Falls back to re-reading grow_time when the cached value is zero, e.g. when accessed
            // before OnLoaded.
            if(_growTime == 0)
            {
                _growTime = GetPropertyValue<float>("grow_time");
            }
            return _growTime; 
        }
    }

    public bool Active => _active;
    public void SetActive(bool active)
    {
        _active = active;
    }

    public float GrowthPercent => _growth.CurrentPercent;
    public GDAttribute GrowthAttribute => _growth;

    // Crop State is set when crop is created:
    public GDStateInfo CropState => _conditionState;
    public void SetCropState(string cropStateId)
    {
        SetState(cropStateId);
    }
    
    // Can be null:
    public GDLootTable OutputLootTable => _outputLoot;
    public string OutputLootTableId => _outputLootTableId;
    public int CropLevel => _cropLevel;
    public string CraftStationID => _craftStationID;    
    public string SeedItemID => _seedItemID;
    public GDItem SeedItem
    {
        get
        {
            if(_seedItem == null)
            {
                _seedItem = GM.DB.FindDataByType<GDItem>(_seedItemID);
            }
            return _seedItem;
        }
    }

    public string XmlRootNodeID => "ccrop";
    
    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        // Growth is saved as a percentage and restored on load through SetCurrentValue.
        writer.WriteElementString("active", _active.ToString());
        writer.WriteElementString("gtime", GrowthPercent.ToString());
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;
        // A missing active flag loads as inactive.
        if(!XmlUtil.XmlNodeBoolValue(element, "active", out _active))
        {
            _active = false;
        }
        if (XmlUtil.XmlNodeFloatValue(element, "gtime", out float growthTime))
        {
            _growth.SetCurrentValue(growthTime, null);
            // Any saved growth above zero re-plants the crop, so it resumes growing even when
            // active was saved as false.
            if (_growth.CurrentPercent > 0f)
            {
                Plant();
            }
        }
        else
        {
            _growth.SetCurrentValue(0, null);
        }
    }
}
