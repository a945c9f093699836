/*
 * ItemMoveOrder holds one hauling job: items to move from or to an inventory, or to drop at a
 * cell. ItemMoveOrderUtility builds lists of these orders. PickupOrdersFor takes the requested
 * items from the nearest reachable sources and returns null unless every item is covered.
 * DropOffOrdersFor fills storage by priority and then distance, and sends what is left to the
 * floor. Destroy tells the listeners of CBItemMoveOrderDestroyed once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A hauling order: move these items from or to one inventory, standing at TargetLocation; an order without an
/// inventory drops its items on the floor at DumpCell.
/// </summary>
public class ItemMoveOrder
{
    private CInventory _inventory;
    private Dictionary<string, int> _items;
    private Vector3 _targetLocation;
    private Cell _dumpCell;
    private bool _destroyed;

    public Action<ItemMoveOrder> CBItemMoveOrderDestroyed;

    public ItemMoveOrder(CInventory inventory, Dictionary<string, int> items, Vector3 targetLocation)
    {
        _inventory = inventory;
        // The order keeps its own dictionary, so later edits to the caller's dictionary do not
        // change the order.
        _items = new Dictionary<string, int>(items);
        _targetLocation = targetLocation;
        _dumpCell = null;
        _destroyed = false;
    }

    public ItemMoveOrder(Cell dumpCell, Dictionary<string, int> items)
    {
        _inventory = null;
        _items = new Dictionary<string, int>(items);
        _dumpCell = dumpCell;
        _targetLocation = dumpCell != null ? dumpCell.WorldPosition : ExtVector3.InvalidGridPos();
        _destroyed = false;
    }

    public CInventory Inventory
    {
        get { return _inventory; }
    }

    public Dictionary<string, int> Items
    {
        get { return _items; }
    }

    public Vector3 TargetLocation
    {
        get { return _targetLocation; }
    }

    public Cell DumpCell
    {
        get { return _dumpCell; }
    }

    /// <summary>
    /// Whether the order's inventory still holds every item of the order.
    /// </summary>
    public bool InventoryStillHasItems()
    {
        // A missing inventory, or one whose owner is gone or destroyed, counts as no longer
        // holding the items.
        if (_inventory == null || _inventory.ItemInventory == null || _inventory.Parent == null || _inventory.Parent.Destroyed)
        {
            return false;
        }

        // Every item must be there in full. With 5 of the 6 ordered steel present, the whole check
        // is false.
        foreach (KeyValuePair<string, int> kvp in _items)
        {
            if (_inventory.ItemInventory.ItemQuantity(kvp.Key) < kvp.Value)
            {
                return false;
            }
        }
        return true;
    }

    public void Destroy()
    {
        // Destroy is idempotent. The callback fires at most once and is then cleared, so listeners
        // are released.
        if (_destroyed)
        {
            return;
        }
        _destroyed = true;

        if (CBItemMoveOrderDestroyed != null)
        {
            CBItemMoveOrderDestroyed(this);
        }
        CBItemMoveOrderDestroyed = null;
    }
}

/// <summary>
/// Builds hauling orders: where to pick requested items up, and where to drop carried items off.
/// </summary>
public static class ItemMoveOrderUtility
{
    /// <summary>
    /// Orders that together pick up every requested item from the nearest reachable inventories, leaving out what
    /// other pending orders already claim. Null when the items cannot all be found and reached.
    /// </summary>
    public static List<ItemMoveOrder> PickupOrdersFor(Vector3 fromPosition, Inventory items)
    {
        List<ItemMoveOrder> orders = new List<ItemMoveOrder>();
        // Nothing to fetch gives an empty list, not null; null is kept for "cannot be fulfilled".
        if (items == null || items.Empty)
        {
            return orders;
        }

        InventoryManager invMgr = MF.Core.GM.InventoryMgr;
        Inventory remaining = items.Clone();

        // Several inventory components may share one item inventory (the global inventory): count it once.
        Dictionary<Inventory, Inventory> claimed = new Dictionary<Inventory, Inventory>();

        List<KeyValuePair<CInventory, Cell>> sources = new List<KeyValuePair<CInventory, Cell>>();
        foreach (CInventory inv in invMgr.InventoriesAll.ToList())
        {
            // Input-only inventories, colonists, planet entities and unbuilt entities are never
            // pickup sources.
            if (inv == null || inv.ItemInventory == null || inv.ItemInventory.IOType == InventoryIOType.Input)
            {
                continue;
            }

            GameEntity entity = inv.ParentAsEntity;
            if (entity == null || entity.Destroyed || entity is EColonist || entity is PlanetEntity || !GenUtil.IsEntityBuilt(entity))
            {
                continue;
            }

            // An inventory is a source only if it holds at least one of the still-requested items.
            bool holdsRequested = false;
            foreach (string itemID in remaining.Items.Keys)
            {
                if (inv.ItemInventory.HasItem(itemID))
                {
                    holdsRequested = true;
                    break;
                }
            }
            if (!holdsRequested)
            {
                continue;
            }

            // The source must have a walkable border cell closest to fromPosition; without one it
            // is unreachable and skipped.
            Cell standCell = entity.ClosestWalkableBorderCell(fromPosition);
            if (standCell == null)
            {
                continue;
            }

            sources.Add(new KeyValuePair<CInventory, Cell>(inv, standCell));
        }

        // Sources are visited by straight-line distance to their entity, not by path length.
        foreach (KeyValuePair<CInventory, Cell> source in sources.OrderBy(s => Vector3.Distance(fromPosition, s.Key.ParentAsEntity.Transform.Position)))
        {
            if (remaining.Empty)
            {
                break;
            }

            CInventory inv = source.Key;
            Inventory claimedHere;
            if (!claimed.TryGetValue(inv.ItemInventory, out claimedHere))
            {
                claimedHere = new Inventory();
                claimed.Add(inv.ItemInventory, claimedHere);
            }

            Dictionary<string, int> take = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> need in remaining.Items)
            {
                // Free stock is the quantity left after pending orders, minus what this call has
                // already claimed from the same item inventory. Example: 10 steel, 3 in pending
                // orders and 4 claimed through another CInventory sharing it leaves 3. A need of 5
                // takes 3 here and leaves 2. A negative result is skipped by the qty check.
                int available = invMgr.InventoryItemQuantityMinusOrders(inv, need.Key) - claimedHere.ItemQuantity(need.Key);
                int qty = Mathf.Min(available, need.Value);
                if (qty > 0)
                {
                    take.Add(need.Key, qty);
                }
            }

            if (take.Count == 0)
            {
                continue;
            }

            Inventory taken = new Inventory(take);
            claimedHere.IncrementItems(taken);
            remaining = remaining - taken;

            // The order's target is the world position of the stand cell, not of the entity.
            orders.Add(new ItemMoveOrder(inv, take, source.Value.WorldPosition));
        }

        // A partial match returns null and discards the orders built so far.
        if (!remaining.Empty)
        {
            return null;
        }

        return orders;
    }

    /// <summary>
    /// Orders that put the carried items into storage inventories that accept them, by priority then distance.
    /// What no storage takes gets a drop-on-the-floor order at the agent's cell, unless storageOnly.
    /// </summary>
    public static List<ItemMoveOrder> DropOffOrdersFor(CGOAPAgent agent, Inventory items, bool storageOnly = false)
    {
        List<ItemMoveOrder> orders = new List<ItemMoveOrder>();
        // A missing agent or no items gives an empty list.
        if (agent == null || items == null || items.Empty)
        {
            return orders;
        }

        Vector3 fromPosition = agent.WorldPosition;
        Inventory remaining = items.Clone();

        List<KeyValuePair<CInventory, Cell>> targets = new List<KeyValuePair<CInventory, Cell>>();
        foreach (CInventory inv in MF.Core.GM.InventoryMgr.StorageInventories.ToList())
        {
            // The agent's own inventory and output-only inventories never take drop-offs.
            if (inv == null || inv == agent.Inventory || inv.ItemInventory == null || inv.ItemInventory.IOType == InventoryIOType.Output)
            {
                continue;
            }

            // Storage set to priority NONE, item containers and full inventories are skipped.
            if (inv.Priority == EInventoryPriority.NONE || inv.Parent is EItemContainer || inv.IsFull)
            {
                continue;
            }

            GameEntity entity = inv.ParentAsEntity;
            if (entity == null || entity.Destroyed || entity is PlanetEntity || !GenUtil.IsEntityBuilt(entity) || !GenUtil.IsEntityOperational(entity))
            {
                continue;
            }

            Cell standCell = entity.ClosestWalkableBorderCell(fromPosition);
            if (standCell == null)
            {
                continue;
            }

            targets.Add(new KeyValuePair<CInventory, Cell>(inv, standCell));
        }

        // A higher priority wins over distance: a far high-priority store is filled before a near
        // low-priority one.
        IEnumerable<KeyValuePair<CInventory, Cell>> ordered = targets
            .OrderByDescending(t => (int)t.Key.Priority)
            .ThenBy(t => Vector3.Distance(fromPosition, t.Key.ParentAsEntity.Transform.Position));

        foreach (KeyValuePair<CInventory, Cell> target in ordered)
        {
            if (remaining.Empty)
            {
                break;
            }

            CInventory inv = target.Key;
            // The free space is shared by all carried item types. With space 10, carrying 6 food
            // and 8 steel (both allowed, in that order) puts 6 food and then 4 steel.
            int space = inv.ItemSpaceRemaining();

            Dictionary<string, int> put = new Dictionary<string, int>();
            foreach (KeyValuePair<string, int> carried in remaining.Items)
            {
                if (space <= 0)
                {
                    break;
                }
                if (!inv.IsItemAllowed(carried.Key))
                {
                    continue;
                }

                int qty = Mathf.Min(space, carried.Value);
                put.Add(carried.Key, qty);
                space -= qty;
            }

            if (put.Count == 0)
            {
                continue;
            }

            // What this target takes is removed from remaining before the next target is tried.
            remaining = remaining - new Inventory(put);
            orders.Add(new ItemMoveOrder(inv, put, target.Value.WorldPosition));
        }

        // Items no storage took get a single floor order at the cell under the agent. If that
        // position is outside the facility, no such order is made.
        if (!remaining.Empty && !storageOnly)
        {
            FaciltyData facility = MF.Core.GM.WorldMgr.GetFacility();
            Cell dumpCell = facility != null ? facility.CellAt(fromPosition) : null;
            if (dumpCell != null)
            {
                // The order stores its own dictionary from remaining.Items.
                orders.Add(new ItemMoveOrder(dumpCell, remaining.Items));
            }
        }

        return orders;
    }
}
