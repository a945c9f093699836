/*
 * Stores a key binding: the default KeyCode comes from the integer key_code property, and the
 * current binding starts equal to it.
 */
using System;
using UnityEngine;

public class GDInputKey : GameData
{
    private KeyCode _defaultKeyCode;
    private KeyCode _currentKeyCode;
    public System.Action<GDInputKey> CBInputKeyChanged;
    
    public GDInputKey() : base() {}

    public override void OnLoaded()
    {
        base.OnLoaded();
        int keyCode = GetPropertyValue<int>("key_code");
        // The integer is cast directly to KeyCode, so it must match a KeyCode enum value.
        _defaultKeyCode = (KeyCode)keyCode;
        _currentKeyCode = _defaultKeyCode;
    }

    public override void Destroy()
    {
        base.Destroy();
        CBInputKeyChanged = null;
    }

    public KeyCode DefaultKeyCode => _defaultKeyCode;

    public KeyCode CurrentKeyCode
    {
        get
        {
            return _currentKeyCode;
        }
        set
        {
            // Listeners fire only when the binding actually changes; Destroy clears them.
            if(_currentKeyCode != value)
            {
                _currentKeyCode = value;
                CBInputKeyChanged?.Invoke(this);
            }
        }
    }
}
