/*
 * Drives one vehicle action button on the planet map: it binds a CVehicleAction and mirrors its
 * progress in a fill image. The button sprite and icon alpha come from whether the action can
 * start, whether it is running, and whether the owning bar has enabled it. Assigning Action
 * subscribes to the action's start, completion and progress events and to the vehicle's
 * movement-complete and destroyed events; ClearAction removes the action and movement
 * subscriptions. Destroy must be called before the button is discarded so those subscriptions are
 * dropped. Clicking starts a ready action and stops one that is not ready.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

class UIFacMgrPMap_VehicleActionButton : UIElementBase, IPointerClickHandler
{
    public Image ButtonImage;
    public Image IconImage;
    public Image ProgressImage;
    public Sprite ButtonNormal;
    public Sprite ButtonHover;
    public Sprite ButtonDown;
    public Sprite ButtonDisabled;

    private float _progress;
    /// <summary>
    /// Set by the owning bar through SetEnabled. A button that is not enabled ignores clicks and
    /// never takes the ready look.
    /// </summary>
    private bool _enabled;

    private CVehicleAction _action;

    public void Destroy()
    {
        ClearAction();
        _action = null;
    }

    public CVehicleAction Action
    {
        get { return _action; }
        set
        {
            // Assigning the same action again does nothing, so its events are not subscribed
            // twice.
            if (_action != value)
            {
                InitAction(value);
            }
        }
    }

    private void InitAction(CVehicleAction action)
    {
        // Drops the old subscriptions first, so a reused button stops reacting to its previous
        // action.
        ClearAction();

        _action = action;
        _action.CBActionStarted += OnActionStarted;
        _action.CBActionCompleted += OnActionCompleted;
        _action.CBActionProgressChanged += OnProgressChanged;
        // When the vehicle finishes a path move, OnVehicleFinishedMovement runs UpdateState, which
        // reads CanStartAction again.
        _action.Parent.FindComponent<CNavAgent>().CBPathMoveComplete += OnVehicleFinishedMovement;
        _action.Parent.CBDestroyed += OnVehicleDestroyed;
        
        TooltipData.Type = ToolTipType.WordWrap;
        TooltipData.Text = _action.TooltipText;

        IconImage.sprite = _action.IconSprite;
        Progress = _action.Progress;

        UpdateState();
    }

    private void ClearAction()
    {
        if (_action != null)
        {
            _action.CBActionStarted -= OnActionStarted;
            _action.CBActionCompleted -= OnActionCompleted;
            _action.CBActionProgressChanged -= OnProgressChanged;
            if (_action.Parent != null)
            {
                _action.Parent.FindComponent<CNavAgent>().CBPathMoveComplete -= OnVehicleFinishedMovement;
            }
        }
    }

    private void OnProgressChanged(CVehicleAction action, float progress)
    {
        Progress = progress;
    }

    private void OnActionStarted(CVehicleAction action)
    {
        Progress = 0;
        UpdateState();
    }

    private void OnActionCompleted(CVehicleAction action)
    {
        Progress = 0;
        UpdateState();
    }

    private void OnVehicleFinishedMovement(CNavAgent nav)
    {
        UpdateState();
    }

    private void OnVehicleDestroyed(GameData obj)
    {
        ClearAction();
    }

    public float Progress
    {
        // The getter reads live progress from the action, so _progress only feeds the fill image.
        // With no action bound, the getter reports 0 and the setter does nothing.
        get { return _action == null ? 0 : _action.Progress; }
        set
        {
            if (_action != null)
            {
                _progress = value;
                ProgressImage.fillAmount = _progress;
            }
        }
    }

    public void SetEnabled(bool enable)
    {
        _enabled = enable;
        UpdateState();
    }

    private bool ActionReadyToStart
    {
        get { return (_action != null) && _action.CanStartAction(); }
    }

    public void UpdateState()
    {
        // There are three looks. Ready and enabled gives the normal sprite at full alpha; a
        // running action gives the hover sprite at full alpha; anything else gives the disabled
        // sprite with the icon at half alpha (0.5).
        if (ActionReadyToStart && _enabled)
        {
            ButtonImage.sprite = ButtonNormal;
            Color color = IconImage.color;
            color.a = 1;
            IconImage.color = color;
        }
        else
        {
            if (_action != null && _action.Running)
            {
                ButtonImage.sprite = ButtonHover;
                Color color = IconImage.color;
                color.a = 1;
                IconImage.color = color;
            }
            else
            {
                ButtonImage.sprite = ButtonDisabled;
                Color color = IconImage.color;
                color.a = 0.5f;
                IconImage.color = color;
            }
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        if (ActionReadyToStart && _enabled)
        {
            ButtonImage.sprite = ButtonHover;
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);

        if (ActionReadyToStart)
        {
            ButtonImage.sprite = ButtonNormal;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_action == null || !_enabled)
        {
            return;
        }

        if (ActionReadyToStart)
        {
            Action.StartAction();
        }
        else
        {
            // Any action that is not ready, such as one already running, is sent StopAction.
            Action.StopAction();
        }

        UpdateState();
    }
}
