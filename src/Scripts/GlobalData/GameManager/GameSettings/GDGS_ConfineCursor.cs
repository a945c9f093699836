/*
 * Connects a toggle to Unity's cursor lock state, using Confined when the toggle is on and None
 * when it is off. The state is stored as bool text.
 */
using UnityEngine;
using MF;

public class GDGS_ConfineCursor : GDGameSetting 
{

    private UISectionItemToggle _toggleControl; 
    public GDGS_ConfineCursor() 
    {
        // Sets the inherited _applyOnAppFocus flag to true; no other setting in this document sets
        // it.
        _applyOnAppFocus = true; 
    }

    public override void ApplySetting()
    {
        base.ApplySetting();
        bool confined = true; 
        // If the stored text is not a bool, the cursor is confined by default.
        if(!bool.TryParse(CurrentValue, out confined))
        {
            confined = true; 
        }

        Cursor.lockState = confined == true ? CursorLockMode.Confined : CursorLockMode.None; 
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
        _toggleControl.toggle.isOn = bool.Parse(CurrentValue);
    } 
    

}
