/*
 * Game data that holds colonist name pools loaded from XML: first names grouped by gender and one
 * shared list of last names. SetFromXml runs the base parsing first and rebuilds both collections
 * on every call, so earlier contents are replaced.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class GDColonistNames : GameData
{
    public Dictionary<Enums.EGender, List<string>> FirstNames;
    public List<string> LastNames;

    public GDColonistNames() : base()
    {

    }

    public override bool SetFromXml(XmlElement node)
    {
        if (!base.SetFromXml(node))
        {
            return false;
        }

        FirstNames = new Dictionary<Enums.EGender, List<string>>();
        LastNames = new List<string>();

        // Reads every descendant name element. Its type attribute picks the pool and its inner XML
        // is stored as the name; any other type value is ignored.
        System.Xml.XmlNodeList children = node.SelectNodes("descendant::name");
        foreach (System.Xml.XmlNode n in children)
        {
            XmlElement child = n as XmlElement;
            if (child != null)
            {
                switch (child.GetAttribute("type"))
                {
                    case "first":
                        string genderStr = child.GetAttribute("gender");

                        try
                        {
                            // Enum.Parse here is case-sensitive and throws on an unknown or empty
                            // gender. The catch logs the error, so one bad entry skips only that
                            // name.
                            Enums.EGender gender = (Enums.EGender)Enum.Parse(typeof(Enums.EGender), genderStr);
                            // A gender's list is created when its first name is read.
                            if (!FirstNames.ContainsKey(gender))
                            {
                                FirstNames.Add(gender, new List<string>());
                            }

                            FirstNames[gender].Add(child.InnerXml);
                        }
                        catch (Exception e)
                        {
                            Debug.LogError(this + " :: '. Gender '" + genderStr + "' is not not valid. Details: " + e.ToString());
                        }
                        break;
                    case "last":
                        LastNames.Add(child.InnerXml);
                        break;
                    default:
                        break;
                }
            }
        }

        return true;
    }
}
