using System.Xml;

/// <summary>
/// Defines a guide book topic, which is a top-level entry in the codex/guide book
/// </summary>
public class GDGuideTopic : GameData
{
    private string _groupID;

    public GDGuideTopic()
        : base()
    {

    }

    public string GroupID
    {
        get
        {
            return _groupID;
        }
    }

    /// <summary>
    /// Fails when the base load fails or "parent_group_id" is absent. In the second case GroupID is
    /// left as an empty string, not null.
    /// </summary>
    public override bool SetFromXml(XmlElement node)
    {
        if (!base.SetFromXml(node))
            return false;

        if (!XmlUtil.XmlNodeStringValue(node, "parent_group_id", out _groupID))
        {
            _groupID = string.Empty;
            return false;
        }
        return true;
    }
}
