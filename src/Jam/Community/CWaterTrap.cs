/*
 * Runs a trap that, once its entity is placed, periodically rolls the "ltable_watertrap" loot
 * table into its own inventory. The cycle gets shorter as efficiency rises. Efficiency rises with
 * each water cell in or around the footprint and with the bait item's bait-efficiency value. Each
 * successful cycle uses up some bait. While the parent is moving or selected, a cell highlighter
 * marks bordering water cells. OnParentEntityCreated subscribes to the entity events, and
 * OnRemovedFromEntity undoes that, clears the inventory and stops the routine. Bait and inventory
 * are saved and restored.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CWaterTrap : EntityComponent
{
    /// <summary>
    /// Created on placement or on load; TrapFull and OnSaveGame dereference it, so one of those
    /// must have happened first.
    /// </summary>
    private Inventory _trapInventory;
    private YieldRoutine _updateRoutine;
    private float _effeciency;
    private int _numWaterCells;
    private float _baitAmount;
    private GDItem _baitItem;
    private GDLootTable _trapLootTable;
    private CCellHighlighter _highlighter;
    private Cell _currentCell;
    private Color _waterColor;

    public System.Action<CWaterTrap, float> CBBaitAmountChanged;

    /// <summary>
    /// Seconds per cycle before efficiency shortens it.
    /// </summary>
    private int _baseCycleTime = 60;
    private int _maxInventoryQuantity = 10;
    /// <summary>
    /// Subtracted once per successful cycle, so a fresh bait amount of 1.0 lasts about ten cycles.
    /// </summary>
    private float _baitConsumption = 0.1f;

    public CWaterTrap() : base() { }

    public override string SectionUIHeaderStrID
    {
        get { return "uisecheader.watertrap"; }
    }

    public override string SectionUIClass
    {
        get { return "UISectionWaterTrap"; }
    }

    public override string SectionGuideTopicID
    {
        get { return "guidetopic_watertrap"; }
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        _waterColor = GenUtil.HexStrToColor("007EFF");
        // Partial alpha keeps the highlighted water tiles translucent.
        _waterColor.a = 0.6f;
    }

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        GameEntity pEntity = OldParent as GameEntity;

        // Clean up before destroyed
        if (pEntity != null && !OldParent.Destroyed)
        {
            pEntity.CBEntityPlaced -= OnEntityPlaced;
            pEntity.Transform.CBPositionChanged -= OnPositionChanged;
            pEntity.CBSelected -= OnParentSelected;
            pEntity.CBDeselected -= OnParentDeselected;
            OldParent.RemoveComponent(_highlighter);
        }
        
        if (_trapInventory != null)
        {
            _trapInventory.UnregisterItemAddedCallBack(OnInventoryItemIncremented);
            _trapInventory.ClearItems();
            _trapInventory = null;
        }

        if (_updateRoutine != null)
        {
            _updateRoutine.Cancel();
            _updateRoutine = null;
        }
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
        // Reuses an existing "watertrap_highlight" highlighter and adds a new one only if none is
        // found.
        _highlighter = _parent.FindComponent<CCellHighlighter>("watertrap_highlight");

        if (_highlighter == null)
        {
            _highlighter = _parent.AddComponent(new CCellHighlighter()) as CCellHighlighter;
        }

        ParentAsEntity.CBEntityPlaced += OnEntityPlaced;
        ParentAsEntity.Transform.CBPositionChanged += OnPositionChanged;
        ParentAsEntity.CBSelected += OnParentSelected;
        ParentAsEntity.CBDeselected += OnParentDeselected;
    }

    public int NumWaterCells
    {
        get { return _numWaterCells; }
    }

    public float EfficiencyPercent
    {
        get
        {
            float bait = 0.0f;
            if (_baitItem != null)
            {
                bait = _baitItem.GetValue(GLookup.ITEM_ID_VALUE_BAIT_EFF);
            }

            // Example: 4 water cells and no bait give 0.6 + 0.2 = 0.8.
            return 0.6f + (NumWaterCells * 0.05f) + bait;
        }
    }

    public bool HasBait
    {
        get { return _baitAmount > 0.0f; }
    }

    public float BaitAmount
    {
        get { return _baitAmount; }
    }

    public void AddBait(string baitItemId)
    {
        _baitAmount = 1.0f;
        _baitItem = MF.Core.GM.DB.FindDataByType<GDItem>(baitItemId, false);
    }

    public GDItem BaitItem
    {
        get { return _baitItem; }
    }

    public Inventory TrapInventory
    {
        get { return _trapInventory; }
    }

    public bool TrapFull
    {
        get { return _trapInventory.TotalNumItems >= _maxInventoryQuantity; }
    }

    public CInteractSpot WorkTarget
    {
        get { return ParentAsEntity.GetInteractSpot("craft"); }
    }

    private void OnEntityPlaced(GameEntity entity)
    {
        // Once placed, moving no longer refreshes the highlight, and the placement-time highlight
        // is cleared.
        ParentAsEntity.Transform.CBPositionChanged -= OnPositionChanged;
        _highlighter.ClearHighlightTiles();

        if (_trapInventory == null)
        {
            _trapInventory = new Inventory();
            _trapInventory.RegisterItemIncrementedCallBack(OnInventoryItemIncremented);
        }

        _trapLootTable = MF.Core.GM.DB.FindDataByType<GDLootTable>("ltable_watertrap", false);
        _updateRoutine = new YieldRoutine(WaterTrapUpdate());
        // The water cell count is computed only here, so efficiency reflects the cells at
        // placement.
        InitNumWaterCells();
    }

    private IEnumerator WaterTrapUpdate()
    {
        while (true)
        {
            if (ParentAsEntity.Destroyed)
            {
                break;
            }

            // Wait is 60 − efficiency × 30 seconds; efficiency 0.8 gives 36 seconds.
            yield return new YTWaitForSeconds(_baseCycleTime - this.EfficiencyPercent * _baseCycleTime * 0.5f);

            // A full, non-operational or unbuilt trap still waits the full cycle but rolls no loot
            // and uses no bait.
            if (this.TrapFull)
            {
                continue;
            }

            // Check that base entity can work
            if (!GenUtil.IsEntityOperational(ParentAsEntity))
            {
                continue;
            }

            // Check that entity is built
            if (!GenUtil.IsEntityBuilt(ParentAsEntity))
            {
                continue;
            }

            Dictionary<GameData, int> result = _trapLootTable.Result();
            _trapLootTable.ApplyResult(result, _trapInventory);

            // consume bait
            _baitAmount -= _baitConsumption;
            // Loot is rolled with or without bait; running out clamps the amount to zero and drops
            // the bait item, which lowers efficiency.
            if (_baitAmount <= 0.0f)
            {
                _baitAmount = 0.0f;
                _baitItem = null;
            }

            if (CBBaitAmountChanged != null)
            {
                CBBaitAmountChanged(this, _baitAmount);
            }
        }
    }

    private void OnPositionChanged(CTransform transform, Vector3 position)
    {
        Cell p = MF.Core.GM.WorldMgr.GetFacility().CellAt(position);
        // Re-highlights only when the position maps to a cell other than the stored current cell.
        if (p != _currentCell)
        {
            this.UpdateHighlight();
        }
    }

    private void OnParentSelected(GameEntity obj)
    {
        this.UpdateHighlight();
    }

    private void OnParentDeselected(GameEntity obj)
    {
        _highlighter.ClearHighlightTiles();
    }

    private void OnInventoryItemIncremented(string itemID, int qty)
    {
        // Empty ids are ignored and unknown ids spawn no icon.
        if (string.IsNullOrEmpty(itemID))
        {
            return;
        }

        GDItem item = MF.Core.GM.DB.FindDataByType<GDItem>(itemID, false);
        if (item != null)
        {
            MF.Core.GM.UIMgr.SpawnPopIcon(item.SpriteIcon, ParentAsEntity);
        }
    }

    private void InitNumWaterCells()
    {
        _numWaterCells = 0;
        // Occupied footprint cells and border cells are both counted when they hold a
        // "floor_water" entity.
        foreach (KeyValuePair<Cell, EFootprintCellType> kvp in ParentAsEntity.Footprint)
        {
            if (kvp.Value == EFootprintCellType.Occupied && kvp.Key.FindGameEntity("floor_water") != null)
            {
                _numWaterCells++;
            }
        }

        foreach (Cell c in ParentAsEntity.BorderCells)
        {
            if (c.FindGameEntity("floor_water") != null)
            {
                _numWaterCells++;
            }
        }
    }

    private void UpdateHighlight()
    {
        // Calculate border cells
        _highlighter.ClearHighlightTiles();
        // Border cells are recalculated from the current position, and null entries are skipped.
        List<Cell> borderCells = ParentAsEntity.CalcBorderCells(null);
        foreach (Cell c in borderCells)
        {
            if (c != null && c.FindGameEntity("floor_water") != null)
            {
                _highlighter.AddHighlightCell(c, _waterColor, _waterColor);
            }
        }
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        writer.WriteElementString("bait_amt", _baitAmount.ToString());
        // An empty name stands for no bait; loading skips empty names.
        writer.WriteElementString("bait_item", _baitItem == null ? string.Empty : _baitItem.Name);

        // Inventory
        _trapInventory.OnSaveGame(writer);
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        if (!XmlUtil.XmlNodeFloatValue(element, "bait_amt", out _baitAmount))
        {
            _baitAmount = 0.0f;
        }

        string baitItemName = null;
        // When no bait name is stored, the current bait item is left unchanged.
        if (XmlUtil.XmlNodeStringValue(element, "bait_item", out baitItemName) && !string.IsNullOrEmpty(baitItemName))
        {
            _baitItem = MF.Core.GM.DB.FindDataByType<GDItem>(baitItemName, false);
        }

        // Load inventory
        if (_trapInventory == null)
        {
            _trapInventory = new Inventory();
            _trapInventory.RegisterItemIncrementedCallBack(OnInventoryItemIncremented);
        }

        // The saved inventory is read back from an "inv" child; if it is absent, the inventory
        // stays as it is.
        XmlNode invNode = element.SelectSingleNode("inv");
        if (invNode != null)
        {
            _trapInventory.OnLoadGame(invNode);
        }
    }
}
