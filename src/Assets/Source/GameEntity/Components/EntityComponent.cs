/*
 * Abstract base for parts attached to a GameData parent. It carries a type name taken from the
 * runtime class, an optional unique name and UI header id read from XML, an instance id, and
 * virtual lifecycle hooks for subclasses. The save helpers open a "cmp" element tagged with type,
 * id and unique name, and OnLoadGame reads the unique name back.
 */
using System;
using System.Xml;
using UnityEngine;

public abstract class EntityComponent
{
    protected GameData              _parent;                // parent object (gameentity)    
    protected string                _typeName = string.Empty;     // string name of this component (not unique)
    protected string                _uniqueName = string.Empty;   // unique name - should be uniques
    protected string                _headerTextId = String.Empty;
    protected Enums.CUpdateFrequency _updateFrequency;      // how often this component needs to be updated
    private   int                   _instanceID;            // unique id of component

    public EntityComponent()
    {
        _parent     = null;
        // GetType gives the concrete subclass, so each derived component records its own full type
        // name, which is written to saves as "tn".
        _typeName   = this.GetType().ToString();
        _updateFrequency = Enums.CUpdateFrequency.None;
    }

    #region Accessors

    public GameData Parent { get { return _parent; } }
    public GameEntity ParentAsEntity { get { return _parent as GameEntity; } }
    public string   TypeName     { get { return _typeName; } }
    public string   UniqueName   { get { return _uniqueName; } set { _uniqueName = value; } }

    // UI section 
    public virtual string SectionUIClass                { get { return string.Empty; } }
    public virtual bool ShowSectionBeforeConstruction   { get { return false; } }
    public virtual string SectionUITabGroup             { get { return null; } }
    public virtual string SectionUIHeaderStrID          { get { return _headerTextId; } }
    public virtual string SectionGuideTopicID           { get { return string.Empty; } }
    public int          InstanceID                      { get { return _instanceID; } set { _instanceID = value; } }
    public Enums.CUpdateFrequency UpdateFrequency       { get { return _updateFrequency; } }

    #endregion

    public void SetParent(GameData gd)
    {
        _parent = gd;
    }

    // clone
    public virtual EntityComponent Clone()
    {
        // MemberwiseClone is shallow: reference fields, including the parent, are shared with the
        // original. OnInstanceCreated then runs on the copy only.
        EntityComponent copy = (EntityComponent)this.MemberwiseClone();
        copy.OnInstanceCreated();
        return copy;
    }

    public virtual void OnInstanceCreated() { }

    public virtual void OnLoaded() { }

    public virtual void OnAddedToEntity() { }

    public virtual void OnParentEntityLoaded() { }

    public virtual void OnParentEntityCreated() { }

    public virtual void OnRemovedFromEntity(GameData OldParent) { }

    public virtual void Update(float deltaTime) { }

    public virtual bool SetFromXml(System.Xml.XmlElement element)
    {
        // GetAttribute returns an empty string when "name" is absent, so a component without it
        // gets an empty UniqueName.
        if (element == null) return false;
        UniqueName = element.GetAttribute("name");
        // ui section header id
        XmlElement headerId = element.SelectSingleNode("ui_header_id") as XmlElement;
        if (headerId != null) _headerTextId = headerId.InnerXml.Trim();
        // done
        return true;
    }

    #region SaveGame

    public virtual void OnSaveGame(XmlWriter writer)
    {

    }

    protected void WriteSaveStartElement(XmlWriter writer)
    {
        // Opens the element but never closes it; the caller writes its own content and then
        // WriteEndElement.
        writer.WriteStartElement("cmp");
        writer.WriteAttributeString("tn", _typeName);
        writer.WriteAttributeString("iid", _instanceID.ToString());
        // The "un" attribute is omitted when the name is empty, and OnLoadGame leaves _uniqueName
        // unchanged when it is missing.
        if (!String.IsNullOrEmpty(UniqueName)) writer.WriteAttributeString("un", UniqueName);
    }

    public virtual void OnLoadGame(XmlNode node)
    {
        // node must be an XmlElement, or the next line throws on null.
        XmlElement element = node as XmlElement;
        if (element.HasAttribute("un")) _uniqueName = element.Attributes.GetNamedItem("un").Value;
    }

    #endregion
}
