/*
 * Keeps the list of colonists assigned to an entity, along with the job roles it accepts, and
 * reports each replacement of that list to a listener. The role list is read once from entity XML,
 * while the roster itself is saved as colonist instance IDs and rebuilt on load by looking each ID
 * up in the colonist manager.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CColonistRoster : EntityComponent
{
  //[ member vars ]========
  private bool _allowMultiple;
  private List<GDColonist> _rosterList;
  /// <summary>
  /// This stays null unless the entity XML has an "allowed_jobroles" value.
  /// </summary>
  private List<string> _allowedJobRoles;

  /// <summary>
  /// The listener gets the roster's own list object and not a copy.
  /// </summary>
  public System.Action<CColonistRoster, List<GDColonist>> CBRosterListChanged = null;

  //[ constructor ]========
  public override void OnAddedToEntity()
  {
    base.OnAddedToEntity();

    _rosterList = new List<GDColonist>();
  }

  //[ accessors ]==========
  public override string SectionUIClass { get { return "UISectionColonistRoster"; } }
  public override string SectionUIHeaderStrID { get { return "uisecheader.croster"; } }
  public override string SectionGuideTopicID { get { return "guidetopic_rostermanagement"; } }

  public List<GDColonist> RosterList { get { return _rosterList; } }
  public List<string> AllowedJobRoles { get { return _allowedJobRoles; } }

  //[ methods ]============
  public void ClearRoster()
  {
    _rosterList.Clear();
    CBRosterListChanged?.Invoke(this, _rosterList);
  }

  public bool HasColonist(GDColonist c)
  {
    return _rosterList.Contains(c);
  }

  /// <summary>
  /// The whole roster is replaced, not merged; passing null leaves it empty and still raises the
  /// change callback.
  /// </summary>
  public void SetSelectedColonists(List<GDColonist> colonists)
  {
    _rosterList.Clear();

    if(colonists != null)
      _rosterList.AddRange(colonists);

    CBRosterListChanged?.Invoke(this, _rosterList);
  }

  //[ serialization ]============
  public override bool SetFromXml(XmlElement element)
  {
    if (!base.SetFromXml(element))
      return false;

    if (XmlUtil.XmlNodeStringValue(element, "allowed_jobroles", out string allowedJobRoles))
    {
      allowedJobRoles = ExtString.CleanXmlStr(allowedJobRoles).Trim();
      // The roles are separated by '/', so "miner/engineer" becomes two entries.
      string[] res = allowedJobRoles.Split('/');
      _allowedJobRoles = new List<string>(res);
    }
    return true;
  }
  public override void OnSaveGame(XmlWriter writer)
  {
    base.OnSaveGame(writer);

    WriteSaveStartElement(writer);

    // Each roster member is stored by instance ID and joined with '/', for example "12/40/7". An
    // empty roster writes an empty "rl" element.
    string[] s = new string[_rosterList.Count];
    for(int i = 0; i < _rosterList.Count; i++)
    {
      s[i] = _rosterList[i].InstanceID.ToString();
    }

    writer.WriteElementString("rl", string.Join("/", s));
    writer.WriteEndElement();
  }

  public override void OnLoadGame(XmlNode node)
  {
    base.OnLoadGame(node);

    var element = node as XmlElement;
    System.Xml.XmlNode rosterNode;

    //list of entity id values
    rosterNode = element.SelectSingleNode("rl");
    if (rosterNode != null)
    {
      var rosterListStr = ExtString.CleanXmlStr(rosterNode.InnerXml);

      if (!string.IsNullOrEmpty(rosterListStr))
      {
        var ids = rosterListStr.Split('/');
        for (int i = 0; i < ids.Length; i++)
        {
          // Tokens that do not parse are skipped silently, while IDs with no matching colonist are
          // logged. Found colonists are added to the current list, and no change callback is
          // fired.
          if (int.TryParse(ids[i], out int colonistID))
          {
            var colonist = Singleton<GameManager>.Instance.ColonistMgr.FindColonist(colonistID);
            if (colonist != null)
              _rosterList.Add(colonist);
            else
              Debug.LogError(string.Format("{0} :: LoadGame - Error Adding Colonist To Roster. Colonist Not Found With Instance Id {1}", this, colonistID));
          }
        }
      }
    }
  }
}
