/*
 * Extends the crop with a food supply. A food attribute drains during Update, and while it sits
 * below its action threshold a haul request for one unit of fish food is added to the grower's
 * parent; any delivery into the food inventory refills the attribute. Running out starts a timer
 * that moves a healthy fish to hungry after 300 seconds and a hungry one to dead after 600, which
 * stops growth; dead fish can be harvested at once and yield biowaste. A grower must be assigned
 * before an active Update, because the food inventory and haul requests hang off
 * CropGrower.Parent.
 */
using System;
using System.Xml;
using MF.Core;

public class GDCropFish : GDCrop
{
    public const string CONDITION_STATE_HUNGRY_ID = "si_cropfish_hungry";    
    public const string CONDITION_STATE_DEAD_ID = "si_cropfish_dead";

    private string _entityID;
    private GDAttribute _foodLevel;
    private GDItem _assignedFood;

    /// <summary>
    /// Game time when food first hit zero; zero means the fish is currently fed.
    /// </summary>
    private float _outOfFoodStartTime = 0;

    // Food inventory data managed at runtime:
    CInventory _foodInventory;
    CHaulItems _foodHaulRequest;

    //  Events:
    public System.Action<GDCrop, GDItem> CBFoodItemApplied;
    public System.Action<GDCrop> CBFoodItemDepleted;

    public GDCropFish() : base() {}

    public override void OnLoaded()
    {
        base.OnLoaded();        
        _entityID = GetPropertyValue<string>("fish_entity");
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _foodLevel = AddOrGetAttribute("attr_cropfish_food");     
        // The food item is fixed to res_fishfood rather than chosen per crop.
        _assignedFood = GM.DB.FindDataByType<GDItem>("res_fishfood");
        _outOfFoodStartTime = 0;
    }

    public override void Destroy()
    {
        base.Destroy();
        CBFoodItemApplied = null;
        CBFoodItemDepleted = null;
        // The food inventory is detached only when a grower exists to own it.
        if(_foodInventory != null && CropGrower != null)
        {
            CropGrower.Parent.RemoveComponent(_foodInventory);
            _foodInventory = null;
        }        
    }
    
    public string EntityID
    {
        get
        {
            if(string.IsNullOrEmpty(_entityID))
            {
                _entityID = GetPropertyValue<string>("fish_entity");
            }
            return _entityID;
        }
    }
    public GDAttribute FoodAttribute => _foodLevel;
    public GDItem FoodItem => _assignedFood;

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        // Unlike the plant subclass, an inactive fish also skips food drain and hauling.
        if(!Active) return;
        // Update food attr:
        _foodLevel.Update(deltaTime);        

        // Haul food if requests exist:
        UpdateFoodItemHaulRequest();

        if(_foodLevel.CurrentPercent <= 0)
        {
            // The start time is recorded once per outage, so CBFoodItemDepleted fires only on the
            // transition to empty.
            if(_outOfFoodStartTime == 0)
            {
                _outOfFoodStartTime = GM.TimeMgr.TotalTimeSeconds;
                CBFoodItemDepleted?.Invoke(this);
            }            
        }        

        // Both thresholds count from the same start: e.g. food runs out at 1000 seconds, the fish
        // turns hungry after 1300 and dies after 1600. A fish already in ready-for-harvest state
        // is not moved by these checks.
        if(CropState.Name == CONDITION_STATE_HEALTHY_ID && _outOfFoodStartTime > 0)
        {
            if(GM.TimeMgr.TotalTimeSeconds > _outOfFoodStartTime + 300)
            {
                SetState(CONDITION_STATE_HUNGRY_ID);
            }
        }
        if(CropState.Name == CONDITION_STATE_HUNGRY_ID && _outOfFoodStartTime > 0)
        {
            if(GM.TimeMgr.TotalTimeSeconds > _outOfFoodStartTime + 600)
            {
                SetState(CONDITION_STATE_DEAD_ID);
                // The dead fish stays in place until harvested; Harvest sets _growing back to
                // true.
                _growing = false;
            }
        }        
    }    

    protected override void OnGrowerAssigned()
    {
        base.OnGrowerAssigned();        
        // Create new input to accept food, criteria:
        _foodInventory = new CInventory(0, new Inventory());
        _foodInventory.SetParent(CropGrower.Parent);
        _foodInventory.ItemInventory.RegisterChangedCallBack(OnFoodInventoryChanged);
    }

    public override bool ReadyForHarvest()
    {
        // Ready immediately when dead:
        if(CropState.Name == CONDITION_STATE_DEAD_ID) return true;        
        // Grown on a timer:
        return base.ReadyForHarvest();
    }

    public override void Harvest()
    {
        base.Harvest(); 
        // Clears the outage timer; the food level itself is not reset here.
        _outOfFoodStartTime = 0f;       
    }

    public override Inventory HarvestOutput(EColonist harvestBy, float OutputMultiplier, bool failure)
    {
        // Return biowaste if dead:
        if(CropState.Name == CONDITION_STATE_DEAD_ID)
        {
            Inventory deadOutput = new Inventory();
            // Biowaste and the seed are returned only when the crop defines a seed item; otherwise
            // a dead fish yields an empty inventory.
            if(!string.IsNullOrEmpty(SeedItemID))
            {
                deadOutput.IncrementItem("res_biowaste", 2);
                deadOutput.IncrementItem(SeedItemID, 1);
                return deadOutput;
            }
            return deadOutput;
        }
        // Return fish:
        return base.HarvestOutput(harvestBy, OutputMultiplier, failure);
    }

    private void OnFoodInventoryChanged(Inventory inventory, string item)
    {
        // Any change to the food inventory, whatever the item, refills food to its maximum.
        _foodLevel.SetCurrentValue(_foodLevel.Max, null);        
        // The reference is dropped without removing the component, so a new request can be made
        // once food falls below the threshold again.
        _foodHaulRequest = null;
        _outOfFoodStartTime = 0f;        
        // Only hungry fish recover; a dead fish stays dead.
        if(CropState.Name == CONDITION_STATE_HUNGRY_ID)
        {
            SetState(CONDITION_STATE_HEALTHY_ID);
        }
        CBFoodItemApplied?.Invoke(this, _assignedFood);
    }

    private void UpdateFoodItemHaulRequest()
    {
        // Create haul request:
        if(_foodHaulRequest == null)
        {
            // Below the threshold a request is made; at exactly the threshold nothing is created
            // or removed.
            if(_foodLevel.CurrentPercent < _foodLevel.ActionThreshold)
            {
                CreateFoodItemHaulRequest();
            }
        }

        // Remove haul request if food over threshold:
        if(_foodHaulRequest != null)
        {
            if(_foodLevel.CurrentPercent > _foodLevel.ActionThreshold)
            {
                CropGrower.Parent.RemoveComponent(_foodHaulRequest);
                _foodHaulRequest = null;
            }
        }
    }

    private void CreateFoodItemHaulRequest()
    {
        _foodHaulRequest = (CropGrower.Parent.AddComponent(new CHaulItems(), true) as CHaulItems);
        Inventory required = new Inventory();
        // Each request asks for one unit of the assigned food.
        required.IncrementItem(_assignedFood.Name, 1);
        _foodHaulRequest.HaulTo(_foodInventory, required);
    }

    public CHaulItems FoodItemHaulRequest => _foodHaulRequest;

    // Saving and Loading:
    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        // Food is saved with one decimal place using the "N1" format.
        writer.WriteElementString("ff_amt", _foodLevel.Current.ToString("N1"));
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        // Food Attribute Amount:
        if (XmlUtil.XmlNodeFloatValue(element, "ff_amt", out float foodAmount))
        {
            // A missing ff_amt leaves the food level as it was created.
            _foodLevel.SetCurrentValue(foodAmount, null);
        }
    }
}
