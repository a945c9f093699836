/*
 * Tracks every registered item inventory and keeps a cached total of each item across them, so
 * item availability, storage space and pickup accounting can be answered without rescanning the
 * world each time. AddInventory and RemoveInventory sort inventories into ground, surface or
 * storage groups and subscribe to their change callbacks. Changes only queue item IDs, and a yield
 * routine recomputes one queued total per frame, raising CBItemCountChanged when a total moves.
 * Pickup orders from ItemMoveOrderUtility are recorded per source inventory until they are
 * destroyed, and shipping, receiving and install reservations are kept in their own maps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InventoryManager : IManager
{
    /// <summary>
    /// Only the InventoriesAll getter takes this lock; the collections below are locked on
    /// themselves instead.
    /// </summary>
    private object invAllLockObject = new object();

    /// <summary>
    /// Master list of every registered inventory except colonist ones; item totals are summed over
    /// this list only.
    /// </summary>
    private List<CInventory> _inventories;
    /// <summary>
    /// Ground item containers, keyed by the primary cell of their parent entity, so each cell holds
    /// at most one entry.
    /// </summary>
    private Dictionary<Cell, CInventory> _inventoriesOnGround;
    private Dictionary<PlanetMapTile, CInventory> _inventoriesOnSurface;
    /// <summary>
    /// Every registered inventory that is neither a ground container nor a surface container lands
    /// here.
    /// </summary>
    private HashSet<CInventory> _storageInventories;

    private Queue<string> _itemUpdateCountQueue;    // Queue of itemIDs to update their counts
    private YieldRoutine _updateItemCountRoutine;   // Done on yield routine to ease frame load during aggressive evaluation
    private Dictionary<string, int> _reservedEquipmentForInstall;   // itemID/int number of times reserved for install jobs
    private Dictionary<string, int> _inventoryItemsCount;   // itemID/total item count int

    private Dictionary<GameData, Inventory> _shippingInventories;   // Items requested to be dropped off in elevator
    private Inventory _receivingInventory;  // Container for items transfered to the facility

    /// <summary>
    /// Keyed by the inventory the items will be taken from, so reserved quantities can be
    /// subtracted per source.
    /// </summary>
    private Dictionary<CInventory, HashSet<ItemMoveOrder>> _itemMoveOrders;     // Stores pending move orders for accounting

    public Action<InventoryManager, string, int> CBItemCountChanged;    // <InvMgr, itemID, newValue>
    public Action<GameData, Inventory> CBShippingInventoryAdded;    // <target, inventory>
    public Action<GameData> CBShippingInventoryRemoved; 
    public Action<GameData, Inventory> CBShippingInventoryChanged;

    public InventoryManager()
    {
        // All collections are created before InitInventoryCounts, which reads them and starts the
        // count routine.
        _inventories = new List<CInventory>();
        _inventoriesOnGround = new Dictionary<Cell, CInventory>();
        _inventoriesOnSurface = new Dictionary<PlanetMapTile, CInventory>();
        _storageInventories = new HashSet<CInventory>();
        _shippingInventories = new Dictionary<GameData, Inventory>();
        _receivingInventory = new Inventory();
        _receivingInventory.IOType = InventoryIOType.Output;

        _reservedEquipmentForInstall = new Dictionary<string, int>();
        _inventoryItemsCount = new Dictionary<string, int>();
        _itemMoveOrders = new Dictionary<CInventory, HashSet<ItemMoveOrder>>();
        _itemUpdateCountQueue = new Queue<string>();

        InitInventoryCounts();
    }

    public void AddInventory(CInventory inv)
    {
        // Colonist inventories are never tracked, so what colonists carry is left out of every
        // world total.
        if (inv.Parent is EColonist) return;
        if (!_inventories.Contains(inv)) lock (_inventories) { _inventories.Add(inv); }

        // Dictionary.Add throws if the cell or tile already has an entry, so each cell or tile can
        // hold only one registered container.
        if (inv.ParentAsEntity is EItemContainer)
            lock (_inventoriesOnGround) { _inventoriesOnGround.Add(inv.ParentAsEntity.PrimaryCell, inv); }
        else if (inv.Parent is ESurfaceContainer)
        {
            ESurfaceContainer sp = inv.Parent as ESurfaceContainer;
            _inventoriesOnSurface.Add(sp.ActiveTile, inv);   // Assume only one child per surface
        }
        else lock (_storageInventories) { _storageInventories.Add(inv); }

        // Update items count
        UpdateInventoryItemCounts(inv.ItemInventory);
        // Counts are queued first so items already held are included, and the callback keeps later
        // changes flowing into the queue.
        inv.ItemInventory.RegisterChangedCallBack(OnInventoryItemChanged);
    }
    public void RemoveInventory(CInventory inv)
    {
        // Ground and surface maps are searched by value because the cell or tile the inventory was
        // keyed under is not stored on it.
        if (_inventories.Contains(inv)) lock (_inventories) { _inventories.Remove(inv); }
        if (_storageInventories.Contains(inv)) lock (_storageInventories) { _storageInventories.Remove(inv); }
        if (_inventoriesOnGround.ContainsValue(inv))
        {
            lock (_inventoriesOnGround)
            {
                foreach (KeyValuePair<Cell, CInventory> pair in _inventoriesOnGround)
                {
                    if (pair.Value == inv)
                    {
                        _inventoriesOnGround.Remove(pair.Key);
                        break;
                    }
                }
            }
        }
        
        if (_inventoriesOnSurface.ContainsValue(inv))
        {
            foreach (KeyValuePair<PlanetMapTile, CInventory> pair in _inventoriesOnSurface)
            {
                if (pair.Value == inv)
                {
                    _inventoriesOnSurface.Remove(pair.Key);
                    break;
                }
            }
        }

        // Counting is only queued here, so the recompute runs on a later frame after the inventory
        // has left _inventories and its items drop out of the totals.
        UpdateInventoryItemCounts(inv.ItemInventory);
        inv.ItemInventory.UnregisterChangedCallBack(OnInventoryItemChanged);
    }
    private void OnInventoryItemChanged(Inventory inv, string itemID)
    {
        QueueItemCountUpdate(itemID);
    }

    #region Item Counts

    /// <summary>
    /// Recomputes every item defined in the database right away rather than through the queue, then
    /// restarts the count routine with an empty queue so no stale IDs remain.
    /// </summary>
    private void InitInventoryCounts()
    {
        List<GameData> items = MF.Core.GM.DB.GetAllOfType(typeof(GDItem));
        if (items == null) return;

        foreach (GDItem item in items)
            UpdateInventoryItemCounts(item.Name);

        if (_updateItemCountRoutine != null)
        {
            _updateItemCountRoutine.Cancel();
            _updateItemCountRoutine = null;
        }
        _itemUpdateCountQueue.Clear();
        _updateItemCountRoutine = new YieldRoutine(UpdateItemCountRoutine(), false);
    }
    private void UpdateInventoryItemCounts(Inventory inv)
    {
        foreach (KeyValuePair<string, int> keyPair in inv.Items)
            QueueItemCountUpdate(keyPair.Key);
    }

    /// <summary>
    /// Duplicate IDs are skipped, so many changes to the same item before it is processed cost a
    /// single recompute.
    /// </summary>
    private void QueueItemCountUpdate(string itemID)
    {
        if (!_itemUpdateCountQueue.Contains(itemID))
            _itemUpdateCountQueue.Enqueue(itemID);
    }
    /// <summary>
    /// Handles at most one item ID per frame; for example, 30 queued IDs take 30 frames to settle,
    /// so totals may briefly lag the real inventories.
    /// </summary>
    private IEnumerator UpdateItemCountRoutine()
    {        
        while (true)
        {
            yield return null;
            if (_itemUpdateCountQueue.Count == 0) continue;

            string itemID = _itemUpdateCountQueue.Dequeue();
            UpdateInventoryItemCounts(itemID);
        }
    }
    /// <summary>
    /// Sums the item over every tracked inventory, skipping those whose parent is a planet entity;
    /// for example, 3 + 5 gives 8, and if 8 was already stored nothing fires. A first-seen ID is
    /// always added and reported, even with a total of 0.
    /// </summary>
    private void UpdateInventoryItemCounts(string itemID)
    {
        int total = 0;
        foreach (CInventory inv in _inventories)
        {
            // Do not count inventories whos parent is a planet entity
            if (inv.Parent is PlanetEntity) continue;

            total += inv.ItemInventory.ItemQuantity(itemID);
        }

        if (!_inventoryItemsCount.ContainsKey(itemID)) _inventoryItemsCount.Add(itemID, total);
        else
        {
            if (_inventoryItemsCount[itemID] == total) return;    // No change
            _inventoryItemsCount[itemID] = total;
        }

        if (CBItemCountChanged != null)
            CBItemCountChanged(this, itemID, total);
    }
    #endregion

    public List<CInventory> InventoriesAll { get { lock (invAllLockObject) { return _inventories; } } }
    public HashSet<CInventory> StorageInventories { get { return _storageInventories; } }
    public Dictionary<string, int> InventoryItemsCount { get { return _inventoryItemsCount; } }
    public Dictionary<Cell, CInventory> InventoriesOnGround { get { return _inventoriesOnGround; } }

    /// <summary>
    /// Reads the cached totals only, so results may lag recent changes until the queue is
    /// processed.
    /// </summary>
    public int ItemQuantityInWorld(string itemID)
    {
        if (!_inventoryItemsCount.ContainsKey(itemID)) return 0;
        return _inventoryItemsCount[itemID];
    }
    public bool ItemExistsInWorld(string itemID, int minQtyMatch = 1)
    {
        if (!_inventoryItemsCount.ContainsKey(itemID)) return false;
        return (_inventoryItemsCount[itemID] >= minQtyMatch);
    }
    /// <summary>
    /// Every listed item must meet its quantity; an empty inventory therefore returns true.
    /// </summary>
    public bool ItemsExistInWorld(Inventory inventory)
    {
        foreach (KeyValuePair<string, int> pair in inventory.Items)
        {
            // Check for insufficient quantity
            if (ItemQuantityInWorld(pair.Key) < pair.Value)
                return false;
        }

        // When we've found them all, return true
        return true;
    }
    public bool HasAnyInWorld(Inventory inventory)
    {
        foreach (KeyValuePair<string, int> pair in inventory.Items)
        {
            if (ItemQuantityInWorld(pair.Key) > 0) return true;
        }

        return false;
    }
    /// <summary>
    /// Caps each requested quantity at what exists; for example, asking for 10 with 4 in the world
    /// adds 6 to the missing set, leaving 4 after the subtraction.
    /// </summary>
    public Inventory TrimUnavailableItems(Inventory fromInventory)
    {
        Inventory missingItemInventory = new Inventory();
        foreach (KeyValuePair<string, int> pair in fromInventory.Items)
        {
            int qtyFoundInWorld = ItemQuantityInWorld(pair.Key);
            if (qtyFoundInWorld < pair.Value)
                missingItemInventory.IncrementItem(pair.Key, pair.Value - qtyFoundInWorld);
        }

        return fromInventory - missingItemInventory;
    }
    /// <summary>
    /// Candidates are sorted by their best food item's quality, highest first, and the first one
    /// whose parent entity has a walkable border cell reachable from the position is returned.
    /// </summary>
    public CInventory BestQualityFoodInventory(Vector3 fromPosition)
    {
        IEnumerable<CInventory> orderedList =
            (from inv in _inventories where inv.ItemInventory.BestQualityFoodItem != null
             orderby inv.ItemInventory.BestQualityFoodItem.FoodQuality descending
             select inv);

        if (orderedList.Count() == 0) return null;

        // Return the first one we find with a walkable border cell
        foreach (CInventory inv in orderedList)
        {
            if (inv.ParentAsEntity != null && inv.ParentAsEntity.ClosestWalkableBorderCell(fromPosition) != null)
                return inv;
        }

        return null;
    }

    /// <summary>
    /// Inventories without a parent entity have no position and are never included.
    /// </summary>
    public List<CInventory> InventoriesInRange(Vector3 fromPosition, float range)
    {
        return (from inv in _inventories
                where inv.ParentAsEntity != null && Vector3.Distance(fromPosition, inv.ParentAsEntity.Transform.Position) <= range
                select inv).ToList();
    }

    public Inventory ReceivingInventory { get { return _receivingInventory; } }
    public Dictionary<GameData, Inventory> ShippingInventories { get { return _shippingInventories; } }
    /// <summary>
    /// Replacing an existing entry still raises both the added and changed callbacks.
    /// </summary>
    public void AddShippingInventory(GameData target, Inventory inv)
    {
        if (!_shippingInventories.ContainsKey(target)) _shippingInventories.Add(target, inv);
        else _shippingInventories[target] = inv;

        if (CBShippingInventoryAdded != null)
            CBShippingInventoryAdded(target, inv);
        if (CBShippingInventoryChanged != null)
            CBShippingInventoryChanged(target, inv);
    }
    public void RemoveShippingInventoryFor(GameData target)
    {
        // The changed callback fires with a null inventory only when an entry was actually
        // removed, while the removed callback fires in every case.
        if (_shippingInventories.Remove(target)) if (CBShippingInventoryChanged != null) CBShippingInventoryChanged(target, null);
        if (CBShippingInventoryRemoved != null)
            CBShippingInventoryRemoved(target);
    }
    public bool HasShippingInventoryFor(GameData target)
    {
        return _shippingInventories.ContainsKey(target);
    }

    public int ReservedEquipmentCountFor(string equipmentID)
    {
        if (!_reservedEquipmentForInstall.ContainsKey(equipmentID)) return 0;
        return _reservedEquipmentForInstall[equipmentID];
    }
    /// <summary>
    /// Works as a counter per equipment ID; reserving twice gives 2, and two removals delete the
    /// entry so the count reads 0 again.
    /// </summary>
    public void ReserveEquipmentForInstall(string equipmentID)
    {
        if (_reservedEquipmentForInstall.ContainsKey(equipmentID)) _reservedEquipmentForInstall[equipmentID]++;
        else _reservedEquipmentForInstall.Add(equipmentID, 1);
    }
    public void RemoveReservedEquipmentForInstall(string equipmentID)
    {
        if (_reservedEquipmentForInstall.ContainsKey(equipmentID))
        {
            _reservedEquipmentForInstall[equipmentID]--;
            if (_reservedEquipmentForInstall[equipmentID] <= 0)
                _reservedEquipmentForInstall.Remove(equipmentID);
        }
    }

    public CInventory InventoryOnGround(Cell c)
    {
        if (_inventoriesOnGround.ContainsKey(c)) return _inventoriesOnGround[c];
        return null;
    }
    /// <summary>
    /// Adds up remaining space over built storage that accepts input, without checking item type or
    /// whether the entity is operational.
    /// </summary>
    public int StorageSpaceRemaining()
    {
        lock (_storageInventories)
        {
            return
                (from i in _storageInventories
                 where GenUtil.IsEntityBuilt(i.ParentAsEntity) && i.ItemInventory.IOType != InventoryIOType.Output
                 select i.ItemSpaceRemaining()).Sum();
        }
    }
    /// <summary>
    /// Returns on the first storage that passes every filter; with ignoreQuantityCheck set, any
    /// storage that is not full and passes the other filters counts.
    /// </summary>
    public bool HasStorageSpaceAvailableFor(string itemID, int qty, bool ignoreQuantityCheck = false)
    {
        lock (_inventories)
        {
            foreach (CInventory inv in _storageInventories)
            {
                // Can't deposit to ground inventories
                if (inv.Parent is EItemContainer) continue;

                // Skip if full
                if (inv.IsFull) continue;

                // Skip if output only
                if (inv.ItemInventory.IOType == InventoryIOType.Output) continue;

                // Skip if not built
                if (!GenUtil.IsEntityBuilt(inv.ParentAsEntity)) continue;

                // Skip if not enough space availale
                if (!ignoreQuantityCheck && !inv.HasSpaceFor(itemID, qty, false)) continue;

                // Skip if no power or maintinance
                if (inv.ParentAsEntity != null && !inv.ParentAsEntity.HasNeededResources()) continue;

                // We have found an inventory that will accomdate the space
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Subtracts what pending pickup orders will take from this inventory; for example, 10 held
    /// with orders for 3 and 4 yields 3.
    /// </summary>
    public int InventoryItemQuantityMinusOrders(CInventory inventory, string itemID)
    {
        int qty = inventory.ItemInventory.ItemQuantity(itemID);
        if (_itemMoveOrders.ContainsKey(inventory))
        {
            foreach (ItemMoveOrder order in _itemMoveOrders[inventory])
            {
                if (order.Items.ContainsKey(itemID))
                    qty -= order.Items[itemID];
            }
        }

        return qty;
    }

    /// <summary>
    /// Each returned order is filed under its source inventory and watched for destruction, which
    /// is how InventoryItemQuantityMinusOrders stays in step.
    /// </summary>
    public List<ItemMoveOrder> RequestItemPickupOrder(Vector3 fromPosition, Inventory items)
    {
        List<ItemMoveOrder> orders = ItemMoveOrderUtility.PickupOrdersFor(fromPosition, items);
        if (orders == null || orders.Count == 0) return null;

        foreach (ItemMoveOrder order in orders)
        {
            if (!_itemMoveOrders.ContainsKey(order.Inventory))
                _itemMoveOrders.Add(order.Inventory, new HashSet<ItemMoveOrder>());

            _itemMoveOrders[order.Inventory].Add(order);
            order.CBItemMoveOrderDestroyed += OnItemMoveOrderDestroyed;
        }

        return orders;
    }
    /// <summary>
    /// Drops the order from its set and removes the set once empty; unsubscribing stops a second
    /// call for the same order.
    /// </summary>
    private void OnItemMoveOrderDestroyed(ItemMoveOrder order)
    {
        foreach (KeyValuePair<CInventory, HashSet<ItemMoveOrder>> pair in _itemMoveOrders)
        {
            if (pair.Value.Contains(order))
            {
                pair.Value.Remove(order);
                if (pair.Value.Count == 0)
                {
                    _itemMoveOrders.Remove(pair.Key);
                    break;
                }
            }
        }

        order.CBItemMoveOrderDestroyed -= OnItemMoveOrderDestroyed;
    }

    /// <summary>
    /// Stricter than StorageSpaceRemaining: the storage must also be operational and allow this
    /// item.
    /// </summary>
    public int StorageSpaceRemainingFor(string itemID)
    {
        lock (_storageInventories)
        {
            return
                (from i in _storageInventories
                 where i.ItemInventory.IOType != InventoryIOType.Output && GenUtil.IsEntityBuilt(i.ParentAsEntity)
                 && GenUtil.IsEntityOperational(i.ParentAsEntity) && i.IsItemAllowed(itemID)
                 select i.ItemSpaceRemaining()).Sum();
        } 
    }

    /// <summary>
    /// Picks the first walkable cell in the elevator's footprint, or null if the elevator or such a
    /// cell is missing.
    /// </summary>
    private Cell GetDepositCell()
    {
        EStructure entity = Singleton<GameManager>.Instance.WorldMgr.FindFacilityEntity<EStructure>("elevator");
        if (entity == null)
        {
            Debug.LogError("Error Finding Elevator. Unable to deposit items at facility.");
            return null;
        }

        foreach (KeyValuePair<Cell, EFootprintCellType> pair in entity.Footprint)
        {
            if (pair.Value == EFootprintCellType.Walkable)
                return pair.Key;
        }

        return null;
    }
    /// <summary>
    /// Non-positive quantities are ignored; the world total for the item is only queued for
    /// recompute.
    /// </summary>
    public void DepositItemIntoFacility(string itemID, int qty)
    {
        if (qty <= 0) return;
        _receivingInventory.IncrementItem(itemID, qty);
        QueueItemCountUpdate(itemID);
    }
    public void DepositItemsIntoFacility(Inventory inventory)
    {
        if (inventory == null || inventory.Empty) return;
        _receivingInventory.IncrementItems(inventory);
        UpdateInventoryItemCounts(inventory);
    }
    /// <summary>
    /// Items go into the existing ground container on the chosen cell or a newly spawned one, and
    /// nothing is dropped if no cell or container is found.
    /// </summary>
    public void DropOnFloor(Cell c, Inventory inv)
    {
        c = ValidDropCell(c);
        if (c == null) return;

        EItemContainer container = GetOrSpawnContainerAt(c);
        if (container == null) return;

        container.Inventory.Additems(inv);
    }
    public void DropOnFloor(Cell c, string itemID, int qty)
    {
        // Unknown item IDs are rejected before any cell or container work.
        if (c == null || !MF.Core.GM.DB.HasGameData(itemID)) return;
        c = ValidDropCell(c);
        if (c == null) return;

        EItemContainer container = GetOrSpawnContainerAt(c);
        if (container == null) return;

        container.Inventory.AddItem(itemID, qty);
    }

    /// <summary>
    /// A cell that cannot be walked on is swapped for its first walkable neighbour; if none is
    /// walkable, an error is logged and null returned.
    /// </summary>
    private Cell ValidDropCell(Cell c)
    {
        if (c == null) return null;
        if (!c.IsWalkable())
        {
            Cell newNeighorCell = null;
            foreach (Cell n in c.Neighbors)
            {
                if (n != null && n.IsWalkable())
                {
                    newNeighorCell = n;
                    break;
                }
            }

            if (newNeighorCell == null)
            {
                Debug.LogError(this + " :: Error dropping items on ground. No walkable cell found!");
                return null;
            }
            else c = newNeighorCell;
        }

        return c;
    }
    /// <summary>
    /// Reuses the first entity on the item layer, cast to a container, and spawns a new container
    /// facing north only when the layer is empty.
    /// </summary>
    private EItemContainer GetOrSpawnContainerAt(Cell c)
    {
        CellLayer itemLayer = c.GetCellLayer(Enums.ECellLayer.Item);
        if (itemLayer == null) return null;

        EItemContainer container = null;
        if (itemLayer.Entities.Count == 0)
        {
            container = c.SpawnEntity("gen_item_container", false, Enums.EFacingDirection.North) as EItemContainer;
            container.UpdateVisuals();
        }
        else container = itemLayer.Entities[0] as EItemContainer;

        return container;
    }

    public void DropOnSurfaceGround(PlanetMapTile t, Inventory inv)
    {
        if (t == null) return;

        foreach (KeyValuePair<string, int> pair in inv.Items)
            DropOnSurfaceGround(t, pair.Key, pair.Value);
    }
    /// <summary>
    /// When the tile has no entry, a surface container is created and placed; the final lookup
    /// reads the tile's entry in _inventoriesOnSurface, which AddInventory fills for surface
    /// containers.
    /// </summary>
    public void DropOnSurfaceGround(PlanetMapTile t, string itemID, int qty)
    {
        if (t == null || !MF.Core.GM.DB.HasGameData(itemID)) return;

        ESurfaceContainer container = null;

        // Check if any container exists on this tile yet
        if (!_inventoriesOnSurface.ContainsKey(t))
        {
            container = MF.Core.GM.DB.GetInstanceOf("sf_gen_item_container", -1, true) as ESurfaceContainer;
            container.PlaceEntity(t, true);
        }

        _inventoriesOnSurface[t].AddItem(itemID, qty);
    }

    /// <summary>
    /// Entering the game world rebuilds every item total and restarts the count routine.
    /// </summary>
    public void OnGameModeChange(GameMode mode)
    {
        if (mode == GameMode.GameWorld)
            InitInventoryCounts();
    }
    /// <summary>
    /// The count routine is not cancelled here, so it keeps running and simply finds an empty
    /// queue.
    /// </summary>
    public void Reset()
    {
        _inventories.Clear();
        _inventoriesOnGround.Clear();
        _inventoriesOnSurface.Clear();
        _storageInventories.Clear();
        _shippingInventories.Clear();
        _itemMoveOrders.Clear();
        _inventoryItemsCount.Clear();
        _reservedEquipmentForInstall.Clear();
        _itemUpdateCountQueue.Clear();
    }
}
