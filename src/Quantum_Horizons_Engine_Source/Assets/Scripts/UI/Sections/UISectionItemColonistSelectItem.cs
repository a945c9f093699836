/*
 * Selectable colonist card with a name, a portrait and a frame image that switches between normal,
 * hover and selected sprites. Clicking flips the selection, plays a toggle sound and reports the
 * new state through CBSelectedChanged. The Selected property changes state and sprite silently.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UISectionItemColonistSelectItem : UISectionItem,
    IPointerClickHandler
{
    public Sprite NormalSprite;
    public Sprite HoverSprite;
    public Sprite SelectedSprite;

    public Image TargetSelectImage;

    public Text NameText;
    public RawImage ColonistPortrait;

    public System.Action<UISectionItemColonistSelectItem, bool> CBSelectedChanged;

    private bool _selected;

    public override void OnInit()
    {
        base.OnInit();
        TargetSelectImage.sprite = NormalSprite;
    }

    public override void SetDescriptor(string descriptor)
    {
        NameText.text = descriptor;
    }

    public void SetPortrait(RenderTexture texture)
    {
        ColonistPortrait.texture = texture;
    }

    /// <summary>
    /// Setting this from code plays no audio and does not raise CBSelectedChanged.
    /// </summary>
    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected = value;
            if (_selected)
            {
                TargetSelectImage.sprite = SelectedSprite;
            }
            else
            {
                TargetSelectImage.sprite = NormalSprite;
            }
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        // Hover feedback applies only while unselected, so the selected sprite is not overwritten.
        if (!_selected)
        {
            TargetSelectImage.sprite = HoverSprite;
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        if (!_selected)
        {
            TargetSelectImage.sprite = NormalSprite;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        _selected = !_selected;
        // On deselect the pointer is still over the card, so the hover sprite is shown instead of
        // the normal one.
        if (!_selected)
        {
            TargetSelectImage.sprite = HoverSprite;
        }
        else
        {
            TargetSelectImage.sprite = SelectedSprite;
        }

        GameManager.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_UIToggleClick");

        if (CBSelectedChanged != null)
        {
            CBSelectedChanged.Invoke(this, _selected);
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        CBSelectedChanged = null;
    }
}
