/*
 * Connects a slider with a range of -1 to 1 to the camera manager's brightness. The slider value
 * is stored as text and parsed back when the setting is applied.
 */
using System;
using UnityEngine;
using MF;

public class GDGS_Brightness : GDGameSetting
{
    private UISectionItemSlider _slider;
    public GDGS_Brightness() {}

    public override void ApplySetting()
    {
        base.ApplySetting();
        float value = 0f; 
        // If CurrentValue does not parse as a float, the brightness is left unchanged.
        if(float.TryParse(CurrentValue, out value))
        {
            MF.Core.GM.CameraMgr.SetBrightness(value); 
        }
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        CurrentValue = _slider.Progress.value.ToString();
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _slider = sectionGroup.ParentWin.AddItem(UISectionItemType.Slider, sectionGroup) as UISectionItemSlider; 
        _slider.SetDescriptor(DisplayName);
        // The range is set before SetValue, so the stored value is placed within -1 to 1.
        _slider.Progress.minValue = -1f; 
        _slider.Progress.maxValue = 1f;
        _slider.SetValue(float.Parse(CurrentValue));
        
    }

}
