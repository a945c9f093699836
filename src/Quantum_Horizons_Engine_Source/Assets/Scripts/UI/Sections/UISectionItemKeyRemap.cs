using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows an input key binding; clicking its key button waits for the next key pressed and takes it as the new key.
/// The new key is kept in CurrentKeyCode until the setting is applied.
/// </summary>
public class UISectionItemKeyRemap : UISectionItem
{
    [Header("Key Remap")]
    public TextMeshProUGUI Label;
    public UISectionItemButton KeyButton;

    private GDInputKey _inputKey;
    private KeyCode _currentKeyCode;
    private bool _waitingForKey = false;

    public override void OnInit()
    {
        base.OnInit();
        KeyButton.Init();
        KeyButton.OnButtonClick += OnKeyButtonClicked;
    }

    public KeyCode CurrentKeyCode
    {
        get { return _currentKeyCode; }
    }

    public void SetInputKey(GDInputKey inputKey)
    {
        _inputKey = inputKey;
        _currentKeyCode = _inputKey.CurrentKeyCode;
        _waitingForKey = false;
        Label.text = _inputKey.DisplayName;
        UpdateKeyText();
    }

    public override void SetDescriptor(string descriptor)
    {
        Label.text = descriptor;
    }

    private void OnKeyButtonClicked(UISectionItemButton button)
    {
        if (!_enabled || _inputKey == null)
        {
            return;
        }

        _waitingForKey = true;
        KeyButton.SetDescriptor("?");
    }

    private void Update()
    {
        if (!_waitingForKey)
        {
            return;
        }

        foreach (KeyCode keyCode in Enum.GetValues(typeof(KeyCode)))
        {
            if (keyCode == KeyCode.None || keyCode.ToString().StartsWith("Mouse"))
            {
                continue;
            }

            if (Input.GetKeyDown(keyCode))
            {
                // escape keeps the key as it was
                if (keyCode != KeyCode.Escape)
                {
                    _currentKeyCode = keyCode;
                }
                _waitingForKey = false;
                UpdateKeyText();
                return;
            }
        }
    }

    private void UpdateKeyText()
    {
        KeyButton.SetDescriptor(GLookup.KeyCodeToShortString(_currentKeyCode));
    }

    public override void Destroy()
    {
        base.Destroy();
        KeyButton.OnButtonClick -= OnKeyButtonClicked;
        _inputKey = null;
    }
}
