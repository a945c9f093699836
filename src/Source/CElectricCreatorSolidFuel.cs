/*
 * Generator that burns a stored fuel count and requests hauling of fuel items when the store runs
 * low. Items delivered into its own input inventory are turned at once into fuel units using the
 * item's FuelAmount, clamped to the store size and removed. Update burns one unit each time the
 * consumption timer runs out, as long as the entity is built, enabled and has its needed
 * resources. Below the refuel percentage it creates, keeps or removes a haul component named for
 * this generator. The store, refuel percentage and refill switch are saved and restored.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Xml.Serialization;
using System.Linq;
using System.Xml;
using System.Diagnostics.Contracts;

public class CElectricCreatorSolidFuel : CElectricCreator
{
    #region Private Members
    private string _fuelItemId;
    private int _maxFuelStore;
    private int _currentFuelStore;
    /// <summary>
    /// Fraction of a full store below which fuel is requested; the property clamps it to the range
    /// 0 to 1.
    /// </summary>
    private float _refuelPercent;
    /// <summary>
    /// Seconds between burns; replaced from XML, and set to 1 when fuel_consume_frequency is
    /// missing.
    /// </summary>
    private float _fuelConsumptionRate = 100f;
    private bool _disableFuelRefill;
    /// <summary>
    /// Counts down by deltaTime; a unit burns once it reaches zero or below.
    /// </summary>
    private float _fuelConsumptionTimer;
    private CInventory _fuelInventory;
    private CHaulItems _haulFuelItemsRequest;
    #endregion
    #region Callbacks
    public Action<CElectricCreatorSolidFuel, int> CBFuelAmountChanged;
    #endregion

    #region Public Properties/Functions
    public CElectricCreatorSolidFuel()
    {
        _updateFrequency = Enums.CUpdateFrequency.Low;
    }
    public override string SectionUIClass
    {
        get { return "UISectionElectricCreatorSolidFuel"; }
    }
    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        CBFuelAmountChanged = null;
    }
    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
        if (this._fuelInventory == null) {
            // Created only once, so a repeated call keeps the same inventory and callback
            // registration.
            _fuelInventory = new CInventory(0, new Inventory());
            _fuelInventory.ItemInventory.RegisterChangedCallBack(OnFuelInventoryChanged);
        }
        _fuelInventory.ItemInventory.IOType = InventoryIOType.Input;
        _fuelInventory.SetParent(_parent);
        _refuelPercent = 0.5f;
        _fuelConsumptionTimer = _fuelConsumptionRate;
    }

    /// <summary>
    /// Converts the quantity of the first item type in the inventory into fuel units, then empties
    /// the inventory. Example: FuelAmount 10 with 4 items adds 40, capped at the maximum store.
    /// </summary>
    private void OnFuelInventoryChanged(Inventory inv, string itemID)
    {
        if(inv.TotalNumItems == 0) {
            return;
        }
        var item = inv.Items.First();
        GDItem itemData = MF.Core.GM.DB.FindDataByType<GDItem>(item.Key, false);
        _currentFuelStore += itemData.FuelAmount * inv.ItemQuantity(item.Key);
        _currentFuelStore = Mathf.Clamp(_currentFuelStore, 0, _maxFuelStore);
        inv.ClearItems();
    }
    protected override int CurrentOutputAmount()
    {
        // Any stored fuel gives full output.
        return _currentFuelStore > 0 ? MaxOutputAmount : 0;
    }
    private const string CElectricCreatorSolidFuel_HAUL_COMP_NAME = "haul_solidfuelgenerator";
    public CHaulItems HaulItemsRequest
    {
        get { return _haulFuelItemsRequest; }
    }
    public string FuelItemId
    {
        get { return _fuelItemId; }
    }
    public bool DisableFuelRefill
    {
        get { return _disableFuelRefill; }
        set { _disableFuelRefill = value; }
    }
    public float MaxFuelStore
    {
        get { return _maxFuelStore; }
    }
    public float FuelStored
    {
        get { return _currentFuelStore; }
    }
    public float FuelPercent
    {
        get
        {
            // Returns zero for an empty store without dividing.
            if(_currentFuelStore == 0)
            {
                return 0f;
            }
            return (float)_currentFuelStore / (float)_maxFuelStore;
        }
    }
    public float RefuelPercent
    {
        get { return _refuelPercent; }
        set { _refuelPercent = Mathf.Clamp(value, 0f, 1f); }
    }
    #endregion
    #region Protected Properties/Functions
    #endregion
    #region Private Properties/Functions
    #endregion
    #region Overrides
    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        // Blueprints neither burn fuel nor request it.
        if (ParentAsEntity != null && ParentAsEntity.IsBuildBlueprint)
        {
            return;
        }
        if(!Parent.Enabled || !GenUtil.IsEntityBuilt(ParentAsEntity)) {
            return;
        }
        if (ParentAsEntity.HasNeededResources())
        {
            // The burn and the timer reset happen on the call after the countdown reaches zero or
            // below. Example: with rate 1 and deltaTime 0.4, the timer goes 0.6, 0.2, -0.2, and
            // the unit burns on the fourth call.
            if(_fuelConsumptionTimer <= 0f) {
                --_currentFuelStore;
                _currentFuelStore = Mathf.Clamp(_currentFuelStore, 0, _maxFuelStore);
                if (CBFuelAmountChanged != null)
                {
                    CBFuelAmountChanged(this, _currentFuelStore);
                }
                _fuelConsumptionTimer = _fuelConsumptionRate;
            }
            else
            {
                _fuelConsumptionTimer -= deltaTime;
            }
        }
        // Refill runs even when no fuel is burned. Disabling refill removes an existing haul
        // component. Otherwise a component is created once, with an order sized by
        // NumFuelItemstoRefill, or the existing one is pointed back at the fuel inventory.
        if(FuelPercent < _refuelPercent)
        {
            // Looks the haul component up by name on each pass instead of relying on the cached
            // field.
            _haulFuelItemsRequest = _parent.FindComponents<CHaulItems>().Where(c => c.UniqueName == CElectricCreatorSolidFuel_HAUL_COMP_NAME).FirstOrDefault();
            if (_disableFuelRefill) {
                if (_haulFuelItemsRequest != null) {
                    Parent.RemoveComponent(_haulFuelItemsRequest);
                }
            }
            else if (_haulFuelItemsRequest == null) {
                _haulFuelItemsRequest = _parent.AddComponent(new CHaulItems(), true) as CHaulItems;
                _haulFuelItemsRequest.UniqueName = CElectricCreatorSolidFuel_HAUL_COMP_NAME;
                Inventory haulInv = new Inventory();
                haulInv.IOType = InventoryIOType.Input;
                haulInv.IncrementItem(_fuelItemId, NumFuelItemstoRefill(_fuelItemId));
                _haulFuelItemsRequest.HaulTo(_fuelInventory, haulInv);
            } 
            else {
                _haulFuelItemsRequest.TargetInventory = _fuelInventory;
            }
        }        
    }
    /// <summary>
    /// Whole items needed to fill the store, capped at the quantity of that item in the world.
    /// Example: a store of 100 holding 35, with fuel value 20, gives 65/20 truncated to 3 items.
    /// </summary>
    int NumFuelItemstoRefill(string itemId)
    {
        GDItem itemData = MF.Core.GM.DB.FindDataByType<GDItem>(itemId, false);
        float val = itemData.GetValue(GLookup.ITEM_ID_VALUE_FUEL_AMT);
        int numItems = (int)(((float)_maxFuelStore - (float)_currentFuelStore) / val);
        return Mathf.Min(numItems, MF.Core.GM.InventoryMgr.ItemQuantityInWorld(_fuelItemId));
    }
    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }
        if (!XmlUtil.XmlNodeStringValue(element, "fuel_item", out _fuelItemId))
        {
            Debug.LogError(this + " :: Error Loading fuel_item tag value!");
            // A missing fuel_item is logged and leaves no item id to request.
            _fuelItemId = null;
        }
        if (!XmlUtil.XmlNodeIntValue(element, "max_fuel_store", out _maxFuelStore))
        {
            Debug.LogError(this + " :: Error Loading max_fuel_store tag value!");
            // A missing max_fuel_store is logged, and the store size defaults to 100.
            _maxFuelStore = 100;
        }
        if (!XmlUtil.XmlNodeFloatValue(element, "fuel_consume_frequency", out _fuelConsumptionRate))
        {
            _fuelConsumptionRate = 1f;
        }
        return true;
    }

    const string SL_FUEL_STORE_AMOUNT = "fuel_amt";
    const string SL_FUEL_REFILL_PERCENT = "fuel_refill_pct";
    const string SL_FUEL_DISABLE_REFILL = "fuel_disable_refill";
    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        // Saved as plain ToString text, which OnLoadGame parses back.
        writer.WriteElementString(SL_FUEL_STORE_AMOUNT, _currentFuelStore.ToString());
        writer.WriteElementString(SL_FUEL_REFILL_PERCENT, _refuelPercent.ToString());
        writer.WriteElementString(SL_FUEL_DISABLE_REFILL, _disableFuelRefill.ToString());
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement el = node as XmlElement;
        // Missing values fall back to an empty store, refuelling at half and refill enabled.
        if (!XmlUtil.XmlNodeIntValue(el, SL_FUEL_STORE_AMOUNT, out _currentFuelStore))
        {
            _currentFuelStore = 0;
        }
        if (!XmlUtil.XmlNodeFloatValue(el, SL_FUEL_REFILL_PERCENT, out _refuelPercent))
        {
            _refuelPercent = 0.5f;
        }
        if (!XmlUtil.XmlNodeBoolValue(el, SL_FUEL_DISABLE_REFILL, out _disableFuelRefill))
        {
            _disableFuelRefill = false;
        }
    }
    #endregion
}
