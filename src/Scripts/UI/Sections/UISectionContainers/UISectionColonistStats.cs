/*
 * Shows one colonist's attributes as icon rows. The data object's ShowNeeds setting decides
 * whether only the needs are listed or only the non-need attributes flagged for display. Build
 * subscribes to each shown attribute's value and effect callbacks and adds an indented label under
 * its row for every enabled effect; the two dictionaries map attributes and effects to their
 * labels so the callbacks can find what to update. A once-per-second routine keeps effect labels
 * current and hides spent ones. Adding an effect tears down all subscriptions and labels and
 * refreshes the section, while removing one drops only that effect's label.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class UISectionColonistStats : UISectionContainer
{
    GDColonist _colonist;
    bool _showNeeds;
    /// <summary>
    /// Row label for each attribute whose callbacks are subscribed; its keys are exactly the
    /// attributes unsubscribed in ClearAttributeHandlers.
    /// </summary>
    Dictionary<GDAttribute, UISectionItemIconText> _handlers;
    /// <summary>
    /// Label per effect entry, read by the periodic routine and searched by reference in
    /// OnEffectRemoved.
    /// </summary>
    Dictionary<EffectItemData, UISectionItemIconText> _effectLabels;

    YieldRoutine _updateEffectLabelsRoutine;

    public UISectionColonistStats() { }

    public override void Build()
    {
        base.Build();

        CColonistStats comp = _dataObject as CColonistStats;
        _showNeeds = comp.ShowNeeds;

        // Only the first Build resolves the colonist and creates the dictionaries; later builds
        // reuse them and rely on ClearAttributeHandlers having emptied them.
        if (_colonist == null) {
            _colonist = comp.Parent as GDColonist;
            _handlers = new Dictionary<GDAttribute, UISectionItemIconText>();
            _effectLabels = new Dictionary<EffectItemData, UISectionItemIconText>();
        }      

        // The two branches pick disjoint sets: with ShowNeeds on, every need is listed; with it
        // off, only non-needs whose ShowUISection is set.
        foreach (GDAttribute attr in _colonist.Attributes.List.Values)
        {
            if (_showNeeds && attr.IsNeed) {
                BuildNeedRow(attr);
            }
            else if(!_showNeeds && !attr.IsNeed && attr.ShowUISection) {
                BuildNeedRow(attr);
            }      
        }

        // A fresh routine is created on every Build; OnEffectAdded and Destroy cancel the current
        // one before it is replaced or dropped.
        _updateEffectLabelsRoutine = new YieldRoutine(UpdateEffectLabelsRoutine());
    }

    void BuildNeedRow(GDAttribute attribute)
    {
        if (attribute == null) {
            return;
        }

        UISectionItemIconText itemLbl = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        UpdateNeedRow(itemLbl, attribute);
        itemLbl.SetLeftIcon(attribute.SpriteIcon);
        itemLbl.HideRightcon();
        // Subscriptions are recorded through _handlers.Add, which throws on an attribute already
        // present, so the dictionary must be empty before a rebuild.
        attribute.CBValueChanged += OnAttributeValueChanged;
        attribute.CBEffectAdded += OnEffectAdded;
        attribute.CBEffectRemoved += OnEffectRemoved;
        _handlers.Add(attribute, itemLbl);

        // Only effects enabled at build time get a label.
        foreach (EffectItemData effectItem in attribute.Effectors.Values)
        {
            if (effectItem.Effect.Enabled) {
                BuildEffectLabel(effectItem, attribute);
            }
        }
    }

    private void UpdateNeedRow(UISectionItemIconText needLabel, GDAttribute attribute)
    {
        // Needs show as a rounded percent, e.g. CurrentPercent 0.734 gives 73%; other attributes
        // show Current with up to two decimals, e.g. 12.345 as 12.35 and 5 as 5.
        if (_showNeeds)
        {
            needLabel.SetDescriptor(string.Format("{0} {1}%", attribute.DisplayName, Mathf.RoundToInt(attribute.CurrentPercent * 100f)));
        }
        else {
            needLabel.SetDescriptor(string.Format("{0} {1:0.##}", attribute.DisplayName, attribute.Current));
        }
        needLabel.TooltipData.Type = ToolTipType.WordWrap;
        needLabel.TooltipData.Text = attribute.TooltipText;

        // The right arrow follows the sign of ChangeDelta: up when rising, down when falling,
        // hidden at exactly zero.
        if (attribute.ChangeDelta > 0) {
            needLabel.ShowRightIcon();
            needLabel.SetRightIcon(Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconArrowUp"));
        }
        else if (attribute.ChangeDelta < 0) {
            needLabel.ShowRightIcon();
            needLabel.SetRightIcon(Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconArrowDown"));
        }
        else {
            needLabel.HideRightcon();
        }
    }

    void BuildEffectLabel(EffectItemData effectItem, GDAttribute attribute)
    {
        UISectionItemIconText effectLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        effectLabel.SetPaddingLeft(10);
        effectLabel.TooltipData.Type = ToolTipType.WordWrap;
        effectLabel.HideRightcon();
        effectLabel.SetLeftIcon(Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconSmallDot"));
        // Colour is fixed from IsGoodEffect when the label is built; UpdateEffectLabel changes
        // only the text and tooltip.
        effectLabel.SetColor((effectItem.Effect.IsGoodEffect) ? GColors.AttributePositiveColor : GColors.AttributeNegativeColor);
        UpdateEffectLabel(effectLabel, effectItem);
        _effectLabels.Add(effectItem, effectLabel);
    }

    IEnumerator UpdateEffectLabelsRoutine()
    {
        // Runs once a second until the parent window is destroyed or the routine is cancelled.
        while (_parentWin.Destroyed == false)
        {
            foreach (KeyValuePair<EffectItemData, UISectionItemIconText> kvp in _effectLabels)
            {
                // An effect with zero value or disabled is hidden and skipped; this loop never
                // calls SetActive(true), so a hidden label stays hidden here.
                if(kvp.Key.Effect.Value == 0 || kvp.Key.Effect.Enabled == false)
                {
                    kvp.Value.gameObject.SetActive(false);
                    continue;
                }

                UpdateEffectLabel(kvp.Value, kvp.Key);
            }

            yield return new YTWaitForSeconds(1f);
        }
    }

    void UpdateEffectLabel(UISectionItemIconText effectLabel, EffectItemData effectItem)
    {
        // A stacked effect gets a count prefix, e.g. StackSize 3 gives x3 before the target, value
        // and name.
        if (effectItem.StackSize > 1) {
            effectLabel.SetDescriptor(string.Format("x{0} {1} {2} {3}",
                effectItem.StackSize,
                effectItem.Effect.TargetToString(),
                effectItem.Effect.ValueString,
                effectItem.Effect.DisplayName));
        }
        else {
            effectLabel.SetDescriptor(string.Format("{0} {1} {2}",
                effectItem.Effect.TargetToString(),
                effectItem.Effect.ValueString,
                effectItem.Effect.DisplayName));
        }                    
        // The tooltip is built from the entry's ExpireTime and is rewritten on each routine pass
        // along with the text.
        effectLabel.TooltipData.Text = effectItem.Effect.TooltipString(effectItem.ExpireTime);
    }

    void OnAttributeValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
    {
        // Ignores callbacks for attributes no longer tracked, such as after
        // ClearAttributeHandlers.
        if (!_handlers.ContainsKey(attribute)) {
            return;
        }

        UISectionItemIconText itemLbl = _handlers[attribute];
        UpdateNeedRow(itemLbl, attribute);
    }

    void OnEffectAdded(GDAttribute attribute, GDAttributeEffect effect, float expireTime)
    {
        // Instead of inserting one label, the section drops all subscriptions and labels and stops
        // the routine before refreshing.
        ClearAttributeHandlers();
        if(_updateEffectLabelsRoutine != null) {
            _updateEffectLabelsRoutine.Cancel();
            _updateEffectLabelsRoutine = null;
        }
        Refresh();
    }

    void OnEffectRemoved(GDAttribute attribute, GDAttributeEffect effect)
    {
        foreach (KeyValuePair<EffectItemData, UISectionItemIconText> kvp in _effectLabels)
        {
            // Effects are matched by reference; only the first match is removed, and the break
            // leaves the loop before the changed dictionary is enumerated again.
            if (kvp.Key.Effect == effect)
            {               
                RemoveItem(kvp.Value);
                _effectLabels.Remove(kvp.Key);
                break;
            }
        }
    }

    void ClearAttributeHandlers()
    {
        foreach (KeyValuePair<GDAttribute, UISectionItemIconText> kvp in _handlers)
        {
            kvp.Key.CBValueChanged -= OnAttributeValueChanged;
            kvp.Key.CBEffectAdded -= OnEffectAdded;
            kvp.Key.CBEffectRemoved -= OnEffectRemoved;
        }
        // Emptying both maps lets a following Build Add the same attributes and effects without
        // duplicate-key errors.
        _handlers.Clear();
        _effectLabels.Clear();
    }

    public override void Destroy()
    {             
        // Unsubscribing first stops attribute callbacks from reaching a destroyed section.
        ClearAttributeHandlers();
        if (_updateEffectLabelsRoutine != null)
        {
            _updateEffectLabelsRoutine.Cancel();
            _updateEffectLabelsRoutine = null;
        }
        base.Destroy();
    }
}
