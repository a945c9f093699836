/*
 * Wraps a Unity Toggle with a text label. A change from the user plays a click sound, clears the
 * EventSystem selection and invokes OnValueChanged with this item. OnInit attaches the handler, so
 * changes are reported only after it has run. SetValue sets the state from code and, by default,
 * raises no callback.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISectionItemToggle : UISectionItem
{


    public Toggle                   toggle;
    public TMPro.TextMeshProUGUI    label;

    public Action<UISectionItemToggle> OnValueChanged;

    public override void OnInit()
    {
        base.OnInit();

        toggle.onValueChanged.AddListener(OnToggleValueChanged);
    }


    public void SetValue(bool value, bool ignoreCallback = true)
    {
        // All listeners are removed while isOn is set, not just this item's. Afterwards only
        // OnToggleValueChanged is added back, so any other listener on the toggle is lost.
        if(ignoreCallback)
        {
            toggle.onValueChanged.RemoveAllListeners();
        }

        toggle.isOn = value;

        if(ignoreCallback)
        {
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }
    }
    
    
    
    private void OnToggleValueChanged(bool value)
    {
        Singleton<GameManager>.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_UIToggleClick");
        // Deselects the toggle so it does not keep focus after the click.
        EventSystem.current.SetSelectedGameObject(null);

        OnValueChanged?.Invoke(this);
    }


    public override void SetDescriptor(string descriptor)
    {
        label.text = descriptor;
    }


    public override void Destroy()
    {
        base.Destroy();
        toggle.onValueChanged.RemoveAllListeners();
        OnValueChanged = null;
    }
}
