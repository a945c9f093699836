/*
 * Holds Lua lines parsed from an XML node and runs them one by one through LuaMgr.
 */
using System.Xml;

public class ScriptTag
{
    public ScriptTag(string[] scriptLines)
    {
        ScriptLines = scriptLines;
    }

    public string[] ScriptLines { get; private set; }

    /// <summary>
    /// Stops at the first failing line; null or empty script lines also return false.
    /// </summary>
    public bool RunScript()
    {
        if (ScriptLines == null || ScriptLines.Length == 0)
            return false;

        for (int i = 0; i < ScriptLines.Length; i++)
        {
            if (!MF.Core.GM.LuaMgr.RunScript(ScriptLines[i]))
                return false;
        }

        return true;
    }

    public static ScriptTag FromXmlNode(XmlNode node)
    {
        string[] scriptLines = node.InnerXml.ParseLuaConditions();
        return new ScriptTag(scriptLines);
    }
}
