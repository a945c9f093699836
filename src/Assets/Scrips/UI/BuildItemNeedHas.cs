/*
 * Shows an item icon with the needed and held amounts as text. UpdateHasAmount rewrites only the
 * held amount and does nothing if that text field is unset.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildItemNeedHas : MonoBehaviour
{
    public Image ItemIcon;

    public Text HasAmtText;
    public Text NeedsAmtText;
    public BuildItemNeedHas()
    {

    }

    public void InitData(int needAmt, int hasAmt, Sprite icon) {
        this.NeedsAmtText.text = needAmt.ToString();
        this.HasAmtText.text = hasAmt.ToString();
        this.ItemIcon.sprite = icon;
    }

    public void UpdateHasAmount(int amt) {
        if (this.HasAmtText == null) {
            return;
        }
        this.HasAmtText.text = amt.ToString();
    }
}
