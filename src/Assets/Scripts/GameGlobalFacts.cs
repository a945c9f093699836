/*
 * Stores named global facts limited to int, string, float and bool, and writes them to and reads
 * them from save-game XML. A name keeps the type it was first stored with: AddOrUpdateValue
 * refuses a value of another type, and AddOrIncrement builds int counters on top of it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;

public class GameGlobalFacts
{
    public static Type[] AllowedTypes = new Type[] { typeof(int), typeof(string), typeof(float), typeof(bool) };

    private Dictionary<string, object> _facts;

    public GameGlobalFacts()
    {
        _facts = new Dictionary<string, object>();
    }

    public void AddOrUpdateValue(string name, object value)
    {
        // The check compares the exact runtime type and calls GetType on value, so value must not
        // be null.
        if(!AllowedType(value))
        {
            Debug.LogError(string.Format("{0} :: Error Adding/Updating Value '{1}. Value is not of allowed type!'", this, name));
            return;
        }

        if (_facts.ContainsKey(name))
        {
            // A stored int cannot be replaced by a float or string; the call only logs.
            if(_facts[name].GetType() != value.GetType())
            {
                Debug.LogError(string.Format("{0} :: Error Adding/Update Value '{1}'. Previously set value is of a different type.", this, name));
                return;
            }
            _facts[name] = value;
        }
        else
        {
            _facts.Add(name, value);
        }
    }

    public void AddOrIncrement(string name)
    {
        if(!HasFact(name))
        {
            AddOrUpdateValue(name, 1);
        }
        else
        {
            // Counter example: a stored 3 becomes 4. If the fact is not an int, GetValue logs and
            // returns 0, and storing 1 then fails the type check, so the fact stays unchanged.
            int val = GetValue<int>(name);
            ++val;
            AddOrUpdateValue(name, val);
        }
    }

    public Dictionary<string, object> FactsDict { get { return _facts; } }

    public bool HasFact(string name)
    {
        if(!_facts.ContainsKey(name))
        {
            return false;
        }

        return true;
    }

    public T GetValue<T>(string name)
    {
        if(!HasFact(name))
        {
            Debug.LogError(string.Format("{0} :: Error Getting Value. Value with name '{1}' doesn't exist.", this, name));
            return default(T);
        }

        // Uses an is-check, so asking for the wrong type logs and returns default(T) instead of
        // throwing.
        if (!(_facts[name] is T))
        {
            Debug.LogError(string.Format("{0} :: Error Getting Value. Value with name '{1}' doesn't match requested return type.", this, name));
            return default(T);
        }

        return (T)_facts[name];
    }

    private bool AllowedType(object value)
    {
        foreach(Type type in AllowedTypes)
        {
            if(value.GetType() == type)
            {
                return true;
            }
        }
        return false;
    }

    public string RootNodeID()
    {
        return "ggfacts";
    }

    public void OnSaveGame(XmlWriter writer)
    {
        writer.WriteStartElement(RootNodeID());

        foreach(var fact in _facts)
        {
            writer.WriteStartElement("gf");
            // Each fact becomes a gf element whose t attribute is the full type name, e.g.
            // System.Int32, whose n attribute is the key, and whose text is value.ToString().
            writer.WriteAttributeString("t", fact.Value.GetType().ToString());
            writer.WriteAttributeString("n", fact.Key);
            writer.WriteString(fact.Value.ToString());
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    public void OnLoadGame(XmlNode node)
    {
        XmlNodeList colonists = node.SelectNodes("descendant::gf");
        foreach (XmlNode n in colonists)
        {
            string type = n.Attributes.GetNamedItem("t").Value;
            string key = n.Attributes.GetNamedItem("n").Value;
            string value = n.InnerXml;

            // Type.GetType resolves the saved System type name and Convert.ChangeType parses the
            // text into it, then AddOrUpdateValue applies its usual type checks.
            Type t = Type.GetType(type);
            object val = Convert.ChangeType(value, t);
            AddOrUpdateValue(key, val);
        }
    }
}
