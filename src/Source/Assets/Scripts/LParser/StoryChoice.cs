/*
 * Holds a plain story choice leading to another node, built from an XML element whose to attribute
 * names the target and whose inner XML is the fallback text; Text swaps in a translation when one
 * exists.
 */
using UnityEngine;
using System.Xml;

public class StoryChoice
{
    public CStoryNode StoryNode;

    private StoryChoice(string toId, int index, string text)
    {
        ToNodeId = toId;
        Index = index;
        _choiceText = text;
    }

    /// <summary>
    /// Gets the index of this choice, starting with 0
    /// </summary>
    public int Index
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets what node this will redirect to
    /// </summary>
    public string ToNodeId
    {
        get;
        private set;
    }

    public StoryChoice Clone()
    {
        // Shallow copy: StoryNode and any _langId already built carry over to the clone.
        StoryChoice clone = (StoryChoice)MemberwiseClone();

        return clone;
    }

    private string _langId;
    private string _choiceText;
    public string Text
    {
        get
        {
            // The key, such as storyName.nodeId.targetId, is built on the first read only, so
            // StoryNode must be set by then.
            if (string.IsNullOrEmpty(_langId))
            {
                _langId = string.Format("{0}.{1}.{2}", StoryNode.Parent.Name, StoryNode.NodeId, ToNodeId);
                if (MF.Core.GM.LanguageMgr.GameStringExists(_langId))
                {
                    _choiceText = _langId.Translate();
                }
            }
            return _choiceText;
        }
    }

    public static StoryChoice FromXmlNode(XmlNode node, int index)
    {
        string toId;
        // A missing to attribute makes GetNamedItem return null and Value throw; the catch turns
        // that into an empty target id.
        try
        {
            toId = node.Attributes.GetNamedItem("to").Value;
        }
        catch
        {
            toId = string.Empty;
        }

        string text = node.InnerXml;

        StoryChoice choice = new StoryChoice(toId, index, text);
        return choice;
    }
}
