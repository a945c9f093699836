/*
 * Mines surface resources from a placed surface outpost. When the outpost is placed, the component
 * targets a surface resource on the outpost's active tile, finds the outpost's inventory and
 * starts a loop. While CanMine holds, the loop mines the target once a second and adds one unit to
 * the inventory, then reports progress through CBMiningProgressChanged. While CanMine fails, it
 * rechecks every two seconds. Separately, MineableResources builds on first read a table of each
 * ore item's best ratio over the tiles in vision range. The player's chosen resource id is saved
 * and loaded.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using static Enums;

public class CMiningPlatform : EntityComponent {
    PlanetMapTile[] _radialTiles;

    CInventory _inventory;

    private float _miningSpeed = 0.1f;
    private float _miningProgress;
    ESurfaceResource _targetResource;
    /// <summary>
    /// Maps each ore item to its highest scaled ratio across tiles. It stays null until
    /// MineableResources is first read.
    /// </summary>
    Dictionary<GDItem, float> _mineableResources;

    private string _userTargetResourceId;
    private GDItem _targetResourceItem;
    YieldRoutine _miningRoutine;

    /// <summary>
    /// Called after every mining cycle with the target's Harvestable.MineProgress.
    /// </summary>
    public System.Action<float> CBMiningProgressChanged;

    // State Properties
    public CMiningPlatform() { }

    public override string SectionUIClass {
        get { return "UISectionMiningPlatform"; }
    }

    public override string SectionUIHeaderStrID {
        get { return "uisecheader.miningplatform"; }
    }

    public override string SectionGuideTopicID {
        get { return "guidetopic_surfaceresources"; }
    }

    /// <summary>
    /// Hooking placement here means the mining loop only starts once the outpost is placed on a
    /// tile.
    /// </summary>
    public override void OnParentEntityCreated() {
        base.OnParentEntityCreated();
        ParentAsEntity.CBEntityPlaced += OnEntityPlaced; 
    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);
        if(_miningRoutine != null) {
            _miningRoutine.Cancel();
            _miningRoutine = null;
        }
        // Dropping all subscribers means no listener is called after removal.
        CBMiningProgressChanged = null;
    }

    // Event Callbacks
    void OnEntityPlaced(GameEntity entity) {
        ESurfaceOutpost parent = _parent as ESurfaceOutpost;
        _radialTiles = MF.Core.GM.PlanetMap.GetTilesInRange(parent.ActiveTile, parent.VisionRange).ToArray();
        // If the tile holds several surface resources, the last one enumerated becomes the target.
        foreach(PlanetEntity planetEntity in parent.ActiveTile.Entities) {
            if(planetEntity is ESurfaceResource) {
                _targetResource = planetEntity as ESurfaceResource;
            }
        }

        _inventory = parent.FindComponent<CInventory>();
        // The reference is kept so that removal can cancel the loop.
        _miningRoutine = new YieldRoutine(MiningRoutine());
    }

    /// <summary>
    /// For each tile in vision range with an ore loot table, each known item's ratio is scaled by
    /// the tile's ore multiplier. Negative ratios are skipped, and the highest ratio per item
    /// across tiles is kept.
    /// </summary>
    void InitMineableResources(ESurfaceOutpost parent) {
        List<PlanetMapTile> radialTiles = MF.Core.GM.PlanetMap.GetTilesInRange(parent.ActiveTile, parent.VisionRange);
        _mineableResources = new Dictionary<GDItem, float>();

        foreach(PlanetMapTile mapTile in radialTiles) {
            GDLootTable lootTable = MF.Core.GM.DB.FindDataByType<GDLootTable>(mapTile.Biome.OreLootTable, false);
            if(lootTable != null) {
                float tileOreMultiplier = mapTile.Biome.OreMultiplier(mapTile);

                foreach(GDLootTable.LootItem lootItem in lootTable.Items) {
                    GDItem tableItem = MF.Core.GM.DB.FindDataByType<GDItem>(lootItem.ItemId, false);
                    if(tableItem == null) { continue; }
                    float tileOreVal = lootTable.ItemRatio(lootItem, tileOreMultiplier);
                    if(tileOreVal < 0) { continue; }
                    // For example, an item at 0.2 on one tile and 0.5 on another ends as 0.5; a
                    // later 0.3 does not replace it.
                    if(!_mineableResources.ContainsKey(tableItem)) {
                        _mineableResources.Add(tableItem, tileOreVal);
                    } else if(_mineableResources[tableItem] < tileOreVal) {
                        _mineableResources[tableItem] = tileOreVal;
                    }
                }
            }
        }
    }

    // Properties
    public float MiningProgress { get { return _miningProgress; } }
    public ESurfaceResource TargetResource { get { return _targetResource; } }

    public Dictionary<GDItem, float> MineableResources {
        get {
            // The table is built once and cached, and nothing here rebuilds it.
            if(_mineableResources == null) {
                InitMineableResources(Parent as ESurfaceOutpost);
            }

            return _mineableResources;
        }
    }

    public string UserTargetResourceId {
        get { return _userTargetResourceId; }
        set { _userTargetResourceId = value; }
    }

    /// <summary>
    /// Mining needs, in order: an inventory with room, a live and enabled parent that is built, and
    /// a target that is not destroyed and still has a resource amount above zero.
    /// </summary>
    public bool CanMine() {
        // If we don't have an inventory, or our parent has been destroyed, we can't mine ... so return false 
        if(_inventory == null || _parent == null || _inventory.IsFull || !_parent.Enabled || !GenUtil.IsEntityBuilt(ParentAsEntity)) { return false; }
        // A destroyed target is cleared, and only a later placement sets a new one.
        if(_targetResource != null && _targetResource.Destroyed) {
            _targetResource = null;
        }

        // If we don't haev a target resource or it's total resource amount level is 0, we can't mine so return false
        if(_targetResource == null || _targetResource.Harvestable.TotalResourceAmount <= 0) { return false; }

        // Otherwise we can mine, so return true as we found no reason to block the mining
        return true;
    }

    /// <summary>
    /// Timing per cycle: if blocked, wait 2 seconds and check again. If allowed, wait 1 second,
    /// mine, report progress and yield one frame.
    /// </summary>
    IEnumerator MiningRoutine() {
        while(true) {
            // If not able to mine, wait 2 seconds and try again (i.e., continue to the next "while" iteration)
            // Using the continue will bypass the yield return null below.
            if(!CanMine()) {
                yield return new YTWaitForSeconds(2);
                continue;
            }

            // Otherwise we can actually mine, so do the mining...
            yield return new YTWaitForSeconds(1);

            // A unit is added only when MineToDepth succeeds. Progress is still reported on every
            // cycle.
            if(_targetResource.Harvestable.MineToDepth(ESurfaceResDepth.Deep)) {
                _inventory.AddItem(_targetResource.Harvestable.ResourceID, 1);
            }

            if(CBMiningProgressChanged != null) {
                CBMiningProgressChanged(_targetResource.Harvestable.MineProgress);
            }
            // and wait one frame for the next IEnumerator while loop iteration...
            yield return null;
        }
    }

    void UpdateMiningTargetData() {
        if(!string.IsNullOrEmpty(_userTargetResourceId)) {
            foreach(KeyValuePair<GDItem, float> MineableResource in MineableResources) {
                if(MineableResource.Key.Name == _userTargetResourceId) {
                    _targetResourceItem = MineableResource.Key;
                    _miningSpeed = MineableResource.Value;
                    break;
                }
            }
        } else {
            int randomindex = Random.Range(0, MineableResources.Count);
            KeyValuePair<GDItem, float> MineableResource = MineableResources.ElementAt(randomindex);
            _targetResourceItem = MineableResource.Key;
            _miningSpeed = MineableResource.Value;
        }
    }

    void MineResult() {
        _miningProgress = 0;
        _targetResourceItem = null;
    }


    // Persistence
    public override void OnSaveGame(XmlWriter writer) {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        // A null choice is saved as an empty string.
        writer.WriteElementString("res_id", _userTargetResourceId == null ? string.Empty : _userTargetResourceId);
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node) {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        if(XmlUtil.XmlNodeStringValue(element, "res_id", out _userTargetResourceId)) {
            // An empty value loads back as null, so "no choice" survives a save and load round
            // trip.
            if(string.IsNullOrEmpty(_userTargetResourceId)) {
                _userTargetResourceId = null;
            }
        } else {
            _userTargetResourceId = null;
        }
    }
}
