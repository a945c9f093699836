/*
 * A small icon control with a quantity label and an optional outline, used for item entries such
 * as recipe ingredients. Its button reports clicks through CBButtonClicked together with the
 * control's CustomData. UpdateAvailabilityOutline colours the outline and dims the icon according
 * to whether the world holds enough of an item.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UISectionItemEntityItemQty : UISectionItem
{
    public TextMeshProUGUI QtyText;
    public Image IconSprite;
    public Button button;
    public Image OutlineImage;

    public Action<UISectionItemEntityItemQty, string> CBButtonClicked;


    public override void OnInit()
    {
        base.OnInit();

        // The outline starts hidden; ShowOutline must be called to display it.
        if (OutlineImage != null)
            OutlineImage.enabled = false;

        TooltipData.Type = ToolTipType.SimpleText;
        
        // The lambda reads CustomData when clicked, so a value set after OnInit is still the one
        // reported.
        button.onClick.AddListener(
            () => { OnBtnClicked(this.CustomData); });
    }

    public override void Destroy()
    {
        base.Destroy();

        CBButtonClicked = null;
    }

    private void OnBtnClicked(string data)
    {
        if (CBButtonClicked != null)
        {
            CBButtonClicked(this, data);
        }
    }

    public override void SetDescriptor(string descriptor)
    {
        QtyText.text = descriptor;
    }

    public void SetIcon(Sprite Icon)
    {
        IconSprite.sprite = Icon;
    }

    public void ShowOutline()
    {
        OutlineImage.enabled = true;
    }

    public void HideOutline()
    {
        OutlineImage.enabled = false;
    }

    public void SetOutlineColor(Color c)
    {
        OutlineImage.color = c;
    }

    public void UpdateAvailabilityOutline(string itemID, int reqItemCount)
    {
        // With the required count available the icon is full white; otherwise it is dimmed.
        if (Singleton<GameManager>.Instance.InventoryMgr.ItemExistsInWorld(itemID, reqItemCount))
        {
            SetOutlineColor(GColors.HasItemOutlineColor);
            IconSprite.color = Color.white;
        }
        else
        {
            SetOutlineColor(GColors.HasNotItemOutlineColor);
            // White times 0.75 also scales alpha, giving (0.75, 0.75, 0.75, 0.75).
            IconSprite.color = Color.white * 0.75f;
        }

    }

}
