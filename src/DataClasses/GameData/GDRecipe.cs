/*
 * Holds a crafting recipe read from game data properties: the output item and its count, craft
 * time, station, group and the ingredients. Ingredients take one of two shapes: a plain Inventory
 * of item counts, or an Ingredients object whose slots each accept items by exact ID, by item type
 * or by tag, each with its own quantity. Fields keep their constructor defaults until OnLoaded
 * runs, which tries the plain Inventory first and falls back to slots only when that is null.
 * Name, tooltip and icon come from the output item when the data database finds it.
 */
using System.Xml;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class Ingredients
{
	/// <summary>
	/// One ingredient requirement: an item matching any of its IDs, types or tags can fill it, and
	/// each dictionary maps a key to the quantity needed.
	/// </summary>
	public struct IngredientSlot
	{
        public IngredientSlot(Dictionary<string, int> idList, Dictionary<string, int> typeList, Dictionary<string, int> tagList)
        {
            IDs = idList;
            Types = typeList;
            Tags = tagList;
        }

        public Dictionary<string, int> IDs { get; private set; }
        public Dictionary<string, int> Types { get; private set; }
        public Dictionary<string, int> Tags { get; private set; }

        /// <summary>
        /// Returns the ID only when the slot names exactly one item ID and no types or tags, so
        /// callers can treat it as a fixed input; otherwise returns null.
        /// </summary>
        public string SingleItemInput()
        {
            if (HasIDs && IDs.Count == 1 && !HasTypes && !HasTags) { 
                return IDs.First().Key;
            }
            return null;
        }

        /// <summary>
        /// Checks IDs, then item types, then tags, and returns the quantity of the first match, so
        /// an ID entry wins over a type or tag that also matches. A null item or no match gives 0.
        /// Example: IDs {wood:2} and Tags {fuel:5} with an item named wood tagged fuel gives 2.
        /// </summary>
        public int SlotQuantity(GDItem item)
        {
            if (item == null)
            {
                return 0;
            }

            foreach (var kvp in IDs)
            {
                if (item.Name == kvp.Key)
                {
                    return kvp.Value;
                }
            }

            foreach (var kvp in Types)
            {
                if (item.ItemType.Name == kvp.Key)
                {
                    return kvp.Value;
                }
            }

            foreach (var kvp in Tags)
            {
                if (item.HasTag(kvp.Key))
                {
                    return kvp.Value;
                }
            }
            return 0;
        }

        public bool HasIDs { get { return IDs != null && IDs.Count > 0; }  }

        public bool HasTypes { get { return Types != null && Types.Count > 0; } }

        public bool HasTags { get { return Tags != null && Tags.Count > 0; } }

    }

    /// <summary>
    /// Null until FromXml runs; NumIngredientItems reports 0 in that state while Slots returns
    /// null.
    /// </summary>
    private IngredientSlot[] _ingredients;

    public Ingredients()
    {
        
    }

    public int NumIngredientItems
    {
        get { return _ingredients == null ? 0  : _ingredients.Length; }
    }

    public IngredientSlot[] Slots { get { return _ingredients; } }

    /// <summary>
    /// Rebuilds the slot array from the direct "slot" children of node, in document order, with
    /// each slot reading its ids, types and tags lists through XmlUtil. A node with no slot
    /// children gives an empty array, not null.
    /// </summary>
    public void FromXml(XmlNode node)
    {

        XmlNodeList ingredients = node.SelectNodes("slot");
        _ingredients = new IngredientSlot[ingredients.Count];

        int index = 0;
        foreach (XmlElement child in ingredients)
        {
            Dictionary<string, int> IDItems = XmlUtil.XmlNodeQuantityList_String(child, "ids");
            Dictionary<string, int> typeItems = XmlUtil.XmlNodeQuantityList_String(child, "types");
            Dictionary<string, int> tagItems = XmlUtil.XmlNodeQuantityList_String(child, "tags");

            IngredientSlot slot = new IngredientSlot(IDItems, typeItems, tagItems);
            _ingredients[index] = slot;
            ++index;
        }
    }
}

/// <summary>
/// A recipe for an item, can be initialized from raw data or xml
/// </summary>
public class GDRecipe : GameData
{
    Inventory _outputItems;
	string _outputItemID;
	int _outputItemCount;
	float _craftTime;
	string _craftStationID;
	string _group;

	Ingredients _ingredients;
    Inventory _ingredientsSimple;

    public GDRecipe() : base()
    {
        _outputItemCount = 0;
        _outputItemID = string.Empty;
        _craftTime = 0.0f;
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        //production data
        _outputItemID = GetPropertyValue<string>("output_item_id");
        _outputItemCount = GetPropertyValue<int>("output_item_count");
        _outputItems = new Inventory();
        _outputItems.IncrementItem(_outputItemID, _outputItemCount);
        _craftTime = GetPropertyValue<float>("craft_time");
        _craftStationID = GetPropertyValue<string>("craft_station");
        _group = GetPropertyValue<string>("group");
        // The same "ingredients" property is read as an Inventory first and as slot-based
        // Ingredients only when that yields null, so OnLoaded sets at most one of the two fields.
        _ingredientsSimple = GetPropertyValue<Inventory>("ingredients");
        if (_ingredientsSimple == null)
        {
            _ingredients = GetPropertyValue<Ingredients>("ingredients");
        }
    }

    public override string TooltipText
    {
        get
        {
            // Tooltip, name and icon all defer to the output item's data and fall back to the
            // recipe's own values when the output ID is not found.
            GameData item = MF.Core.GM.GameDataDB.FindGameData(_outputItemID);
            if (item != null)
            {
                return item.TooltipText;
            }

            return base.TooltipText;
        }
    }

    public override string DisplayName
    {
        get
        {
            GameData item = MF.Core.GM.GameDataDB.FindGameData(_outputItemID);
            if (item != null)
            {
                return item.DisplayName;
            }

            return base.DisplayName;
        }
    }

    public override Sprite SpriteIcon
    {
        get
        {
            GameData item = MF.Core.GM.GameDataDB.FindGameData(_outputItemID);
            if (item != null)
            {
                return item.SpriteIcon;
            }
            return base.SpriteIcon;
        }
    }

    public Inventory IngredientsInventory
    {
        get { return _ingredientsSimple; }
    }

    public Ingredients Ingredients
    {
        get { return _ingredients; }
    }

	public string OutputItemID
	{
		get { return _outputItemID; }
	}

	public int OutputItemCount
	{
		get { return _outputItemCount; }
	}

	public Inventory OutputItems
	{
		get { return _outputItems; }
	}

	public float CraftTime
	{
		get { return _craftTime; }
	}

	public string CraftStationID
	{
		get { return _craftStationID; }
	}

	public string ProfessionID
	{
        // Read from the property store on every access rather than cached in OnLoaded.
        get { return GetPropertyValue<string>("profession"); }
	}

	public string Group
	{
		get { return _group; }
	}
}
