/*
 * Holds a conditional jump to another story node, read from XML: the to attribute names the
 * target, and the inner XML holds condition text that ParseLuaConditions turns into strings
 * checked by the Lua manager.
 */
using UnityEngine;
using System.Xml;

public class StoryRedirect
{
    private StoryRedirect(string toNodeId, string[] conditions)
    {
        ToNodeId = toNodeId;
        ConditionStrings = conditions;
    }

    /// <summary>
    /// Gets what node this will redirect to
    /// </summary>
    public string ToNodeId
    {
        get;
        private set;
    }

    public string[] ConditionStrings
    {
        get;
        private set;
    }

    public StoryRedirect Clone()
    {
        StoryRedirect clone = (StoryRedirect)MemberwiseClone();

        return clone;
    }

    public bool ConditionsMet
    {
        // Evaluated on every read, so the answer follows the current game state.
        get
        {
            return MF.Core.GM.LuaMgr.ConditionsTrue(ConditionStrings);
        }
    }

    public static StoryRedirect FromXmlNode(XmlNode node)
    {        
        string toId;
        try
        {
            // A missing to attribute yields an empty target id instead of an exception.
            toId = node.Attributes.GetNamedItem("to").Value;
        }
        catch
        {
            toId = string.Empty;
        }

        // Conditions
        string[] conditions = node.InnerXml.ParseLuaConditions();

        StoryRedirect choice = new StoryRedirect(toId, conditions);
        return choice;
    }
}
