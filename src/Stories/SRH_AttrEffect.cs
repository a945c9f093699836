/*
 * Applies attribute effects listed in XML to story targets. SetFromXml reads each effect element's
 * target attribute and effect id. ProcessResult looks up each effect and applies it to the last
 * action performer, to every action target, or to one random target. Effects that a target accepts
 * are collected per target and exposed through EffectResults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MF.Core;
using System.Xml;

public class SRH_AttrEffect : BaseStoryResultHandler
{
    private struct AttributeEffectItem
    {
        public string TargetType;
        public string EffectId;

        public AttributeEffectItem(string type, string effectId)
        {
            this.TargetType = type;
            this.EffectId = effectId;
        }
    }

    private List<AttributeEffectItem> _effectsList;
    /// <summary>
    /// Rebuilt on each ProcessResult; it holds only effects whose AddAttributeEffect returned true.
    /// </summary>
    private Dictionary<GameData, List<GDAttributeEffect>> _effectResults;

    public SRH_AttrEffect()
    {

    }

    public override string ResultUISectionClass
    {
        get { return "UISectionStoryResult_AttrEffect"; }
    }

    public Dictionary<GameData, List<GDAttributeEffect>> EffectResults
    {
        get { return _effectResults; }
    }

    public override void ProcessResult()
    {

        if (_story == null)
        {
            Debug.LogError(this.ToString() + " :: Story is null!");
            return;
        }

        if (_effectResults == null)
        {
            _effectResults = new Dictionary<GameData, List<GDAttributeEffect>>();
        }

        // Because Clone is shallow, clones made after this dictionary exists share it, and
        // clearing it here empties it for all of them.
        _effectResults.Clear();

        foreach (AttributeEffectItem item in _effectsList)
        {
            GDAttributeEffect effect = GameManager.Instance.GameDataDB.FindDataByType<GDAttributeEffect>(item.EffectId);
            // Unrecognised target types are ignored, although the effect was already looked up.
            switch (item.TargetType)
            {
                case "action_performer":
                    if (_story.PreviousActionTarget != null)
                    {
                        AddEffectTarget(_story.PreviousActionTarget, effect);
                    }
                    else
                    {
                        Debug.Log(this.ToString() + " :: Previous Action Target Not Set.");
                    }
                    break;
                case "all":
                    if (_story.ActionTargets != null && _story.ActionTargets.Count > 0)
                    {
                        foreach (GameData target in _story.ActionTargets)
                        {
                            AddEffectTarget(target, effect);
                        }
                    }
                    break;
                case "random_one":
                    if (_story.ActionTargets != null && _story.ActionTargets.Count > 0)
                    {
                        // Integer Range excludes the maximum, so with 3 targets idx is 0, 1 or 2.
                        int idx = UnityEngine.Random.Range(0, _story.ActionTargets.Count);
                        AddEffectTarget(_story.ActionTargets[idx], effect);
                    }
                    break;
            }
        }
    }


    /// <summary>
    /// Targets are dictionary keys, so several effects on one target collect in a single list.
    /// </summary>
    private void AddEffectTarget(GameData target, GDAttributeEffect effect)
    {
        if (target.AddAttributeEffect(effect) == true)
        {

            if (!_effectResults.ContainsKey(target))
            {
                _effectResults.Add(target, new List<GDAttributeEffect>());
            }

            _effectResults[target].Add(effect);
        }
    }


    public override bool SetFromXml(XmlNode node)
    {

        _effectsList = new List<AttributeEffectItem>();
        // descendant:: finds effect elements at any depth under the node, not only direct
        // children.
        XmlNodeList effectNodeList = node.SelectNodes("descendant::effect");

        // With no effect elements the handler reports failure, leaving _effectsList empty.
        if (effectNodeList == null || effectNodeList.Count == 0)
        {
            return false;
        }


        foreach (XmlNode n in effectNodeList)
        {
            // Each effect element needs a target attribute; its inner XML, passed through
            // CleanXmlStr, is the effect id.
            string type = n.Attributes.GetNamedItem("target").Value;
            string effectId = ExtString.CleanXmlStr(n.InnerXml);        
            _effectsList.Add(new AttributeEffectItem(type, effectId));
        }
        return true;
    }


}
