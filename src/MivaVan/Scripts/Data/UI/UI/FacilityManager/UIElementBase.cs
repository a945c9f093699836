/*
 * Tracks pointer hover on a UI element and, once the pointer has rested on it longer than the
 * hover delay, hands its TooltipData to the UI manager. Update adds hover time only while the
 * enter handler has set the hovering flag. Leaving the element resets the timer and the shown flag
 * and clears the tooltip, so the next hover starts from zero.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIElementBase : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

    private float _ttHoverTime = 0.3f;

    float _hoverTimer;
    public TooltipData TooltipData;
    bool _ttShow;
    bool _hovering;

    [Tooltip("True: UI Element will follow the mouse cursor based on it's pivot")]
    public bool TrackCursor;

    public UIElementBase() {

    }

    public virtual void Update() {

        if (TrackCursor) {
            GetComponent<RectTransform>().position = Input.mousePosition;
        }

        if (_hovering) {
            _hoverTimer += Time.deltaTime;
            
        }

        HandleTooltipTimer();
    }

    public virtual void OnDestroy() {
        if(_ttShow) {
            Singleton<GameManager>.Instance.UIMgr.SetTooltipData(null);
        }
    }

    public bool Hovering {
        get { return _hovering; }
    }

    private void HandleTooltipTimer()
    {
        if (_ttShow)
        {
            return;
        }
        // Strictly greater than 0.3 s, and only once per hover, because _ttShow short-circuits the
        // method above; null data or type NONE never shows a tooltip.
        if (_hoverTimer > _ttHoverTime && TooltipData != null && TooltipData.Type != ToolTipType.NONE)
        {
            _ttShow = true;
            Singleton<GameManager>.Instance.UIMgr.SetTooltipData(TooltipData);
        }
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        _hovering = true;
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        _hovering = false;
        _hoverTimer = 0;
        _ttShow = false;
        Singleton<GameManager>.Instance.UIMgr.SetTooltipData(null);
    }
}
