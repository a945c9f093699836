/*
 * Lists each quirk found among the effectors of a colonist's attributes once, colored as good or
 * bad, or shows "none". Build subscribes to effect added and removed events on every attribute,
 * not only those with quirks, so a quirk appearing anywhere triggers a Refresh. _watchedAttributes
 * records those subscriptions, and ClearAttributeHandlers removes them at the start of each Build
 * and in Destroy, so handlers never stack.
 */
using System.Collections.Generic;

/// <summary>
/// Lists the quirks of a colonist (the GDQuirk effects on its attributes), good ones and bad ones colored,
/// with each quirk's effect as its tooltip. Rebuilt when an effect is added to or removed from an attribute.
/// </summary>
public class UISectionColonistQuirks : UISectionContainer
{
    GDColonist _colonist;
    /// <summary>
    /// The attributes whose effect events this section is subscribed to.
    /// </summary>
    List<GDAttribute> _watchedAttributes;

    public UISectionColonistQuirks() { }

    public override void Build()
    {
        base.Build();

        // Drops the previous build's subscriptions before making new ones.
        ClearAttributeHandlers();

        if (_colonist == null)
        {
            EntityComponent component = _dataObject as EntityComponent;
            // Only two sources are accepted here: an entity component's parent or colonist data
            // itself.
            _colonist = component == null ? _dataObject as GDColonist : component.Parent as GDColonist;
            _watchedAttributes = new List<GDAttribute>();
        }

        if (_colonist == null)
        {
            return;
        }

        HashSet<string> shownQuirks = new HashSet<string>();
        foreach (GDAttribute attribute in _colonist.Attributes.List.Values)
        {
            // Every attribute is watched because a quirk may be added to any attribute later.
            attribute.CBEffectAdded += OnEffectAdded;
            attribute.CBEffectRemoved += OnEffectRemoved;
            _watchedAttributes.Add(attribute);

            foreach (EffectItemData effectItem in attribute.Effectors.Values)
            {
                GDQuirk quirk = effectItem.Effect as GDQuirk;
                // Quirks are matched by name, so a quirk that affects several attributes is listed
                // once.
                if (quirk == null || shownQuirks.Contains(quirk.Name))
                {
                    continue;
                }
                shownQuirks.Add(quirk.Name);

                UISectionItemIconText quirkLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                quirkLabel.CustomData = quirk.Name;
                quirkLabel.SetLeftIcon(quirk.SpriteIcon);
                quirkLabel.HideRightcon();
                quirkLabel.SetDescriptor(quirk.DisplayName);
                quirkLabel.SetColor(quirk.IsGoodEffect ? GColors.AttributePositiveColor : GColors.AttributeNegativeColor);
                quirkLabel.TooltipData.Type = ToolTipType.WordWrap;
                quirkLabel.TooltipData.Text = quirk.TooltipText;
            }
        }

        if (shownQuirks.Count == 0)
        {
            _parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(ExtString.Translate("uigen.none"));
        }
    }

    void OnEffectAdded(GDAttribute attribute, GDAttributeEffect effect, float expireTime)
    {
        // Effects that are not quirks do not trigger a rebuild.
        if (effect is GDQuirk)
        {
            Refresh();
        }
    }

    void OnEffectRemoved(GDAttribute attribute, GDAttributeEffect effect)
    {
        if (effect is GDQuirk)
        {
            Refresh();
        }
    }

    void ClearAttributeHandlers()
    {
        if (_watchedAttributes == null)
        {
            return;
        }

        foreach (GDAttribute attribute in _watchedAttributes)
        {
            attribute.CBEffectAdded -= OnEffectAdded;
            attribute.CBEffectRemoved -= OnEffectRemoved;
        }
        _watchedAttributes.Clear();
    }

    /// <summary>
    /// Removes every attribute subscription before the base teardown.
    /// </summary>
    public override void Destroy()
    {
        ClearAttributeHandlers();
        base.Destroy();
    }
}
