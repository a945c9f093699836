using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A titled slider; owners set its range on Progress and listen to Progress.onValueChanged.
/// </summary>
public class UISectionItemSlider : UISectionItem
{
    [Header("Slider")]
    public TextMeshProUGUI Title;
    public Slider Progress;

    public override void SetDescriptor(string descriptor)
    {
        Title.text = descriptor;
    }

    /// <summary>
    /// Moves the slider without calling its value changed listeners.
    /// </summary>
    public void SetValue(float value)
    {
        Progress.SetValue(value);
    }
}
