/*
 * Shows one progress meter per attribute of a colonist that is a need or is flagged for the UI,
 * and keeps each meter in step with its attribute. Build resolves the colonist once and keeps it
 * for later builds, then makes a meter per attribute and subscribes to that attribute's
 * value-change event. The _meters dictionary has two jobs: the change handler uses it to find a
 * meter, and ClearAttributeHandlers uses its keys to unsubscribe. That unsubscribe runs at the
 * start of every Build and in Destroy, so an attribute is never subscribed twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a colonist's attributes (needs and skills shown in the UI) as meters: current / max value,
/// with the attribute tooltip (its effects) on hover. Follows the attributes' changes.
/// </summary>
public class UISectionColonistAttributes : UISectionContainer
{
    GDColonist _colonist;
    /// <summary>
    /// Each attribute maps to its meter; the keys are also the exact set of attributes this section
    /// is subscribed to.
    /// </summary>
    Dictionary<GDAttribute, UISectionItemProgress> _meters;

    public UISectionColonistAttributes() { }

    public override void Build()
    {
        base.Build();

        // Unsubscribes from the previous build's attributes and empties the map before new meters
        // are made, so repeated builds neither stack handlers nor hit duplicate keys in Add.
        ClearAttributeHandlers();

        // The colonist is resolved only on the first build; later builds reuse it along with the
        // dictionary made here.
        if (_colonist == null)
        {
            _colonist = FindColonist();
            _meters = new Dictionary<GDAttribute, UISectionItemProgress>();
        }

        if (_colonist == null)
        {
            return;
        }

        foreach (GDAttribute attribute in _colonist.Attributes.List.Values)
        {
            // Attributes that are neither needs nor flagged for the UI get no meter and no
            // subscription.
            if (!attribute.IsNeed && !attribute.ShowUISection)
            {
                continue;
            }

            UISectionItemProgress meter = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
            meter.CustomData = attribute.Name;
            meter.SetDescriptor(attribute.DisplayName);
            meter.TooltipData.Type = ToolTipType.Attribute;
            meter.TooltipData.gameData = attribute;
            UpdateMeter(meter, attribute);

            attribute.CBValueChanged += OnAttributeValueChanged;
            _meters.Add(attribute, meter);
        }
    }

    /// <summary>
    /// Tries the data object as an entity component, then as a colonist entity, then as colonist
    /// data, and only then the hosting info window's entity. A component whose Parent is not a
    /// GDColonist returns null without trying the other routes.
    /// </summary>
    GDColonist FindColonist()
    {
        EntityComponent component = _dataObject as EntityComponent;
        if (component != null)
        {
            return component.Parent as GDColonist;
        }

        EColonist colonistEntity = _dataObject as EColonist;
        if (colonistEntity != null)
        {
            return colonistEntity.ColonistData;
        }

        if (_dataObject is GDColonist)
        {
            return _dataObject as GDColonist;
        }

        // no data given: the colonist of the window
        IGameDataInfoWindow infoWindow = _parentWin as IGameDataInfoWindow;
        if (infoWindow != null)
        {
            GameData entity = infoWindow.GetEntity();
            if (entity is EColonist)
            {
                return (entity as EColonist).ColonistData;
            }
            return entity as GDColonist;
        }

        return null;
    }

    void UpdateMeter(UISectionItemProgress meter, GDAttribute attribute)
    {
        // Current is rounded to one decimal and Max to a whole number, so Current 42.46 and Max
        // 99.7 show as "42.5/100".
        meter.SetInnerText(string.Format("{0}/{1}", Math.Round(attribute.Current, 1), Mathf.RoundToInt(attribute.Max)));
        meter.SetProgress(attribute.CurrentPercent);
        meter.TooltipData.Text = attribute.TooltipText;
    }

    /// <summary>
    /// The effect, target and value arguments are ignored; the meter is redrawn from the
    /// attribute's current state, and attributes without a meter are skipped.
    /// </summary>
    void OnAttributeValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
    {
        UISectionItemProgress meter;
        if (_meters != null && _meters.TryGetValue(attribute, out meter) && meter != null)
        {
            UpdateMeter(meter, attribute);
        }
    }

    void ClearAttributeHandlers()
    {
        if (_meters == null)
        {
            return;
        }

        foreach (GDAttribute attribute in _meters.Keys)
        {
            attribute.CBValueChanged -= OnAttributeValueChanged;
        }
        _meters.Clear();
    }

    public override void Destroy()
    {
        // Unsubscribes before the base teardown so no event reaches a destroyed meter.
        ClearAttributeHandlers();
        base.Destroy();
    }
}
