/*
 * Holds the amount of one surface resource at each depth and removes it one unit at a time through
 * mining. SetFromXml reads per-depth minimum and maximum amounts. SetData then fixes the depth
 * range and rolls a random amount for each depth in that range, which needs the dictionary
 * OnAddedToEntity creates. MineToDepth counts down a work counter, and when the counter expires it
 * takes one unit from the shallowest non-empty depth, notifies listeners, and destroys the parent
 * entity once everything is gone. Save and load persist the rolled amounts, the depth range and
 * the resource id.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Linq;
using static Enums;

public class CSurfaceHarvestable : EntityComponent
{
    private static string XML_NODE_ID_DepthMin = "mind";
    private static string XML_NODE_ID_DepthMax = "maxd";
    private static string XML_NODE_ID_RESID = "rid";

    private ESurfaceResource _resourceEntity;

    private ESurfaceResDepth _minDepth;
    private ESurfaceResDepth _maxDepth;
    private string _resourceId;
    /// <summary>
    /// Counts down toward the next extracted unit; it starts at 0, so the first MineToDepth call
    /// that finds resource already extracts.
    /// </summary>
    private short _currentWorkAmount;

    private ushort _surfaceMinAmount;
    private ushort _surfaceMaxAmount;
    private ushort _subsurfaceMinAmount;
    private ushort _subsurfaceMaxAmount;
    private ushort _deepMinAmount;
    private ushort _deepMaxAmount;
    /// <summary>
    /// Work steps per extracted unit; with 1, every call that finds resource takes one unit.
    /// </summary>
    private short _maxWorkAmount = 1;

    /// <summary>
    /// Only depths within MinDepth..MaxDepth get entries; all other depths read as 0.
    /// </summary>
    private Dictionary<ESurfaceResDepth, int> _resourceAmounts;
    
    public Action<ESurfaceResDepth, int> CBResourceAmountChanged;


    public CSurfaceHarvestable()
    {
        
    }

    /// <summary>
    /// Call after SetFromXml has supplied the amount ranges; otherwise every range is 0 to 0 and
    /// each depth rolls 0. Each call replaces the previous amounts.
    /// </summary>
    public void SetData(string resourceId, Enums.ESurfaceResDepth minDepth, Enums.ESurfaceResDepth maxDepth)
    {
        _minDepth = minDepth;
        _maxDepth = maxDepth;
        _resourceId = resourceId;
        InitResourceAmounts();
    }

    public override string SectionUIClass
    {
        get { return "UISectionSurfaceHarvestable"; }
    }

    public override string SectionUIHeaderStrID
    {
        get { return "uisecheader.surfharvestable"; }
    }

    public override string SectionGuideTopicID
    {
        get { return "guidetopic_surfaceresources"; }
    }

    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();
        _resourceEntity = _parent as ESurfaceResource;
        _resourceAmounts = new Dictionary<ESurfaceResDepth, int>();
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);
        CBResourceAmountChanged = null;
    }

    private void InitResourceAmounts()
    {
        _resourceAmounts.Clear();
        // Loops over enum positions, casting each one to a depth and keeping those between
        // MinDepth and MaxDepth inclusive.
        int depthAmount = Enum.GetNames(typeof(ESurfaceResDepth)).Length;
        for (int i = 0; i < depthAmount; i++)
        {
            if (i >= (int) MinDepth && i <= (int) MaxDepth)
            {
                ESurfaceResDepth d = (ESurfaceResDepth) i;
                switch (d)
                {
                    case ESurfaceResDepth.Surface:
                        // Unity's integer Random.Range excludes its upper bound, so the + 1 makes
                        // the maximum reachable: the defaults 100 and 200 give 100 to 200
                        // inclusive.
                        _resourceAmounts.Add(d, UnityEngine.Random.Range(_surfaceMinAmount, _surfaceMaxAmount + 1));
                        break;
                    case ESurfaceResDepth.SubSurface:
                        _resourceAmounts.Add(d, UnityEngine.Random.Range(_subsurfaceMinAmount, _subsurfaceMaxAmount + 1));
                        break;
                    case ESurfaceResDepth.Deep:
                        _resourceAmounts.Add(d, UnityEngine.Random.Range(_deepMinAmount, _deepMaxAmount + 1));
                        break;
                }
            }
        }
    }

    public string ResourceID { get { return _resourceId;}}
    public ESurfaceResDepth MinDepth {get{return _minDepth;}}
    public ESurfaceResDepth MaxDepth {get {return _maxDepth;}}
    public Dictionary<ESurfaceResDepth, int> ResourceAmounts { get { return _resourceAmounts; } }

    public int TotalResourceAmount
    {
        get
        {
            if (_resourceAmounts == null)
            {
                return 0;
            }

            return _resourceAmounts.Values.Sum();
        }
    }

    /// <summary>
    /// Depths outside the rolled range have no entry and count as 0.
    /// </summary>
    public int ResourceAmountAtDepth(ESurfaceResDepth depth)
    {
        if (_resourceAmounts.ContainsKey(depth))
        {
            return _resourceAmounts[depth];
        }
        
        return 0;
    }

    /// <summary>
    /// Sums from Surface onward, incrementing the enum value, through maxDepth inclusive; a total
    /// of 0 returns early.
    /// </summary>
    public int ResourceAmountUpToDepth(ESurfaceResDepth maxDepth)
    {
        if (TotalResourceAmount == 0)
        {
            return 0;
        }

        ESurfaceResDepth d = ESurfaceResDepth.Surface;

        int amt = ResourceAmountAtDepth(d);
        while (d != maxDepth)
        {
            d = d + 1;
            amt += ResourceAmountAtDepth(d);
        }

        return amt;
    }

    /// <summary>
    /// Fraction of the current unit's work done, as 1 - current / max clamped to 0..1.
    /// </summary>
    public float MineProgress { get { return Mathf.Clamp01(1f - ((float) _currentWorkAmount/(float) _maxWorkAmount)); } }

    //returns true if work was complete, false if mining shouldnt stop
    public bool MineToDepth(ESurfaceResDepth maxDepth, int workAmount = 1)
    {
        // No resource left at any depth counts as finished.
        if (TotalResourceAmount == 0)
        {
            return true;
        }
    
        //dig
        ESurfaceResDepth d = ESurfaceResDepth.Surface;
        // Empty depths are skipped, and the scan stops at the first depth with resource or at
        // maxDepth.
        int amt = ResourceAmountAtDepth(d);
        
        //if there is no resources at this level, move up
        if (amt == 0 && d != maxDepth)
        {
            while (amt == 0)
            {
                d = d + 1;
                amt = ResourceAmountAtDepth(d);
                if (amt > 0 || d == maxDepth)
                {
                    break;
                }
            }
        }
        
        
        // Reaching maxDepth with nothing found ends the work, because deeper amounts are outside
        // the requested range.
        if (amt == 0)
        {
            return true;
        }
        
        // Each call is one work step; only when the counter reaches 0 is a unit removed and the
        // counter refilled from _maxWorkAmount.
        _currentWorkAmount--;
        if (_currentWorkAmount <= 0)
        {
            _resourceAmounts[d]--;
            _currentWorkAmount = _maxWorkAmount;

            if (CBResourceAmountChanged != null)
            {
                CBResourceAmountChanged(d, _resourceAmounts[d]);
            }

            // Taking the last unit destroys the parent entity.
            if (TotalResourceAmount <= 0)
            {
                Parent.Destroy();
            }

            if (ParentAsEntity != null)    
            {
                // Visuals refresh only when a depth becomes empty, not after every unit.
                if (_resourceAmounts[d] == 0)
                {
                    ParentAsEntity.UpdateVisuals();
                }
            }

            return true;
        }
        
        return false;
    }

    

    /// <summary>
    /// Missing values fall back to defaults: surface 100 to 200, subsurface 500 to 1000, deep 1000
    /// to 2000.
    /// </summary>
    public override bool SetFromXml(XmlElement element)
    {
        if (!base.SetFromXml(element))
        {
            return false;
        }

        if (!XmlUtil.XmlNodeUShortValue(element, "surface_minamount",out _surfaceMinAmount))
        {
            _surfaceMinAmount = 100;
        }
        if (!XmlUtil.XmlNodeUShortValue(element, "surface_maxamount",out _surfaceMaxAmount))
        {
            _surfaceMaxAmount = 200;
        }
        if (!XmlUtil.XmlNodeUShortValue(element, "subsurface_minamount",out _subsurfaceMinAmount))
        {
            _subsurfaceMinAmount = 500;
        }
        if (!XmlUtil.XmlNodeUShortValue(element, "subsurface_maxamount",out _subsurfaceMaxAmount))
        {
            _subsurfaceMaxAmount = 1000;
        }
        if (!XmlUtil.XmlNodeUShortValue(element, "deep_minamount",out _deepMinAmount))
        {
            _deepMinAmount = 1000;
        }
        if (!XmlUtil.XmlNodeUShortValue(element, "deep_maxamount",out _deepMaxAmount))
        {
            _deepMaxAmount = 2000;
        }

        return true;
    }


    /// <summary>
    /// Writes each amount as "depth/amount" in a resamt element, with the depth as an int, then the
    /// depth range and the resource id.
    /// </summary>
    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        
        WriteSaveStartElement(writer);

        foreach (KeyValuePair<ESurfaceResDepth, int> kvp in _resourceAmounts)
        {
            writer.WriteElementString("resamt",  ((int) kvp.Key) + "/" + kvp.Value);
        }
        
        writer.WriteElementString(XML_NODE_ID_DepthMin, ((int)MinDepth).ToString());
        writer.WriteElementString(XML_NODE_ID_DepthMax, ((int)MaxDepth).ToString());

        writer.WriteElementString(XML_NODE_ID_RESID, ResourceID);
        
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        XmlElement element = node as XmlElement;
        
        // Only direct resamt children are read; entries without exactly two parts are skipped, and
        // non-numeric parts make int.Parse throw.
        XmlNodeList resourceNodes = element.SelectNodes("resamt");
        if (_resourceAmounts == null)
        {
            _resourceAmounts = new Dictionary<ESurfaceResDepth, int>();
        }
        else
        {
            _resourceAmounts.Clear();
        }
        foreach (XmlNode resNode in resourceNodes)
        {
            string[] split = ExtString.CleanXmlStr(resNode.InnerXml).Split('/');
            if (split.Length == 2)
            {
               _resourceAmounts.Add((ESurfaceResDepth) int.Parse(split[0]),int.Parse(split[1]));
            }
        }
        
        XmlNode mnd = element.SelectSingleNode(XML_NODE_ID_DepthMin);
        XmlNode mxd = element.SelectSingleNode(XML_NODE_ID_DepthMax);
        _minDepth = (Enums.ESurfaceResDepth) int.Parse(mnd.InnerXml.Trim());
        _maxDepth = (Enums.ESurfaceResDepth) int.Parse(mxd.InnerXml.Trim());

        _resourceId = ExtString.CleanXmlStr(element.SelectSingleNode(XML_NODE_ID_RESID).InnerXml);
        
        // A loaded total of 0 or less destroys the parent.
        if (TotalResourceAmount <= 0)
        {
            Parent.Destroy();
        }
    }
}
