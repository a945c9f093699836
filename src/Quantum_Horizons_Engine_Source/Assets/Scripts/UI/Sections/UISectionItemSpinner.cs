/*
 * Keeps a whole number between 0 and MaxValue and mirrors it into NumberInput. User input, from
 * the buttons or at the end of typing, goes through ChangeValue, which clamps, redraws and calls
 * CBValueChanged only when the clamped value differs. The Value and MaxValue setters clamp and
 * redraw without calling back. Typing that fails to parse, or that arrives while disabled, resets
 * the shown text to the current value.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A whole number chosen with - / + buttons or typed in, kept between 0 and MaxValue.
/// CBValueChanged is called when the user changes the value.
/// </summary>
public class UISectionItemSpinner : UISectionItem
{
    [Header("Spinner")]
    public Image Icon;
    public TextMeshProUGUI Label;
    public InputField NumberInput;
    public Button IncrementBtn;
    public Button DecrementBtn;

    public Action<UISectionItemSpinner, int> CBValueChanged;

    private int _value = 0;
    /// <summary>
    /// Defaults to int.MaxValue, so until a maximum is set only the lower bound of 0 applies; the
    /// check in OnIncrementClicked also keeps _value + 1 from overflowing.
    /// </summary>
    private int _maxValue = int.MaxValue;

    public override void OnInit()
    {
        base.OnInit();

        IncrementBtn.onClick.AddListener(OnIncrementClicked);
        DecrementBtn.onClick.AddListener(OnDecrementClicked);
        NumberInput.onEndEdit.AddListener(OnNumberInputEndEdit);
        UpdateNumberText();
    }

    /// <summary>
    /// The current value; setting it doesn't call CBValueChanged.
    /// </summary>
    public int Value
    {
        get { return _value; }
        set
        {
            _value = ClampValue(value);
            UpdateNumberText();
        }
    }

    public int MaxValue
    {
        get { return _maxValue; }
        set
        {
            // Negative maxima become 0. Reassigning Value re-clamps the current value: a value of
            // 7 becomes 5 when MaxValue is set to 5, with no callback.
            _maxValue = Mathf.Max(0, value);
            Value = _value;
        }
    }

    public override void SetDescriptor(string descriptor)
    {
        Label.text = descriptor;
    }

    public void SetIcon(Sprite icon)
    {
        Icon.sprite = icon;
        Icon.gameObject.SetActive(icon != null);
    }

    public void HideIcon()
    {
        Icon.gameObject.SetActive(false);
    }

    public void SetNumberInputWidth(float width)
    {
        LayoutElement layout = NumberInput.GetComponent<LayoutElement>();
        if (layout == null)
        {
            layout = NumberInput.gameObject.AddComponent<LayoutElement>();
        }
        layout.preferredWidth = width;
    }

    public override void SetEnabled(bool enabled)
    {
        base.SetEnabled(enabled);
        IncrementBtn.interactable = enabled;
        DecrementBtn.interactable = enabled;
    }

    public override void Destroy()
    {
        base.Destroy();

        CBValueChanged = null;
        IncrementBtn.onClick.RemoveAllListeners();
        DecrementBtn.onClick.RemoveAllListeners();
        NumberInput.onEndEdit.RemoveAllListeners();
    }

    private void OnIncrementClicked()
    {
        if (_enabled && _value < _maxValue)
        {
            ChangeValue(_value + 1);
        }
    }

    private void OnDecrementClicked()
    {
        if (_enabled && _value > 0)
        {
            ChangeValue(_value - 1);
        }
    }

    private void OnNumberInputEndEdit(string text)
    {
        int typedValue;
        // Text that is not a whole number, or is outside the int range, fails TryParse and leaves
        // the value as it was; a typed "-3" parses and is clamped to 0.
        if (_enabled && int.TryParse(text, out typedValue))
        {
            ChangeValue(typedValue);
        }
        else
        {
            UpdateNumberText();
        }
    }

    private void ChangeValue(int newValue)
    {
        newValue = ClampValue(newValue);
        // Compared after clamping: typing 50 with MaxValue 10 while the value is already 10 gives
        // no callback.
        bool changed = newValue != _value;
        _value = newValue;
        UpdateNumberText();

        if (changed && CBValueChanged != null)
        {
            CBValueChanged(this, _value);
        }
    }

    private int ClampValue(int value)
    {
        return Mathf.Clamp(value, 0, _maxValue);
    }

    private void UpdateNumberText()
    {
        if (NumberInput != null)
        {
            NumberInput.SetValue(_value.ToString());
        }
    }
}
