/*
 * Tracks which discovery items the player has found, grouped by discovery group, and reports how
 * complete each group is. InitDiscoveries builds the group-to-items map from the game database,
 * and OnModsLoaded runs it again; it has to run before the group queries, which read that map.
 * SetItemFound records a find, marks the item new and raises CBItemDiscovered, and
 * ClearDiscoveryNewFlag later clears that mark. Only the found list is reset and saved, and it is
 * saved as item names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml;

public class DiscoveryManager : IManager, IManagerSaveLoad, IManagerModsLoaded
{
    /// <summary>
    /// Stays null until InitDiscoveries runs, so every group query depends on that call having
    /// happened first.
    /// </summary>
    Dictionary<GDDiscoveryGroup, List<GDDiscoveryItem>> _allDiscoveries;
    List<GDDiscoveryItem> _foundDiscoveries;

    public Action<GDDiscoveryItem> CBItemDiscovered;
    public Action<GDDiscoveryItem> CBItemNoLongerNew;

    public DiscoveryManager()
    {
        _foundDiscoveries = new List<GDDiscoveryItem>();
    }

    public void InitDiscoveries()
    {
        if (_allDiscoveries == null)
        {
            _allDiscoveries = new Dictionary<GDDiscoveryGroup, List<GDDiscoveryItem>>();
        }
        else
        {
            _allDiscoveries.Clear();
        }

        List<GameData> groups = MF.Core.GM.DB.GetAllOfType(typeof(GDDiscoveryGroup));
        List<GameData> items = MF.Core.GM.DB.GetAllOfType(typeof(GDDiscoveryItem));

        foreach (GDDiscoveryGroup group in groups)
        {
            _allDiscoveries.Add(group, new List<GDDiscoveryItem>());
            foreach (GDDiscoveryItem disc in items)
            {
                // Items whose GroupID matches no group's Name are put in no list, so no group
                // query ever returns them.
                if (disc == null || disc.GroupID != group.Name) continue;

                _allDiscoveries[group].Add(disc);
            }
        }
    }

    public List<GDDiscoveryGroup> DiscoveryGroups { get { return _allDiscoveries.Keys.ToList<GDDiscoveryGroup>(); } }

    public List<GDDiscoveryItem> GetDiscoveryItemsInGroup(GDDiscoveryGroup group)
    {
        if (!_allDiscoveries.ContainsKey(group)) return null;

        // Returns the stored list itself, so any change the caller makes to it changes the
        // manager's data.
        return _allDiscoveries[group];
    }

    public void ClearDiscoveryNewFlag(GDDiscoveryItem item)
    {
        item.IsNew = false;
        if (CBItemNoLongerNew != null)
            CBItemNoLongerNew(item);
    }

    public bool IsDiscoveryGroupComplete(string groupId)
    {
        GDDiscoveryGroup group = MF.Core.GM.DB.FindDataByType<GDDiscoveryGroup>(groupId, true);
        if (group == null) return false;
        return DiscoveryGroupPercentComplete(group) >= 1;
    }

    public float DiscoveryGroupPercentComplete(GDDiscoveryGroup group)
    {
        if (!_allDiscoveries.ContainsKey(group)) return 0;

        List<GDDiscoveryItem> items = GetDiscoveryItemsInGroup(group);
        if (items == null || items.Count == 0) return 0;

        int numFound = 0;
        foreach (GDDiscoveryItem item in items)
        {
            if (item == null) continue;
            if (IsFound(item))
                numFound++;
        }

        // Null entries are skipped but still count in items.Count. With 4 entries and 3 found
        // non-null items the result is 3 / 4 = 0.75, and IsDiscoveryGroupComplete treats a group
        // as complete only at 1.
        if (numFound == 0) return 0;

        return (float)numFound / (float)items.Count;
    }

    public bool IsFound(string itemID)
    {
        GDDiscoveryItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDDiscoveryItem>(itemID, false);
        if (item == null) return false;
        return IsFound(item);
    }

    public bool IsFound(GDDiscoveryItem item)
    {
        // With this debug flag on, every item counts as found, whatever the found list holds.
        if (MF.Core.GM.DebugMgr.IgnoreFoundDiscoveries) return true;

        return _foundDiscoveries.Contains(item);
    }

    public void SetItemFound(string discoveryID)
    {
        GDDiscoveryItem item = MF.Core.GM.DB.FindDataByType<GDDiscoveryItem>(discoveryID, false);
        SetItemFound(item);
    }

    public void SetItemFound(GDDiscoveryItem item)
    {
        if (item == null) return;

        // A repeat find returns here, so IsNew is set and CBItemDiscovered fires only once per
        // item until Reset.
        if (_foundDiscoveries.Contains(item)) return;

        _foundDiscoveries.Add(item);
        item.IsNew = true;
        if (CBItemDiscovered != null)
            CBItemDiscovered(item);
    }

    public void OnModsLoaded()
    {
        InitDiscoveries();
    }

    #region IManager

    public void OnGameModeChange(GameMode mode)
    {

    }

    public void Reset()
    {
        // Only the found items are cleared; the group map built by InitDiscoveries is kept.
        _foundDiscoveries.Clear();
    }
    #endregion

    #region IManagerSaveLoad

    public string XmlId() { return "mgr_discoveries"; }

    public void OnLoadGame(XmlNode node)
    {
        XmlNodeList discsNodes = node.SelectNodes("descendant::fnd_disc");

        foreach (XmlNode discNode in discsNodes)
        {
            // Each fnd_disc element holds an item Name as written by OnSaveGame, and names that
            // are no longer in the database are skipped.
            string discId = discNode.InnerXml;
            GDDiscoveryItem discFound = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDDiscoveryItem>(discId);
            if (discFound != null)
            {
                // Loaded finds don't set IsNew and don't raise CBItemDiscovered.
                _foundDiscoveries.Add(discFound);
            }
        }
    }

    public void OnSaveGame(XmlWriter writer)
    {
        foreach (GDDiscoveryItem item in _foundDiscoveries)
        {
            writer.WriteElementString("fnd_disc", item.Name);
        }
    }

    #endregion
}
