/*
 * Keeps a list of GameData assigned to an entity, accepting only entries that match the type name
 * and tag filters read from XML. Saving writes each assigned instance ID. Loading only stores the
 * IDs, and they are resolved through the database's instance table once the game mode changes to
 * GameWorld. The list is created in OnAddedToEntity, so members that read it need that call first.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class CAssignable : EntityComponent
{
  private List<GameData> _assignedEntities;
  private int[] _entityInstanceIdsToLoad; // required data when loading a game save prior to the content database being loaded

  private string _typeFilter;
  private string _tagFilter;
  private int _maxAssignable;

	public CAssignable() : base()
  {}

  public override string SectionUIClass { get { return "UISectionAssignable"; } }

  public override string SectionUIHeaderStrID
  {
    get
    {
      if (_typeFilter == "GDColonist") return "uisecheader.cassigncolonist".Translate();
      return base.SectionUIHeaderStrID;
    }
  }

  public override void OnAddedToEntity()
  {
    base.OnAddedToEntity();
    _assignedEntities = new List<GameData>();

    // The deferred resolution is hooked only for non-template entities added outside GameWorld
    // mode.
    if (!_parent.IsTemplateObject && MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
    {
      MF.Core.GM.GameMgr.CBGameModeChanged += OnGameModeChanged;
    }
  }

  public override void OnRemovedFromEntity(GameData OldParent)
  {
    base.OnRemovedFromEntity(OldParent);
    MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;
  }

  private void OnGameModeChanged(GameMode mode)
  {
    if (mode == GameMode.GameWorld)
    {
      // Unsubscribes on the first switch to GameWorld, so the stored IDs are resolved once.
      MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;
      // get full references of any entities to load
      if (_entityInstanceIdsToLoad != null)
      {
        foreach (int i in _entityInstanceIdsToLoad)
        {
          // IDs missing from the instance table are skipped without error.
          if (MF.Core.GM.DB.GameDataInstances.ContainsKey((uint)i))
          {
            AssignEntity(MF.Core.GM.DB.GameDataInstances[(uint)i]);
          }
        }
      }
    }
  }

  public string TypeFilter { get { return _typeFilter; } }
  public string TagFilter { get { return _tagFilter; } }
  public int MaxAssignable { get { return _maxAssignable; } }

  public int NumAssigned { get { return _assignedEntities.Count; } }

  public List<GameData> AssignedEntities { get { return _assignedEntities; } }

  public bool IsAssignedTo(GameData gd)
  {
    return _assignedEntities.Contains(gd);
  }

  public bool AssignableBy(GameData gd)
  {
    // The type filter matches the exact runtime type through Type.GetType on the stored name, so
    // subclasses are rejected, and a name that does not resolve rejects everything.
    if (gd == null ||
        (!string.IsNullOrEmpty(_typeFilter) && gd.GetType() != System.Type.GetType(_typeFilter)) ||
        (!string.IsNullOrEmpty(_tagFilter) && !gd.HasTag(_tagFilter))) return false;
    return true;
  } 

  public void AssignEntity(GameData gd)
  {
    if (!AssignableBy(gd))
    {
      Debug.LogError(this + " :: Error Assigning Entity. Entity Type or Tag Mismatch!");
      return;
    }
    
    // Assigning an entity already in the list leaves it unchanged.
    if (!_assignedEntities.Contains(gd))
    {
      _assignedEntities.Add(gd);
    }
  }

  public void RemoveEntity(int instanceID)
  {
    // Matches by InstanceID; the break right after Remove ends the enumeration before the changed
    // list would make it throw.
    foreach (GameData gd in _assignedEntities)
    {
      if (gd.InstanceID == instanceID)
      {
        _assignedEntities.Remove(gd);
        break;
      }
    }
  }

  public override bool SetFromXml(XmlElement element)
  {
    if (!base.SetFromXml(element))
    {
      return false;
    }

    XmlUtil.XmlNodeStringValue(element, "type_filter", out _typeFilter);
    XmlUtil.XmlNodeStringValue(element, "tag_filter", out _tagFilter);
    XmlUtil.XmlNodeIntValue(element, "max_assignable", out _maxAssignable);
    return true;
  }

  public override void OnSaveGame(XmlWriter writer)
  {
    base.OnSaveGame(writer);
    WriteSaveStartElement(writer);

    foreach (GameData gd in _assignedEntities)
    {
      // Only instance IDs are written, one "gd" element each, inside the component's save element.
      writer.WriteElementString("gd", gd.InstanceID.ToString()); 
    }

    writer.WriteEndElement();
  }

  public override void OnLoadGame(XmlNode node)
  {
    base.OnLoadGame(node);

    // only get instance indices of entities, since the entities may not be finished loading from the DB yet
    XmlNodeList nl = node.SelectNodes("gd");
    _entityInstanceIdsToLoad = new int[nl.Count];

    int resultIndex = 0;
    foreach (XmlNode childNode in nl)
    {
      int uniqueResultId = -1;
      // A failed parse is logged and -1 is stored in that slot.
      if (!int.TryParse(childNode.InnerXml, out uniqueResultId))
      {
        Debug.LogError(this + " :: Error parsing instance id during game load.");
      }

      _entityInstanceIdsToLoad[resultIndex] = uniqueResultId;
      resultIndex++;
    }
  }
}
