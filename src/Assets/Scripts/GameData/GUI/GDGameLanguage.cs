/*
 * Holds one language's strings keyed by id, filled from gstr elements in the data XML. Lookups
 * return the id itself when no string exists. MergeLanguageData folds another entry's strings in
 * only when both share a language code, overwriting existing ids.
 */
using System.Collections.Generic;
using System.Xml;
using RestSharp.Contrib;

public class GDGameLanguage : GameData
{
    Dictionary<string, string> _gameStrings;
    string _displayName;

    public GDGameLanguage() : base()
    {
        _gameStrings = new Dictionary<string, string>();
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        _displayName = GetPropertyValue<string>("display_name");
    }

    public override string DisplayName => _displayName;
    /// <summary>
    /// Read from the property on each access rather than cached.
    /// </summary>
    public string LanguageCode => GetPropertyValue<string>("language_code");
    public Dictionary<string, string> GameStrings => _gameStrings;

    public bool GameStringExists(string id)
    {
        if(string.IsNullOrEmpty(id)) return false;
        return _gameStrings.ContainsKey(id);
    }

    public string GameString(string id)
    {
        if(string.IsNullOrEmpty(id)) return string.Empty;
        if(_gameStrings.ContainsKey(id))
        {
            return _gameStrings[id];
        }
        // A missing id returns the id text itself rather than an empty string.
        return id;
    }

    public void MergeLanguageData(GDGameLanguage lang)
    {
        // Find languages with same code, replace values:
        if(lang.LanguageCode == LanguageCode)
        {
            foreach(KeyValuePair<string, string> kvp in lang.GameStrings)
            {
                AddLanguageString(kvp.Key, kvp.Value);
            }
        }
    }

    /// <summary>
    /// Later values replace earlier ones for the same id, both within one file and across merges.
    /// </summary>
    void AddLanguageString(string id, string value)
    {
        if(_gameStrings.ContainsKey(id))
        {
            _gameStrings[id] = value;
        }
        else
        {
            _gameStrings.Add(id, value);
        }
    }

    public override bool SetFromXml(XmlElement node)
    {
        if (!base.SetFromXml(node))
        {
            return false;
        }

        XmlNodeList list = node.SelectNodes("descendant::gstr");
        foreach (XmlNode n in list)
        {
            XmlElement element = n as XmlElement;
            if (element != null)
            {
                // The key comes from the name attribute, and the element content, including any
                // markup, is HTML-decoded before it is stored.
                string id = element.GetAttribute("name");
                string text = HttpUtility.HtmlDecode(element.InnerXml);
                AddLanguageString(id, text);
            }
        }
        return true;
    }
}
