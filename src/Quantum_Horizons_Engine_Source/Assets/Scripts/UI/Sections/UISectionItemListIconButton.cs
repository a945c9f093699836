/*
 * Routes pointer clicks: a right click calls only CBRightClicked, a left click plays the click
 * sound and then calls CBClicked, and other buttons do nothing. While the item is disabled no
 * click is handled. Destroy clears both callbacks.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A list entry with an icon and a label, clicked with the left or the right mouse button,
/// and a marker for entries that are new (or flagged).
/// </summary>
public class UISectionItemListIconButton : UISectionItem, IPointerClickHandler
{
    [Header("List Icon Button")]
    public Image Icon;
    public TextMeshProUGUI Label;
    public GameObject NewIndicator;
    public AudioClip AudioButtonClick;

    public Action<UISectionItemListIconButton> CBClicked;
    public Action<UISectionItemListIconButton> CBRightClicked;

    public override void SetDescriptor(string descriptor)
    {
        Label.text = descriptor;
    }

    public void SetIcon(Sprite icon)
    {
        Icon.sprite = icon;
        // A null sprite hides the icon object instead of showing an empty image.
        Icon.gameObject.SetActive(icon != null);
    }

    public void SetNew(bool isNew)
    {
        // NewIndicator is optional; without one, SetNew does nothing.
        if (NewIndicator != null)
        {
            NewIndicator.SetActive(isNew);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!_enabled)
        {
            return;
        }

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            if (CBRightClicked != null)
            {
                CBRightClicked(this);
            }
            // Returning here keeps a right click from also playing the click sound.
            return;
        }

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            MF.Core.GM.AudioMgr.PlayUIOneShot(AudioButtonClick);
            if (CBClicked != null)
            {
                CBClicked(this);
            }
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBClicked = null;
        CBRightClicked = null;
    }
}
