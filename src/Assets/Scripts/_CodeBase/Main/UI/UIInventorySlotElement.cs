/*
 * View for a single inventory slot showing an amount and an icon. The item overload also sets a
 * simple-text tooltip with the item's display name, and Clear blanks the amount and hides the
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIInventorySlotElement : UIElementBase
{
  public Text AmountText;
  public Image Icon;

  public void SetSlotInfo(GDItem item, int amount)
  {
    AmountText.text = amount.ToString();
    Icon.gameObject.SetActive(true);
    Icon.sprite = item.SpriteIcon;

    TooltipData.Type = ToolTipType.SimpleText;
    TooltipData.Text = item.DisplayName;
  }

  public void SetSlotInfo(int amount, Sprite iconSprite)
  {
    AmountText.text = amount.ToString();
    Icon.gameObject.SetActive(true);
    Icon.sprite = iconSprite;
  }

  public void Clear()
  {
    AmountText.text = string.Empty;
    Icon.gameObject.SetActive(false);
  }

  
}
