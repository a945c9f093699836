/*
 * Runs one toggle list row. SetData fills the icon, label, state and a data string, then
 * subscribes to the toggle. Each later toggle change is forwarded to CBValueChanged together with
 * this row, the new state and the data. SetValue can change the state without that callback, and
 * the background highlight follows the pointer.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIItemToggleListItem : UIElementBase
{
    public Image ItemIcon;
    public Image BackgroundHighlight;
    public TextMeshProUGUI Label;
    public Toggle Toggle;

    public string Data;

    public Action<UIItemToggleListItem, bool, string> CBValueChanged;

    public UIItemToggleListItem()
    {

    }

    public void SetData(Sprite icon, string text, bool toggleState, string data = "") {
        this.ItemIcon.sprite = icon;
        this.Label.text = text;
        // On a fresh row, isOn is set before the listener is added, so this initial state raises
        // no callback.
        this.Toggle.isOn = toggleState;
        this.Data = data;
        if (this.BackgroundHighlight != null) {
            this.BackgroundHighlight.gameObject.SetActive(false);
        }
        this.Toggle.onValueChanged.AddListener(this.OnToggleValueChanged);
    }

    public void SetValue(bool value, bool ignoreCallback = true) {
        if (ignoreCallback) {
            // Every listener on the toggle is removed, not only this row's, before isOn is set.
            // This keeps the change from reaching CBValueChanged, and the row's own listener is
            // added back afterwards.
            this.Toggle.onValueChanged.RemoveAllListeners();
        }
        this.Toggle.isOn = value;
        if (ignoreCallback) {
            this.Toggle.onValueChanged.AddListener(this.OnToggleValueChanged);
        }
    }

    private void OnToggleValueChanged(bool value) {
        if (this.CBValueChanged != null) {
            this.CBValueChanged(this, this.Toggle.isOn, this.Data);
        }
    }

    public void Destroy() {
        this.Toggle.onValueChanged.RemoveAllListeners();
        UnityEngine.Object.Destroy(this.gameObject);
    }

    public override void OnPointerEnter(PointerEventData eventData) {
        if (this.BackgroundHighlight != null) {
            this.BackgroundHighlight.gameObject.SetActive(true);
        }
    }

    public override void OnPointerExit(PointerEventData eventData) {
        if (this.BackgroundHighlight != null) {
            this.BackgroundHighlight.gameObject.SetActive(false);
        }
    }
}
