/*
 * Builds an attribute tooltip as a section panel. SetToolTipData captures the attribute and calls
 * Init and Refresh. BuildSections adds one UITTSectionAttribute bound to that attribute, and its
 * Build writes the header, a current/max line and one colored line per effector.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

    public class UITooltipAttribute : UISectionPanel, ITooltip
    {
        GDAttribute _attribute;

        public void SetToolTipData(TooltipData data)
        {
            // Only the first GDAttribute received is kept; later calls, or data that is not a
            // GDAttribute, leave the tooltip as it is.
            if (_attribute == null && data.gameData is GDAttribute)
            {
                _attribute = data.gameData as GDAttribute;
                Init();
                Refresh();
            }
        }

        protected override void BuildSections()
        {
            // The attribute captured in SetToolTipData becomes the section's data object, which
            // UITTSectionAttribute.Build reads back by casting.
            AddSection<UITTSectionAttribute>(string.Empty, string.Empty, _attribute, "UI/UISectionV2");
        }
    }

    public class UITTSectionAttribute : UISectionContainer
    {
        public override void Build()
        {
            base.Build();

            GDAttribute attribute = _dataObject as GDAttribute;
            SetHeader(attribute.DisplayName);

            UISectionItem itemInfo = _parentWin.AddItem(UISectionItemType.Text, this);
            // Current is rounded to one decimal and Max to the nearest integer, so 7.46 of 9.6
            // reads "Current: 7.5/10".
            itemInfo.SetDescriptor(string.Format("Current: {0}/{1}", Math.Round(attribute.Current, 1), Mathf.RoundToInt(attribute.Max)));

            if (attribute.Effectors.Count == 0)
            {

            }
            else
            {
                // Each effector adds one text line showing its effect's display name followed by
                // its raw Value.
                foreach (EffectItemData effectItem in attribute.Effectors.Values)
                {
                    UISectionItem effectItemInfo = _parentWin.AddItem(UISectionItemType.Text, this);
                    effectItemInfo.SetDescriptor(string.Format("{0} {1}", effectItem.Effect.DisplayName, effectItem.Effect.Value));
                    // The positive or negative color follows the effect's IsGoodEffect flag rather
                    // than the sign of its Value.
                    if (effectItem.Effect.IsGoodEffect)
                    {
                        effectItemInfo.SetColor(GColors.AttributePositiveColor);
                    }
                    else
                    {
                        effectItemInfo.SetColor(GColors.AttributeNegativeColor);
                    }
                }
            }
        }
    }
