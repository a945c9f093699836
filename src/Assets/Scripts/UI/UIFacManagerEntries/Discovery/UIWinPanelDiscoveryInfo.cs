/*
 * Fills the discovery detail panel with an item's icon, name and description; for null it sets the
 * canvas group alpha to 0, which makes the panel invisible.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWinPanelDiscoveryInfo : MonoBehaviour
{

    public CanvasGroup ContainerCanvasGroup;
    public Image HeaderIcon;
    public Text HeaderLabel;
    public Text DiscoveryText;


    public void SetDiscoveryData(GDDiscoveryItem item)
    {
        if (item == null)
        {
            ContainerCanvasGroup.alpha = 0;
            return;
        }
        ContainerCanvasGroup.alpha = 1;
        HeaderIcon.sprite = item.SpriteIcon;
        HeaderLabel.text = item.DisplayName;
        DiscoveryText.text = item.Description;
    }
}
