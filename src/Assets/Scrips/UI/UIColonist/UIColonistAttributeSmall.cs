/*
 * Shows a colonist attribute's current value rounded down to a whole number, so 7.9 shows 7, with
 * the attribute's tooltip word-wrapped.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIColonistAttributeSmall : UIElementBase
{
    public Text ValueText;

    public UIColonistAttributeSmall()
    {

    }

    public void Init(GDColonist c, GDAttribute attribute) {
        this.ValueText.text = Mathf.FloorToInt(attribute.Current).ToString();
        this.TooltipData.Type = ToolTipType.WordWrap;
        this.TooltipData.Text = attribute.TooltipText;
    }

}
