/*
 * Drives one of four audio mixer volumes from a slider. BuildControls creates the slider and seeds
 * it from CurrentValue. ApplyControlValueToSetting reads the slider back into CurrentValue.
 * ApplySetting uses the "mixer_type" property to choose the mixer, then passes the parsed value to
 * the game manager's audio manager.
 */
using System;
using UnityEngine;
using MF;

public class GDGS_Audio : GDGameSetting
{
    private UISectionItemSlider _slider; 
    private string audioType;
    public GDGS_Audio(){}

    public override void ApplySetting()
    {
        base.ApplySetting();
        audioType = this.GetPropertyValue<string>("mixer_type");
        // A mixer_type other than master, ui, sfx or music matches no case, so no volume changes.
        switch(audioType){
            case "master":
            Singleton<GameManager>.Instance.AudioMgr.SetMasterVolume(float.Parse(CurrentValue));
            break;
            case "ui":
            Singleton<GameManager>.Instance.AudioMgr.SetUIVolume(float.Parse(CurrentValue));
            break;
            case "sfx":
            Singleton<GameManager>.Instance.AudioMgr.SetSFXVolume(float.Parse(CurrentValue));
            break;
            case "music":
            Singleton<GameManager>.Instance.AudioMgr.SetMusicVolume(float.Parse(CurrentValue));
            break;
        }
    }
    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        // The value is rounded to two decimals before it is stored as text, so a slider value of
        // 0.756 is saved as "0.76".
        CurrentValue = System.Math.Round(_slider.Progress.value, 2).ToString();
    }
    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);
        _slider = sectionGroup.ParentWin.AddItem(UISectionItemType.Slider, sectionGroup) as UISectionItemSlider; 
        _slider.SetDescriptor(DisplayName); 
        _slider.SetValue(float.Parse(CurrentValue));
    }


}
