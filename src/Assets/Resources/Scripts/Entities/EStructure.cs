using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A built thing standing in the structure layer of the facility (base of floors, walls, machines, furniture...).
/// Damage and repair act on its durability (CDurability); under the disable threshold it stops operating.
/// </summary>
public class EStructure : GameEntity
{
    private const string TAG_REPAIR_KIT = "repair_kit";

    public EStructure() : base()
    {
        _cellLayer = Enums.ECellLayer.Structure;
    }

    private CDurability DurabilityComp
    {
        get { return FindComponent<CDurability>(); }
    }

    /// <summary>
    /// The durability attribute, or null for structures that do not wear.
    /// </summary>
    public GDAttribute Durability
    {
        get
        {
            CDurability comp = DurabilityComp;
            return comp == null ? null : comp.Durability;
        }
    }

    public bool DurabilityBelowDisableThreshold()
    {
        CDurability comp = DurabilityComp;
        if (comp == null || comp.Durability == null)
        {
            return false;
        }

        return comp.Durability.CurrentPercent < comp.DisableThreshold;
    }

    /// <summary>
    /// The repair kit (item tagged "repair_kit") of highest repair value that the colonist carries or that is
    /// stored in the facility, or null.
    /// </summary>
    public GDItem BestRepairKitAvailable(EColonist colonist)
    {
        List<GDItem> kits = MF.Core.GM.DB.FindGameDataByTag<GDItem>(TAG_REPAIR_KIT);
        if (kits == null)
        {
            return null;
        }

        CInventory carried = colonist != null && colonist.ColonistData != null ? colonist.ColonistData.Inventory : null;

        GDItem best = null;
        foreach (GDItem kit in kits)
        {
            bool available = (carried != null && carried.ItemInventory.HasItem(kit.Name))
                || MF.Core.GM.InventoryMgr.ItemExistsInWorld(kit.Name);
            if (!available)
            {
                continue;
            }

            if (best == null || kit.Value > best.Value)
            {
                best = kit;
            }
        }
        return best;
    }

    /// <summary>
    /// Where the structure may be placed: every cell of its footprint (as it faces now) lies in the facility and is
    /// not taken by another structure (cells it occupies by nothing of another structure; its walk-on cells by no
    /// other structure's occupied cell); a cell marked RequireWall holds a wall. The cells it occupies stand on its
    /// required floor (required_floor), in its required room (required_room: the room of the floor there) and on its
    /// required ground (required_ground); the debug option IgnoreRequiredFloor lifts the floor and room needs.
    /// </summary>
    public override bool IsValidPosition(Vector3 position)
    {
        FaciltyData facility = MF.Core.GM.WorldMgr.GetFacility();
        Cell cell = facility == null ? null : facility.CellAt(position);
        if (cell == null)
        {
            return false;
        }

        Dictionary<Cell, EFootprintCellType> footprint = CalcFootprintCells(cell);
        if (footprint.Count < Mathf.Max(1, Size.x * Size.y))
        {
            return false;
        }

        bool ignoreFloor = MF.Core.GM.DebugMgr.IgnoreRequiredFloor;

        foreach (KeyValuePair<Cell, EFootprintCellType> kvp in footprint)
        {
            Cell c = kvp.Key;
            EFootprintCellType need = kvp.Value;
            if (need == EFootprintCellType.Empty || need == EFootprintCellType.None)
            {
                continue;
            }

            bool wallFound = false;
            foreach (GameEntity e in c.GetCellLayer(Enums.ECellLayer.Structure).Entities)
            {
                if (e == this)
                {
                    continue;
                }

                if (e is EWall)
                {
                    wallFound = true;
                }

                EFootprintCellType taken;
                if (e.Footprint == null || !e.Footprint.TryGetValue(c, out taken) || taken == EFootprintCellType.Empty || taken == EFootprintCellType.None)
                {
                    continue;
                }

                if (need == EFootprintCellType.RequireWall)
                {
                    continue;
                }

                if (need == EFootprintCellType.Occupied || taken == EFootprintCellType.Occupied)
                {
                    return false;
                }
            }

            if (need == EFootprintCellType.RequireWall && !wallFound)
            {
                return false;
            }

            if (need != EFootprintCellType.Occupied)
            {
                continue;
            }

            List<GameEntity> floors = c.GetCellLayer(Enums.ECellLayer.Floor).Entities;
            if (!ignoreFloor && !string.IsNullOrEmpty(RequiredFloorID) && !floors.Exists(f => f.Name == RequiredFloorID))
            {
                return false;
            }

            if (!ignoreFloor && !string.IsNullOrEmpty(RequiredRoomID) && !floors.Exists(f => f.GetPropertyValue<string>("room") == RequiredRoomID))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(RequiredGroundID) && !c.GetCellLayer(Enums.ECellLayer.Ground).Entities.Exists(g => g.Name == RequiredGroundID))
            {
                return false;
            }
        }

        return true;
    }

    public override void TakeDamage(float dmgAmount)
    {
        base.TakeDamage(dmgAmount);

        GDAttribute durability = Durability;
        if (durability != null && dmgAmount > 0f)
        {
            bool wasDisabled = DurabilityBelowDisableThreshold();
            durability.DecrementValue(dmgAmount);
            OnDurabilityChanged(wasDisabled);
        }
    }

    public override void TakeDamagePercent(float percentAmt)
    {
        base.TakeDamagePercent(percentAmt);

        GDAttribute durability = Durability;
        if (durability != null && percentAmt > 0f)
        {
            bool wasDisabled = DurabilityBelowDisableThreshold();
            durability.DecrementValue(durability.Max * percentAmt);
            OnDurabilityChanged(wasDisabled);
        }
    }

    public override void RepairDamage(float repairAmount)
    {
        base.RepairDamage(repairAmount);

        GDAttribute durability = Durability;
        if (durability != null && repairAmount > 0f)
        {
            bool wasDisabled = DurabilityBelowDisableThreshold();
            durability.IncrementValue(repairAmount);
            OnDurabilityChanged(wasDisabled);
        }
    }

    public override void RepairDamageToFull()
    {
        base.RepairDamageToFull();

        GDAttribute durability = Durability;
        if (durability != null)
        {
            bool wasDisabled = DurabilityBelowDisableThreshold();
            durability.SetCurrentValue(durability.Max);
            OnDurabilityChanged(wasDisabled);
        }
    }

    // Crossing the disable threshold changes whether the structure operates.
    private void OnDurabilityChanged(bool wasDisabled)
    {
        if (wasDisabled != DurabilityBelowDisableThreshold() && CBOperationalStatusChanged != null)
        {
            CBOperationalStatusChanged(this);
        }
    }
}
