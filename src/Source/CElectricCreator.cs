/*
 * Power generator component. The XML max_output value seeds the parent's cresgen_power_output
 * attribute when the entity is created. On placement the component joins the network of each
 * connector found for it and subscribes to enable and disable events, which recompute its output.
 * UpdateCurrentOutputAmount forces the output to zero for a disabled, unbuilt or under-resourced
 * entity and raises CBOutputAmountChanged only when the value changes. Subclasses change the base
 * figure by overriding CurrentOutputAmount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics.Contracts;

public class CElectricCreator : EntityComponent
{
    #region Private Members
    private int _maxOutAmountDefault;
    private GDAttribute _maxOutputAmount;
    /// <summary>
    /// Last computed output, kept so listeners are told only of changes.
    /// </summary>
    protected int _currentOutputAmount;
    private PowerNetwork _network;
    #endregion
    #region Callbacks
    public Action<CElectricCreator, int> CBOutputAmountChanged;
    #endregion

    #region Public Properties/Functions
    public override string SectionUIClass
    {
        get { return "UISectionElectricCreator"; }
    }
    public override string SectionUIHeaderStrID
    {
        get { return "uisecheader.powergen"; }
    }
    public override string SectionGuideTopicID
    {
        get { return "guidetopic_power"; }
    }
    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        ParentAsEntity.CBEntityPlaced += OnParentEntityPlaced;
    }
    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        GameEntity oldEnt = OldParent as GameEntity;
        if (oldEnt != null)
        {
            oldEnt.CBEntityPlaced -= OnParentEntityPlaced;
        }
        if (_network != null)
        {
            // Leaves the network it joined on placement.
            _network.RemoveCreator(this);
        }
    }
    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
        // The XML default overwrites whatever value the attribute already held.
        _maxOutputAmount = Parent.AddOrGetAttribute("cresgen_power_output");
        _maxOutputAmount.SetCurrentValue(_maxOutAmountDefault);
        _maxOutputAmount.SetMaxValue(_maxOutAmountDefault);
    }
    protected virtual void OnParentEntityPlaced(GameEntity entity)
    {
        List<CElectricConnector> connectors = MF.Core.GM.PowerMgr.FindElectricConnectorsForEntity(entity);
        foreach (CElectricConnector con in connectors)
        {
            con.PowerNetwork.AddCreator(this);
        }
        entity.CBEnabled += this.OnEntityEnabledStateChanged;
        entity.CBDisabled += this.OnEntityEnabledStateChanged;
    }
    private void OnEntityEnabledStateChanged(GameData data)
    {
        UpdateCurrentOutputAmount();
    }
    /// <summary>
    /// Only stores the reference; the output is not recomputed here.
    /// </summary>
    public void SetPowerNetwork(PowerNetwork network)
    {
        if (network == _network)
        {
            return;
        }
        _network = network; 
    }
    public PowerNetwork Network
    {
        get { return _network; }
    }
    /// <summary>
    /// Starts from the subclass's CurrentOutputAmount, then forces zero when the parent is
    /// disabled, unbuilt or lacks needed resources.
    /// </summary>
    protected void UpdateCurrentOutputAmount()
    {
        int newVal = CurrentOutputAmount();
        if (!Parent.Enabled)
        {
            newVal = 0;
        }
        if (!GenUtil.IsEntityBuilt(ParentAsEntity) || !ParentAsEntity.HasNeededResources())
        {
            newVal = 0;
        }
        if(newVal != _currentOutputAmount)
        {
            _currentOutputAmount = newVal;
            if (CBOutputAmountChanged != null)
            {
                CBOutputAmountChanged(this, _currentOutputAmount);
            }
        }
    }
    protected virtual int CurrentOutputAmount()
    {
        return (int)_maxOutputAmount.Current;
    }
    /// <summary>
    /// Recomputes before returning, so reading the output can also fire CBOutputAmountChanged.
    /// </summary>
    public int OutputAmount()
    {
        UpdateCurrentOutputAmount();
        return _currentOutputAmount;
    }
    public int MaxOutputAmount
    {
        // Falls back to the XML default until the attribute exists.
        get { return _maxOutputAmount == null ? _maxOutAmountDefault : (int)_maxOutputAmount.Current; }
    }
    #endregion
    #region Protected Properties/Functions
    #endregion
    #region Private Properties/Functions
    #endregion
    #region Overrides
    public override bool SetFromXml(XmlElement element)
    {
        if(!base.SetFromXml(element)) {
            return false;
        }
        // A missing max_output is logged, but the load still succeeds with zero output.
        if(!XmlUtil.XmlNodeIntValue(element, "max_output", out _maxOutAmountDefault))
        {
            Debug.LogError(this + " :: Error Loading ouput tag value!");
            _maxOutAmountDefault = 0;
        }
        return true;
    }
    #endregion
}
