/*
 * CAttributes keeps an entity's attributes in a dictionary keyed by each attribute's Name.
 * SetFromXml records the configured attribute names. For a non-template parent, OnAddedToEntity
 * turns those names into instances from the database and subscribes to each instance's
 * effect-added and effect-removed callbacks, which reach subclasses through the virtual
 * OnEffectAdded and OnEffectRemoved hooks. A template parent keeps no live attributes, and List
 * builds fresh instances on each access instead. Saving writes each attribute inside this
 * component's own element. Loading matches "attr" nodes by id against attributes that already
 * exist, so it has an effect only after OnAddedToEntity has filled the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CAttributes : EntityComponent {
    /// <summary>
    /// Names read by SetFromXml; they become instances in OnAddedToEntity and, for templates, in
    /// TemplateAttributes.
    /// </summary>
    private string[]                      _attributestoLoad;
    /// <summary>
    /// Remains null until OnAddedToEntity runs for a non-template parent; Contains and Get check
    /// for that null.
    /// </summary>
    protected Dictionary<string, GDAttribute> _attributes;       // A list of the different attributes of the colonist


    public CAttributes() : base() { }

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();
        if(_parent == null || _parent.IsTemplateObject)
            return;

        // Each call starts a new dictionary, so running it again replaces the earlier set of
        // attributes.
        _attributes = new Dictionary<string, GDAttribute>();
        if(_attributestoLoad != null) {
            for(int i = 0; i < _attributestoLoad.Length; ++i) {
                // Names that do not resolve to a GDAttribute are skipped through the "as" cast.
                GDAttribute newAttr = MF.Core.GM.DB.GetInstanceOf(_attributestoLoad[i], -1, true) as GDAttribute;
                if(newAttr == null)
                    continue;
                // AddAttribute drops a second attribute with the same Name, so a name repeated in
                // XML yields one attribute, and the first one wins.
                AddAttribute(newAttr);
            }
        }

        // This subscription runs once, after loading, so an attribute added later through
        // AddAttribute gets no callbacks from here.
        foreach(GDAttribute attr in _attributes.Values) {
            attr.CBEffectAdded   += OnAttributeEffectAdded;
            attr.CBEffectRemoved += OnAttributeEffectRemoved;
        }
    }

    // When we are removed from an entity destroy all our attributes since we where essictaily their owner
    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        foreach(KeyValuePair<string, GDAttribute> kvp in _attributes) {
            kvp.Value.Destroy();
        }
    }

    // Index into the attribute list directly where if the attribute exist with that key will return it else will return null
    public GDAttribute this[string attributeID] {
        get {
            // Gives null both when the dictionary is not built yet and when the key is absent.
            if(Contains(attributeID)) {
                return _attributes[attributeID];
            }
            return null;
        }
    }

    // Add it to list if not there already
    public void              AddAttribute(GDAttribute a) {
        // Entries are keyed by a.Name, so a duplicate is neither stored nor given this controller.
        if (_attributes.ContainsKey(a.Name)) {
            return;
        }
        a.SetAttributeController(this);
        _attributes.Add(a.Name, a);
    }

    // removes an attribute from the list if there
    public void              RemoveAttribute(GDAttribute a) {
        // Removal goes by name, so whatever attribute is stored under a.Name is removed, even if
        // it is a different instance.
        if(!_attributes.ContainsKey(a.Name))
            return;
        _attributes.Remove(a.Name);
    }

    public bool              Contains(string attributeID) {
        return _attributes != null && _attributes.ContainsKey(attributeID);
    }

    public GDAttribute Get(string attributeID) {
        if(Contains(attributeID)) {
            return _attributes[attributeID];
        }
        return null;
    }

    public GDAttribute GetByTag(string tag) {
        // Returns the first match in dictionary enumeration order, so when several attributes
        // share the tag, which one comes back is not fixed.
        foreach(GDAttribute a in _attributes.Values) {
            if(a.HasTag(tag))
                return a;
        }
        return null;
    }

    /// Returned the list of the current attributes of the colonist.
    public Dictionary<string, GDAttribute> List {
        get {
            // For a live template parent, each access returns new instances, so changes made to
            // them are not kept.
            if (Parent != null && !Parent.Destroyed && Parent.IsTemplateObject) {
                Debug.Log("Returning Template Attributes");
                return TemplateAttributes();
            }
            return _attributes; 
        }
    }

    /// Builds the attributes a template object would start with.
    private Dictionary<string, GDAttribute> TemplateAttributes() {
        Dictionary<string, GDAttribute> tempAttributes = new Dictionary<string, GDAttribute>();
        if(_attributestoLoad != null) {
            for(int i = 0; i < _attributestoLoad.Length; ++i) {
                GDAttribute newAttr = MF.Core.GM.DB.GetInstanceOf(_attributestoLoad[i], -1, false) as GDAttribute;
                if(newAttr == null)
                    continue;
                newAttr.Update(1f);
                // Duplicate names keep the first instance, as AddAttribute does.
                if (!tempAttributes.ContainsKey(newAttr.Name)) {
                    tempAttributes.Add(newAttr.Name, newAttr);
                }
            }
        }
        return tempAttributes;
    }

    public bool HasAttributeEffectWithTargetAttribute(string targetAttribute) {
        // Gives true only when the named attribute exists and at least one of its effectors holds
        // a GDQuirk effect; other effect types do not count.
        GDAttribute attr = Get(targetAttribute);
        if(attr == null)
            return false;
        foreach(EffectItemData eid in attr.Effectors.Values) {
            if(eid.Effect is GDQuirk)
                return true;
        }

        return false;
    }

    /// <summary>
    /// The float value is dropped, so subclasses receive only the attribute and the effect.
    /// </summary>
    private void OnAttributeEffectAdded(GDAttribute attribute, GDAttributeEffect effect, float value) {
        OnEffectAdded(attribute, effect);
    }

    private void OnAttributeEffectRemoved(GDAttribute attribute, GDAttributeEffect effect) {
        OnEffectRemoved(attribute, effect);
    }

    protected virtual void OnEffectAdded(GDAttribute attribute, GDAttributeEffect effect) {}
    protected virtual void OnEffectRemoved(GDAttribute attribute, GDAttributeEffect effect) {}


    public override bool SetFromXml(XmlElement element) {
        if(base.SetFromXml(element) == false)
            return false;

        List<string> attributeNames = XmlUtil.XmlNodeList_String(element, null);
        // An element that lists no names makes the load fail and leaves _attributestoLoad
        // unchanged.
        if(attributeNames == null || attributeNames.Count == 0)
            return false;

        _attributestoLoad = attributeNames.ToArray();
        attributeNames.Clear();
        attributeNames = null;

        return true;
    }

    public override void OnSaveGame(XmlWriter writer) {
        base.OnSaveGame(writer);
        WriteSaveStartElement(writer);
        // Each attribute writes its own element inside the element opened by
        // WriteSaveStartElement, and WriteEndElement then closes that element.
        foreach(GDAttribute attr in _attributes.Values) {
            attr.OnSaveGame(writer);
        }
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node) {
        base.OnLoadGame(node);

        XmlNodeList attrNodes = node.SelectNodes("attr");
        foreach(XmlNode attrNode in attrNodes) {
            string attrID = attrNode.Attributes.GetNamedItem("id").Value;
            // Ids with no matching current attribute are skipped, so saved attributes that are no
            // longer configured are dropped silently.
            GDAttribute curAtrr = Get(attrID);
            if(curAtrr != null) {
                curAtrr.OnLoadGame(attrNode);
            }
        }
    }
}
