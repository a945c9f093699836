/*
 * Shows a colonist need as a fill bar taken from the attribute's current percent, and keeps it
 * live. Init subscribes to the attribute's value-change event. That event refreshes the tooltip on
 * every change but the fill only for Current or Rate changes. OnDestroy unsubscribes. A null
 * attribute hides the object instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIColonistNeedSmall : UIElementBase
{
    public Image Background;

    private GDAttribute _attribute;
    public UIColonistNeedSmall()
    {

    }

    public void Init(GDColonist c, GDAttribute attribute) {
        if (attribute == null) {
            this.gameObject.SetActive(false);
            return;
        }
        this.Background.fillAmount = attribute.CurrentPercent;

        if (attribute != null) {
            this._attribute = attribute;
            this.TooltipData.Type = ToolTipType.WordWrap;
            this.TooltipData.Text = attribute.TooltipText;

            attribute.CBValueChanged += OnAttributeValueChange;
        }
    }
    private void OnAttributeValueChange(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value) {
        if (target == Enums.EAttrEffectTarget.Current || target == Enums.EAttrEffectTarget.Rate) {
            this.Background.fillAmount = attribute.CurrentPercent;
        }
        this.TooltipData.Text = attribute.TooltipText;
    }

    public override void OnDestroy() {
        base.OnDestroy();
        if (this._attribute != null) {
            _attribute.CBValueChanged -= OnAttributeValueChange;
        }
    }
}
