/*
 * Rebinds the input key named by the inputkey_id property. BuildControls adds a remap control for
 * that key, ApplyControlValueToSetting stores the chosen key code, and ApplySetting parses it back
 * to a KeyCode and assigns it.
 */
using System;
using UnityEngine;


public class GDGS_KeyRemap : GDGameSetting
{
    private UISectionItemKeyRemap _remapControl;


    public GDGS_KeyRemap()
    {

    }

    public override void ApplySetting()
    {
        base.ApplySetting();

        if (!String.IsNullOrEmpty(this.CurrentValue))
        {
            string inputKeyId = this.GetPropertyValue<string>("inputkey_id");
            // Enum.Parse accepts either a member name or the numeric text written by
            // ApplyControlValueToSetting; "32" parses to the KeyCode whose value is 32.
            KeyCode kc = (KeyCode)Enum.Parse(typeof(KeyCode), this.CurrentValue);
            GDInputKey inputKey = GameManager.Instance.InputMgr.GetInputKey(inputKeyId);
            if (inputKey != null)
            {
                inputKey.CurrentKeyCode = kc;
            }
        }
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        // Stored as the enum's integer value, not its name; this requires BuildControls to have
        // created the control.
        this.CurrentValue = ((int)_remapControl.CurrentKeyCode).ToString();
    }


    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        string inputKeyId = this.GetPropertyValue<string>("inputkey_id");

        GDInputKey inputKey = GameManager.Instance.InputMgr.GetInputKey(inputKeyId);
        if (inputKey == null)
        {
            Debug.LogError(this.ToString() + " :: Error Building Setting Controls. Invalid inputkey_id '" + inputKeyId + "'");
            return;
        }
        _remapControl = sectionGroup.ParentWin.AddItem(UISectionItemType.KeyRemap, sectionGroup) as UISectionItemKeyRemap;
        _remapControl.SetInputKey(inputKey);


    }
}
