/*
 * Mouse sensitivity setting: a slider from 200 to 1000 whose rounded value is stored as text and
 * applied as the facility camera's mouse rotation speed.
 */
using UnityEngine;
using MF.Core;

public class GDGS_MouseSensitivity : GDGameSetting
{
    private UISectionItemSlider _slider;

    public GDGS_MouseSensitivity()
    {

    }

    public override void ApplySetting()
    {
        base.ApplySetting();

        CameraManager camMgr = GameManager.Instance.CameraMgr;
        // Nothing is applied without a camera manager and a facility camera controller; the stored
        // value is kept for the next apply.
        if (camMgr != null)
        {
            if (camMgr.FacilityCamController != null)
            {
                GameManager.Instance.CameraMgr.FacilityCamController.MouseRotationSpeed = int.Parse(this.CurrentValue);
            }
        }
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        // Rounded to a whole number so that int.Parse in ApplySetting accepts it; 457.6 is stored
        // as "458".
        this.CurrentValue = Mathf.RoundToInt(_slider.Progress.value).ToString();
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);
        _slider = sectionGroup.ParentWin.AddItem(UISectionItemType.Slider, sectionGroup) as UISectionItemSlider;
        _slider.SetDescriptor(this.DisplayName);
        _slider.Progress.minValue = 200;
        _slider.Progress.maxValue = 1000;
        _slider.SetValue(float.Parse(this.CurrentValue));

    }
}
