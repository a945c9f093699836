/*
 * Offers the autosave interval as a dropdown with four entries: off, 10, 20 and 30. Each entry's
 * data string is what goes into CurrentValue. ApplySetting parses that string as an integer and
 * passes it to the save manager, where 0 stands for off.
 */
using UnityEngine;
using MF;

public class GDGS_AutoSaveTime : GDGameSetting 
{
    private UISectionItemDropdown _autosaveTimeDropdown; 


    public GDGS_AutoSaveTime() {}
    public override void ApplySetting() 
    {
        base.ApplySetting(); 
        
        int time = 0; 
        // If CurrentValue does not parse as an integer, the error is logged and the save manager's
        // interval stays as it was.
        if(int.TryParse(CurrentValue, out time))
        {
            MF.Core.GM.SaveGameMgr.SetAutoSaveTime(time); 
        }
        else 
        {
            Debug.LogError(this+ " :: Error Applying Setting Value. Can't parse '" + CurrentValue + "' to number"); 
        }
    }
    public override void ApplyControlValueToSetting()     
    {
        base.ApplyControlValueToSetting(); 
        CurrentValue = _autosaveTimeDropdown.GetSelectedOption().data; 
    }
    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _autosaveTimeDropdown = sectionGroup.ParentWin.AddItem(UISectionItemType.Dropdown, sectionGroup) as UISectionItemDropdown;
        _autosaveTimeDropdown.SetDescriptor( DisplayName); 
        _autosaveTimeDropdown.AddOption(ExtString.Translate("GDGS_AutoSaveTime.option.off"), null, "0"); 
        // The index given to SetSelectedOption must match the order in which the options are
        // added. If CurrentValue is none of "0", "10", "20" or "30", no option is explicitly
        // selected.
        if(CurrentValue == "0") { _autosaveTimeDropdown.SetSelectedOption(0); }

        _autosaveTimeDropdown.AddOption(ExtString.Translate("GDGS_AutoSaveTime.option.label", "10"), null, "10"); 
        if(CurrentValue == "10") { _autosaveTimeDropdown.SetSelectedOption(1); }

        _autosaveTimeDropdown.AddOption(ExtString.Translate("GDGS_AutoSaveTime.option.label", "20"), null, "20"); 
        if(CurrentValue == "20") { _autosaveTimeDropdown.SetSelectedOption(2); }

        _autosaveTimeDropdown.AddOption(ExtString.Translate("GDGS_AutoSaveTime.option.label", "30"), null, "30"); 
        if(CurrentValue == "30") { _autosaveTimeDropdown.SetSelectedOption(3); }
    }
    
}
