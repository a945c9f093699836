using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A progress bar with a title above it and a text inside it.
/// </summary>
public class UISectionItemProgress : UISectionItem
{
    [Header("Progress")]
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI InnerText;
    public Slider Progress;
    public Image FillImage;

    public override void SetDescriptor(string descriptor)
    {
        if (TitleText == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(descriptor))
        {
            TitleText.gameObject.SetActive(false);
        }
        else
        {
            TitleText.gameObject.SetActive(true);
            TitleText.text = descriptor;
        }
    }

    public void HideTitle()
    {
        if (TitleText != null)
        {
            TitleText.gameObject.SetActive(false);
        }
    }

    public void SetInnerText(string text)
    {
        if (InnerText != null)
        {
            InnerText.text = text;
        }
    }

    /// <summary>
    /// Sets the bar's value (0 to 1 unless the slider's range was changed).
    /// </summary>
    public void SetProgress(float progress)
    {
        Progress.value = progress;
    }

    public override void SetColor(Color c)
    {
        if (FillImage != null)
        {
            FillImage.color = c;
        }
    }
}
