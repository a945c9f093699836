/*
 * Meter widget with an icon and a label at each end and a gradient effect. Each setter skips its
 * element when that reference is unassigned, so layouts that lack an element can still use the
 * same calls.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using UnityEngine.UI;

public class UISectionItemGradientMeter : UISectionItem
{
    public Image IconLeft;
    public Image IconRight;
    public Text LabelLeft;
    public Text LabelRight;
    public Gradient2 Gradient;
    public GameObject Marker;
    
    /// <summary>
    /// Only the sprite is assigned; visibility is controlled separately by SetIconLeftActive.
    /// </summary>
    public void SetIconLeft(Sprite icon)
    {
        if (IconLeft != null)
        {
            IconLeft.sprite = icon;
        }
    }

    public void SetIconLeftActive(bool active)
    {
        if (IconLeft != null)
        {
            IconLeft.gameObject.SetActive(active);
        }
    }

    public void SetIconRight(Sprite icon)
    {
        if (IconRight != null)
        {
            IconRight.sprite = icon;
        }
    }

    public void SetIconRightActive(bool active)
    {
        if (IconRight != null)
        {
            IconRight.gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// The label text is shown exactly as given, with no translation lookup.
    /// </summary>
    public void SetLeftLabel(string labelTxt)
    {
        if (LabelLeft != null)
        {
            LabelLeft.text = labelTxt;
        }
    }
    
    public void SetRightLabel(string labelTxt)
    {
        if (LabelRight != null)
        {
            LabelRight.text = labelTxt;
        }
    }

    /// <summary>
    /// Hands the Unity Gradient to the Gradient2 effect component, which draws it as the meter's
    /// colour band.
    /// </summary>
    public void SetGradient(Gradient gradient)
    {
        if (Gradient != null)
        {
            Gradient.EffectGradient = gradient;
        }
    }
}
