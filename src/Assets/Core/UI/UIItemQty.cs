/*
 * Shows an item's icon and a quantity, with a word-wrapped tooltip. SetItem sets both. SetQty
 * replaces the stored count and IncQty adds to it, and each of them rewrites the text.
 */
using MF;
using UnityEngine;
using UnityEngine.UI;

public class UIItemQty : UIElementBase
{
    public Text QtyText;
    public Image Icon;

    private int _qty;

    public UIItemQty()
    {

    }

    public void SetItem(GDItem item, int qty) {
        this._qty = qty;
        this.UpdateQtyText();
        this.Icon.sprite = item.SpriteIcon;
        this.TooltipData.Type = ToolTipType.WordWrap;
        // The tooltip shows the item name in bold, coloured with the rarity's hex colour, followed
        // by the description and the item type name on separate lines.
        this.TooltipData.Text = string.Format("<b><color={0}>{1}</color></b>\n{2}\n{3}", item.Rarity.HexColor, 
                                                                                         item.DisplayName, 
                                                                                         item.Description, 
                                                                                         item.ItemType.DisplayName);
    }

    private void UpdateQtyText() {
        this.QtyText.text = this._qty.ToString();
    }

    public void SetQty(int qty) {
        this._qty = qty;
        this.UpdateQtyText();
    }

    public void IncQty(int qty) {
        this._qty += qty;
        this.UpdateQtyText();
    }

}
