/*
 * Offers graphics quality as a three-entry dropdown whose data strings are "0", "1" and "2".
 * ApplySetting sends that one integer to two places: Unity's quality level and the camera
 * manager's post-process level.
 */
using UnityEngine;
using MF;

public class GDGS_GFXQuality : GDGameSetting
{
    private UISectionItemDropdown _qualityDropdown; 
    public GDGS_GFXQuality() {}
    

    public override void ApplySetting()
    {
        base.ApplySetting();
        int qSetting = 0; 
        
        // A value that is not an integer skips both calls without any log.
        if(int.TryParse(CurrentValue, out qSetting))
        {
            // The second argument asks Unity to also apply its expensive quality changes.
            QualitySettings.SetQualityLevel(int.Parse(CurrentValue), true);
            // The same integer is cast to the enum, so quality index 2 selects whichever
            // ECameraPostProcessLevel member has the value 2.
            Singleton<GameManager>.Instance.CameraMgr.SetPostProcessLevel((ECameraPostProcessLevel)qSetting);
        }
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        CurrentValue = _qualityDropdown.GetSelectedOption().data;
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _qualityDropdown = sectionGroup.ParentWin.AddItem(UISectionItemType.Dropdown, sectionGroup) as UISectionItemDropdown;
        _qualityDropdown.SetDescriptor( DisplayName); 
        _qualityDropdown.AddOption(ExtString.Translate("GDGS_GFXQuality.lowquality.name"), null, "0"); 
        // The selection index matches the order of AddOption calls, so "0" becomes option 0.
        if(CurrentValue == "0") { _qualityDropdown.SetSelectedOption(0); }
        
        _qualityDropdown.AddOption(ExtString.Translate("GDGS_GFXQuality.medquality.name"), null, "1"); 
        if(CurrentValue == "1") { _qualityDropdown.SetSelectedOption(1); }


        _qualityDropdown.AddOption(ExtString.Translate("GDGS_GFXQuality.highquality.name"), null, "2"); 
        if(CurrentValue == "2") { _qualityDropdown.SetSelectedOption(2); }

    }
}
