using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Typed reads of a node's child elements. Each XmlNode*Value finds the first child element with the given
/// name and parses its text: true when found and parsed, otherwise false with the type's default value.
/// </summary>
public static class XmlUtil
{
    /// <summary>
    /// Only direct children are searched, and the name match is exact and case-sensitive. The first
    /// match wins.
    /// </summary>
    private static XmlNode ChildNode(XmlNode node, string name)
    {
        if (node == null || string.IsNullOrEmpty(name))
            return null;

        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element && child.Name == name)
                return child;
        }
        return null;
    }

    private static bool ChildText(XmlNode node, string name, out string text)
    {
        XmlNode child = ChildNode(node, name);
        if (child == null)
        {
            text = string.Empty;
            return false;
        }

        // Surrounding whitespace is trimmed, so an empty or whitespace-only element gives an empty
        // string and still counts as found.
        text = child.InnerText.Trim();
        return true;
    }

    public static bool XmlNodeStringValue(XmlNode node, string name, out string value)
    {
        return ChildText(node, name, out value);
    }

    /// <summary>
    /// Parsed with the current culture. Text that is out of range or not a whole number returns
    /// false with 0.
    /// </summary>
    public static bool XmlNodeIntValue(XmlNode node, string name, out int value)
    {
        string text;
        value = 0;
        return ChildText(node, name, out text) && int.TryParse(text, out value);
    }

    public static bool XmlNodeUIntValue(XmlNode node, string name, out uint value)
    {
        string text;
        value = 0;
        return ChildText(node, name, out text) && uint.TryParse(text, out value);
    }

    public static bool XmlNodeUShortValue(XmlNode node, string name, out ushort value)
    {
        string text;
        value = 0;
        return ChildText(node, name, out text) && ushort.TryParse(text, out value);
    }

    public static bool XmlNodeFloatValue(XmlNode node, string name, out float value)
    {
        string text;
        value = 0f;
        // The invariant culture is tried first so "1.5" reads the same everywhere. The
        // current-culture retry lets a comma-decimal culture read "1,5" as 1.5.
        return ChildText(node, name, out text) && (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
            || float.TryParse(text, out value));
    }

    // "True"/"False" (bool.ToString) or "1"/"0" (as planet map tiles write it)
    public static bool XmlNodeBoolValue(XmlNode node, string name, out bool value)
    {
        string text;
        value = false;
        if (!ChildText(node, name, out text))
            return false;

        // Checked before bool.TryParse, which accepts only "True" or "False" (any case) and
        // rejects "1" and "0".
        if (text == "1" || text == "0")
        {
            value = text == "1";
            return true;
        }
        return bool.TryParse(text, out value);
    }

    /// <summary>
    /// Parses the child's text as a member of enumType (a name, case ignored, or a number).
    /// </summary>
    public static bool XmlNodeEnumValue(XmlNode node, string name, Type enumType, out object value)
    {
        string text;
        value = null;
        if (!ChildText(node, name, out text))
            return false;

        // Numeric text is accepted even when it names no defined member.
        if (!Enum.TryParse(enumType, text, true, out value))
        {
            Debug.LogError("XmlUtil :: Error Parsing '" + text + "' As " + enumType.Name + " In Node '" + name + "'");
            value = null;
            return false;
        }
        return true;
    }

    /// <summary>
    /// The texts of the child elements of the named child (of the node itself when name is null):
    /// &lt;name&gt;&lt;item&gt;a&lt;/item&gt;&lt;item&gt;b&lt;/item&gt;&lt;/name&gt; gives a, b. Null when the named child is missing.
    /// </summary>
    public static List<string> XmlNodeList_String(XmlNode node, string name)
    {
        XmlNode listNode = name == null ? node : ChildNode(node, name);
        if (listNode == null)
            return null;

        List<string> values = new List<string>();
        foreach (XmlNode child in listNode.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
                continue;

            // InnerText joins all nested text. Blank items are dropped rather than added as empty
            // strings.
            string text = child.InnerText.Trim();
            if (text != string.Empty)
                values.Add(text);
        }
        return values;
    }

    public static string[] XmlNodeArray_String(XmlNode node, string name)
    {
        List<string> values = XmlNodeList_String(node, name);
        return values == null ? null : values.ToArray();
    }

    /// <summary>
    /// Ids and quantities from the child elements of the named child, each element named by its id with the
    /// quantity as text: &lt;name&gt;&lt;res_steel&gt;2&lt;/res_steel&gt;&lt;/name&gt;. Empty when the named child is missing.
    /// </summary>
    public static Dictionary<string, int> XmlNodeQuantityList_String(XmlNode node, string name)
    {
        // Never null, so callers can iterate without a check.
        Dictionary<string, int> quantities = new Dictionary<string, int>();
        XmlNode listNode = ChildNode(node, name);
        if (listNode == null)
            return quantities;

        foreach (XmlNode child in listNode.ChildNodes)
        {
            if (child.NodeType != XmlNodeType.Element)
                continue;

            int qty;
            // A bad quantity is logged and only that entry is skipped; the rest are still read.
            if (!int.TryParse(child.InnerText.Trim(), out qty))
            {
                Debug.LogError("XmlUtil :: Error Parsing Quantity Of '" + child.Name + "' In Node '" + name + "'");
                continue;
            }

            // Repeated ids are summed: two res_steel entries of 2 and 3 give 5.
            if (quantities.ContainsKey(child.Name))
                quantities[child.Name] += qty;
            else
                quantities.Add(child.Name, qty);
        }
        return quantities;
    }
}
