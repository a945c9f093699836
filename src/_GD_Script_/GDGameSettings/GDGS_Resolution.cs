/*
 * Screen resolution setting. The dropdown lists Screen.resolutions and uses each entry's ToString
 * text as both the label and the stored value. ApplySetting parses the width and height back out
 * of that text.
 */
using System;
using UnityEngine;
using MF.Core;

public class GDGS_Resolution : GDGameSetting
{
    private UISectionItemDropdown _resDropdown;



    public GDGS_Resolution()
    {

    }


    public override void ApplySetting()
    {
        base.ApplySetting();

        int w = 0, h = 0;
        // Expects text like "1920 x 1080 @ 60Hz": splitting on '@' and then 'x' gives "1920 " and
        // " 1080 ", which TryParse accepts because surrounding spaces are allowed.
        string[] parts = this.CurrentValue.Split('@');
        string[] ele = parts[0].Split('x');
        if (!Int32.TryParse(ele[0], out w)) Debug.LogError("Error Parsing Resolution Width");
        if (!Int32.TryParse(ele[1], out h)) Debug.LogError("Error Parsing Resolution Height");


        // A failed parse is logged and leaves that dimension at 0; the current full-screen state
        // is kept.
        Screen.SetResolution(w, h, Screen.fullScreen);

    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        if (_resDropdown != null)
        {
            this.CurrentValue = _resDropdown.GetSelectedOption().data;
        }
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _resDropdown = sectionGroup.ParentWin.AddItem(UISectionItemType.Dropdown, sectionGroup) as UISectionItemDropdown;
        _resDropdown.SetDescriptor(this.DisplayName);
        int i = 0;
        foreach (Resolution r in Screen.resolutions)
        {
            _resDropdown.AddOption(r.ToString(), null, r.ToString());
            if (this.CurrentValue == r.ToString())
            {
                _resDropdown.SetSelectedOption(i, false);
            }
            i++;
        }
    }
}
