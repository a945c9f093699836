/*
 * About once per second, finds the nearest item pile on the ground that the agent can reach and
 * that has storage room for at least one of its item types, and writes it to agent memory as
 * ClosestItemOnGround, or null when none qualify. InitSensor sets the update timer and starts the
 * YieldUpdate coroutine, which loops until the agent is missing or dead.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GPSensorClosestItemOnFloor : GDGOAPSensor
{
    /// <summary>
    /// Coroutine handle for YieldUpdate, created in InitSensor.
    /// </summary>
    private YieldRoutine _workRoutine = null;
    
    public GPSensorClosestItemOnFloor() : base() { }

    public override void InitSensor()
    {
        base.InitSensor();

        _useUpdateTimer = true;
        _updateInterval = 1.0f;

        _workRoutine = new YieldRoutine(YieldUpdate());
    }

    IEnumerator YieldUpdate()
    {
        while (true)
        {
            if (Agent == null || Agent.GetState() == CGOAPAgent.EAgentState.Dead)
            {
                yield break;
            }

            // Get All Floor Items
            Dictionary<Cell, CInventory> ItemsOnGround = Singleton<GameManager>.Instance.InventoryMgr.InventoriesOnGround;
            // With nothing on the ground the entry is cleared and the next check waits two seconds
            // instead of one.
            if (ItemsOnGround.Count == 0)
            {
                Agent.Memory.State.Set("ClosestItemOnGround", null);
                yield return new YTWaitForSeconds(2.0f);
                continue;
            }

            // 1. Order by distance to agent
            var closestInventories = ItemsOnGround.OrderBy(item => Vector3.Distance(item.Key.WorldPosition, Agent.WorldPosition));

            CInventory closestItemOnGround = null;
            foreach (var inventory in closestInventories)
            {
                // A short wait before each candidate spreads the scan over several frames, so
                // checking ten piles takes at least 0.1 s.
                yield return new YTWaitForSeconds(.01f);

                // Ignore bad targets
                if (inventory.Value.ParentAsEntity == null ||
                    inventory.Value.ParentAsEntity.Destroyed)
                {
                    continue;
                }

                // 2. All items must have available storage space
                if (!HasSpaceForAnyItemsInStorage(inventory.Value))
                {
                    continue;
                }

                // 3. Entity must have a walkable position to retrieve them
                if (inventory.Value.ParentAsEntity.ClosestWalkableBorderCell(Agent.WorldPosition) == null)
                {
                    continue;
                }
                
                closestItemOnGround = inventory.Value;
                break;
            }

            // 4. Write To Blackboard
            Agent.Memory.State.Set("ClosestItemOnGround", closestItemOnGround);
            yield return new YTWaitForSeconds(1.0f);
        }
    }

    /// <summary>
    /// Stricter check: true only when every item type fits with its full quantity, so an empty pile
    /// returns true.
    /// </summary>
    bool HasSpaceForAllItemsInStorage(CInventory inv)
    {
        foreach (var item in inv.ItemInventory.Items)
        {
            if (!Singleton<GameManager>.Instance.InventoryMgr.HasStorageSpaceAvailableFor(item.Key, item.Value))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true as soon as one item type fits with its full quantity, and an empty pile returns
    /// false; piles of 5 ore and 3 wood pass if storage can take the 5 ore, even when the wood does
    /// not fit.
    /// </summary>
    bool HasSpaceForAnyItemsInStorage(CInventory inv)
    {
        foreach (var item in inv.ItemInventory.Items)
        {
            if (Singleton<GameManager>.Instance.InventoryMgr.HasStorageSpaceAvailableFor(item.Key, item.Value))
            {
                return true;
            }
        }

        return false;
    }
}
