using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GPActionPickupItemsOnFloor : GDGOAPAction
{
    private static string inventoryListID = "ACTPickupItemsOnFloor_ItemsList";

    public GPActionPickupItemsOnFloor()
    {

    }

    public override string ActionDescription()
    {
        return DisplayName;
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("DoWork", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        // First try and find any valid inventories
        BuildPickupList();

        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // If there are no entities in the inventory store, it might have destroyed
        if(Agent.Blackboard.Get(inventoryListID) == null)
        {
            return false;
        }

        return base.CheckProceduralPreconditions(goalState);
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.AnimationID = "Idle";
        _settings.UseYieldPerform = true;
        return base.GetSettings(goalState);
    }

    public override void ActionComplete()
    {
        base.ActionComplete();
    }

    public override void AbortAction()
    {
        base.AbortAction();
    }

    private void BuildPickupList()
    {
        // No point in going through any effort if there are no inventories
        if(MF.Core.GM.InventoryMgr.InventoriesOnGround.Count == 0)
        {
            return;
        }

        // If we have no remaining storage space, we have nothing to hold these items and may as well return here
        int storageSpaceRemaining = MF.Core.GM.InventoryMgr.StorageSpaceRemaining();

        if (storageSpaceRemaining <= 0)
        {
            return;
        }

        CInventory startInventory = GetFirstValidInventory();
        
        if(startInventory == null)
        {
            return;
        }

        List<CInventory> validInventoriesToMove = new List<CInventory>();
        validInventoriesToMove.Add(startInventory);

        // Grab the next closest inventory to the target from the active cell, rather than looking for it around our agent
        CInventory closestInventory = NextClosestInventory(startInventory.ParentAsEntity.PrimaryCell, validInventoriesToMove);

        CInventory activeInventory = startInventory;
        int foundNum = 0;
        int foundMax = 30;

        int curGatheredItems = startInventory.ItemInventory.TotalNumItems;
        int agentMaxItems = Agent.Inventory.MaxItems;

        while (closestInventory != null && foundNum < foundMax)
        {
            foundNum++;

            if(Vector3.Distance(activeInventory.ParentAsEntity.Transform.Position, closestInventory.ParentAsEntity.Transform.Position) > 5.0f)
            {
                
                continue;
            }

            // We can stop here if there is at least 1 inventory and we are unable to carry anymore items
            if(curGatheredItems >= agentMaxItems)
            {
                break;
            }

           
            validInventoriesToMove.Add(closestInventory);

            curGatheredItems += closestInventory.ItemInventory.TotalNumItems;

            activeInventory = closestInventory;
            closestInventory = NextClosestInventory(closestInventory.ParentAsEntity.PrimaryCell, validInventoriesToMove);
        }

        // Store the inventory list if we found anything
        if(validInventoriesToMove.Count > 0)
        {
            Agent.Blackboard.Set(inventoryListID, validInventoriesToMove);
        }

    }

    public override void PostPlanSetup(GOAPActionSettings settings)
    {
        base.PostPlanSetup(settings);

        List<CInventory> inventories = Agent.Blackboard.Get(inventoryListID) as List<CInventory>;
        if(inventories == null)
        {
            AbortAction();
            return;
        }

        // Only include inventories we were able to reserver
        List<CInventory> removals = new List<CInventory>();
        foreach (CInventory inv in inventories)
        {
            if (RequestReservation(inv.ParentAsEntity, null) == false)
            {
                removals.Add(inv);
            }
        }

        foreach (CInventory inv in removals)
        {
            inventories.Remove(inv);
        }

        Agent.Blackboard.Set(inventoryListID, inventories);
    }

    private bool IsValidInventory(CInventory inventory, bool quickCheck = false)
    {
        if(inventory == null || inventory.ParentAsEntity == null || inventory.ParentAsEntity.Destroyed)
        {
            return false;
        }

        // Make sure we can reserve the inventory
        if(CanReserve(inventory.ParentAsEntity) == false)
        {
            return false;
        }

        // Check if there is spacec in the storages we have for the items
        if (HasSpaceForAnyItemsInStorage(inventory) == false)
        {
            return false;
        }

        // Make sure we can get to the inventory
        if(inventory.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
        {
            return false;
        }

        // In full complete version of the check we only want to check if there is valid space to store, as it doesn't take time
        // into account
        if(quickCheck == false)
        {
            List<ItemMoveOrder> dropOffOrders = ItemMoveOrderUtility.DropOffOrdersFor(Agent, inventory.ItemInventory, true);
            if (dropOffOrders == null || dropOffOrders.Count == 0)
            {
                return false;
            }
        }


        return true;
    }

    private bool HasSpaceForAnyItemsInStorage(CInventory inv)
    {
        foreach (KeyValuePair<string, int> iData in inv.ItemInventory.Items)
        {
            if (MF.Core.GM.InventoryMgr.HasStorageSpaceAvailableFor(iData.Key, iData.Value, true))
            {
                return true;
            }
        }

        return false;
    }

    CInventory GetFirstValidInventory()
    {
        var sortedByDistInventories = from entry in MF.Core.GM.InventoryMgr.InventoriesOnGround
                                      orderby Vector3.Distance(entry.Key.WorldPosition, Agent.WorldPosition) ascending
                                      select entry;

        // No valid inventories remain
        if(sortedByDistInventories.Count() == 0)
        {
            return null;
        }

        foreach (KeyValuePair<Cell, CInventory> item in sortedByDistInventories)
        {
            if(IsValidInventory(item.Value))
            {
                return item.Value;
            }
        }

        return null;
    }

    CInventory NextClosestInventory(Cell activeCell, List<CInventory> targetList)
    {
        CInventory inventoryToMove = null;

        foreach (Cell borderCell in activeCell.Neighbors)
        {
            if (borderCell == null)
            {
                continue;
            }

            inventoryToMove = Singleton<GameManager>.Instance.InventoryMgr.InventoryOnGround(borderCell);

            // Only pickup inventories if we can make a complete connection to the inventory
            if (inventoryToMove != null && !targetList.Contains(inventoryToMove) && IsValidInventory(inventoryToMove))
            {
                break;
            }
            inventoryToMove = null;
        }

        // Didn't find any inventories on the neighbors, so try and search the range of items around the origin
        if(inventoryToMove == null)
        {
            List<Cell> cellsInRange = MF.Core.GM.WorldMgr.CellsInRange(activeCell.WorldPosition, 2f, true);

            foreach (Cell c in cellsInRange)
            {
                if(c == null || c == activeCell)
                {
                    continue;
                }

                inventoryToMove = Singleton<GameManager>.Instance.InventoryMgr.InventoryOnGround(c);

                // Only pickup inventories if we can make a complete connection to the inventory
                if (inventoryToMove != null && !targetList.Contains(inventoryToMove) && IsValidInventory(inventoryToMove))
                {
                    break;
                }
                inventoryToMove = null;
            }
        }

        return inventoryToMove;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        int listIndex = 0;
        List<CInventory> inventoriesList = Agent.Blackboard.Get(inventoryListID) as List<CInventory>;
        if (inventoriesList == null)
        {
            AbortAction();
            yield break;
        }

        while(listIndex < inventoriesList.Count)
        {
            yield return null;
            CInventory ClosestInventory = inventoriesList[listIndex];

            // If something changed and this is no longer valid we should try a new plan
            if (IsValidInventory(ClosestInventory, true) == false)
            {
                AbortAction();
                yield break;
            }

            // Determine the front facing cell of the inventory
            Cell walkCell = ClosestInventory.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition);
            if (walkCell == null)
            {
                AbortAction();
                yield break;
            }

            // Update our target to the new closest target position
            if (settings.TargetPosition != walkCell.WorldPosition)
            {
                settings.RequireInRange = true;
                settings.TargetPosition = walkCell.WorldPosition;
                yield return new YTWaitForSeconds(0.01f);
            }

            // Wait until we get to the entity
            while (Agent.GetState() == CGOAPAgent.EAgentState.Moving)
            {
                yield return new YTWaitForSeconds(Random.Range(0.1f, 0.5f));

                // Take some appreciation of the fact that it is possible some or all of this inventory isn't accessible from our walk cell
                if (ClosestInventory.Parent == null || ClosestInventory.Parent.Destroyed || ClosestInventory.ItemInventory.Empty)
                {
                    AbortAction();
                    yield break;
                }
            }

            yield return new YTWaitForSeconds(Agent.ActionWorkTimeDelay(this));

            if (ClosestInventory.Parent == null || ClosestInventory.Parent.Destroyed || ClosestInventory.ItemInventory.Empty)
            {
                AbortAction();
                yield break;
            }

            // Keep track of the current cell for distance checks
            Cell activeCell = ClosestInventory.ParentAsEntity.PrimaryCell;

            // Remove up to the max number of items from the inventory

            // Loop through items
            int agentSpaceRemaining = Agent.Inventory.ItemSpaceRemaining();
            int worldSpaceRemaining = MF.Core.GM.InventoryMgr.StorageSpaceRemaining();

            Dictionary<string, int> itemsTaken = new Dictionary<string, int>();

            foreach (var pair in ClosestInventory.ItemInventory.Items)
            {
                int numToTake = Mathf.Min(pair.Value, MF.Core.GM.InventoryMgr.StorageSpaceRemainingFor(pair.Key));

                numToTake = Mathf.Min(numToTake, agentSpaceRemaining);

                if(numToTake == 0)
                {
                    continue;
                }
                // Track the item
                itemsTaken.Add(pair.Key, numToTake);

                // Take the item from the inventory and add to our storage
                Agent.Inventory.AddItem(pair.Key, numToTake);

                // Update Counters
                agentSpaceRemaining -= numToTake;
                worldSpaceRemaining -= numToTake;

                // No matter what, if either of these are 0 than we have to stop taking items
                if (agentSpaceRemaining <= 0 || worldSpaceRemaining <= 0)
                {
                    break;
                }
            }


            // If we didn't take any items, stop here
            if(itemsTaken.Count == 0)
            {
                AbortAction();
                yield break;
            }

            // Remove the inventory items we took from the object
            ClosestInventory.ItemInventory.DecrementItems(itemsTaken);

            // Clear the previous data
            ClosestInventory = null;


            // Track Experience If we took anything at all
            Agent.UpdateActionExperience(this, 1.0f);

            

            // If we maxed out on items we are done
            if (agentSpaceRemaining <= 0)
            {
                ActionComplete();
                yield break;
            }


            // Move On To the Next Inventory
            listIndex++;
        }

        // Clean up, marking the action as complete
        ActionComplete();
        yield break;
    }
}
