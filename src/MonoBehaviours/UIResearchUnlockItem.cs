/*
 * Shows one research unlock as an icon whose tooltip gives the unlocked item's display name.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIResearchUnlockItem : UIElementBase
{
    public Image Icon;

    public void SetItem(GameData gd)
    {
        Icon.sprite = gd.SpriteIcon;
        TooltipData.Type = ToolTipType.WordWrap;
        TooltipData.Text = gd.DisplayName;
    }
}
