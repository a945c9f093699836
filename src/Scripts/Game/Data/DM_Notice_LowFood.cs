/*
 * Keeps a running map of edible item ids to their inventory counts and raises or clears a low-food
 * notice after every item count change. The map is seeded from the inventory at start and then
 * updated incrementally from the inventory manager's callback, which is removed on dispose.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DM_Notice_LowFood : IGameDataMonitor
{
    Dictionary<string, int> _foodCounts;

    public void GameDataMonitorStart()
    {
        // Seeds the map with only the items whose data is marked edible.
        _foodCounts = MF.Core.GM.InventoryMgr.InventoryItemsCount.Where(kv => MF.Core.GM.DB.FindDataByType<GDItem>(kv.Key).IsEdible).ToDictionary(kv => kv.Key, kv => kv.Value);
        MF.Core.GM.InventoryMgr.CBItemCountChanged += OnItemCountChanged;
    }

    public void GameDataMonitorDispose()
    {
        _foodCounts.Clear();
        _foodCounts = null;

        MF.Core.GM.InventoryMgr.CBItemCountChanged -= OnItemCountChanged;
    }

    private void OnItemCountChanged(InventoryManager InventoryMgr, string itemID, int qty)
    {
        // Items already tracked are updated, or dropped when their count reaches 0, while
        // untracked items are added only if they are edible.
        if (_foodCounts.ContainsKey(itemID))
        {
            if (qty == 0)
                _foodCounts.Remove(itemID);
            else
                _foodCounts[itemID] = qty;
        }
        else
        {
            GDItem i = MF.Core.GM.DB.FindDataByType<GDItem>(itemID);
            if (i.IsEdible)
            {
                _foodCounts.Add(i.Name, qty);
            }
        }

        NotifyIfLow();
    }

    /// <summary>
    /// The threshold is the larger of 10 and three per human colonist. Example: 5 humans give 15,
    /// and 2 humans give max(10, 6) = 10.
    /// </summary>
    private void NotifyIfLow()
    {
        const int threeDayMeals = 10;
        int humanColonists = MF.Core.GM.ColonistMgr.NumColonistsOfGroup("cgrp_human");
        // With no human colonists the method returns before either pushing or killing the notice,
        // so an existing notice stays as it is.
        if (humanColonists == 0) return;

        if (_foodCounts.Values.Sum() < Mathf.Max(threeDayMeals, humanColonists * 3))
        {
            MF.Core.GM.UIMgr.PushNotification("notice_world_foodlow");
        }
        else
        {
            MF.Core.GM.UIMgr.KillNotice("notice_world_foodlow");
        }
    }
}
