/*
 * Tracks a structure's reliability as an attribute on its parent entity, queues the structure for
 * inspection with the world manager, and randomly damages the parent while reliability is low.
 * SetFromXml supplies the attribute id and maximum, so it must run before OnParentEntityCreated.
 * OnParentEntityCreated then fetches the attribute, starts it at 10% of the maximum and hooks its
 * change event. Update advances the attribute while the entity is operational. It sends one
 * inspection request once the interval since the last inspection has passed and reliability is
 * below full, and UpdateInspectionTime clears that request.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class CReliability : EntityComponent
{    
    /// <summary>
    /// Each value is multiplied by 30 to get the inspection interval in seconds: Low gives 720,
    /// Medium 360 and High 180.
    /// </summary>
    public enum EInspectionFrequency { Low = 24, Medium = 12, High = 6 }

    private const string            ATTRIBUTE_STRUCTURE_DURABILITY = "structure_durability";

    private GDAttribute             _reliability;
    private float                   _maxValue;
    private string                  _attributeId;

    /// <summary>
    /// Set once the parent has been handed to the world manager for inspection, so Update does not
    /// queue it again until UpdateInspectionTime clears it.
    /// </summary>
    private bool                    _setForInspection;
    private YieldRoutine            _damageRoutine;

    public Action<CReliability, float> CBDurabilityChanged;
    /// <summary>
    /// Seconds between inspections, derived from _inspectionFrequency or restored from a save.
    /// </summary>
    private int                     _inspectionTimeFrequency;
    private float                   _lastInspectionTime;
    private EInspectionFrequency    _inspectionFrequency = EInspectionFrequency.Medium;

    public CReliability()
    {
        _updateFrequency = Enums.CUpdateFrequency.Low;
    }

    public override string SectionUIClass { get { return "UISectionDurability"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.reliability"; } }
    
    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();

        // Medium gives 12 * 30 = 360 seconds until the first inspection is due, counted from now.
        _inspectionTimeFrequency    = (int)_inspectionFrequency * 30;
        _lastInspectionTime         = MF.Core.GM.TimeMgr.TotalTimeSeconds;
    }

    /// <summary>
    /// Unhooks the attribute change handler and cancels the damage routine so neither keeps acting
    /// after the component leaves its entity.
    /// </summary>
    public override void OnRemovedFromEntity(GameData OldParent)
    {
        _reliability.CBValueChanged -= OnDurabilityValueChanged;
        if (_damageRoutine != null)
        {
            _damageRoutine.Cancel();
            _damageRoutine = null;
        }

        base.OnRemovedFromEntity(OldParent);
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();

        _reliability = Parent.AddOrGetAttribute(_attributeId);
        if(_reliability == null)
        {
            Debug.LogError("{0} :: Error Loading Durability Attribute. No Attribute Found With Name: {1}".Form(this, _attributeId));
            return;
        }

        // Reliability starts at 10% of the configured maximum; for example, the XML default max of
        // 10 gives a starting value of 1.
        _reliability.SetMaxValue(_maxValue);
        _reliability.SetCurrentValue(_maxValue * .10f);
        _reliability.CBValueChanged += OnDurabilityValueChanged;
        _reliability.UseMaxValue = true;

        _setForInspection = false;
        _damageRoutine = new YieldRoutine(DamageRoutine());
    }

    public EInspectionFrequency InspectionFrequency
    {
        get { return _inspectionFrequency; }
        set
        {
            _inspectionFrequency    = value;
            _inspectionTimeFrequency = (int)_inspectionFrequency * 30;
            UpdateInspectionTime();
        }
    }

    public void UpdateInspectionTime()
    {
        _lastInspectionTime = MF.Core.GM.TimeMgr.TotalTimeSeconds;
        _setForInspection   = false;
    }

    public void SetInspectionTimeToNow()
    {
        // Backdates the last inspection by one interval so NextInspectionTime equals the current
        // time and Update treats the inspection as already due.
        _lastInspectionTime = MF.Core.GM.TimeMgr.TotalTimeSeconds - _inspectionTimeFrequency;
    }

    public float NextInspectionTime { get { return _lastInspectionTime + _inspectionTimeFrequency; } }

    public void SetMaxReliability(float max)
    {
        _reliability.SetMaxValue(max);
    }

    public GDAttribute ReliabilityAttribute { get { return _reliability; } }
    public float Reliability                { get { return _reliability.Current; } }
    public float MaxReliability             { get { return _reliability.Max; } }
    public float ReliabilityPercent         { get { return _reliability.CurrentPercent; } }

    /// <summary>
    /// Changes the attribute, then reports the new current value through CBDurabilityChanged; the
    /// same callback is also raised from OnDurabilityValueChanged when the attribute signals a
    /// change.
    /// </summary>
    public float Decrement(float amt)
    {
        _reliability.DecrementValue(amt);

        if (CBDurabilityChanged != null)
            CBDurabilityChanged(this, this.Reliability);
        return this.Reliability;
    }

    public float Increment(float amt)
    {
        _reliability.IncrementValue(amt);
        if (CBDurabilityChanged != null)
            CBDurabilityChanged(this, this.Reliability);
        return this.Reliability;
    }

    // COMPONENT ==================================================================================
    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if (_reliability != null && GenUtil.IsEntityOperational(ParentAsEntity))
            _reliability.Update(deltaTime);

        // At zero reliability the due time is pushed to the present on every update, so an
        // exhausted structure is queued as soon as _setForInspection allows.
        if (_reliability != null && _reliability.CurrentPercent <= 0f)
            SetInspectionTimeToNow();

        // A structure at full reliability is never queued, and the flag stops repeated requests
        // until UpdateInspectionTime resets it.
        if (_reliability != null && _setForInspection == false && _reliability.CurrentPercent < 1f && MF.Core.GM.TimeMgr.TotalTimeSeconds >= NextInspectionTime)
        {
            MF.Core.GM.WorldMgr.AddObjectForInspection(_parent as EStructure);
            _setForInspection = true;
        }
    }


    /// <summary>
    /// Every 30 seconds while the parent exists and is not destroyed, rolls a damage chance that
    /// falls linearly from 1% at zero reliability to 0 at full; for example, 50% reliability gives
    /// 0.5%. A hit takes 1 to 5% of the parent's maximum through TakeDamagePercent, and structures
    /// below 10% durability are skipped.
    /// </summary>
    private IEnumerator DamageRoutine()
    {
        while(_parent != null && _parent.Destroyed == false)
        {
            yield return new YTWaitForSeconds(30f);

            EStructure structure = _parent as EStructure;
            if (structure.Durability.CurrentPercent < .10f)
                continue;

            float dmgRange = Mathf.Lerp(.01f, 0f, _reliability.CurrentPercent);
            if (UnityEngine.Random.value < dmgRange)
            {
                float percentOfMaxDamage = UnityEngine.Random.Range(.01f, .05f);
                ParentAsEntity.TakeDamagePercent(percentOfMaxDamage);
            }
        }
    }

    private void OnDurabilityValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
    {
        if (CBDurabilityChanged != null)
            CBDurabilityChanged(this, this._reliability.Current);
    }
    

    // ============================================================================================
    // SAVE / LOAD
    // ============================================================================================
    public override bool SetFromXml(XmlElement element)
    {
        if (base.SetFromXml(element) == false)
            return false;

        // Missing tags fall back to defaults: max becomes 10, and a missing attribute_id leaves an
        // empty id and logs an error, yet loading still reports success.
        if (XmlUtil.XmlNodeFloatValue(element, "max", out _maxValue) == false)
            _maxValue = 10;

        if (XmlUtil.XmlNodeStringValue(element, "attribute_id", out _attributeId) == false)
        {
            _attributeId = string.Empty;
            Debug.LogError("{0} :: Error Loading Durability Attribute. attribute_id tag is empty!".Form(this));
        }
        
        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);

        WriteSaveStartElement(writer);

        writer.WriteElementString("li_time", _lastInspectionTime.ToString());
        writer.WriteElementString("i_time_freq", _inspectionTimeFrequency.ToString());

        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        XmlElement eleCompNode = node as XmlElement;
        // Missing values fall back to the current time and to 360 seconds, the Medium interval.
        if (XmlUtil.XmlNodeFloatValue(eleCompNode, "li_time", out _lastInspectionTime) == false)
            _lastInspectionTime = MF.Core.GM.TimeMgr.TotalTimeSeconds;

        if (XmlUtil.XmlNodeIntValue(eleCompNode, "i_time_freq", out _inspectionTimeFrequency) == false)
            _inspectionTimeFrequency = 360;
    }
}
