/*
 * Text row with an optional icon on each side, inside a horizontal layout whose padding can be set
 * one side at a time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemIconText : UISectionItem
{
    public Image IconLeft, IconRight;
    public TextMeshProUGUI TextObject;
    public HorizontalLayoutGroup LayoutGroup;

    /// <summary>
    /// A descriptor that exists as a language key is translated; any other string is shown as
    /// literal text.
    /// </summary>
    public override void SetDescriptor(string descriptor)
    {
        base.SetDescriptor(descriptor);
        if (Singleton<GameManager>.Instance.LanguageMgr.GameStringExists(descriptor))
            TextObject.text = ExtString.Translate(descriptor);
        else
            TextObject.text = descriptor;
    }

    /// <summary>
    /// Only the text is tinted; the icons keep their colour.
    /// </summary>
    public override void SetColor(Color c)
    {
        TextObject.color = c;
    }

    /// <summary>
    /// Icons are shown or hidden by activating their GameObjects, and the horizontal layout leaves
    /// inactive children out of its arrangement.
    /// </summary>
    public void HideLeftIcon()
    {
        IconLeft.gameObject.SetActive(false);
    }
    
    public void ShowLeftIcon()
    {
        IconLeft.gameObject.SetActive(true);
    }
    
    public void HideRightcon()
    {
        IconRight.gameObject.SetActive(false);
    }
    
    public void ShowRightIcon()
    {
        IconRight.gameObject.SetActive(true);
    }

    public void SetLeftIcon(Sprite sprite)
    {
        IconLeft.sprite = sprite; 
    }
    
    public void SetRightIcon(Sprite sprite)
    {
        IconRight.sprite = sprite; 
    }

    /// <summary>
    /// Each padding setter changes one side and leaves the other three as they are.
    /// </summary>
    public void SetPaddingLeft(int padding)
    {
        LayoutGroup.padding.left = padding;
    }
    
    public void SetPaddingRight(int padding)
    {
        LayoutGroup.padding.right = padding;
    }
    
    public void SetPaddingTop(int padding)
    {
        LayoutGroup.padding.top = padding;
    }
    
    public void SetPaddingBottom(int padding)
    {
        LayoutGroup.padding.bottom = padding;
    }
    
}
