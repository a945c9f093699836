/*
 * Connects a slider with a range of 1 to 20 to the facility camera's move speed, storing the value
 * as a whole-number string.
 */
using System;
using UnityEngine;
using MF;

public class GDGS_CameraMoveSpeed : GDGameSetting
{
    private UISectionItemSlider _slider;
    public GDGS_CameraMoveSpeed() 
    {

    }

    public override void ApplySetting()
    {
        base.ApplySetting();
        var cam = Singleton<GameManager>.Instance.CameraMgr; 
        
        // With no camera manager or facility camera controller, nothing is applied.
        if(cam != null && cam.FacilityCamController != null)
        {
            // int.Parse throws if CurrentValue is not an integer string.
            Singleton<GameManager>.Instance.CameraMgr.FacilityCamController.CameraMoveSpeed = int.Parse(CurrentValue);
        }
    }

    

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        // Rounding keeps the stored value parseable by int.Parse in ApplySetting; for example, 7.6
        // is stored as "8".
        CurrentValue = Mathf.RoundToInt(_slider.Progress.value).ToString();
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _slider = sectionGroup.ParentWin.AddItem(UISectionItemType.Slider, sectionGroup) as UISectionItemSlider; 
        _slider.SetDescriptor(DisplayName);
        _slider.Progress.minValue = 1; 
        _slider.Progress.maxValue = 20;
        _slider.SetValue(float.Parse(CurrentValue));
        
    }

}
