/*
 * Builds a palette from the data's XML: every descendant color element is parsed into a Unity
 * Color and its raw text is kept alongside, so Colors[i] and HexColors[i] describe the same entry
 * in document order.
 */
using System.Xml;
using UnityEngine;

public class GDColorPalette : GameData
{
    Color[] _colors;
    string[] _hexColors;

    public GDColorPalette() : base() {}

    public Color[] Colors => _colors;

    public string[] HexColors => _hexColors;

    public override bool SetFromXml(XmlElement node)
    {
        if (!base.SetFromXml(node))
        {
            return false;
        }
        XmlNodeList list = node.SelectNodes("descendant::color");        
        _colors = new Color[list.Count];
        _hexColors = new string[list.Count];
        for(int i=0; i<list.Count; i++)
        {
            _colors[i] = GenUtil.HexStrToColor(list[i].InnerXml);
            _hexColors[i] = list[i].InnerXml;
        }
        return true;
    }
}
