/*
 * Describes an item type. Loading reads the value and discovery ids, caches an optional edible
 * component and builds a dictionary of named numeric values. Item type, rarity, recipe and craft
 * station are looked up in the game database on first use and cached. TooltipText assembles rich
 * text from these plus every value that has a translated label, and Consume passes through to the
 * edible component only for edible items.
 */
using System;
using System.Collections.Generic;
using MF.Core;

public class GDItem : GameData
{
    private int _stackSize;
    private int _fuelAmount;
    private float _value;
    private GDItemRarity _rarity;
    private GDItemType _type;
    private CItemEdible _edibleComp;
    /// <summary>
    /// Named numbers from the values property, such as crop_speed read by GDCropPlant; built lazily
    /// by LoadValues.
    /// </summary>
    private Dictionary<string, float> _values;
    private string[] _discoveries;
    private GDRecipe _recipe;

    // Constructor:
    public GDItem() : base() { }
    
    public override void OnLoaded()
    {
        base.OnLoaded();        
        _fuelAmount = GetPropertyValue<int>("fuel_amt");
        _value = GetPropertyValue<float>("value");
        // LoadValues:
        if(_values == null)
        {
            LoadValues();
        }
        if(HasPropertyValue("found_discoveries"))
        {
            // Discovery ids are separated by '/' after the raw text passes through
            // ExtString.CleanXmlStr.
            _discoveries = ExtString.CleanXmlStr(GetPropertyValue<string>("found_discoveries")).Split('/');
        }
        _edibleComp = FindComponent<CItemEdible>();
    }

    private void LoadValues()
    {
        _values = new Dictionary<string, float>();    
        if(HasPropertyValue("values"))
        {              
            Dictionary<string, object> itemValues = GetPropertyValue<Dictionary<string, object>>("values");            
            foreach(KeyValuePair<string, object> kvp in itemValues)
            {                                
                // For duplicate keys the first value wins; each value must be a boxed float, since
                // unboxing to float throws for any other numeric type.
                if(!_values.ContainsKey(kvp.Key))
                {
                    _values.Add(kvp.Key, (float)kvp.Value);
                }
            }
        }
    }

    // Public Accessors:
    public GDItemType ItemType 
    {
        get 
        {
            // These caches are checked for null, so a failed lookup is retried on every access.
            if(_type == null)
            {
                _type = GameManager.Instance.GameDataDB.FindDataByType<GDItemType>(GetPropertyValue<string>("type"));
            }
            return _type; 
        }
    }
    public GDItemRarity Rarity 
    {
        get 
        {
            if(_rarity == null)
            {
                _rarity = GameManager.Instance.GameDataDB.FindDataByType<GDItemRarity>(GetPropertyValue<string>("rarity"));
            }
            return _rarity; 
        }
    }

    public string[] DiscoveryIds => _discoveries;

    public int StackSize()
    {
        return _stackSize;
    }

    public float Value => _value;

    public float GetValue(string valueId)
    {
        if(_values == null)
        {
            LoadValues();
        }
        if(!_values.ContainsKey(valueId))
        {
            // A missing id returns NaN, which differs from a stored zero.
            return float.NaN;
        }
        return _values[valueId];
    }

    public bool IsEdible => _edibleComp != null;    
    public CItemEdible EdibleData => _edibleComp;
    public float FoodQuality => IsEdible ? _edibleComp.FoodQuality : 0f;
    

    public int FuelAmount => (int)GetValue(GLookup.ITEM_ID_VALUE_FUEL_AMT);

    public GDRecipe Recipe 
    { 
        get 
        {
            if(_recipe == null)
            {
                // The recipe is looked up by this item's name.
                _recipe = GameManager.Instance.GameDataDB.FindRecipeFor(_name);
            }
            return _recipe;
        } 
    }

    private GameData _craftStation;
    public GameData CraftStation 
    {
        get 
        {
            // No recipe means no craft station; otherwise the station is found by the recipe's
            // CraftStationID.
            if(Recipe == null) return null;
            if(_craftStation == null)
            {
                _craftStation = GameManager.Instance.GameDataDB.FindGameData(Recipe.CraftStationID);
            }
            return _craftStation;
        }
    }

    public override string TooltipText 
    {
        get
        {
            // The rarity color wraps the bold name, followed by the item type name and the grey
            // italic description; Rarity and ItemType are dereferenced, so both must resolve.
            string tooltipText = 
            string.Format("<b><color={0}>{1}</color></b>\n{2}\n<color=#AAAAAA><i>{3}</i></color>", 
            Rarity.HexColor, DisplayName, ItemType.DisplayName, Description);

            // Add craft station if this item has recipe:
            if(Recipe != null)
            {
                if(CraftStation != null)
                {
                    tooltipText += "\n\n<sprite name=\"work\"> "+CraftStation.DisplayName;
                }
            }

            // Add values last to tooltip:
            if(_values != null)
            {
                if(_values.Count > 0)
                {
                    tooltipText += "\n";
                    foreach(KeyValuePair<string, float> kvp in _values)
                    {
                        // A value is shown only when its label string exists, e.g. key crop_speed
                        // needs itemvalue.crop_speed.label, which is then translated with the
                        // value.
                        string valueLabel = "itemvalue."+kvp.Key+".label";
                        if(GM.LanguageMgr.GameStringExists(valueLabel))
                        {
                            tooltipText += "\n"+ExtString.Translate(valueLabel, kvp.Value);
                        }
                    }
                }
            }
            return tooltipText;
        }
    }

    public void Consume(GameData targetData)
    {
        // Items that are not edible ignore consumption.
        if(!IsEdible) return;
        _edibleComp.Consume(targetData);
    }
}
