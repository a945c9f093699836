/*
 * A job role toggle item with a level label, a priority label and increase/decrease buttons. It
 * raises three callbacks: toggle change, increase priority and decrease priority. The priority
 * buttons are visible only while the toggle is on and the item is enabled. SetValue can change the
 * state without raising the toggle callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using UnityEngine.UI;

public class UICMJobRoleToggle : UISectionItem {

	public Toggle toggle;
	public Text levelLabel; 
	public Text priorityLabel; 
    public Button IncPriorityButton;
    public Button DecPriorityButton;

	/// <summary>
	/// Raised with this item whenever the Unity toggle's value changes through its listener.
	/// </summary>
	public System.Action<UICMJobRoleToggle> OnValueChanged; 
	public System.Action<UICMJobRoleToggle> CBIncPriority; 
	public System.Action<UICMJobRoleToggle> CBDecPriority; 

	public override void OnInit()
	{
		base.OnInit();
		toggle.onValueChanged.AddListener(OnToggleValueChanged);
        UpdatePriorityButtons();
	}

	/// <summary>
	/// With ignoreCallback, which is the default, every listener on the toggle is removed while
	/// isOn is set, so no change event fires. Afterwards only this item's own listener is re-added,
	/// and any other listeners are not restored.
	/// </summary>
	public void SetValue( bool value, bool ignoreCallback = true )
	{
		if( ignoreCallback ) {	
			toggle.onValueChanged.RemoveAllListeners();
		}
		toggle.isOn = value; 
        UpdatePriorityButtons();
		if( ignoreCallback ) {
			toggle.onValueChanged.AddListener(OnToggleValueChanged);
		}
	}

	/// <summary>
	/// Forwards to OnValueChanged when it is set, then shows or hides the priority buttons for the
	/// new state.
	/// </summary>
	void OnToggleValueChanged( bool value )
	{
		if (OnValueChanged != null)
        {
            OnValueChanged(this);
        }
        UpdatePriorityButtons();
	}

    void UpdatePriorityButtons()
    {
        if (toggle.isOn) {
            IncPriorityButton.gameObject.SetActive(true);
            DecPriorityButton.gameObject.SetActive(true);
        } else {
            IncPriorityButton.gameObject.SetActive(false);
            DecPriorityButton.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// The descriptor goes to the level label.
	/// </summary>
	public override void SetDescriptor(string descriptor){
		this.levelLabel.text = descriptor;
	}

	public void OnIncPriorityBtnClicked()
	{
		if (CBIncPriority != null)
        {
            CBIncPriority(this);
        }
	}
	public void OnDecPriorityBtnClicked()
	{
		if (CBDecPriority != null)
        {
            CBDecPriority(this);
        }
	}
	
	/// <summary>
	/// Disabled items skip the base hover behaviour.
	/// </summary>
	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (!_enabled)
			return; 

		base.OnPointerEnter(eventData);
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		// Base exit always runs, even when the item is disabled.
		base.OnPointerExit(eventData);
		if (!_enabled)
			return; 
	}

	/// <summary>
	/// Disabling hides both labels and both priority buttons and blocks the toggle. Enabling shows
	/// the buttons whatever the toggle state is.
	/// </summary>
	public override void SetEnabled(bool enabled)
	{
		base.SetEnabled(enabled);
		if (_enabled) {
			levelLabel.gameObject.SetActive(true);
			priorityLabel.gameObject.SetActive(true);
			toggle.interactable = true;
            IncPriorityButton.gameObject.SetActive(true);
            DecPriorityButton.gameObject.SetActive(true);
		}
		else {
			levelLabel.gameObject.SetActive(false);
			priorityLabel.gameObject.SetActive(false);
			toggle.interactable = false; 
            IncPriorityButton.gameObject.SetActive(false);
            DecPriorityButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Clears the toggle listeners and all three callbacks so no handler keeps a reference to this
	/// item.
	/// </summary>
	public override void Destroy()
	{
		base.Destroy();
		toggle.onValueChanged.RemoveAllListeners(); 
		OnValueChanged = null;
		CBDecPriority = null; 
		CBIncPriority = null; 
	}
}
