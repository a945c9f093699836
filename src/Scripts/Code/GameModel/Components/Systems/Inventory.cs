/*
 * Keeps item counts keyed by item id and reports changes through three callback lists. Quantity
 * writes go through SetQuantity, which deletes an id whose count falls to zero or below, so the
 * class keeps only positive counts and Empty can simply test the dictionary's size. IncrementItem,
 * DecrementItem, SetItemQty and ClearItems fire the incremented or decremented callback with the
 * amount actually moved, then the changed callback. The constructors, the arithmetic operators and
 * FromXml write without firing anything, and OnLoadGame fires only the changed callback. Item data
 * for slots and food is looked up by id in MF.Core.GM.DB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Which way items may move through an inventory: Input (only filled, e.g. fuel or construction materials),
/// Output (only emptied, e.g. the receiving inventory) or both.
/// </summary>
public enum InventoryIOType
{
    InputOutput,
    Input,
    Output
}

/// <summary>
/// One stack of an inventory as shown in inventory slots.
/// </summary>
public class InventorySlot
{
    public GDItem Item;
    public int Quantity;

    public InventorySlot(GDItem item, int quantity)
    {
        Item = item;
        Quantity = quantity;
    }
}

/// <summary>
/// A bag of item quantities (item data id -> quantity above zero) with change callbacks.
/// Data format (a CProperties property of type="Inventory", and the &lt;inv&gt; save element):
/// &lt;start_inventory type="Inventory"&gt;&lt;item id="res_steel" qty="5"/&gt;&lt;item id="res_copper" qty="2"/&gt;&lt;/start_inventory&gt;
/// </summary>
public class Inventory
{
    private const string SL_INVENTORY_ELEMENT = "inv";
    private const string SL_ITEM_ELEMENT = "item";
    private const string SL_ITEM_ID = "id";
    private const string SL_ITEM_QTY = "qty";

    /// <summary>
    /// Item id to count; SetQuantity drops an id instead of storing zero or a negative value.
    /// </summary>
    private Dictionary<string, int> _items;
    private InventoryIOType _ioType;

    private Action<Inventory, string> _cbChanged;          // <inventory, itemID>
    private Action<string, int> _cbItemIncremented;        // <itemID, qty added>
    private Action<string, int> _cbItemDecremented;        // <itemID, qty removed>

    public Inventory()
    {
        _items = new Dictionary<string, int>();
        _ioType = InventoryIOType.InputOutput;
    }

    /// <summary>
    /// Keys are turned into their Name, and values are summed through AddQuantity, so two data
    /// entries sharing a Name add up; null keys and non-positive values leave nothing behind.
    /// </summary>
    public Inventory(Dictionary<GameData, int> items) : this()
    {
        if (items == null)
        {
            return;
        }

        foreach (KeyValuePair<GameData, int> kvp in items)
        {
            if (kvp.Key != null)
            {
                AddQuantity(kvp.Key.Name, kvp.Value);
            }
        }
    }

    public Inventory(Dictionary<string, int> items) : this()
    {
        if (items == null)
        {
            return;
        }

        foreach (KeyValuePair<string, int> kvp in items)
        {
            AddQuantity(kvp.Key, kvp.Value);
        }
    }

    #region Accessors

    public Dictionary<string, int> Items
    {
        get { return _items; }
    }

    public InventoryIOType IOType
    {
        get { return _ioType; }
        set { _ioType = value; }
    }

    /// <summary>
    /// This is reliable because zero counts are removed rather than stored.
    /// </summary>
    public bool Empty
    {
        get { return _items.Count == 0; }
    }

    public int TotalNumItems
    {
        get
        {
            int total = 0;
            foreach (int qty in _items.Values)
            {
                total += qty;
            }
            return total;
        }
    }

    public int ItemQuantity(string itemID)
    {
        if (string.IsNullOrEmpty(itemID))
        {
            return 0;
        }

        int qty;
        return _items.TryGetValue(itemID, out qty) ? qty : 0;
    }

    public bool HasItem(string itemID)
    {
        return ItemQuantity(itemID) > 0;
    }

    /// <summary>
    /// Same items in the same quantities.
    /// </summary>
    public bool IsEqualTo(Inventory other)
    {
        // Equal sizes plus a matching count for every key of this inventory is enough, since
        // neither dictionary holds zero entries that could hide a difference.
        if (other == null || other._items.Count != _items.Count)
        {
            return false;
        }

        foreach (KeyValuePair<string, int> kvp in _items)
        {
            if (other.ItemQuantity(kvp.Key) != kvp.Value)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The edible item of best food quality held, or null.
    /// </summary>
    public GDItem BestQualityFoodItem
    {
        get
        {
            GDItem best = null;
            foreach (string itemID in _items.Keys)
            {
                GDItem item = MF.Core.GM.DB.FindDataByType<GDItem>(itemID, true);
                if (item == null || !item.IsEdible)
                {
                    continue;
                }

                // The comparison is strict, so on a tie the first item met in key order is kept.
                if (best == null || item.FoodQuality > best.FoodQuality)
                {
                    best = item;
                }
            }
            return best;
        }
    }

    /// <summary>
    /// The id of one of the held items chosen at random, or null when empty.
    /// </summary>
    public string GetRandomItemKey()
    {
        if (_items.Count == 0)
        {
            return null;
        }

        // Unity's integer Random.Range excludes its upper bound, so the index runs from 0 to Count
        // - 1.
        return _items.Keys.ElementAt(UnityEngine.Random.Range(0, _items.Count));
    }

    /// <summary>
    /// The held items as slots: one per item, split in stacks where the item has a stack size.
    /// </summary>
    public List<InventorySlot> SlotData()
    {
        List<InventorySlot> slots = new List<InventorySlot>();
        foreach (KeyValuePair<string, int> kvp in _items)
        {
            GDItem item = MF.Core.GM.DB.FindDataByType<GDItem>(kvp.Key, true);
            if (item == null)
            {
                continue;
            }

            int stackSize = item.StackSize();
            // A stack size of zero or less means the item is unstacked and gets one slot with the
            // whole quantity.
            if (stackSize <= 0)
            {
                slots.Add(new InventorySlot(item, kvp.Value));
                continue;
            }

            int remaining = kvp.Value;
            // For example, 25 of an item with stack size 10 yields slots of 10, 10 and 5.
            while (remaining > 0)
            {
                int qty = Mathf.Min(remaining, stackSize);
                slots.Add(new InventorySlot(item, qty));
                remaining -= qty;
            }
        }
        return slots;
    }

    #endregion

    #region Changing items

    public void IncrementItem(string itemID, int qty)
    {
        // Empty ids and non-positive amounts are ignored and fire no callbacks.
        if (string.IsNullOrEmpty(itemID) || qty <= 0)
        {
            return;
        }

        AddQuantity(itemID, qty);

        if (_cbItemIncremented != null)
        {
            _cbItemIncremented(itemID, qty);
        }
        NotifyChanged(itemID);
    }

    public void DecrementItem(string itemID, int qty)
    {
        int current = ItemQuantity(itemID);
        if (current <= 0 || qty <= 0)
        {
            return;
        }

        // The amount removed is capped at what is held: holding 3 and asked for 5 removes 3, and
        // the decremented callback is told 3, not 5.
        int removed = Mathf.Min(current, qty);
        SetQuantity(itemID, current - removed);

        if (_cbItemDecremented != null)
        {
            _cbItemDecremented(itemID, removed);
        }
        NotifyChanged(itemID);
    }

    public void IncrementItems(Inventory inventory)
    {
        if (inventory == null)
        {
            return;
        }

        // The pairs are copied first so the loop stays valid even when the argument is this
        // inventory, whose dictionary the increments change.
        foreach (KeyValuePair<string, int> kvp in inventory._items.ToList())
        {
            IncrementItem(kvp.Key, kvp.Value);
        }
    }

    public void DecrementItems(Inventory inventory)
    {
        if (inventory == null)
        {
            return;
        }

        foreach (KeyValuePair<string, int> kvp in inventory._items.ToList())
        {
            DecrementItem(kvp.Key, kvp.Value);
        }
    }

    public void DecrementItems(Dictionary<string, int> items)
    {
        if (items == null)
        {
            return;
        }

        // Copied for the same reason as above: the dictionary passed in may be this inventory's
        // own Items.
        foreach (KeyValuePair<string, int> kvp in items.ToList())
        {
            DecrementItem(kvp.Key, kvp.Value);
        }
    }

    public void SetItemQty(string itemID, int qty)
    {
        if (string.IsNullOrEmpty(itemID))
        {
            return;
        }

        int current = ItemQuantity(itemID);
        // Negative targets clamp to zero, which removes the item.
        if (qty < 0)
        {
            qty = 0;
        }
        if (qty == current)
        {
            return;
        }

        SetQuantity(itemID, qty);

        // Only the difference is reported: going from 2 to 7 fires incremented with 5, and going
        // from 7 to 2 fires decremented with 5.
        if (qty > current && _cbItemIncremented != null)
        {
            _cbItemIncremented(itemID, qty - current);
        }
        else if (qty < current && _cbItemDecremented != null)
        {
            _cbItemDecremented(itemID, current - qty);
        }
        NotifyChanged(itemID);
    }

    public void ClearItems()
    {
        // Each id is removed and reported one at a time, so every decremented and changed callback
        // sees the id already gone.
        foreach (KeyValuePair<string, int> kvp in _items.ToList())
        {
            _items.Remove(kvp.Key);

            if (_cbItemDecremented != null)
            {
                _cbItemDecremented(kvp.Key, kvp.Value);
            }
            NotifyChanged(kvp.Key);
        }
    }

    private void AddQuantity(string itemID, int qty)
    {
        if (string.IsNullOrEmpty(itemID))
        {
            return;
        }

        // A negative qty lowers the current count, and the result is removed once it reaches zero.
        SetQuantity(itemID, ItemQuantity(itemID) + qty);
    }

    private void SetQuantity(string itemID, int qty)
    {
        if (qty <= 0)
        {
            _items.Remove(itemID);
        }
        else
        {
            _items[itemID] = qty;
        }
    }

    private void NotifyChanged(string itemID)
    {
        if (_cbChanged != null)
        {
            _cbChanged(this, itemID);
        }
    }

    #endregion

    #region Callbacks

    public void RegisterChangedCallBack(Action<Inventory, string> callback)
    {
        // These are multicast delegates, so registering the same handler twice makes it run twice,
        // and each unregister removes one copy.
        _cbChanged += callback;
    }

    public void UnregisterChangedCallBack(Action<Inventory, string> callback)
    {
        _cbChanged -= callback;
    }

    public void RegisterItemIncrementedCallBack(Action<string, int> callback)
    {
        _cbItemIncremented += callback;
    }

    public void UnregisterItemAddedCallBack(Action<string, int> callback)
    {
        _cbItemIncremented -= callback;
    }

    public void RegisterItemDecrementedCallBack(Action<string, int> callback)
    {
        _cbItemDecremented += callback;
    }

    #endregion

    #region Copies and arithmetic

    /// <summary>
    /// A copy of the items and IO type (without the callbacks).
    /// </summary>
    public Inventory Clone()
    {
        // The copy is rebuilt through the dictionary constructor, so it shares no dictionary with
        // this one, and it starts with no callbacks.
        Inventory copy = new Inventory(_items);
        copy._ioType = _ioType;
        return copy;
    }

    public static Inventory operator +(Inventory a, Inventory b)
    {
        // A null operand counts as empty, and neither operand is changed.
        Inventory result = a == null ? new Inventory() : a.Clone();
        if (b != null)
        {
            foreach (KeyValuePair<string, int> kvp in b._items)
            {
                result.AddQuantity(kvp.Key, kvp.Value);
            }
        }
        return result;
    }

    /// <summary>
    /// The items of a less those of b (quantities that reach zero are dropped).
    /// </summary>
    public static Inventory operator -(Inventory a, Inventory b)
    {
        Inventory result = a == null ? new Inventory() : a.Clone();
        if (b != null)
        {
            foreach (KeyValuePair<string, int> kvp in b._items)
            {
                // Counts that end at zero or below are dropped: 3 steel minus 5 steel leaves no
                // steel, and ids present only in b disappear the same way.
                result.SetQuantity(kvp.Key, result.ItemQuantity(kvp.Key) - kvp.Value);
            }
        }
        return result;
    }

    public static Inventory operator *(Inventory a, int multiplier)
    {
        Inventory result = new Inventory();
        if (a != null)
        {
            result._ioType = a._ioType;
            foreach (KeyValuePair<string, int> kvp in a._items)
            {
                // A multiplier of zero or less empties the result.
                result.SetQuantity(kvp.Key, kvp.Value * multiplier);
            }
        }
        return result;
    }

    /// <summary>
    /// Every quantity scaled and rounded to the nearest whole item.
    /// </summary>
    public static Inventory operator *(Inventory a, float multiplier)
    {
        Inventory result = new Inventory();
        if (a != null)
        {
            result._ioType = a._ioType;
            foreach (KeyValuePair<string, int> kvp in a._items)
            {
                // For example, 4 items times 0.4 gives 1.6, which rounds to 2.
                result.SetQuantity(kvp.Key, Mathf.RoundToInt(kvp.Value * multiplier));
            }
        }
        return result;
    }

    /// <summary>
    /// a lacks some of the items of b (holds fewer of at least one of them).
    /// </summary>
    public static bool operator <(Inventory a, Inventory b)
    {
        if (b == null)
        {
            return false;
        }

        // This is not a strict order, and both directions can be true at once. With a = {steel 5}
        // and b = {steel 3, copper 1}, a < b holds because copper 0 < 1, and a > b holds because b
        // has steel 3 < 5. An empty or null b gives false.
        foreach (KeyValuePair<string, int> kvp in b._items)
        {
            if (a == null || a.ItemQuantity(kvp.Key) < kvp.Value)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// b lacks some of the items of a.
    /// </summary>
    public static bool operator >(Inventory a, Inventory b)
    {
        return b < a;
    }

    /// <summary>
    /// Empties the inventory and drops every callback.
    /// </summary>
    public void Dispose()
    {
        _items.Clear();
        _cbChanged = null;
        _cbItemIncremented = null;
        _cbItemDecremented = null;
    }

    #endregion

    #region Xml

    /// <summary>
    /// Reads the item children of a data node: &lt;item id="res_steel" qty="5"/&gt; (the quantity may also be the
    /// element's text).
    /// </summary>
    public void FromXml(XmlNode node)
    {
        // The items are replaced without firing any callback.
        _items.Clear();
        ReadItems(node);
    }

    public void OnSaveGame(XmlWriter writer)
    {
        // Writes <inv> with one <item id qty/> child per held item, in the form that ReadItems
        // reads back.
        writer.WriteStartElement(SL_INVENTORY_ELEMENT);
        foreach (KeyValuePair<string, int> kvp in _items)
        {
            writer.WriteStartElement(SL_ITEM_ELEMENT);
            writer.WriteAttributeString(SL_ITEM_ID, kvp.Key);
            writer.WriteAttributeString(SL_ITEM_QTY, kvp.Value.ToString());
            writer.WriteEndElement();
        }
        writer.WriteEndElement(); // </inv>
    }

    /// <summary>
    /// Replaces the items with those of a saved &lt;inv&gt; element (callbacks are told of every change).
    /// </summary>
    public void OnLoadGame(XmlNode node)
    {
        // The old counts are snapshotted so that, after reloading, only ids whose count differs
        // are reported.
        Dictionary<string, int> before = new Dictionary<string, int>(_items);
        _items.Clear();
        ReadItems(node);

        // The union covers ids that were removed, added or changed, and ids with an unchanged
        // count are skipped. Only the changed callback fires here.
        foreach (string itemID in before.Keys.Union(_items.Keys).ToList())
        {
            if (before.ContainsKey(itemID) && before[itemID] == ItemQuantity(itemID))
            {
                continue;
            }
            NotifyChanged(itemID);
        }
    }

    private void ReadItems(XmlNode node)
    {
        if (node == null)
        {
            return;
        }

        foreach (XmlNode child in node.SelectNodes(SL_ITEM_ELEMENT))
        {
            if (child.Attributes == null)
            {
                continue;
            }

            XmlNode idAttr = child.Attributes.GetNamedItem(SL_ITEM_ID);
            if (idAttr == null || string.IsNullOrEmpty(idAttr.Value))
            {
                continue;
            }

            XmlNode qtyAttr = child.Attributes.GetNamedItem(SL_ITEM_QTY);
            // A qty attribute takes precedence, and the element's inner text is the fallback.
            string qtyStr = qtyAttr != null ? qtyAttr.Value : child.InnerText;

            int qty;
            // An unparsable quantity is logged and that element is skipped, while the remaining
            // items still load.
            if (!int.TryParse(qtyStr.Trim(), out qty))
            {
                Debug.LogError("Inventory :: Error reading quantity of item '" + idAttr.Value + "': '" + qtyStr + "'");
                continue;
            }

            // Repeated ids are summed, a negative qty lowers an earlier entry, and an id made only
            // of spaces trims to empty and is ignored by AddQuantity.
            AddQuantity(idAttr.Value.Trim(), qty);
        }
    }

    #endregion
}
