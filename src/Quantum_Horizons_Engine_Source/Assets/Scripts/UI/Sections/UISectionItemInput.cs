/*
 * Labels a text field through SetDescriptor and returns whatever text the user typed through
 * InputValue.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A labelled text input field.
/// </summary>
public class UISectionItemInput : UISectionItem
{
    [Header("Input")]
    public TextMeshProUGUI Label;
    public InputField inputField;

    public override void SetDescriptor(string descriptor)
    {
        Label.text = descriptor;
    }

    public string InputValue()
    {
        return inputField.text;
    }
}
