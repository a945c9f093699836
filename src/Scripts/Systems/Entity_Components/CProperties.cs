 /*
  * Holds a per-entity set of named values read from XML. SetFromXml walks the child elements:
  * LoadByType builds typed values from a 'type' attribute, elements with child elements become
  * nested dictionaries, and AutoDetect picks a number, bool or string for the rest. Every value
  * passes through AddValue, which rejects duplicate names and types outside AllowedTypes. Readers
  * fetch values with HasValue, GetStringValue or GetValue, which can convert numeric values to the
  * requested type.
  */
 using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using System;
using UnityEngine;
using System.Reflection;


public class CProperties : EntityComponent{
    //If more than one template refer to this component, assignments will overwrite values that were the same

    private Dictionary<string, object> _properties;

    public CProperties(){
       _properties = new Dictionary<string, object>();
    }
    
    /// <summary>
    /// AddValue compares exact runtime types against this list, so subclasses do not pass; enums
    /// are accepted by their own IsEnum check instead of the System.Enum entry.
    /// </summary>
    public static Type[] AllowedTypes = new Type[]{typeof(int), typeof(short), typeof(string ), typeof(float), typeof(bool), typeof(IntVec2), typeof(System.Enum), typeof(List<>), typeof(Inventory), typeof(PurchaseCost), typeof(Ingredients), typeof(Dictionary<string, object>)};

    

    public bool AddValue(string name, object value, Dictionary<string, object> list){
        // A duplicate name keeps the first value, so a repeated tag in XML is logged and dropped.
        if(list.ContainsKey(name)){
            Debug.LogError(this + " :: Error Adding Property value. Name '"+name+"' already exists in property list");
            return false;
        }
        bool valid = false;
        if(value.GetType().IsEnum) valid = true;
        else{
            foreach(Type t in AllowedTypes){
                if(value.GetType() == t){
                    valid = true;
                }
            }
        }

        if(!valid){
            Debug.LogError(this + " :: Error Adding Property value. Value type '"+value.GetType()+"' does not match allowable types.");
            return false;
        }

        list.Add(name, value);
        return true;
    }

    public bool HasValue(string name){
        return _properties.ContainsKey(name);
    }

    public string GetStringValue(string name){
        // A missing name gives an empty string rather than null.
        if(!_properties.ContainsKey(name)) return string.Empty;

        return _properties[name].ToString();
    }

    public T GetValue<T>(string name){
        // A missing name gives default(T), for example 0 for int, which cannot be told apart from
        // a stored zero; use HasValue when that matters.
        if(!_properties.ContainsKey(name)) return default(T);
        object val = _properties[name];
        return CastValue<T>(val);
    }

    private T CastValue<T>(object value){
        if(value is T) return (T)value;
        // When NumUtil.IsNumericType accepts the value, Convert.ChangeType converts it, so a
        // stored float 5.0 read as int gives 5; a failed conversion is logged and returns
        // default(T). Non-numeric values of another type also give default(T).
        if(NumUtil.IsNumericType(value)){
            T castVal = default(T);
            try{
                castVal = (T)Convert.ChangeType(value, typeof(T));
            }
            catch(Exception){
                Debug.LogError("Error Getting Value of Type '"+value.GetType()+"' as Type '" + typeof(T) + "'");
            }
            return castVal;
        }

        return default(T);
    }

    public override EntityComponent Clone(){
        // Returns this same instance, so every copy made through Clone shares one property
        // dictionary.
        return this;
    }

    public override bool SetFromXml(XmlElement element){
        if(!base.SetFromXml(element)) return false;

        LoadNodes(element.ChildNodes, _properties); 
        return true;
    }
    
    private void LoadNodes(XmlNodeList pNodes, Dictionary<string, object> list){
        if(list == null){
            Debug.LogError(this + " :: Error Processing Node List. Passed in list is null!");
            return;
        }
        
        foreach(XmlNode n in pNodes){
            XmlElement e = n as XmlElement;
            // Comments and text nodes are skipped.
            if(e == null) continue;

            string tagName = n.Name;
            string tagType = e.GetAttribute("type");
            string tagValue = n.InnerXml;

            //type was specified, get the value and assign to our instance data
            if(!LoadByType(n, tagName, tagType, tagValue, list)){
                    
                // Without a type attribute, an element holding child elements becomes a nested
                // dictionary keyed by child tag name and loaded recursively; a leaf element goes
                // to AutoDetect.
                if(n.ChildNodes.OfType<XmlElement>().Any()){
                    Dictionary<string, object> newList = new Dictionary<string, object>();
                    LoadNodes(n.ChildNodes, newList); 
                    list.Add(tagName, newList);
                }
                else{
                    AutoDetect(tagName, tagValue, list); 
                }
            }
        }
    }

    private bool LoadByType(XmlNode pNode, string tagName, string tagType, string tagValue, Dictionary<string, object> list){
        // Returns true whenever a type attribute is present, even if nothing could be added, so
        // typed elements never fall back to nested or auto-detected loading.
        if(String.IsNullOrEmpty(tagType) || tagType == string.Empty) return false; //see if it matches one of our types
        string[] splitTypes = tagType.Split(':');
        if(splitTypes.Length > 1){
            if(splitTypes[0].ToLower() == "enum"){
                // Enum types are looked up as nested types of a class named Enums, so
                // type='enum:Foo' looks for Enums+Foo; the value must be a defined member name,
                // otherwise nothing is added.
                Type t = Type.GetType("Enums+"+splitTypes[1]);
                if(t != null && t.IsEnum){
                    if(Enum.IsDefined(t, tagValue)){
                        object val = Enum.Parse(t, tagValue);
                        this.AddValue(tagName, val, list);
                    }    
                }
                else{
                    Debug.LogError(this + " :: Error Parsing Enum Type. No type found for value '"+splitTypes[1]+"'");
                }
            }
        }
        else{ //no enum specified
            Type t = Type.GetType(tagType);
            if(t != null){
                // The switch matches the full type name, so only these four types are built, and
                // only when they sit outside any namespace; IntVec2 parses its text, while the
                // others read the whole element.
                switch(t.ToString()){
                    case "IntVec2":
                        IntVec2 v = (IntVec2)Activator.CreateInstance(t);
                        v.FromString(tagValue);
                        this.AddValue(tagName, v, list);
                        break;
                    case "Inventory":
                        Inventory inv = (Inventory)Activator.CreateInstance(t);
                        inv.FromXml(pNode);
                        this.AddValue(tagName, inv, list);
                        break;
                    case "PurchaseCost":
                        PurchaseCost f = (PurchaseCost)Activator.CreateInstance(t);
                        f.FromXml(pNode);
                        this.AddValue(tagName, f, list);
                        break;
                    case "Ingredients":
                        Ingredients ing = (Ingredients)Activator.CreateInstance(t);
                        ing.FromXml(pNode);
                        this.AddValue(tagName, ing, list);
                        break;
                    default:
                        Debug.LogError(this + " :: Unable to parse property value of type '"+t.ToString()+"'");
                        break;
                }
            }
        }
        return true;
    }

    private void AutoDetect(string tagName, string tagValue, Dictionary<string, object> list){
        float val;
        // Float is tried first with invariant culture, so '5' is stored as float 5, '1,000' as
        // 1000 and '2.5' as 2.5 on any locale; 'true' becomes a bool and anything else is kept as
        // the raw string.
        if(float.TryParse(tagValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val)){
            this.AddValue(tagName, val, list);
            return;
        }
        int intVal;
        if(int.TryParse(tagValue, out intVal)){
            this.AddValue(tagName, intVal, list);
            return;
        }
        bool boolVal;
        if(bool.TryParse(tagValue, out boolVal)){
            this.AddValue(tagName, boolVal, list);
            return;
        }

        AddValue(tagName, tagValue, list);
    }
}
