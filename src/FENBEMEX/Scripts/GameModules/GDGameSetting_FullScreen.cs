/*
 * Maps a toggle to Screen.fullScreen, storing the state as the text form of a bool ("True" or
 * "False"), which is read back from the toggle.
 */
using UnityEngine;

public class GDGS_FullScreen : GDGameSetting
{
   
    private UISectionItemToggle _fullscreen; 
    public GDGS_FullScreen() {}
    public override void ApplySetting()
    {
        base.ApplySetting();
        bool fullscreen = false; 

        // If the stored text is not a bool, the error is logged and the screen mode is left
        // unchanged.
        if(!bool.TryParse(CurrentValue, out fullscreen))
        {
            Debug.LogError("Error Parsing Fullscreen value: " + DefaultValue);
            return; 
        }

        Screen.fullScreen = bool.Parse(CurrentValue);
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        CurrentValue = _fullscreen.toggle.isOn.ToString();
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);
        _fullscreen = sectionGroup.ParentWin.AddItem(UISectionItemType.Toggle, sectionGroup) as UISectionItemToggle; 
        _fullscreen.SetDescriptor(DisplayName);
        // bool.Parse throws a FormatException here if CurrentValue is not a bool string.
        _fullscreen.toggle.isOn = bool.Parse(CurrentValue);

    }
    
}
