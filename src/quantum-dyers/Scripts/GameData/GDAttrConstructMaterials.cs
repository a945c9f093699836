/*
 * Maps each attribute level to the materials it costs, held as one Inventory per level. SetFromXml
 * fills the map from level elements, each giving one item id and amount, and LevelToInventory
 * looks a level up. OnLoaded only makes sure the map exists when no XML was read.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class GDAttrConstructMaterials : GameData
{
    /// <summary>
    /// Keyed by the level id attribute; each inventory holds a single item type as built in
    /// SetFromXml.
    /// </summary>
    private Dictionary<int, Inventory> _attributeLevelMaterials;

    public GDAttrConstructMaterials()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        if(_attributeLevelMaterials == null)
        {
            _attributeLevelMaterials = new Dictionary<int, Inventory>();
        }
    }

    public Inventory LevelToInventory(int level)
    {
        // Levels without an entry return null rather than an empty inventory, so callers must
        // check.
        if(!_attributeLevelMaterials.ContainsKey(level))
        {
            return null;
        }
        return _attributeLevelMaterials[level];
    }

    public override bool SetFromXml(XmlElement node)
    {
        if (base.SetFromXml(node) == false) return false;
        // The map is rebuilt from scratch, so earlier contents are dropped.
        _attributeLevelMaterials = new Dictionary<int, Inventory>();
        // GetElementsByTagName matches level elements at any depth under the node, not only direct
        // children.
        XmlNodeList materials = node.GetElementsByTagName("level");
        foreach (XmlElement materialEl in materials)
        {
            string idStr = materialEl.GetAttribute("id");
            int id = 0;
            if (int.TryParse(idStr, out id) == false)
            {
                Debug.LogError(this + " :: Error Paring Level ID Attribute!");
                // Any bad level aborts the whole load with false, keeping the levels parsed so
                // far.
                return false;
            }
            int amount;
            if (XmlUtil.XmlNodeIntValue(materialEl, "item_amt", out amount) == false)
            {
                Debug.LogError(this + " :: Error Parsing item_amt value.");
                return false;
            }
            string itemId;
            if (XmlUtil.XmlNodeStringValue(materialEl, "item_id", out itemId) == false)
            {
                Debug.LogError(this + " :: Error Paring item_id value.");
                return false;
            }
            // For example id 2, item_amt 5 and item_id X give level 2 an inventory holding 5 of X.
            Inventory inv = new Inventory();
            inv.IncrementItem(itemId, amount);
            // A repeated level id makes Dictionary.Add throw instead of returning false.
            _attributeLevelMaterials.Add(id, inv);       
        }
        return true;
    }
}
