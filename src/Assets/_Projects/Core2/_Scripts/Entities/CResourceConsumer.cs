/*
 * Models an entity's demand for a resource from a provider. It reads a consumption rate and a
 * resource type from XML and mirrors the rate into a per-type attribute on the parent. Each update
 * publishes the effective consumption as the resource level while a provider is attached, and
 * drops a provider whose entity is gone. Assigning Provider sends the parent a gained or lost
 * message and refreshes the missing-resource hover icon, and selection events on the parent
 * highlight the linked provider. Consumers whose type is Power or None remove themselves when
 * added, and template objects skip the runtime wiring.
 */
using UnityEngine;
using System;
using System.Xml;


public class CResourceConsumer : EntityComponent
{
    private int                 _storedAmount;
    /// <summary>
    /// Consumption currently reported to listeners; Update sets it to ResourceConsumption while
    /// connected and to 0 while not.
    /// </summary>
    private int                 _resourceLevel;
    private int                 _maxStoredAmount;
    private int                 _consumptionRate;

    private GDAttribute         _attrConsumption;
    private Enums.EResourceType _resourceType;

    private float               _lastResourceAddTime;

    /// <summary>
    /// Resource generator this consumer draws from, or null when unconnected; assign it through
    /// Provider so that messages and the hover icon stay in step.
    /// </summary>
    public CResourceGen         _provider;
    public Action<CResourceConsumer, float>  CBResourceLevelChanged;

    public CResourceConsumer()
    {
        _resourceType = Enums.EResourceType.None;
        _updateFrequency = Enums.CUpdateFrequency.Low;
    }

    public override string SectionUIClass
    {
        get { return "UISectionPowerConsumer"; }
    }

    public override string SectionUIHeaderStrID
    {
        // Uses the lower-cased type name; for example, Water gives "uisecheader.waterconsumer".
        get { return string.Format("uisecheader.{0}consumer", ResourceType.ToString().ToLower()); }
    }

    public override string SectionGuideTopicID
    {
        get
        {
            // Types other than Power and Water return an empty topic id.
            string topicId = string.Empty;
            switch(ResourceType)
            {
                case Enums.EResourceType.Power:
                    topicId = "guidetopic_power";
                    break;
                case Enums.EResourceType.Water:
                    topicId = "guidetopic_water";
                    break;
            }

            return topicId;
        }
    }


    public Enums.EResourceType ResourceType { get { return _resourceType; } }

    public Sprite SpriteIcon
    {
        get
        {
            string spriteId = string.Empty;
            switch(_resourceType)
            {
                case Enums.EResourceType.Power:
                    spriteId = "IconPower";
                    break;
                case Enums.EResourceType.Water:
                    spriteId = "IconWater";
                    break;
            }

            return Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", spriteId);
        }
    }

    public int ResourceConsumption
    {
        get
        {            
            // Template objects have no consumption attribute, so the raw XML rate is reported.
            if (Parent.IsTemplateObject)
                return _consumptionRate;
            if (_attrConsumption == null)
                return 0;
            
            // The attribute value is truncated and floored at 0; for example, 3.7 gives 3 and -2
            // gives 0.
            return Mathf.Max(0, (int)_attrConsumption.Current);            
        }
    }

    public bool HasResourceConnection()      
    {
        return _provider != null;
    }        

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();

        // Only types other than Power and None keep this component, and removal returns before any
        // event subscription is made.
        if(_resourceType == Enums.EResourceType.Power ||
            _resourceType == Enums.EResourceType.None)
        {
            Parent.RemoveComponent(this);
            return;
        }

        // Templates get no provider reset, hover icon or event hooks.
        if (_parent.IsTemplateObject)
            return;

        _provider = null;

        UpdateHoverIcon();

        ParentAsEntity.CBSelected += OnParentSelected;
        ParentAsEntity.CBDeselected += OnParentDeselected;
        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);
    }

    private void OnParentUpdateVisuals(GameEntity parent)
    {
        UpdateHoverIcon();
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

        if (OldParent.IsTemplateObject)
            return;
        
        // Level listeners are cleared only for non-template entities.
        CBResourceLevelChanged = null;
    }

    public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();

        if (Parent == null || Parent.IsTemplateObject)
            return;

        // For Water this is "cresconsumer_water_consumption"; both max and current start at the
        // XML consume_rate.
        string attrId = string.Format("cresconsumer_{0}_consumption", ResourceType.ToString().ToLower());
        _attrConsumption = Parent.AddOrGetAttribute(attrId);
        if(_attrConsumption != null)
        {
            _attrConsumption.SetMaxValue(_consumptionRate);
            _attrConsumption.SetCurrentValue(_consumptionRate);
        }
        else
        {
            Debug.LogError("{0} :: Error Generating Attribute '{1}' For Parent Object: {2}".Form(this, attrId, Parent.Name));
        }
    }

    /// <summary>
    /// Selecting the parent highlights the provider with the connected colour and marks it
    /// selected; deselecting clears both.
    /// </summary>
    private void OnParentSelected(GameEntity parent)
    {
        if(_provider != null)
        {
            _provider.ParentAsEntity.GameObjectComp.SetMaterialHighlight(true, GColors.ConnectedResGenColor);
            _provider.ParentAsEntity.Selected = true;
        }
    }

    private void OnParentDeselected(GameEntity parent)
    {
        if(_provider != null)
        {
            _provider.ParentAsEntity.GameObjectComp.SetMaterialHighlight(false);
            _provider.ParentAsEntity.Selected = false;
        }
    }

    /// <summary>
    /// Mirrors the parent's selection state onto the provider: highlighted and selected while the
    /// parent is selected, cleared otherwise.
    /// </summary>
    private void UpdateProviderHighlight()
    {
        if (_provider == null)
            return;

        if(ParentAsEntity.Selected)
        {
            _provider.ParentAsEntity.GameObjectComp.SetMaterialHighlight(true, GColors.ConnectedResGenColor);
            _provider.ParentAsEntity.Selected = true;
        }
        else
        {
            _provider.ParentAsEntity.GameObjectComp.SetMaterialHighlight(false);
            _provider.ParentAsEntity.Selected = false;
        }
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        if(_provider != null)
        {
            // A provider whose entity was destroyed or detached is dropped through the Provider
            // setter, which sends the lost message and refreshes the hover icon; the level then
            // falls to 0 on the next update.
            if(_provider.Parent == null || _provider.Parent.Destroyed)
            {
                Provider = null;
                return;
            }
            
            // Listeners are notified only when the value changes; for example, an attribute drop
            // from 4 to 3 raises one callback with 3.
            if(_resourceLevel != ResourceConsumption)
            {
                _resourceLevel = ResourceConsumption;
                if (CBResourceLevelChanged != null)
                    CBResourceLevelChanged(this, _resourceLevel);
            }
        }
        else if(_resourceLevel != 0)
        {
            // Without a provider the level falls to 0 once, and listeners hear it once.
            _resourceLevel = 0;
            if (CBResourceLevelChanged != null)
                CBResourceLevelChanged(this, _resourceLevel);
        }                        
    }

    // PROXY PROPERTIES =================================================================
    public CResourceGen Provider
    {
        get { return _provider; }
        set
        {            
            if(_provider != value)
                UpdateProvider(value);
        }
    }

    /// <summary>
    /// Picks the message from the new connection state and the type before swapping the provider. A
    /// null provider gives LostWater or LostPower, and a non-null one gives GotWater or GotPower.
    /// Any other type keeps the LostPower default.
    /// </summary>
    private void UpdateProvider(CResourceGen newProvider)
    {
        if(_provider != newProvider)
        {
            Enums.EMessageType message = Enums.EMessageType.LostPower;
            if(newProvider == null)
            {
                switch(_resourceType)
                {
                    case Enums.EResourceType.Water:
                        message = Enums.EMessageType.LostWater;
                        break;
                    case Enums.EResourceType.Power:
                        message = Enums.EMessageType.LostPower;
                        break;
                }
            }
            else
            {
                switch(_resourceType)
                {
                    case Enums.EResourceType.Water:
                        message = Enums.EMessageType.GotWater;
                        break;
                    case Enums.EResourceType.Power:
                        message = Enums.EMessageType.GotPower;
                        break;
                }
            }

            // The provider is replaced before UpdateHoverIcon runs, because the icon choice reads
            // HasResourceConnection.
            _provider = newProvider;

            if (ParentAsEntity != null)
                ParentAsEntity.ReceiveMessage(message);

            UpdateHoverIcon();
        }        
    }

    private void UpdateHoverIcon()
    {
        // Blueprints and entities that are not yet built show no hover icon at all.
        if (Parent == null || ParentAsEntity.IsBuildBlueprint)
            return;

        if (GenUtil.IsEntityBuilt(ParentAsEntity) == false)
            return;

        switch(_resourceType)
        {
            case Enums.EResourceType.Power:
                if (HasResourceConnection())
                    Singleton<GameManager>.Instance.UIMgr.RemoveEntityHoverIcon(ParentAsEntity, "ui_ehi_nopower");
                else
                    Singleton<GameManager>.Instance.UIMgr.AddEntityHoverIcon(ParentAsEntity, "ui_ehi_nopower");
                break;
            case Enums.EResourceType.Water:
                // Water consumers show "ui_ehi_nowater" only while unconnected and lose it once a
                // provider is attached.
                if (HasResourceConnection())
                    Singleton<GameManager>.Instance.UIMgr.RemoveEntityHoverIcon(ParentAsEntity, "ui_ehi_nowater");
                else
                    Singleton<GameManager>.Instance.UIMgr.AddEntityHoverIcon(ParentAsEntity, "ui_ehi_nowater");
                break;
        }
    }

    public int ResourceLevel        { get { return _resourceLevel; } }
    /// <summary>
    /// Divides the level by the current consumption; for example, level 2 with consumption 4 gives
    /// 0.5.
    /// </summary>
    public float ResourceLevelPercent { get { return ((float)_resourceLevel / (float)ResourceConsumption); } }
    public int MaxStoredAmount      { get { return _maxStoredAmount; } }

    // SAVE / LOAD =======================================================================================
    public override bool SetFromXml(XmlElement element)
    {
        if (base.SetFromXml(element) == false)
            return false;

        if (XmlUtil.XmlNodeIntValue(element, "consume_rate", out _consumptionRate) == false)
            _consumptionRate = 0;
        // The storage cap equals the consumption rate.
        _maxStoredAmount = _consumptionRate;

        XmlElement typeElement = element.SelectSingleNode("type") as XmlElement;
        if(typeElement != null)
        {
            try
            {
                // The type text must match an EResourceType name. An invalid value falls back to
                // None, which makes OnAddedToEntity remove the component. A missing type element
                // leaves the None set in the constructor.
                _resourceType = (Enums.EResourceType)Enum.Parse(typeof(Enums.EResourceType), typeElement.InnerXml.Trim());
            }
            catch( Exception e )
            {
                _resourceType = Enums.EResourceType.None;
                Debug.Log("{0} :: Error parsing resource type. Invalid resource type '{1}' :: {2}".Form(this, typeElement.InnerXml.Trim(), e.ToString()));
            }
        }
        return true;
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);

        WriteSaveStartElement(writer);
        writer.WriteElementString("rbuffer_lvl", _resourceLevel.ToString());
        writer.WriteEndElement();   // End CResourceConsumer
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        XmlElement eleCompNode = node as XmlElement;
        // A missing rbuffer_lvl only logs and keeps the current level, and Update recomputes it
        // from the provider state anyway.
        if (XmlUtil.XmlNodeIntValue(eleCompNode, "rbuffer_lvl", out _resourceLevel) == false)
            Debug.Log("{0} :: Error Parsing Current Buffer Level From Save Game".Form(this));
    }
}
