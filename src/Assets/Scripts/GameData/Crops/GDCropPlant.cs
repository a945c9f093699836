/*
 * Extends the crop with an optional nutrient item and withering. When a nutrient is assigned but
 * none is applied, a haul request for one unit is added to the grower's parent, and delivery into
 * the nutrient inventory applies it, scaling the growth rate for fertilizers. Once fully grown,
 * the plant withers after one and a half grow times and stops growing; withered or diseased plants
 * yield only their seed. Harvest clears the applied nutrient, so each planting needs a fresh
 * delivery while an assignment stays. Save data keeps the assigned item's name and whether it was
 * applied.
 */
using System;
using System.Xml;
using MF.Core;

public class GDCropPlant : GDCrop
{
    public const string CONDITION_STATE_WITHERED_ID = "si_crop_withered";

    private string _entityID;
    private bool _canUseFertilizer;
    private GDItem _assignedNutrientItem;
    private GDItem _nutrientItemApplied;

    // Nutrient inventory data managed at runtime:
    CInventory _nutrientsInventory;
    CHaulItems _nutrientHaulRequest;

    // Events:
    public System.Action<GDCrop, GDItem> CBNutrientItemApplied;

    // Constructor:
    public GDCropPlant() : base() {}

    public override void OnLoaded()
    {
        base.OnLoaded();
        _entityID = GetPropertyValue<string>("crop_entity");
        if(HasPropertyValue("allow_fertilizer"))
        {
            _canUseFertilizer = GetPropertyValue<bool>("allow_fertilizer");
        }
        else
        {
            // Fertilizer is allowed by default when allow_fertilizer is absent.
            _canUseFertilizer = true;
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBNutrientItemApplied = null;
        // The nutrient inventory is detached only when a grower exists to own it.
        if(_nutrientsInventory != null && CropGrower != null)
        {
            CropGrower.Parent.RemoveComponent(_nutrientsInventory);
            _nutrientsInventory = null;
        } 
    }

    public override void Update(float deltaTime)
    {
        // Base Update returns early for inactive crops, but the nutrient hauling and wither checks
        // below still run while inactive.
        base.Update(deltaTime);                

        // Update nutrient hauling:
        UpdateNutrientHaulRequest();

        // Update State:
        if(CropState.Name != CONDITION_STATE_WITHERED_ID) // If no this state:
        {
            if(_timeFullGrown > 0f) // If full grown at least once:
            {
                // E.g. GrowTime 100 and full growth at 500 seconds wither the plant after 650.
                if(GM.TimeMgr.TotalTimeSeconds > _timeFullGrown + (GrowTime*1.5f))
                { // Withered after 1.5 of growTime:
                    SetState(CONDITION_STATE_WITHERED_ID);
                    // Growth stops here; Harvest sets _growing back to true.
                    _growing = false;
                }
            }
        }
    }    

    protected override void OnGrowerAssigned()
    {
        base.OnGrowerAssigned();        
        // Create new input to accept nutrients, criteria:
        _nutrientsInventory = new CInventory(0, new Inventory());
        // An empty inventory owned by the grower's parent; its change callback is the only path
        // that applies a hauled nutrient.
        _nutrientsInventory.SetParent(CropGrower.Parent);
        _nutrientsInventory.ItemInventory.RegisterChangedCallBack(OnNutrientInventoryChanged);
    }

    // Events:
    private void OnNutrientInventoryChanged(Inventory inventory, string item)
    {
        // Any change applies the currently assigned item, even if it differs from the delivered
        // one.
        ApplyAssignedNutrientItem();
        // The reference is dropped without removing the component; with an item now applied, no
        // new request is made until Harvest clears it.
        _nutrientHaulRequest = null;        
        CBNutrientItemApplied?.Invoke(this, _assignedNutrientItem);
    }

    private void UpdateNutrientHaulRequest()
    {
        // Create haul request:
        if(_nutrientHaulRequest == null)
        {
            if(_assignedNutrientItem != null)
            {
                // A request is made only when an item is assigned and nothing is applied yet.
                if(NutrientItemApplied == null)
                {
                    CreateNutrientHaulRequest();
                }                
            }
        }

        // Remove haul request if no nutrient item assigned:
        if(_nutrientHaulRequest != null)
        {
            // Clearing the assignment withdraws a pending request; an item already applied stays
            // applied.
            if(_assignedNutrientItem == null)
            {
                CropGrower.Parent.RemoveComponent(_nutrientHaulRequest);
                _nutrientHaulRequest = null;
            }
        }
    }

    private void CreateNutrientHaulRequest()
    {
        _nutrientHaulRequest = (CropGrower.Parent.AddComponent(new CHaulItems(), true) as CHaulItems);
        Inventory required = new Inventory();
        required.IncrementItem(_assignedNutrientItem.Name, 1);
        _nutrientHaulRequest.HaulTo(_nutrientsInventory, required);
    }

    public CHaulItems NutrientItemHaulRequest => _nutrientHaulRequest;

    public override void Plant()
    {
        base.Plant();
    }

    public override void Harvest()
    {
        base.Harvest();
        // With the applied item cleared, UpdateNutrientHaulRequest requests the assigned nutrient
        // again for the next planting.
        _nutrientItemApplied = null;
    }

    public override Inventory HarvestOutput(EColonist harvestBy, float OutputMultiplier, bool failure)
    {
        // Return seeds if withered:
        if(CropState.Name == CONDITION_STATE_WITHERED_ID || CropState.Name == CONDITION_STATE_DISEASED_ID)
        {
            Inventory deadOutput = new Inventory();
            // Withered or diseased plants return one seed if a seed item is defined, and nothing
            // otherwise.
            if(!string.IsNullOrEmpty(SeedItemID))
            {
                deadOutput.IncrementItem(SeedItemID, 1);
                return deadOutput;
            }
            return deadOutput;
        }
        return base.HarvestOutput(harvestBy, OutputMultiplier, failure);
    }

    // Public Accessors:
    public string EntityID
    {
        get
        {
            if(string.IsNullOrEmpty(_entityID))
            {
                _entityID = GetPropertyValue<string>("crop_entity");
            }
            return _entityID;
        }
    }
    public bool CanUseFertilizer => _canUseFertilizer;

    // Properties:    
    public GDItem NutrientItemApplied => _nutrientItemApplied;
    public GDItem AssignedNutrientItem => _assignedNutrientItem;    
    public void SetNutrientItem(GDItem nutrientItem)
    {
        // Only records the choice; the growth rate changes when ApplyAssignedNutrientItem runs.
        _assignedNutrientItem = nutrientItem;
    }

    public void ApplyAssignedNutrientItem()
    {
        _nutrientItemApplied = _assignedNutrientItem;
        if (_nutrientItemApplied == null)
        {
            // No item restores the base rate of 1/GrowTime.
            GrowthAttribute.SetChangeRate(1f / GrowTime);
        }
        else if (_nutrientItemApplied.HasTag("fertilizer"))
        {
            float boostMult = _nutrientItemApplied.GetValue("crop_speed");
            // Fertilizer multiplies the base rate by crop_speed, e.g. GrowTime 100 and crop_speed
            // 1.5 give 0.015; an item without the fertilizer tag is recorded as applied but leaves
            // the rate unchanged.
            GrowthAttribute.SetChangeRate(1f / GrowTime * boostMult);
        }
    }

    public float GrowthSpeedPercent
    {
        get
        {
            // Without an applied item the speed is 1; otherwise it is the item's crop_speed value,
            // which GetValue returns as NaN when absent.
            if(_nutrientItemApplied == null) return 1f;
            return _nutrientItemApplied.GetValue("crop_speed");
        }
    }

    // Saving and Loading:
    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        // An empty name stands for no assigned item.
        writer.WriteElementString("fitem", _assignedNutrientItem != null ? _assignedNutrientItem.Name : string.Empty);
        writer.WriteElementString("fitem_app", (_nutrientItemApplied != null).ToString());
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        // Food Item Assigned:        
        if(XmlUtil.XmlNodeStringValue(element, "fitem", out string foodItem))
        {
            if(!string.IsNullOrEmpty(foodItem))
            {
                // The assignment must be restored before the applied flag, because applying copies
                // the assigned item.
                SetNutrientItem(GM.DB.FindDataByType<GDItem>(foodItem));
            }
        }

        // Food item applied:
        if(XmlUtil.XmlNodeBoolValue(element, "fitem_app", out bool foodItemApplied))
        {
            if(foodItemApplied)
            {
                ApplyAssignedNutrientItem();
            }
        }
    }
}
