/*
 * Base class for every piece of game data: a named object built from XML whose behaviour lives in
 * a set of EntityComponent instances. SetFromXml fills templates by creating components by class
 * name and dropping any that lack a required component. OnLoaded then reads common properties such
 * as tags, icon and language ids through the CProperties component. Live objects come from Clone,
 * which copies the template, clones each component and runs OnCreated. Attributes, attribute
 * effects, research requirements, the enabled state and save-game loading all work on the same
 * component set, and Destroy detaches the components and notifies subscribers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using MF.Core;
public class GameData
{
    public uint InstanceID;
    protected string _name;
    private string _modId;
    private string _displayNameLangID;
    private string _descLangID;
    /// <summary>
    /// Every component attached to this object; Clone gives the copy its own set, so a clone does
    /// not share the template's.
    /// </summary>
    private HashSet<EntityComponent> _components;
    /// <summary>
    /// True for loaded templates; Clone sets it false on the copy, and only non-template objects
    /// call OnAddedToEntity when a component is added.
    /// </summary>
    protected bool _isTemplate;
    protected bool _destroyed;

    private string _spriteCollectionID;
    private string _spriteID;
    /// <summary>
    /// Lazy cache of the CAttributes component, filled on first access to Attributes.
    /// </summary>
    private CAttributes _attributes;
    protected Sprite _spriteIcon;
    /// <summary>
    /// Reused list that RequiredResearch clears and refills on every access.
    /// </summary>
    private List<GDResearch> _requiredResearch;
    protected bool _allowEnableDisable;
    private bool _enabled;
    protected string _infoUISectionClass;
    public Action<GameData> CBDestroyed; 
    public Action<GameData> CBEnabled;
    public Action<GameData> CBDisabled;
    public Action<GameData, EntityComponent> CBComponentAdded;
    public Action<GameData, EntityComponent> CBComponentRemoved;
    private string[] _tags;

    public bool GenerateInstanceID = true;
    public bool AddToFacilityInstances = true;

    
    /// <summary>
    /// Hover icon id shown on entities while they are disabled.
    /// </summary>
    static string HOVER_ICON_DISABLED = "ui_ehi_disabled";

    public GameData()
    {
        _name = string.Empty;
        _components = new HashSet<EntityComponent>();
        _requiredResearch = new List<GDResearch>();
        // New instances start as enabled templates that may be disabled; OnLoaded can change the
        // last setting.
        _isTemplate = true;
        _destroyed = false;
        _enabled = true;
        _allowEnableDisable = true;
    }

    public string Name
    {
        get { return _name; }
    }
    public virtual string DisplayName
    {
        get
        {
            // An explicit dname_id wins; otherwise the key is built from ToString and the name,
            // e.g. an unoverridden ToString on GDAilment named burn gives GDAilment.burn.name.
            if (!string.IsNullOrEmpty(_displayNameLangID))
            {
                return _displayNameLangID.Translate();
            }
            string format = this.ToString() + "." + this._name + ".name";
            return format.Translate();
        }
    }

    public virtual string TooltipText
    {
        get
        {
            return DisplayName;
        }
    }

    public string DescriptionId
    {
        get
        {
            // Null means no desc_id was loaded, so a type.name.desc key is built; a desc_id set to
            // an empty string makes Description return empty text.
            if (_descLangID == null)
            {
                return this.ToString() + "." + this._name + ".desc";
            }
            return _descLangID;
        }
    }

    public virtual string Description
    {
        get
        {
            string langID = this.DescriptionId; 
            if (langID == string.Empty)
            {
                return string.Empty;
            }
            return GM.LanguageMgr.GameString(langID);
        }
    }
    
    public virtual CAttributes Attributes
    {
        get
        {
            // Found once and cached; if no CAttributes exists, null is stored and the search
            // repeats on the next access.
            if(_attributes == null)
            {
                _attributes = FindComponent<CAttributes>();
            }
            return _attributes;
        }
    }

    public void SetModId(string modId)
    {
        _modId = modId;
    }
    public string ModId
    {
        get
        {
            return _modId;
        }
    }

    public bool NeedsResearchComplete
    {
        get
        {
            // True only when research is listed and not all of it is complete; the debug flag
            // turns the check off.
            if (GameManager.Instance.DebugMgr.IgnoreRequiredResearch) return false;
            if (this.RequiredResearch == null || this.RequiredResearchComplete()) return false;
            return true;
        }
    }

    public string[] Tags
    {
        get
        {
            return _tags;
        }
    }

    public bool HasAnyTags(string[] tags)
    {
        if (_tags == null)
        {
            return false;
        }
        // True when any own tag appears in the given array; null own tags give false.
        return _tags.Any(t => tags.Contains(t));
    }

    public bool HasTag(string Tag)
    {
        if(_tags == null)
        {
            return false;
        }
        foreach(string tag in _tags)
        {
            if(tag == Tag)
            {
                return true;
            }
        }
        return false;
    }

    public bool AllowEnableDisable
    {
        get
        {
            return _allowEnableDisable;
        }
    }

    public bool Enabled
    {
        get
        {
            return _enabled;
        }
        set
        {
            // Setting the same value does nothing, so hooks, hover icons and callbacks fire only
            // on real changes.
            if(_enabled == value)
            {
                return;
            }
            _enabled = value;
            if(_enabled == true)
            {
                // Enabling calls OnEnabled, removes the disabled hover icon from entities and then
                // raises CBEnabled; disabling below runs the mirror steps.
                OnEnabled();
                if(this is GameEntity)
                {
                    GameManager.Instance.UIMgr.RemoveEntityHoverIcon(this as GameEntity, HOVER_ICON_DISABLED);
                }
                if(CBEnabled != null)
                {
                    CBEnabled(this);
                }
            }
            if (_enabled == false)
            {
                OnDisabled();
                if (this is GameEntity)
                {
                    GameManager.Instance.UIMgr.AddEntityHoverIcon(this as GameEntity, HOVER_ICON_DISABLED);
                }
                if (CBDisabled != null)
                {
                    CBDisabled(this);
                }
            }
        }
    }

    public virtual void OnEnabled()
    {
        
    }

    public virtual void OnDisabled()
    {
        
    }

    public bool RequiredResearchComplete()
    {
        if (GameManager.Instance.DebugMgr.IgnoreRequiredResearch) return true;
        List<GDResearch> reqResearch = this.RequiredResearch;
        // An empty list counts as complete.
        if (reqResearch.Count == 0) return true;
        foreach(GDResearch research in reqResearch)
        {
            if(!GameManager.Instance.ResearchMgr.IsResearchComplete(research))
            {
                return false;
            }
        }
        return true;
    }

    public List<GDResearch> RequiredResearch
    {
        get
        {
            // The list is rebuilt from research_needed on every read, so a list obtained earlier
            // changes when this property is read again.
            if(_requiredResearch.Count != 0)
            {
                _requiredResearch.Clear();
            }
            if (HasPropertyValue("research_needed") == false) return _requiredResearch;
            string idList = GetPropertyValue<string>("research_needed");
            if (!string.IsNullOrEmpty(idList))
            {
                // Ids are split on | and trimmed, e.g. 'a | b' yields a and b; ids the database
                // cannot find are skipped.
                string[] items = idList.Split("|".ToCharArray());
                foreach(string id in items)
                {
                    GDResearch research = GameManager.Instance.GameDataDB.FindDataByType<GDResearch>(id.Trim(),true);
                    if (research != null)
                    {
                        _requiredResearch.Add(research);
                    }
                }
            }
            return _requiredResearch;
        }
    }

    public bool IsTemplateObject
    {
        get { return _isTemplate; }
    }

    public HashSet<EntityComponent> Components
    {
        get { return _components; }
    }

    public virtual HashSet<EntityComponent> AdditionalUISectionComponents() { return null;  }

    public virtual bool HasValidSpriteIcon
    {
        get
        {
            return HasPropertyValue("ui_icon");
        }
    }

    public virtual Sprite SpriteIcon
    {
        get
        {
            // Resolved once from the collection and sprite ids set by OnLoaded, then cached.
            if(_spriteIcon == null)
            {
                _spriteIcon = GM.UIMgr.GetSprite(_spriteCollectionID, _spriteID);
            }
            return _spriteIcon;
        }
    }
    
    public void DebugComponentString()
    {
        string str = "Components in " + _name + ": ";
        foreach(EntityComponent comp in _components)
        {
            str += comp.TypeName + " ";
        }
        UnityEngine.Debug.Log(str);
    }

    public EntityComponent AddComponent(EntityComponent component, bool checkRequired = true)
    {
        // A destroyed object accepts no new components and returns null.
        if(_destroyed)
        {
            return null;
        }
        if (component != null)
        {
            // The component is parented before any lifecycle call so its hooks can reach this
            // object.
            _components.Add(component);
            component.SetParent(this);
            // Only live objects trigger OnAddedToEntity; templates just hold the component.
            if(IsTemplateObject == false) {
                component.OnAddedToEntity();
            }
            // At runtime the component manager registers the component and its return value
            // becomes the result; in the editor outside play mode only its OnLoaded runs.
            if(!UnityEngine.Application.isEditor || UnityEngine.Application.isPlaying)
            {
                component = GM.ComponentsMgr.AddComponent(component, _isTemplate);   
            }
            else
            {
                component.OnLoaded();
            }
            if(CBComponentAdded != null)
            {
                CBComponentAdded(this, component);
            }
        }
        // Bulk callers pass false and check once at the end, so components can be added in any
        // order.
        if(checkRequired)
        {
            CheckRequiredComponents();
        }
        return component;
    }

    public void RemoveComponent(EntityComponent component)
    {
        if (component == null) return;
        _components.Remove(component);
        // Only a component that is still parented is detached and told of its removal; the removal
        // callback and manager deregistration run in every case.
        if (component.Parent != null)
        {
            component.SetParent(null);
            component.OnRemovedFromEntity(this);
        }
        if(CBComponentRemoved != null)
        {
            CBComponentRemoved(this, component);
        }
        Singleton<GameManager>.Instance.CompMgr.RemoveComponent(component);
    }

    protected void RemoveAllComponents()
    {
        // Each component is detached and deregistered, and the set is cleared once after the loop,
        // since clearing inside it would break enumeration.
        foreach (EntityComponent comp in _components)
        {
            comp.SetParent(null);
            comp.OnRemovedFromEntity(this);
            Singleton<GameManager>.Instance.CompMgr.RemoveComponent(comp);
        }      
        _components.Clear();
    }

    //Returns the First Component found or Null
    public T FindComponent<T>() where T : EntityComponent
    {
        foreach (EntityComponent component in _components)
        {
            // With several matches, which one comes first depends on HashSet enumeration order.
            if (component is T) { return (T)component; }
        }
        return null;
    }

    //Returns the First Component found or Null
    public T FindComponent<T>(string uniqueName) where T : EntityComponent
    {
        foreach (EntityComponent component in _components)
        {
            if (component is T && component.UniqueName == uniqueName) { return (T)component; }
        }
        return null;
    }

    public List<T> FindComponents<T>() where T : EntityComponent
    {
        List<T> components = new List<T>();
        foreach(EntityComponent component in _components)
        {
            EntityComponent comp = component;
            if (comp is T) { components.Add((T)comp) ;}
        }
        return components;
    }

    private bool HasComponentOfType(Type componentType)
    {
        foreach (EntityComponent component in _components)
        {
            if(componentType.IsInstanceOfType(component))
            {
                return true;
            }
        }
        return false;
    }

    protected void ClearComponentReferences()
    {
        // Gives this object a fresh empty set instead of clearing the old one; Clone needs this
        // because MemberwiseClone copies the reference to the template's set.
        _components = new HashSet<EntityComponent>();
    }

    public bool HasPropertyValue(string name)
    {
        CProperties props = FindComponent<CProperties>();
        if (props == null) return false;
        return props.HasValue(name);
    }

    public T GetPropertyValue<T>(string name)
    {
       // Destroyed objects and objects without CProperties yield the type default, e.g. 0, false
       // or null.
       if(_destroyed)
       {
            return default(T);
       }
       CProperties props = FindComponent<CProperties>();
       if (props == null) return default(T);
       return props.GetValue<T>(name);
    }

    public string GetPropertyStringValue(string name)
    {
        if (_destroyed)
        {
            return string.Empty;
        }
        CProperties props = FindComponent<CProperties>();
        if (props == null) return string.Empty;
        return props.GetStringValue(name);
    }

    //Return the first attribute with specified id
    public GDAttribute FindAttribute(string attributeID)
    {
        if (Attributes == null) return null;
        return Attributes.Get(attributeID);
    }

    public GDAttribute AddOrGetAttribute(string attributeID)
    {
        if (Attributes == null)
        {
            // Creates the attributes component on demand; AddComponent returns null on a destroyed
            // object, which ends here with null.
            _attributes = this.AddComponent(new CAttributes()) as CAttributes;
            if (Attributes == null) return null;
        }
        if (Attributes.Contains(attributeID))
        {
            return Attributes.Get(attributeID);
        }

        // A missing attribute gets a fresh instance from the database; an id that does not produce
        // a GDAttribute returns null.
        GDAttribute attribute = MF.Core.GM.DB.GetInstanceOf(attributeID) as GDAttribute;
        if (attribute == null)
        {
            return null;
        }
        Attributes.AddAttribute(attribute);
        return attribute;
    }

    //Check the effect's attribute to see if it has the specified effect
    public bool HasAttributeEffect(string effectID)
    {
        // The effect definition is looked up first to learn which attribute it belongs to, and
        // only that attribute is checked.
        GDAttributeEffect effect = GameManager.Instance.GameDataDB.FindDataByType<GDAttributeEffect>(effectID, false);
        if (effect == null)
        {
            UnityEngine.Debug.LogError(_name + " :: Error Finding Attribute Effect. No Attribute Effect Found by name '" + effectID + "'");
            return false;
        }

        if (Attributes == null) return false;
        GDAttribute attribute = Attributes.Get(effect.AttributeID);
        if (attribute != null && attribute.HasEffect(effectID))
        {
            return true;
        }
        return false;
    }

    public bool AddAttributeEffect(string effectID)
    {
        GDAttributeEffect effect = GameManager.Instance.GameDataDB.FindDataByType<GDAttributeEffect>(effectID, false);
        if(effect == null)
        {
            UnityEngine.Debug.LogError(_name+ " :: Error Adding Attribute Effect. No Attribute Effect Found by name '" + effectID + "'");
            return false;
        }
        return AddAttributeEffect(effect);
    }

    public bool AddAttributeEffect(GDAttributeEffect effect)
    {
        if (Attributes == null)
        {
            UnityEngine.Debug.LogError(this + " :: Error Adding Attribute Effect. Missing Attributes Component!");
            return false;
        }
        // Effects tied to a colonist group apply only to a GDColonist in that group.
        if(effect.RequiredColonistGroup != null)
        {
            GDColonist colonist = this as GDColonist;
            if(colonist == null || colonist.Group != effect.RequiredColonistGroup)
            {
                return false;
            }
        }
        // Attributes are tried in the order List.Values yields them, and the first that accepts
        // the effect keeps it; the hook runs only for that one.
        foreach (GDAttribute attribute in Attributes.List.Values)
        {
            if(attribute.AddEffect(effect))
            {
                OnAttributeEffectAdded(attribute, effect);
                return true;
            }
        }
        return false;
    }

    protected virtual void OnAttributeEffectAdded(GDAttribute attribute, GDAttributeEffect effect)
    {

    }

    public void RemoveAttributeEffect(string effectID)
    {
        if (Attributes == null) return;
        GDAttributeEffect effect = GameManager.Instance.GameDataDB.FindDataByType<GDAttributeEffect>(effectID, false);
        if (effect == null) return;

        // Every attribute holding the effect loses it, not just the first.
        foreach (GDAttribute attribute in Attributes.List.Values)
        {
            if (attribute.HasEffect(effectID))
            {
                attribute.RemoveEffect(effect);
            }
        }
    }

    public string InfoUISectionClass
    {
        get
        {
            return _infoUISectionClass;
        }
    }
    

    public virtual void OnDatabaseLoaded()
    {

    }

    public virtual void OnLoaded()
    {
        // Reads common properties once components are in place; absent properties leave defaults,
        // except desc_id, which is reset to null.
        if(HasPropertyValue("allow_disable") == true){
            _allowEnableDisable = GetPropertyValue<bool>("allow_disable");
        }
        if (HasPropertyValue("tags"))
        {
            // Whitespace is stripped before splitting on /, e.g. 'a / b/c' gives a, b and c.
            string noSpacesTags = Regex.Replace(GetPropertyValue<string>("tags"), @"\s+", string.Empty);
            _tags = noSpacesTags.Split("/".ToCharArray());
        }
        if (HasPropertyValue("ui_icon"))
        {
            string[] idSplit = GetPropertyValue<string>("ui_icon").Split("/".ToCharArray());
            // Only a two-part value like collection/sprite is used; any other shape leaves the
            // icon ids unset.
            if(idSplit.Length == 2)
            {
                _spriteCollectionID = idSplit[0];
                _spriteID = idSplit[1];
            }
        }
        if(HasPropertyValue("dname_id"))
        {
            _displayNameLangID = GetPropertyValue<string>("dname_id");
        }
        if(HasPropertyValue("desc_id"))
        {
            _descLangID = GetPropertyValue<string>("desc_id");
        }
        else
        {
            _descLangID = null;
        }
        if(HasPropertyValue("info_section_class"))
        {
            _infoUISectionClass = GetPropertyValue<string>("info_section_class");
        }
    }

    public virtual void OnCloned()
    {

    }


    public virtual void OnCreated()
    {
    }

    public virtual void Update(float deltaTime)
    {
    }

    public bool Destroyed
    {
        get
        {
            return _destroyed;
        }
    }

    public virtual void Destroy()
    {
        // While the world unloads or no GameManager exists, the object is only marked destroyed
        // and its set cleared, skipping component callbacks and CBDestroyed.
        if(GameManager.Instance == null || GameManager.Instance.WorldMgr.UnLoading)
        {
            _destroyed = true;
            _components.Clear();
            return;
        }
        _destroyed = true;
        RemoveAllComponents();
        if (CBDestroyed != null)
        {
            CBDestroyed(this);
        }
        // Callbacks are dropped after CBDestroyed fires, so subscribers are no longer referenced.
        CBDestroyed = null;
        CBEnabled = null;
        CBDisabled = null;
    }

    public GameData Clone(bool runOnCreated = true)
    {
        // MemberwiseClone is shallow: the tag array and the research list stay shared with the
        // template, while the callbacks and cached attributes are reset below.
        GameData go = (GameData)this.MemberwiseClone();
        go._attributes = null;
        go.CBDestroyed = null;
        go.CBEnabled = null;
        go.CBDisabled = null;
        go.CBComponentAdded = null;
        go.CBComponentRemoved = null;
        go._isTemplate = false;
        // OnCloned runs before the component set is replaced, so at that point the clone still
        // sees the template's components.
        go.OnCloned();
        go.ClearComponentReferences();
        List<EntityComponent> tempComponents = new List<EntityComponent>();
        // Components are cloned into a temporary list first, then added without the
        // required-component check.
        foreach (EntityComponent component in _components)
        {
            tempComponents.Add(component.Clone());
        }
        foreach (EntityComponent component in tempComponents)
        {
            go.AddComponent(component, false);
        }
        // OnCreated runs on the clone before each component gets OnParentEntityCreated.
        if (runOnCreated)
        {
            go.OnCreated();
            foreach (EntityComponent component in tempComponents)
            {
                component.OnParentEntityCreated();
            }
        }
        tempComponents.Clear();
        tempComponents = null;
        return go;
    }

    private void CheckRequiredComponents()
    {
        // Iterates a copy because RemoveComponent changes the set; after one missing requirement
        // the component is gone, so its other requirements are not checked.
        foreach(EntityComponent component in new List<EntityComponent>(_components))
        {
            var attributes = Attribute.GetCustomAttributes(component.GetType(), typeof(RequiredEntityComponent));
            for(int i = 0; i < attributes.Length; i++)
            {
                RequiredEntityComponent requiredAtt = attributes[i] as RequiredEntityComponent;
                if(HasComponentOfType(requiredAtt.RequiredComponentType) == false)
                {
                    RemoveComponent(component);
                    ExtString.LogError("{0} :: Component '{1}' has missing required component '{2}'. Component has been removed.",_name,component.GetType().ToString(),requiredAtt.RequiredComponentType);
                    break;
                }
            }
        }
    }

    public virtual bool SetFromXml(XmlElement node)
    {
        // A missing or empty name attribute rejects the element before any component is created.
        _name = node.GetAttribute("name");
        if (_name == string.Empty) return false;
        // GetElementsByTagName finds comp elements at any depth, and class must be a type name
        // that Type.GetType can resolve.
        XmlNodeList comps = node.GetElementsByTagName("comp");
        foreach (XmlNode comp in comps)
        {
            XmlElement attEl = comp as XmlElement;
            if(attEl == null)
            {
                continue;
            }
            string type = attEl.GetAttribute("class");
            try
            {
                // An unresolvable class gives a null Type and CreateInstance throws; the catch
                // logs this at runtime and loading goes on with the other components.
                EntityComponent att = (EntityComponent)Activator.CreateInstance(Type.GetType(type));
                if (att != null)
                {
                    att.SetFromXml(attEl);
                    AddComponent(att, false);
                }
            }
            catch (Exception e)
            {
                if(!UnityEngine.Application.isEditor || UnityEngine.Application.isPlaying)
                {
                    UnityEngine.Debug.LogError(this + " :: Error Loading Component for object '" + _name + "' From Xml in '" + node.OwnerDocument.Name + "'. Component class '" + type + "' not found? Details: " + e);
                }
            }
        }
        // Every component is told loading has finished before required components are checked once
        // over the whole set.
        foreach(EntityComponent component in _components)
        {
            component.OnParentEntityLoaded();
        }
        CheckRequiredComponents();
        return true;
    }

    public virtual void OnSaveGame(XmlWriter writer)
    {

    }

    public virtual void OnLoadGame(XmlNode node)
    {

    }

    protected void LoadComponents(XmlElement el)
    {
        // Existing components are matched to saved cmp entries by type name, and each is used at
        // most once, so two saved entries of one type fill two different components.
        HashSet<EntityComponent> componentsRemoved = new HashSet<EntityComponent>(Components);
        XmlNodeList nodes = el.SelectNodes("cmp");
        foreach (XmlNode node in nodes)
        {
            XmlElement compEl = node as XmlElement;
            string compTypeName = compEl.GetAttribute("tn");
            bool WasFound = false;
            foreach (EntityComponent component in componentsRemoved)
            {
                if (component.TypeName == compTypeName)
                {
                    component.OnLoadGame(node);
                    WasFound = true;
                    // Removing inside the loop works only because the loop breaks right after.
                    componentsRemoved.Remove(component);
                    break;
                }
            }
            if (WasFound == false)
            {
                // A saved type with no existing match is created, added with the required check
                // and then loaded from its entry; unresolvable type names are skipped.
                Type compType = Type.GetType(compTypeName);
                EntityComponent comp = compType != null ? (EntityComponent)Activator.CreateInstance(compType) : null;
                if (comp != null)
                {
                    AddComponent(comp);
                    comp.OnLoadGame(node);
                }
            }
        }
    }
}
