/*
 * Keeps a structure's durability attribute and its repair mark in step. OnParentEntityCreated
 * creates the attribute at full value and subscribes to its changes. Each change re-runs
 * UpdateRepairState, which adds the structure to the world manager's repair list or removes it.
 * Thresholds come from the component's data, and the adjustable repair threshold and the mark go
 * through save games.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// The durability of a structure: an attribute (default "structure_durability") from 0 to max. Below
/// RepairAtPercent the structure is marked for repair and put on the world's repair list until repaired to full;
/// below the disable threshold it stops operating (EStructure.DurabilityBelowDisableThreshold).
/// Data: &lt;comp class="CDurability"&gt;&lt;attribute_id&gt;structure_durability&lt;/attribute_id&gt;&lt;max&gt;100&lt;/max&gt;
/// &lt;repair_at&gt;0.5&lt;/repair_at&gt;&lt;max_repair_at&gt;0.9&lt;/max_repair_at&gt;&lt;disable_at&gt;0.1&lt;/disable_at&gt;&lt;/comp&gt;
/// </summary>
public class CDurability : EntityComponent
{
    private const string DEFAULT_ATTRIBUTE_ID = "structure_durability";

    private string _attributeId;
    private float _maxValue;
    private float _repairAtPercent;
    private float _maxRepairPercent;
    private float _disableThreshold;

    /// <summary>
    /// Null when the attribute could not be found or made; every repair check then returns early.
    /// </summary>
    private GDAttribute _durability;
    /// <summary>
    /// Mirrors whether this structure is on the repair list, so it is added or removed only once
    /// per change of state.
    /// </summary>
    private bool _markedForRepair;

    public CDurability() : base()
    {
        _attributeId = DEFAULT_ATTRIBUTE_ID;
        _maxValue = 100f;
        _repairAtPercent = 0.5f;
        _maxRepairPercent = 0.9f;
        _disableThreshold = 0.1f;
        _markedForRepair = false;
    }

    public override void OnInstanceCreated()
    {
        _durability = null;
        _markedForRepair = false;
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();

        _durability = Parent.AddOrGetAttribute(_attributeId);
        if (_durability == null)
        {
            Debug.LogError(this + " :: Error Loading Durability Attribute. No Attribute Found With Name: " + _attributeId);
            return;
        }

        _durability.UseMaxValue = true;
        // Max and current are both set to _maxValue, so a new structure starts at full durability.
        _durability.SetMaxValue(_maxValue);
        _durability.SetCurrentValue(_maxValue);
        _durability.CBValueChanged += OnDurabilityValueChanged;
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

        if (_durability != null)
        {
            _durability.CBValueChanged -= OnDurabilityValueChanged;
        }

        // The structure leaves the repair list along with its component, and the mark is cleared.
        MF.Core.GM.WorldMgr.RemoveObjectFromRepairList(OldParent as EStructure);
        _markedForRepair = false;
    }

    public GDAttribute Durability
    {
        get { return _durability; }
    }

    public bool MarkedForRepair
    {
        get { return _markedForRepair; }
    }

    /// <summary>
    /// Durability percent under which the structure is marked for repair (0 .. MaxRepairPercent).
    /// </summary>
    public float RepairAtPercent
    {
        get { return _repairAtPercent; }
        set
        {
            // Re-evaluates at once, so raising the threshold above the current durability marks
            // the structure now; with a max of 0.9, setting 1.2 stores 0.9.
            _repairAtPercent = Mathf.Clamp(value, 0f, _maxRepairPercent);
            UpdateRepairState();
        }
    }

    public float MaxRepairPercent
    {
        get { return _maxRepairPercent; }
    }

    public float DisableThreshold
    {
        get { return _disableThreshold; }
    }

    private void OnDurabilityValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
    {
        UpdateRepairState();
    }

    private void UpdateRepairState()
    {
        EStructure structure = _parent as EStructure;
        if (_durability == null || structure == null || structure.Destroyed)
        {
            return;
        }

        // Marking and unmarking use different limits: with repair_at 0.5, durability falling to
        // 0.45 marks the structure, repair to 0.8 keeps it marked, and only a full 1.0 unmarks it;
        // values in between leave the state unchanged.
        if (!_markedForRepair && _durability.CurrentPercent < _repairAtPercent)
        {
            _markedForRepair = true;
            MF.Core.GM.WorldMgr.AddObjectForRepair(structure);
        }
        else if (_markedForRepair && _durability.CurrentPercent >= 1f)
        {
            _markedForRepair = false;
            MF.Core.GM.WorldMgr.RemoveObjectFromRepairList(structure);
        }
    }

    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        if (!XmlUtil.XmlNodeStringValue(element, "attribute_id", out _attributeId) || string.IsNullOrEmpty(_attributeId))
        {
            _attributeId = DEFAULT_ATTRIBUTE_ID;
        }

        if (!XmlUtil.XmlNodeFloatValue(element, "max", out _maxValue))
        {
            _maxValue = 100f;
        }

        // max_repair_at is read before repair_at so the clamp below uses the loaded limit:
        // repair_at 0.95 with max_repair_at 0.9 becomes 0.9.
        if (!XmlUtil.XmlNodeFloatValue(element, "max_repair_at", out _maxRepairPercent))
        {
            _maxRepairPercent = 0.9f;
        }

        if (!XmlUtil.XmlNodeFloatValue(element, "repair_at", out _repairAtPercent))
        {
            _repairAtPercent = 0.5f;
        }
        _repairAtPercent = Mathf.Clamp(_repairAtPercent, 0f, _maxRepairPercent);

        if (!XmlUtil.XmlNodeFloatValue(element, "disable_at", out _disableThreshold))
        {
            _disableThreshold = 0.1f;
        }

        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        // Only the adjustable threshold and the mark are written by this component.
        writer.WriteElementString("repair_at", _repairAtPercent.ToString());
        writer.WriteElementString("marked", _markedForRepair.ToString());
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement element = node as XmlElement;

        float repairAt;
        if (XmlUtil.XmlNodeFloatValue(element, "repair_at", out repairAt))
        {
            // A saved threshold above the data's max_repair_at is lowered to it.
            _repairAtPercent = Mathf.Clamp(repairAt, 0f, _maxRepairPercent);
        }

        bool marked;
        // A saved mark is restored directly, without checking durability, and the
        // !_markedForRepair test keeps the structure from being added twice; otherwise the state
        // is recomputed from the current durability.
        if (XmlUtil.XmlNodeBoolValue(element, "marked", out marked) && marked && !_markedForRepair)
        {
            _markedForRepair = true;
            MF.Core.GM.WorldMgr.AddObjectForRepair(_parent as EStructure);
        }
        else
        {
            UpdateRepairState();
        }
    }
}
