/*
 * Connects a toggle to edge scrolling on the facility camera, storing the state as bool text.
 */
using UnityEngine;
using MF;

public class GDGS_EdgeScroll : GDGameSetting
{
    private UISectionItemToggle _toggleControl; 
    public GDGS_EdgeScroll() {}

    public override void ApplySetting()
    {
        base.ApplySetting();
        bool value; 
        // If the stored text is not a bool, edge scrolling is enabled by default.
        if(!bool.TryParse(CurrentValue, out value))
        {
            value = true; 
        }
        

        // If no facility camera controller exists yet, nothing is applied.
        if(Singleton<GameManager>.Instance.CameraMgr.FacilityCamController != null)
        {
            Singleton<GameManager>.Instance.CameraMgr.FacilityCamController.EdgeScrollEnabled = value; 
        }
    }
        
    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        CurrentValue = _toggleControl.toggle.isOn.ToString();
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _toggleControl = sectionGroup.ParentWin.AddItem(UISectionItemType.Toggle, sectionGroup) as UISectionItemToggle; 
        _toggleControl.SetDescriptor(DisplayName);
        // bool.Parse throws here if CurrentValue is not a bool string.
        _toggleControl.toggle.isOn = bool.Parse(CurrentValue);
    }

    
}
