/*
 * Shows the action bar for the selected surface vehicle on the planet map, with one button per
 * visible vehicle action plus health and power meters. Init registers for selection changes once,
 * and OnDestroy unregisters. Each selection change first detaches from the previous vehicle's
 * power attribute and destroyed event, then either rebuilds the bar for a new ESurfaceVehicle or
 * hides it. The bar listens to every action's start and completion. While one action runs, every
 * other button is disabled; when none runs, each button is enabled according to CanStartAction.
 */
using System;
using System.Collections.Generic;
using MF.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIFacMgrPMap_VehicleActionBar : MonoBehaviour
{
    public GameObject ActionButtonsContainer;
    public GameObject ActionButtonTemplate;
    public CanvasGroup CanvasGroup;

    public UISectionItemProgress Health;
    public UISectionItemProgress Power;

    private UIFacManagerSectionPlanetMap _mapInterface;
    private List<UIFacMgrPMap_VehicleActionButton> _actionButtons = new List<UIFacMgrPMap_VehicleActionButton>();

    private ESurfaceVehicle _activeVehicle;

    public void Init(UIFacManagerSectionPlanetMap mapInterface)
    {
        // Guarded so repeated Init calls do not register the selection callback again; later calls
        // only reset the meter labels and hide the bar.
        if (_mapInterface == null)
        {
            _mapInterface = mapInterface;
            GM.SelectionMgr.RegisterSelectionChangedCB(OnSelectedEntityChanged);
        }

        Power.TooltipData.Type = ToolTipType.WordWrap;
        Health.SetDescriptor(string.Empty);
        Health.SetInnerText("GDAttribute.va_health.name".Translate());
        Power.SetDescriptor(string.Empty);
        Power.SetInnerText("GDAttribute.va_powerstore.name".Translate());
        Hide();
    }

    public void OnDestroy()
    {
        GM.SelectionMgr.UnregisterSelectionChangedCB(OnSelectedEntityChanged);
    }

    public void Show()
    {
        CanvasGroup.alpha = 1;
        CanvasGroup.blocksRaycasts = true;
    }

    public void Hide()
    {
        CanvasGroup.alpha = 0;
        CanvasGroup.blocksRaycasts = false;
    }

    private void OnSelectedEntityChanged(GameEntity entity)
    {
        if (_activeVehicle != null && _activeVehicle.VehicleData != null)
        {
            // Unhooks from the vehicle being replaced before _activeVehicle is overwritten.
            _activeVehicle.VehicleData.Attributes["va_powerstore"].CBValueChanged -= OnPowerValueChanged;
            _activeVehicle.CBDestroyed -= OnVehicleDestroyed;
        }

        if (entity is ESurfaceVehicle)
        {
            _activeVehicle = entity as ESurfaceVehicle;
            _activeVehicle.CBDestroyed += OnVehicleDestroyed;

            BuildActionButtons();
            InitMeters();
            Show();
        }
        else
        {
            _activeVehicle = null;
            GM.UIMgr.SetTooltipData(null);
            Hide();
        }
    }

    private void OnVehicleDestroyed(GameData obj)
    {
        // Null takes the non-vehicle branch: the active vehicle is cleared, the tooltip reset and
        // the bar hidden.
        OnSelectedEntityChanged(null);
    }

    private void OnActionComplete(CVehicleAction action)
    {
        UpdateActionEnabledState();
    }

    private void OnActionStarted(CVehicleAction action)
    {
        UpdateActionEnabledState();
    }

    private void UpdateActionEnabledState()
    {
        if (_activeVehicle != null)
        {
            if (_activeVehicle.CurrentAction == null)
            {
                // Update text and button states
                foreach (var btn in _actionButtons)
                {
                    if (btn.Action == null)
                    {
                        continue;
                    }

                    btn.SetEnabled(btn.Action.CanStartAction());
                }
            }
            else     // One of the action buttons should only be enabled: The one that is doing the action
            {
                foreach (var btn in _actionButtons)
                {
                    if (btn.Action != _activeVehicle.CurrentAction)      // Don't change the state of the old action button
                    {
                        btn.SetEnabled(false);
                    }
                }
            }
        }
    }

    private void ClearActionButtons()
    {
        // The template lives inside the container, so it is moved out before DestroyChildren and
        // put back afterwards; otherwise it would be destroyed along with the clones.
        ActionButtonTemplate.transform.SetParent(null);
        foreach (var btn in _actionButtons)
        {
            btn.Action.CBActionStarted -= OnActionStarted;
            btn.Action.CBActionCompleted -= OnActionComplete;
            // The button's own Destroy drops its subscriptions to the action and the vehicle's
            // movement.
            btn.Destroy();
        }
        _actionButtons.Clear();
        GenUtil.DestroyChildren(ActionButtonsContainer.transform);
        ActionButtonTemplate.transform.SetParent(ActionButtonsContainer.transform);
    }

    private void InitMeters()
    {
        _activeVehicle.VehicleData.Attributes["va_powerstore"].CBValueChanged += OnPowerValueChanged;

        // Sets the meter right away instead of waiting for the first value change.
        UpdatePowerMeter(_activeVehicle.VehicleData.Attributes["va_powerstore"]);
    }

    private void OnPowerValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
    {
        UpdatePowerMeter(attribute);
    }


    private void UpdatePowerMeter(GDAttribute attribute)
    {
        Power.SetProgress(attribute.CurrentPercent);

        Power.TooltipData.Text = attribute.TooltipText;
    }


    private void BuildActionButtons()
    {
        ClearActionButtons();

        // With the template inactive, each Instantiate clone starts inactive and is switched on
        // only after its action is bound.
        ActionButtonTemplate.gameObject.SetActive(false);

        List<CVehicleAction> actions = _activeVehicle.FindComponents<CVehicleAction>();

        foreach (var action in actions)
        {
            if (!action.Visible())
            {
                continue;
            }

            var obj = Instantiate(ActionButtonTemplate, ActionButtonsContainer.transform);
            var btn = obj.GetComponent<UIFacMgrPMap_VehicleActionButton>();
            btn.Action = action;
            // Buttons start enabled; UpdateActionEnabledState after the loop disables those that
            // cannot start, or all but the running action's button.
            btn.SetEnabled(true);
            action.CBActionStarted += OnActionStarted;
            action.CBActionCompleted += OnActionComplete;
            obj.SetActive(true);
            _actionButtons.Add(btn);
        }

        UpdateActionEnabledState();
    }
}
