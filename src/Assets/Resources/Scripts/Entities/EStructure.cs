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
