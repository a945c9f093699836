/*
 * Wraps a Unity Dropdown and a label, keeping its own list of CustomDropDownOptionData so each
 * option can carry a string data key used for lookup and selection. OnInit forwards the dropdown's
 * value changes to CBValueChanged with the new index. SetSelectedOption can change the value
 * without raising that callback, and Destroy clears options, listeners and input focus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class UISectionItemDropdown : UISectionItem
{
    public TextMeshProUGUI LabelText;
    public Dropdown DropDown;

    public Action<UISectionItemDropdown, int> CBValueChanged;

    /// <summary>
    /// This list is the source of truth; the dropdown's own option list is rebuilt from it on every
    /// add.
    /// </summary>
    private List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();


    public override void OnInit()
    {
        base.OnInit();
        // Unity raises onValueChanged both for user picks and for code that sets value, which is
        // why SetSelectedOption detaches this listener.
        DropDown.onValueChanged.AddListener(OnValueChanged);
    }

    private void OnValueChanged(int idx)
    {
        if (CBValueChanged != null)
        {
            CBValueChanged(this, idx);   
        }
    }

    public override void SetDescriptor(string descriptor)
    {
        LabelText.text = descriptor;
    }

    public void ClearOptions()
    {
        DropDown.ClearOptions();
        options.Clear();
        DropDown.value = 0;
    }

    public void AddOption(string displayText, Sprite icon = null, string data = null)
    {
        // Each add clears and re-pushes the whole list, so adding n options sends 1 + 2 + … + n
        // entries to the dropdown.
        options.Add(new CustomDropDownOptionData(displayText, icon, data));

        DropDown.ClearOptions();
        DropDown.AddOptions(options);
    }

    public int OptionsCount
    {
        get { return DropDown.options.Count; }
    }

    public CustomDropDownOptionData GetSelectedOption()
    {
        // Reads by the dropdown's current index, so at least one option must exist; with none, the
        // index is out of range.
        return DropDown.options[DropDown.value] as CustomDropDownOptionData;
    }

    public void SetSelectedOption(int idx, bool ignoreCallback = false)
    {
        var tmp = DropDown.onValueChanged; // Hate this workaround. Would be nice if you could set a value without invoking change which is the normal behaviour of the UI. Every other UI control in unty has a "skipNotify = false" optional arg.
        if (ignoreCallback == true)
        {
            // Only this class's handler is detached, so CBValueChanged stays silent; any other
            // listener on onValueChanged still fires, and the handler is re-added afterwards so
            // later user picks notify again.
            DropDown.onValueChanged.RemoveListener(OnValueChanged);
        }
        DropDown.value = idx;
        if (ignoreCallback == true)
        {
            DropDown.onValueChanged.AddListener(OnValueChanged);
        }
    }

    public override void SetEnabled(bool enabled)
    {
        base.SetEnabled(enabled);
        DropDown.interactable = enabled;
    }

    public void SetSelectedOptionFromData(string data, bool ignoreCallback = false)
    {


        // The first option whose data equals the key is selected; with no match the selection is
        // left unchanged.
        for (int i = 0; i < options.Count; i++)
        {
            CustomDropDownOptionData option = GetOption(i);

            if (option != null)
            {
                if (option.data == data)
                {
                    SetSelectedOption(i, ignoreCallback);
                    break;
                }
            }
        }
    }

    public CustomDropDownOptionData GetOption(string dataId)
    {
        for (int i = 0; i < options.Count; i++)
        {
            CustomDropDownOptionData option = GetOption(i);


            if (option != null)
            {
                if (option.data == dataId)
                {
                    return option;
                }
            }
        }

        return null;
    }

    public CustomDropDownOptionData GetOption(int idx)
    {
        // Out-of-range indexes return null instead of throwing.
        if (idx < 0 || idx >= options.Count)
            return null;

        return options[idx] as CustomDropDownOptionData;
    }

    public override void Destroy()
    {
        base.Destroy();

        // Options are cleared and the popup hidden before listeners are removed.
        ClearOptions();
        DropDown.Hide();
        DropDown.onValueChanged.RemoveAllListeners();

        // If the dropdown still holds input focus, it is deselected.
        if (DropDown.gameObject != null && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == DropDown.gameObject)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }


}
