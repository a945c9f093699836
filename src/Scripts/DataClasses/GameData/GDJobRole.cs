/*
 * Defines several game data kinds loaded from properties or XML: job roles, loot tables,
 * notification events and popup tips. A job role parses its actions, XP gain, priority, minimum
 * skills and success-chance weights in OnLoaded. SuccessChance then combines the colonist's job
 * level, attribute percents and stress into a probability held between the role's minimum and 1. A
 * loot table reads its entries and round settings in SetFromXml; Result adds required entries,
 * draws weighted random entries each round into a per-table tally, and ProcessResult expands that
 * tally into concrete game data, rolling nested tables recursively. The ApplyResult methods send
 * items to an inventory, a floor cell or a facility and apply discovery and currency results
 * directly.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using MF;

/// <summary>
/// Data for how colonists are able to perform actions
/// </summary>
public class GDJobRole : GameData
{
    string[] _actions;

    float _baseXPGain;

    Dictionary<string, float> _minSkills;

    int _basePriority;

    float _minSuccessChance;

    float _jobLevelSuccessWeight = 1f;

    Dictionary<string, float> _attributePercentWeights;

    Dictionary<string, float> _attributePercentValues;

    const string PROPERTY_ACTIONS = "actions";
    const string PROPERTY_XP_ACTION_GAIN = "xp_action_gain";
    const string PROPERTY_BASE_PRIORITY = "base_priority";
    const string PROPERTY_SUCCESS_CHANCE = "success_chance";

    public GDJobRole()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        // Actions form a '/'-separated list, e.g. "mine/haul" gives two actions; a missing or
        // empty value gives an empty array, so HasAction returns false instead of looping over
        // null.
        string actionList = GetPropertyValue<string>(PROPERTY_ACTIONS);
        if (!string.IsNullOrEmpty(actionList))
        {
            _actions = actionList.Split(new char[] { '/' });
        } else
        {
            _actions = new string[0];
        }

        if (HasPropertyValue(PROPERTY_XP_ACTION_GAIN))
        {
            _baseXPGain = GetPropertyValue<float>(PROPERTY_XP_ACTION_GAIN);
        } else
        {
            // Default XP per action when the property is absent.
            _baseXPGain = 0.1f;
        }

        if (HasPropertyValue(PROPERTY_BASE_PRIORITY))
        {
            _basePriority = GetPropertyValue<int>(PROPERTY_BASE_PRIORITY);
        } else
        {
            _basePriority = 0;
        }

        _attributePercentWeights = new Dictionary<string, float>();
        _attributePercentValues = new Dictionary<string, float>();

        if (HasPropertyValue(PROPERTY_SUCCESS_CHANCE))
        {
            Dictionary<string, object> dataDict = GetPropertyValue<Dictionary<string, object>>(PROPERTY_SUCCESS_CHANCE);

            if (dataDict == null)
            {
                Debug.Log("Chance Values are null");
            }
            else
            {
                // Both keys must be present and hold boxed float values, otherwise the indexer or
                // the unboxing cast throws.
                _minSuccessChance = (float)dataDict["min_chance"];
                _jobLevelSuccessWeight = (float)dataDict["level_weight"];

                // Only keys that the database resolves to a GDAttribute become attribute weights;
                // other keys in the dictionary are ignored here.
                foreach (KeyValuePair<string, object> kvp in dataDict)
                {
                    string k = kvp.Key;

                    if (MF.Core.GM.DB.FindDataByType<GDAttribute>(k, true) != null)
                    {
                        _attributePercentWeights.Add(k, (float)kvp.Value);
                    }
                }
            }
        }

        //parse out attribute skill reqs
        _minSkills = new Dictionary<string, float>();
        // min_skills uses "attr/value|attr/value", e.g. "strength/3|agility/2.5", parsed with the
        // invariant culture so a '.' decimal works in any locale. A pair without exactly one '/'
        // or with an unparseable number is skipped, and a repeated attribute key makes
        // Dictionary.Add throw.
        string sSkillReqs = GetPropertyValue<string>("min_skills");
        if (!string.IsNullOrEmpty(sSkillReqs))
        {
            string[] attrs = sSkillReqs.Split(new char[] { '|' });
            foreach (string sAttr in attrs)
            {
                string[] attrVals = sAttr.Split(new char[] { '/' });
                if (attrVals.Length == 2)
                {
                    string sAttrKey = attrVals[0];
                    float fAttrVal;
                    if (float.TryParse(attrVals[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fAttrVal))
                    {
                        _minSkills.Add(sAttrKey, fAttrVal);
                    }
                }
            }
        }
    }

    public float LevelSuccessWeight
    {
        get { return _jobLevelSuccessWeight; }
    }

    public Dictionary<string, float> MinSkills
    {
        get { return _minSkills; }
    }

    public float MinSuccessChance
    {
        get { return _minSuccessChance; }
    }

    public Dictionary<string, float> AttributeSuccessWeights
    {
        get { return _attributePercentWeights; }
    }

    /// <summary>
    /// Returns 1 when no minimum is set. Otherwise it adds floor(job level) / level cap times the
    /// level weight to each weighted attribute percent, cuts that by the stress share, caps it at 1
    /// and raises it to at least the minimum. Example: level 3.7 with cap 10 gives 0.3, and weight
    /// 1 keeps 0.3; one attribute at 50% with weight 0.4 adds 0.2 for 0.5; stress at 80% removes
    /// 25% for 0.375; with a minimum of 0.2 the result stays 0.375.
    /// </summary>
    public float SuccessChance(CJobRolesController JRC) 
    {
        if (_minSuccessChance == 0)
        {
            return 1;
        }

        // The controller's Parent must be a GDColonist; any other parent makes this cast throw.
        GDColonist c = (GDColonist)JRC.Parent;

        float jobRoleCap = c.JobLevelCap;

        float jobLevelPercentWeight = Mathf.Floor(JRC.JobRoleLevel(_name)) / jobRoleCap;
        float jobLevelPercentAddition = jobLevelPercentWeight * _jobLevelSuccessWeight;

        float val = jobLevelPercentAddition;

        foreach (KeyValuePair<string, float> ratings in _attributePercentWeights)
        {
            if (c.Attributes.Contains(ratings.Key))
            {
                float attributePercent = c.Attributes.Get(ratings.Key).CurrentPercent;

                float percentAddition = attributePercent * ratings.Value;

                val += percentAddition;
            }
            else
            {
                // A weighted attribute the colonist lacks counts as if it were at 100%, adding its
                // full weight.
                val += ratings.Value;
            }
        }

        float stressReduction = SuccessReductionFromStressPercent(c);
        val -= val * stressReduction;

        val = Mathf.Min(val, 1);

        return Mathf.Max(_minSuccessChance, val);
    }

    /// <summary>
    /// The cut is stepped, not linear: stress at or above 100% removes half, at or above 75% a
    /// quarter, at or above 50% a tenth. Below 50%, or with no stress stat, nothing is removed.
    /// </summary>
    public float SuccessReductionFromStressPercent(GDColonist c)
    {
        float retVal = 0;
        if (c.Stress != null)
        {
            if (c.Stress.CurrentPercent >= 1) { retVal = 0.5f; }
            else if (c.Stress.CurrentPercent >= 0.75f) { retVal = 0.25f; }
            else if (c.Stress.CurrentPercent >= 0.5f) { retVal = 0.1f; }
        }
        return retVal;
    }


    /// <summary>
    /// Scales the failure share down to a small rate, e.g. success 0.375 gives 0.625 × 0.0025 =
    /// 0.0015625, and success 1 gives 0.
    /// </summary>
    public float CriticalFailChance(CJobRolesController JRC)
    {
        return (1 - SuccessChance(JRC)) * 0.0025f;
    }

    public override string TooltipText
    {
        get
        {
            return string.Format("<b>{0}</b>\n<color=#AAAAAA><i>{1}</i></color>",
                DisplayName, Description);
        }
    }


    public string[] Actions
    {
        get { return _actions; }
    }

    /// <summary>
    /// Exact, case-sensitive match against the parsed action list.
    /// </summary>
    public bool HasAction(string actionName)
    {
        foreach (string action in _actions)
        {
            if (action == actionName)
            {
                return true;
            }
        }
        return false;
    }

    public float BaseXPGain
    {
        get { return _baseXPGain; }
    }

    public int BasePriority
    {
        get { return _basePriority; }
    }

    /// <summary>
    /// Minimum skills apply only when the world setting limits roles by attributes, and an
    /// attribute the entity does not have never blocks assignment.
    /// </summary>
    public bool CanBeAssignedTo(GameData e)
    {
        if (MF.Core.GM.WorldMgr.WorldSettings.LimitJobRolesFromAttributes)
        {
            foreach (KeyValuePair<string, float> minSkill in _minSkills)
            {
                GDAttribute attr = e.FindAttribute(minSkill.Key);
                if (attr != null && attr.Current < minSkill.Value)
                    return false;
            }
        }
        return true;
    }
}

/// <summary>
/// Randomized loot table
/// </summary>
public class GDLootTable : GameData
{
    /// <summary>
    /// Holds ItemID and probability
    /// </summary>
    public class LootItem
    {
        /// <summary>
        /// Base weight, defaulting to 1; Probability adds the multiplier and bonus on top.
        /// </summary>
        float _probability = 1;

        public LootItem(string resultID, float probability, string rarityId, int count, bool unique, bool required, float bonus)
        {
            ItemId = resultID;
            _probability = probability;
            RarityId = rarityId;
            Count = count;
            Unique = unique;
            Required = required;
            Bonus = bonus;
        }

        /// <summary>
        /// Shorthand entry with no rarity filter, neither unique nor required, and a bonus of 1, so
        /// the whole multiplier is added to its weight.
        /// </summary>
        public LootItem(string resultID, float probability, int count)
        {
            ItemId = resultID;
            _probability = probability;
            Count = count;
            RarityId = null;
            Unique = false;
            Required = false;
            Bonus = 1f;
        }

        public string ItemId { get; private set; }

        public int Count { get; private set; }

        public bool Unique { get; private set; }
        public bool Required { get; private set; }

        public string RarityId { get; private set; }

        public float Bonus { get; private set; }

        /// <summary>
        /// The probability for this item
        /// </summary>
        public float Probability(float multiplier)
        {
            // The draw weight is base plus multiplier times bonus, e.g. base 2, bonus 0.5 and
            // multiplier 2 give 3. Required entries return 0 because Result adds them outside the
            // draw, so they take no share of the total.
            if (Required) return 0;
            return _probability + multiplier * Bonus;
        }

        /// <summary>
        /// Rejects IDs the data database cannot find and discovery items already found, so neither
        /// kind can be drawn.
        /// </summary>
        public bool IsItemValid()
        {
            GameData item = MF.Core.GM.GameDataDB.FindGameData(ItemId);
            if (item == null)
            {
                return false;
            }

            if (item is GDDiscoveryItem
                && MF.Core.GM.DiscoveryMgr.IsFound((GDDiscoveryItem)item))
            {
                return false;
            }

            return true;
        }

    }

    //LIST OF ITEM NAMES IN THE LOOT TABLE
    private List<LootItem> _items;

    /// <summary>
    /// Maps each drawn entry to its total count. Result clears it at the start of each call, and
    /// ValidItem and ProcessResult both read it, so each call replaces the previous tally on this
    /// table.
    /// </summary>
    private Dictionary<LootItem, int> _lootResultsList;

    /// <summary>
    /// Extra weight that belongs to no entry; a roll landing in it yields nothing that round.
    /// </summary>
    int _zeroProbability;

    int _numRounds = 1;
    bool _allowDuplicates = true;

    /// <summary>
    /// Constructor
    /// </summary>
    public GDLootTable()
    {
    }

    /// <summary>
    /// For non serialized inventories
    /// </summary>
    public GDLootTable(int numRounds, bool allowDuplicates, int zeroProbability)
    {
        // These values are not read from XML here; Result still needs entries added through
        // AddLootItem before it runs.
        _numRounds = numRounds;
        _allowDuplicates = allowDuplicates;
        _zeroProbability = zeroProbability;
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _lootResultsList = new Dictionary<LootItem, int>();
    }

    public void AddLootItem(LootItem item)
    {
        if (item == null) return;

        if (_items == null) { _items = new List<LootItem>(); }

        _items.Add(item);
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not shift entries not yet checked, and removes every entry
    /// with the ID; _items must already exist.
    /// </summary>
    public void RemoveLootItem(string id)
    {
        for (int i = _items.Count - 1; i > -1; i--)
        {
            if (_items[i].ItemId == id)
            {
                _items.RemoveAt(i);
            }
        }
    }

    public List<LootItem> Items
    {
        get { return _items; }
    }

    /// <summary>
    /// Share of the total weight, zero-probability share included, e.g. weights 2 and 3 with
    /// zero_probability 5 give the first entry 0.2.
    /// </summary>
    public float ItemRatio(LootItem item, float multiplier = 1)
    {
        return item.Probability(multiplier) / CalcTotalProbability(multiplier);
    }

    /// <summary>
    /// Result Returns all Data. The value is the amount of returns in a round With a Different Probability each Round
    /// </summary>
    public Dictionary<GameData, int> Result(float multiplier = 1)
    {
        // The tally is created lazily because tables built with the three-argument constructor may
        // never run OnLoaded.
        if (_lootResultsList == null)
        {
            _lootResultsList = new Dictionary<LootItem, int>();
        }

        _lootResultsList.Clear();

        // Zero rounds means one round per entry. Without duplicates, rounds are capped at the
        // entry count because each entry can be drawn at most once. The new value is written back
        // to _numRounds and kept for later calls.
        if (_numRounds == 0 || (!_allowDuplicates && _numRounds > _items.Count))
        {
            _numRounds = _items.Count;
        }

        // Computed once per call, so entries that become invalid during the draw still count
        // toward it.
        float totalProbability = CalcTotalProbability(multiplier);

        // Add required items
        foreach (LootItem item in _items)
        {
            if (item.Required && ValidItem(item))
            {
                AddItemToResult(item);
            }
        }

        // pCount advances with i, so this caps a call at 500 rounds whatever _numRounds holds.
        for (int i = 0, pCount = 0; i < _numRounds && pCount < 500; i++, pCount++)
        {
            // Generate random seed
            float randVal = UnityEngine.Random.Range(0, totalProbability);// getRandom A number between 0 and the total probability

            // Find item from seed
            // Iterate through List, summing each probability, and
            // return the item once the sum reaches the random number.
            float lootSum = 0;

            // Cumulative walk: with weights 2 and 3 and zero_probability 5 (total 10), a roll of 4
            // passes 2, reaches 5 and picks the second entry, while a roll of 8 picks nothing. An
            // invalid entry still adds its weight, so a roll inside its range goes to the next
            // valid entry instead.
            foreach (LootItem lItem in _items)
            {
                if (lItem.Required) continue;

                lootSum += lItem.Probability(multiplier);

                if (!ValidItem(lItem))
                {
                    continue;
                }

                if (lootSum >= randVal)// We've Found which item to double for!
                {
                    AddItemToResult(lItem);
                    break;
                }
            }
        }

        return ProcessResult(multiplier);
    }

    /// <summary>
    /// When duplicates are off or the entry is unique, an entry already in this call's tally is
    /// rejected; every entry must also pass IsItemValid.
    /// </summary>
    bool ValidItem(LootItem item)
    {
        if (item.Unique || !_allowDuplicates)
        {
            if (_lootResultsList.ContainsKey(item))
            {
                return false;
            }
        }

        if (!item.IsItemValid())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Change the result into what we are actually looking for
    /// </summary>
    private Dictionary<GameData, int> ProcessResult(float multiplier = 1)
    {
        // Converts the tally into concrete game data and merges counts per result.
        Dictionary<GameData, int> procResult = new Dictionary<GameData, int>();

        foreach (var item in _lootResultsList)
        {
            GameData resItem = MF.Core.GM.GameDataDB.FindGameData(item.Key.ItemId);
            if (resItem == null)
            {
                continue;
            }

            if (resItem is GDLootTable)
            {
                // A nested table is rolled once per unit of count with the same multiplier and its
                // results are merged in, e.g. count 3 rolls it three times.
                for (int i = 0; i < item.Value; i++)
                {
                    Dictionary<GameData, int> newRes = ((GDLootTable)resItem).Result(multiplier);

                    foreach (var nRes in newRes)
                    {
                        if (procResult.ContainsKey(nRes.Key))
                        {
                            procResult[nRes.Key] += nRes.Value;
                        }
                        else
                        {
                            procResult.Add(nRes.Key, nRes.Value);
                        }
                    }
                }
            }
            else if (resItem is GDItemType)
            {
                List<GDItem> items;
                if (item.Key.RarityId == null)
                {
                    // An item type becomes one random GDItem of that type, limited to the entry's
                    // rarity when one is set, and that single item receives the whole count.
                    items = MF.Core.GM.DB.GetAllOfType(typeof(GDItem)).Cast<GDItem>()
                            .Where((lItem) => lItem.ItemType.Name == resItem.Name).ToList();
                }
                else
                {
                    items = MF.Core.GM.DB.GetAllOfType(typeof(GDItem)).Cast<GDItem>()
                            .Where((lItem) => (lItem.ItemType.Name == resItem.Name && lItem.Rarity.Name == item.Key.RarityId)).ToList();
                }

                if (items != null && items.Count > 0)
                {
                    int i = UnityEngine.Random.Range(0, items.Count);
                    GDItem procItem = items[i];

                    if (procResult.ContainsKey(procItem))
                    {
                        procResult[procItem] += item.Value;
                    }
                    else
                    {
                        procResult.Add(procItem, item.Value);
                    }
                } else
                {
                    Debug.LogError(this + " :: Error Processing Result For GDItemType Item. Returned list is null or empty.");
                }

            }
            else if (resItem is GDDiscoveryGroup)
            {
                // A discovery group marks up to count unfound members as found right here, in
                // shuffled order, each logged with 1; fewer are given when fewer remain unfound.
                List<GDDiscoveryItem> discoItems = new List<GDDiscoveryItem>(MF.Core.GM.DiscoveryMgr.GetDiscoveryItemsInGroup(resItem as GDDiscoveryGroup));
                discoItems.Shuffle();
                int gotten = 0;
                foreach (GDDiscoveryItem dItem in discoItems)
                {
                    if (gotten == item.Value)
                    {
                        break;
                    }

                    if (MF.Core.GM.DiscoveryMgr.IsFound(dItem))
                    {
                        continue;
                    }

                    MF.Core.GM.DiscoveryMgr.SetItemFound(dItem);
                    procResult.Add(dItem, 1); //so that it's logged as gotten in the report
                    gotten++;
                }
            }
            else if (procResult.ContainsKey(resItem))
            {
                // Any other data keeps the entry's count and is merged with earlier entries that
                // resolved to the same data.
                procResult[resItem] += item.Value;
            }
            else
            {
                procResult.Add(resItem, item.Value);
            }
        }

        return procResult;
    }

    /// <summary>
    /// Items go into the given inventory by name. When inventory is null the items are dropped, but
    /// non-item results still apply.
    /// </summary>
    public void ApplyResult(Dictionary<GameData, int> resultData, Inventory inventory) 
    {
        foreach (var data in resultData)
        {
            if (data.Key is GDItem)
            {
                if (inventory != null)
                {
                   inventory.IncrementItem(data.Key.Name, data.Value);
                }
            } else
            {
                ApplyNonItemResult(data.Key, data.Value);
            }
        }
    }

    /// <summary>
    /// Gathers the items into one new inventory and drops it on the cell only if something was
    /// added.
    /// </summary>
    public void ApplyResult(Dictionary<GameData, int> resultData, Cell targetCell)
    {
        //make an inventory to drop on floor
        Inventory loot = new Inventory();
        foreach (var data in resultData)
        {
            if (data.Key is GDItem)
            {
                loot.IncrementItem(data.Key.Name, data.Value);
            } else
            {
                ApplyNonItemResult(data.Key, data.Value);
            }
        }

        if (!loot.Empty)
        {
            MF.Core.GM.InventoryMgr.DropOnFloor(targetCell, loot);
        }
    }
    /// <summary>
    /// Works like the floor version but deposits the gathered items into the facility through the
    /// inventory manager.
    /// </summary>
    public void ApplyResultDropInFacility(Dictionary<GameData, int> resultData)
    {
        //make an inventory to deposit into the facility
        Inventory loot = new Inventory();
        foreach (var data in resultData)
        {
            if (data.Key is GDItem)
            {
                loot.IncrementItem(data.Key.Name, data.Value);
            }
            else
            {
                ApplyNonItemResult(data.Key, data.Value);
            }
        }

        if (!loot.Empty)
        {
            MF.Core.GM.InventoryMgr.DepositItemsIntoFacility(loot);
        }
    }

    /// <summary>
    /// Discovery items are marked found and currencies receive the amount; any other non-item data
    /// has no effect here.
    /// </summary>
    void ApplyNonItemResult(GameData item, int amount)
    {
        if (item is GDDiscoveryItem)
        {
            MF.Core.GM.DiscoveryMgr.SetItemFound((GDDiscoveryItem)item);
        } else if (item is GDCurrency)
        {
            MF.Core.GM.WorldMgr.Currencies.AddCurrencyAmount((GDCurrency)item , amount, false);
        }
    }

    /// <summary>
    /// Add the item to result
    /// </summary>
    private int AddItemToResult(LootItem lItem)
    {
        // Each pick adds the entry's Count again, so an entry with count 2 picked twice tallies 4;
        // the return value is the count just added.
        if (_lootResultsList.ContainsKey(lItem))
        {
            _lootResultsList[lItem] += lItem.Count;
        }
        else
        {
            _lootResultsList.Add(lItem, lItem.Count);
        }

        return lItem.Count; 
    }

    /// <summary>
    /// get the max amount of items in the result that can still be added
    /// </summary>
    /// <returns></returns>
    int MaxResult()
    {
        // Sum of Count over every entry, required ones included.
        int val = 0;
        foreach (LootItem item in _items)
        {
            val += item.Count;
        }
        return val;
    }

    /// <summary>
    /// itemMax minus the amount the result already holds for resItem, or itemMax when resItem is
    /// absent.
    /// </summary>
    int RemainingItemQty(Dictionary<GameData, int> resultList, int itemMax, GameData resItem)
    {
        if (!resultList.ContainsKey(resItem))
        {
            return itemMax;
        }
        return itemMax - resultList[resItem];
    }

    /// <summary>
    /// Total probabilities added
    /// </summary>
    private float CalcTotalProbability(float multiplier = 1)
    {
        // Returns 0 when no entry list exists; otherwise returns each entry's Probability summed,
        // with required entries adding 0, plus _zeroProbability.
        float val = 0;

        if (_items == null) return val;

        foreach (LootItem item in _items)
        {
            val += item.Probability(multiplier);
        }

        val += _zeroProbability;

        return val;
    }


    /// <summary>
    /// Setup data for a game data
    /// </summary>
    public override bool SetFromXml(System.Xml.XmlElement node)
    {
        if (!base.SetFromXml(node))
        {
            return false;
        }

        // Entries are rebuilt from scratch, replacing any added through AddLootItem.
        _items = new List<LootItem>();

        // GetElementsByTagName searches all descendants, and only the first "p" element supplies
        // the table settings.
        System.Xml.XmlNodeList table_data = node.GetElementsByTagName("p");

        if (table_data.Count > 0)
        {
            System.Xml.XmlElement customData = table_data[0] as System.Xml.XmlElement;

            if (customData.HasAttribute("duplicates"))
            {
                // An unparseable duplicates value falls back to true, num_rounds to 0 (one round
                // per entry in Result) and zero_probability to 0.
                if (!bool.TryParse(customData.GetAttribute("duplicates"), out _allowDuplicates)) { _allowDuplicates = true; }
            }

            if (customData.HasAttribute("num_rounds"))
            {
                if (!int.TryParse(customData.GetAttribute("num_rounds"), out _numRounds)) { _numRounds = 0; }
            }

            if (customData.HasAttribute("zero_probability"))
            {
                if (!int.TryParse(customData.GetAttribute("zero_probability"), out _zeroProbability)) { _zeroProbability = 0; }
            }
        }

        System.Xml.XmlNodeList nodes = node.GetElementsByTagName("item");
        foreach (System.Xml.XmlElement child in nodes)
        {
            // An entry needs id, probability and count, and one missing any of them, or with an
            // unparseable probability or count, is skipped. unique and required default to false
            // and bonus to 0 when absent, since GetAttribute then returns an empty string that
            // TryParse rejects.
            if ((child.HasAttribute("probability")) && (child.HasAttribute("id")) && (child.HasAttribute("count")))
            {
                #region Item Chance
                string itemId = child.GetAttribute("id");
                float prob = 0;

                if (!float.TryParse(child.GetAttribute("probability"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out prob)) { continue; }

                int qty = 0;
                if (!int.TryParse(child.GetAttribute("count"), out qty)) { continue; }

                bool unique = false;
                if (!bool.TryParse(child.GetAttribute("unique"), out unique)) { unique = false; }

                bool required = false;
                if (!bool.TryParse(child.GetAttribute("required"), out required)) { required = false; }

                float bonus = 0;
                if (!float.TryParse(child.GetAttribute("bonus"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out bonus)) { bonus = 0; }


                string rarity = null;
                if (child.HasAttribute("rarity"))
                {
                    rarity = child.GetAttribute("rarity");
                }

                _items.Add(new LootItem(itemId, prob, rarity, qty, unique, required, bonus));
                #endregion
            }
        }
        // A table that loads no entries fails to load.
        if (_items.Count == 0)
        {
            // Check For list
            Debug.LogError(string.Format("{0} :: Error Loading Loot Table. No Loaded Items", this));
            return false;
        }

        return true;
    }
}

public class GDNotifyEvent : GameData
{
    public GDNotifyEvent()
    {
    }

    public float RepeatTime { get; private set; }

    public bool Unique { get; private set; }

    public Enums.ENoticeLevel Level { get; private set; }

    public override void OnLoaded()
    {
        base.OnLoaded();
        // Absent properties default to no repeat time, not unique, and level None.
        RepeatTime = HasPropertyValue("repeat_time") ? GetPropertyValue<float>("repeat_time") : 0;
        Unique = HasPropertyValue("unique") ? GetPropertyValue<bool>("unique") : false;
        Level = HasPropertyValue("level") ? GetPropertyValue<Enums.ENoticeLevel>("level") : Enums.ENoticeLevel.None;
    }

    /// <summary>
    /// returns a color for the Notice Control based on noticeLevel
    /// </summary>
    public Color NoticeColor
    {
        get
        {
            // None, and any level not listed below, keep the default color.
            Color ret = GColors.NoticeColorDefault;
            switch (Level)
            { 
                case Enums.ENoticeLevel.Critical: 
                    ret = GColors.NoticeColorCritical;
                    break;
                case Enums.ENoticeLevel.Info: 
                    ret = GColors.NoticeColorInfo;
                    break;
                case Enums.ENoticeLevel.Warning:
                    ret = GColors.NoticeColorWarning;
                    break;
                case Enums.ENoticeLevel.Positive:
                    ret = GColors.NoticeColorPositive;
                    break;
            }

            return ret;
        }
    }
}

public class GDPopupTip : GameData
{
    public GDPopupTip()
    {
    }
}
