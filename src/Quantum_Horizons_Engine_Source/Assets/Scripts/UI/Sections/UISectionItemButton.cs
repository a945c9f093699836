/*
 * Generic clickable row that wraps a UI Button, with optional legacy and TextMeshPro labels, an
 * icon and a style highlight. Start wires the Button's onClick to OnBtnClick, which plays a click
 * sound, raises OnButtonClick and clears the EventSystem selection. Hovering plays a sound only
 * while the button is interactable. OnInit hides the icon and applies the Style set in the
 * inspector, and Destroy removes both the delegate and every onClick listener.
 */
using System;
using MF;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISectionItemButton : UISectionItem
{
    public enum EButtonStyle
    {
        Normal,
        Primary,
        Danger,
        Warning,
        Info
    }

    [Header("Button")]
    public Text ButtonText;
    public TextMeshProUGUI ButtonTextMesh;
    public Button button;
    public Image buttonImage;
    public Image buttonIcon;
    public Image buttonHighlightImage;
    public EButtonStyle Style;

    public AudioClip AudioButtonEnter;
    public AudioClip AudioButtonClick;

    public System.Action<UISectionItemButton> OnButtonClick;

    void Start()
    {
        if(button != null)
        {
            // Registered in Start, so clicks reach OnBtnClick only after the component has
            // started; Destroy removes this listener.
            button.onClick.AddListener(() =>
            {
                OnBtnClick();
            });
        }
    }

    public override void OnInit()
    {
        base.OnInit();

        // The icon starts hidden until a caller supplies a sprite through SetIcon.
        SetIcon(null);
        SetStyle(Style);
    }

    public override void SetDescriptor(string descriptor)
    {
        if (ButtonText != null)
        {
            ButtonText.text = descriptor;
        }

        if(ButtonTextMesh != null)
        {
            ButtonTextMesh.text = descriptor;
        }
    }

    public override void SetColor(Color c)
    {
        buttonImage.color = c;
    }

    public void SetStyle(EButtonStyle style)
    {
        // Buttons without a highlight image ignore styles entirely.
        if (buttonHighlightImage == null)
        {
            return;
        }

        switch (style)
        {
            // Normal hides the highlight; every other style shows it, tinted with that style's
            // GColors colour.
            case EButtonStyle.Normal:
                buttonHighlightImage.gameObject.SetActive(false);
                break;
            case EButtonStyle.Primary:
                buttonHighlightImage.gameObject.SetActive(true);
                buttonHighlightImage.color = GColors.ButtonStyleColorPrimary;
                break;
            case EButtonStyle.Danger:
                buttonHighlightImage.gameObject.SetActive(true);
                buttonHighlightImage.color = GColors.ButtonStyleColorDanger;
                break;
            case EButtonStyle.Warning:
                buttonHighlightImage.gameObject.SetActive(true);
                buttonHighlightImage.color = GColors.ButtonStyleColorWarning;
                break;
            case EButtonStyle.Info:
                buttonHighlightImage.gameObject.SetActive(true);
                buttonHighlightImage.color = GColors.ButtonStyleColorInfo;
                break;
        }
    }

    public override void SetEnabled(bool enabled)
    {
        base.SetEnabled(enabled);
        // Besides the base state, interactable also gates the hover sound in OnPointerEnter.
        button.interactable = enabled;
    }

    public void SetIcon(Sprite icon)
    {
        if(buttonIcon == null)
        {
            return;
        }

        buttonIcon.sprite = icon;
        // A null sprite hides the icon object so no blank image is drawn; any sprite shows it
        // again.
        if(icon == null)
        {
            buttonIcon.gameObject.SetActive(false);
        }
        else
        {
            buttonIcon.gameObject.SetActive(true);
        }
    }

    public void SetIconColor(Color c)
    {
        if(buttonIcon == null)
        {
            return;
        }

        buttonIcon.color = c;
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        if(button != null && button.interactable)
        {
            MF.Core.GM.AudioMgr.PlayUIOneShot(AudioButtonEnter);
        }
    }

    public void OnBtnClick()
    {
        MF.Core.GM.AudioMgr.PlayUIOneShot(AudioButtonClick);

        OnButtonClick?.Invoke(this);

        // Clearing the selected object stops the button from remaining the EventSystem's selection
        // after a click.
        EventSystem.current.SetSelectedGameObject(null);
    }

    public override void Destroy()
    {
        base.Destroy();

        OnButtonClick = null;
        // This also removes the listener added in Start, so the Button no longer calls OnBtnClick.
        button.onClick.RemoveAllListeners();
    }
}
