/*
 * Sets the spacer's height in two places: LayoutElement.minHeight, adding that component if it is
 * missing, and the RectTransform's height, keeping its width.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Empty vertical space between section items.
/// </summary>
public class UISectionItemSpacer : UISectionItem
{
    public void SetHeight(float height)
    {
        LayoutElement layout = GetComponent<LayoutElement>();
        if (layout == null)
        {
            layout = gameObject.AddComponent<LayoutElement>();
        }
        layout.minHeight = height;

        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            Vector2 size = rectTransform.sizeDelta;
            size.y = height;
            rectTransform.sizeDelta = size;
        }
    }
}
