/*
 * A clickable story choice entry whose text comes from the descriptor and whose portrait can be
 * shown or hidden. Hovering swaps the background colour and portrait frame sprite and plays a
 * sound. Clicking plays another sound and passes the button to CBClicked. While disabled, hover
 * and click skip their effects, and disabling resets the visuals and greys the text.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using System;

using MF;
using UnityEngine;

public class UISectionItemStoryChoiceBtn : UISectionItem, IPointerClickHandler
{
    public TextMeshProUGUI ChoiceText;
    public GameObject PortraitContainer;
    public RawImage Portait;
    public Image PortraitBackground;
    public Image ButtonBackground;
    public Color NormalColor;
    public Color HoverColor;
    public Sprite PortraitBackgroundSpriteNormal;
    public Sprite PortraitBackgroundSpriteHover;
    public AudioClip AudioButtonEnter;
    public AudioClip AudioButtonClick;
    public Action<UISectionItemStoryChoiceBtn> CBClicked;

    /// <summary>
    /// Start from the normal colour so the first hover has a state to return from.
    /// </summary>
    public override void OnInit()
    {
        base.OnInit();
        if (ButtonBackground != null) 
        {
            ButtonBackground.color = NormalColor;
        }
    }

    /// <summary>
    /// Sets only the choice text; base.SetDescriptor is not called here.
    /// </summary>
    public override void SetDescriptor(string descriptor)
    {
        ChoiceText.text = descriptor;
    }

    public void ShowPortrait()
    {
        PortraitContainer.SetActive(true);
    }

    public void HidePortrait()
    {
        PortraitContainer.SetActive(false);
    }

    public override void SetEnabled(bool enabled)
    {
        base.SetEnabled(enabled);

        // Only the disabled case changes visuals: the hover look is reset and the text goes to a
        // 0.6 grey.
        if (!_enabled)
        {
            if (PortraitBackground != null)
            {
                PortraitBackground.sprite = PortraitBackgroundSpriteNormal;
            }
            if (ButtonBackground != null)
            {
                ButtonBackground.color = NormalColor;
            }

            ChoiceText.color = new Color(0.6f, 0.6f, 0.6f, 1f);
        }
    }

    public void SetPortraitImage(Texture image)
    {
        Portait.texture = image;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        // The base hover handling has already run; a disabled button only skips the highlight and
        // sound.
        if (!_enabled)
            return;

        if (ButtonBackground != null)
        {
            ButtonBackground.color = HoverColor;
        }

        if (PortraitBackground != null)
        {
            PortraitBackground.sprite = PortraitBackgroundSpriteHover;
        }
        MF.Core.GM.AudioMgr.PlayUIOneShot(AudioButtonEnter, 1f, 1f);
    }

    /// <summary>
    /// Restores the normal look whether or not the button is enabled.
    /// </summary>
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (PortraitBackground != null)
        {
            PortraitBackground.sprite = PortraitBackgroundSpriteNormal;
        }
        if (ButtonBackground != null)
        {
            ButtonBackground.color = NormalColor;
        }

    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!_enabled)
            return;

        MF.Core.GM.AudioMgr.PlayUIOneShot(AudioButtonClick, 1f, 1f);


        if (CBClicked != null)
            CBClicked(this);
    }




}
