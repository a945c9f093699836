/*
 * Sets a Slider, Toggle or InputField value without firing its change listeners. It swaps in an
 * empty event for the assignment and then puts the original event back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class UIEventSyncExtensions
{
    /// <summary>
    /// Each of these empty events is one shared instance reused by every call. This code adds no
    /// listeners to them, so the control's setter has nothing to invoke.
    /// </summary>
    private static Slider.SliderEvent emptySliderEvent = new Slider.SliderEvent();
    private static Toggle.ToggleEvent emptyToggleEvent = new Toggle.ToggleEvent();
    private static InputField.OnChangeEvent emptyInputFieldEvent = new InputField.OnChangeEvent();

    public static void SetValue(this Slider instance, float value)
    {
        Slider.SliderEvent originalValue = instance.onValueChanged;
        instance.onValueChanged = emptySliderEvent;
        // Slider applies its own range limits to the value as usual; only the notification is
        // suppressed.
        instance.value = value;
        instance.onValueChanged = originalValue;
    }

    public static void SetValue(this Toggle instance, bool value)
    {
        Toggle.ToggleEvent originalValue = instance.onValueChanged;
        instance.onValueChanged = emptyToggleEvent;
        instance.isOn = value;
        instance.onValueChanged = originalValue;
    }

    public static void SetValue( this InputField instance, string value)
    {
        InputField.OnChangeEvent originalValue = instance.onValueChanged;
        instance.onValueChanged = emptyInputFieldEvent;
        instance.text = value;
        // Restoring the original event keeps all existing listeners for later user edits.
        instance.onValueChanged = originalValue;
    }
}
