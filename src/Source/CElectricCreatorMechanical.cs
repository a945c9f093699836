/*
 * Generator that runs off a stored charge which counts down while it works. Update runs at low
 * frequency and removes one unit of charge per call, unless the entity is recharging or disabled.
 * When the charge reaches zero it recomputes the output, which CurrentOutputAmount then reports as
 * zero. Charge and ChargeToFull refill the charge up to the XML charge_duration. The remaining
 * charge is saved as a one-decimal string and clamped to the maximum on load.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics.Contracts;

public class CElectricCreatorMechanical : CElectricCreator
{
    #region Private Members
    private float _chargeTime;
    private float _chargeDurationMax;
    private float _chargeDurationCurrent;
    private bool _recharging;
    private CInteractSpot _interactSpot;
    #endregion
    #region Callbacks
    public Action<CElectricCreatorMechanical, float> CBChargeRemainingChanged;
    public Action<CElectricCreatorMechanical, bool> CBRechargeModeChanged;
    #endregion

    #region Public Properties/Functions
    public CElectricCreatorMechanical() {
        this._updateFrequency = Enums.CUpdateFrequency.Low;
        // Starts empty, so the generator needs charging before it produces power.
        _chargeDurationCurrent = 0f;
    }
    public override string SectionUIClass
    {
        get { return "UISectionElectricCreatorMechanical"; }
    }
    public override string SectionUIHeaderStrID
    {
        get { return "Mechanical Generator"; }
    }
    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        CBChargeRemainingChanged = null;
        CBRechargeModeChanged = null;
    }
    protected override int CurrentOutputAmount()
    {
        // Any positive charge gives full output; there is no partial level.
        return NeedsRecharge() ? 0 : MaxOutputAmount;    
    }
    public bool NeedsRecharge()
    {
        return _chargeDurationCurrent <= 0f;
    }
    public void ChargeToFull()
    {
        // Raises no callback and does not recompute the output.
        _chargeDurationCurrent = _chargeDurationMax;
    }
    /// <summary>
    /// Adds charge capped at the maximum without recomputing the output. Example: with max 300 and
    /// current 280, Charge(50) leaves 300.
    /// </summary>
    public void Charge(float amt)
    {
        _chargeDurationCurrent += amt;
        if(_chargeDurationCurrent > _chargeDurationMax)
        {
            _chargeDurationCurrent = _chargeDurationMax;
        }
        if(CBChargeRemainingChanged != null)
        {
            CBChargeRemainingChanged(this, ChargeAmountPercent());
        }
    }
    /// <summary>
    /// Only an actual change of mode updates the flag and notifies listeners.
    /// </summary>
    public void SetRechargeMode(bool recharge)
    {
        if(recharge != _recharging)
        {
            _recharging = recharge;
            if(CBRechargeModeChanged != null)
            {
                CBRechargeModeChanged(this, _recharging);
            }
        }
    }
    public bool Recharging
    {
        get { return _recharging; }
    }
    public float ChargeAmountPercent()
    {
        // Example: 150 of 300 gives 0.5.
        return _chargeDurationCurrent > 0f ? _chargeDurationCurrent / _chargeDurationMax : 0.0f;
    }
    public float ChargeDurationMax
    {
        get { return _chargeDurationMax; }
    }
    public float RechargeTime
    {
        get { return _chargeTime; }
    }
    public CInteractSpot WorkSpot
    {
        get
        {
            if (_interactSpot == null)
            {
                // Looked up on first use and cached afterwards.
                _interactSpot = ParentAsEntity.GetInteractSpot("work");
            }
            return _interactSpot;
        }
    }
    #endregion
    #region Protected Properties/Functions
    #endregion
    #region Private Properties/Functions
    #endregion
    #region Overrides
    public override void Update(float deltaTime)
    {
        base.Update(deltaTime); 
        // Nothing drains outside the GameWorld mode.
        if(ParentAsEntity == null || MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
        {
            return;
        }
        // Recharging pauses the drain.
        if(_recharging || !ParentAsEntity.Enabled) {
            return;
        }
        if (_chargeDurationCurrent > 0)
        {
            // Drops one unit per call regardless of deltaTime. Example: a charge of 2.5 becomes
            // 1.5, then 0.5, then -0.5, which is clamped to 0.
            --_chargeDurationCurrent;
            if(_chargeDurationCurrent <= 0f)
            {
                _chargeDurationCurrent = 0f;
                // Only the transition to empty recomputes the output.
                UpdateCurrentOutputAmount();
            }
            if (CBChargeRemainingChanged != null)
            {
                CBChargeRemainingChanged(this, ChargeAmountPercent());
            }
        }        
    }
    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }
        if (!XmlUtil.XmlNodeFloatValue(element, "charge_time", out _chargeTime))
        {
            // Without XML values, the recharge time defaults to 1 and the maximum charge to 300.
            _chargeTime = 1f;
        }
        if (!XmlUtil.XmlNodeFloatValue(element, "charge_duration", out _chargeDurationMax))
        {
            _chargeDurationMax = 300f;
        }
        return true;
    }

    const string SL_CHARGE_AMOUNT = "charge_amt";
    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        // Written with one decimal place.
        writer.WriteElementString(SL_CHARGE_AMOUNT, _chargeDurationCurrent.ToString("N1"));
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement el = node as XmlElement;
        // A missing value loads as empty; a value above the maximum is clamped to it.
        if (!XmlUtil.XmlNodeFloatValue(el, SL_CHARGE_AMOUNT, out _chargeDurationCurrent))
        {
            _chargeDurationCurrent = 0f;
        }
        else if(_chargeDurationCurrent > _chargeDurationMax)
        {
            _chargeDurationCurrent = _chargeDurationMax;
        }
    }
    #endregion
}
