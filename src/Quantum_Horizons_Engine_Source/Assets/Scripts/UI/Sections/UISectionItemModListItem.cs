/*
 * Binds a GameMod to a list entry. SetModData shows the mod's name, author and preview and sets
 * the toggle from its Enabled flag; flipping the toggle writes straight back to the mod's Enabled,
 * and the select button reports the entry through CBItemClicked. Destroy clears the callback and
 * destroys both child controls.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An entry of the mod list: the mod's name, author and preview, a toggle that enables the mod,
/// and a button that selects it (CBItemClicked).
/// </summary>
public class UISectionItemModListItem : UISectionItem
{
    [Header("Mod List Item")]
    public TextMeshProUGUI ModNameText;
    public TextMeshProUGUI ModAuthorText;
    public RawImage PreviewImage;
    public UISectionItemToggle EnabledToggle;
    public UISectionItemButton SelectButton;

    public Action<UISectionItemModListItem> CBItemClicked;

    private GameMod _mod;

    public override void OnInit()
    {
        base.OnInit();

        SelectButton.Init();
        SelectButton.OnButtonClick += OnSelectButtonClicked;

        EnabledToggle.Init();
        EnabledToggle.OnValueChanged += OnEnabledToggleChanged;
    }

    public void SetModData(GameMod mod)
    {
        _mod = mod;

        ModNameText.text = _mod.DisplayName;
        ModAuthorText.text = _mod.Author;

        // Without a preview texture the image object is hidden instead of showing a blank.
        if (_mod.PreviewImage == null)
        {
            PreviewImage.gameObject.SetActive(false);
        }
        else
        {
            PreviewImage.gameObject.SetActive(true);
            PreviewImage.texture = _mod.PreviewImage;
        }

        EnabledToggle.SetValue(_mod.Enabled, true);
    }

    public GameMod Mod
    {
        get { return _mod; }
    }

    private void OnEnabledToggleChanged(UISectionItemToggle toggle)
    {
        // A toggle change before SetModData is ignored.
        if (_mod != null)
        {
            _mod.Enabled = toggle.toggle.isOn;
        }
    }

    private void OnSelectButtonClicked(UISectionItemButton button)
    {
        if (CBItemClicked != null)
        {
            CBItemClicked(this);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBItemClicked = null;
        SelectButton.Destroy();
        EnabledToggle.Destroy();
    }
}
