using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base of every item placed in a UISectionContainer (text, buttons, progress bars, lists...).
/// An item is initialized once (Init calls OnInit), shows its TooltipData through the UIManager while
/// the pointer is over it, and is destroyed with Destroy.
/// </summary>
public class UISectionItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Section Item")]
    [Tooltip("Id used to find this item in a group (UISectionItemHGroup.GetItem, UIReorderableListItem.GetItem).")]
    public string ID;
    [Tooltip("Free data the owner of the item attaches to it (a data id, an index...).")]
    public string CustomData = string.Empty;
    [Tooltip("Tooltip shown while the pointer is over the item.")]
    public TooltipData TooltipData = new TooltipData();

    protected bool _enabled = true;
    protected bool _initialized = false;

    private bool _tooltipShown = false;

    /// <summary>
    /// Initializes the item once; call again after _initialized was reset (pooled items).
    /// </summary>
    public void Init()
    {
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        OnInit();
    }

    public virtual void OnInit()
    {
        // initialize your item in the class that inherits from this.
    }

    public virtual void SetDescriptor(string descriptor)
    {
        // show the descriptor in the class that inherits from this.
    }

    public virtual void SetColor(Color c)
    {
        // color the item in the class that inherits from this.
    }

    public virtual void SetHexColor(string hexColor)
    {
        SetColor(GenUtil.HexStrToColor(hexColor));
    }

    public virtual void SetEnabled(bool enabled)
    {
        _enabled = enabled;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        HideTooltip();
        gameObject.SetActive(false);
    }

    public virtual void Destroy()
    {
        HideTooltip();
        Destroy(gameObject);
    }

    public virtual void OnDestroy()
    {
        HideTooltip();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (TooltipData == null || TooltipData.Type == ToolTipType.NONE || string.IsNullOrEmpty(TooltipData.Text))
        {
            return;
        }

        if (MF.Core.GM.UIMgr != null)
        {
            _tooltipShown = MF.Core.GM.UIMgr.SetTooltipData(TooltipData);
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        HideTooltip();
    }

    private void HideTooltip()
    {
        if (!_tooltipShown)
        {
            return;
        }

        _tooltipShown = false;
        if (MF.Core.GM.UIMgr != null)
        {
            MF.Core.GM.UIMgr.SetTooltipData(null);
        }
    }
}
