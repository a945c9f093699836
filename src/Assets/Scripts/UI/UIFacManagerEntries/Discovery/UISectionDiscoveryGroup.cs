/*
 * Builds one list section for a discovery group, with one icon button per item and a header
 * showing the group's completion percentage. The header also shows a marker when any item in the
 * group is flagged new. Each button stores its item's Name in CustomData, and the click handler
 * uses it to find the item again in the game data database. A click then clears that item's new
 * flag, refreshes the header and reports the group and item through CBGroupItemClicked.
 */
using System;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;

public class UISectionDiscoveryGroup : UISectionContainer
{
    private GDDiscoveryGroup _group;

    public System.Action<GDDiscoveryGroup, GDDiscoveryItem> CBGroupItemClicked;

    public override void Build()
    {
        base.Build();

        _group = _dataObject as GDDiscoveryGroup;
        if (_group == null)
        {
            Debug.LogError(this + " :: Error Building Section. Discovery Group Is Null!");
            return;
        }

        int numItems = 0;
        int numCompleted = 0;
        List<GDDiscoveryItem> items = GM.DiscoveryMgr.GetDiscoveryItemsInGroup(_group);
        foreach (GDDiscoveryItem item in items)
        {
            if (item == null)
            {
                continue;
            }

            // Skips items whose GroupID differs from this group's Name, even when the manager
            // returned them.
            if (item.GroupID != _group.Name)
            {
                continue;
            }

            numItems++;
            if (GM.DiscoveryMgr.IsFound(item))
            {
                numCompleted++;
                
            }
            else
            {
                // Unfound items get no button unless debug mode is on.
                if (!GM.DebugMgr.DebugOn) continue;
            }

            UISectionItemListIconButton newBtn = _parentWin.AddItem(UISectionItemType.ListIconButton, this) as UISectionItemListIconButton;
            newBtn.SetDescriptor(item.DisplayName);
            newBtn.SetIcon(item.SpriteIcon);
            newBtn.CustomData = item.Name;
            newBtn.SetNew(item.IsNew);
            newBtn.CBClicked += OnListItemClicked;
        }

        UpdateHeader();

    }

    private void UpdateHeader()
    {
        if (HasNewItems())
        {
            // DiscoveryGroupPercentComplete is scaled by 100, and the '#' format rounds it to a
            // whole number: 0.4567 becomes 45.67 and shows as 46%.
            SetHeader(string.Format("<sprite name=\"newcircle\"> <b>{0}</b> <size=12>{1:#}%</size>",
                _group.DisplayName, GM.DiscoveryMgr.DiscoveryGroupPercentComplete(_group) * 100));
        }
        else
        {
            SetHeader(string.Format("{0} <size=12>{1:#}%</size>",
                _group.DisplayName, GM.DiscoveryMgr.DiscoveryGroupPercentComplete(_group) * 100));
        }


    }

    private bool HasNewItems()
    {
        List<GDDiscoveryItem> items = GM.DiscoveryMgr.GetDiscoveryItemsInGroup(_group);
        foreach (GDDiscoveryItem item in items)
        {
            if (item.IsNew)
            {
                return true;
            }
        }

        return false;
    }

    void OnListItemClicked(UISectionItemListIconButton btn)
    {
        GDDiscoveryItem item = GM.DB.FindDataByType<GDDiscoveryItem>(btn.CustomData, false);
        if (item == null)
        {
            Debug.LogError(this + " :: OnListItemClicked Error. Discovery Item Not Found!");
            return;
        }

        // The flag is cleared both in the manager and on the button, and the header is rebuilt so
        // the new marker disappears once no item is new.
        GM.DiscoveryMgr.ClearDiscoveryNewFlag(item);
        btn.SetNew(false);
        UpdateHeader();

        if (CBGroupItemClicked != null)
        {
            CBGroupItemClicked(_group, item);
        }
    }
}
