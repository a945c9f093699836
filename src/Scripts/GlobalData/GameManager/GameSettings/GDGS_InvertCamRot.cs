/*
 * Connects a toggle to inverted camera rotation on the facility camera, storing the state as bool
 * text.
 */
using UnityEngine;
using MF;

public class GDGS_InvertCamRot : GDGameSetting 
{
    private UISectionItemToggle _invertCamRot; 
    public GDGS_InvertCamRot() {}

    public override void ApplySetting()
    {
        base.ApplySetting();
        bool invRotation; 
        // If the stored text is not a bool, rotation is not inverted by default.
        if(!bool.TryParse(CurrentValue, out invRotation))
        {
            invRotation = false; 
        }

        // If no facility camera controller exists yet, nothing is applied.
        if(Singleton<GameManager>.Instance.CameraMgr.FacilityCamController != null)
        {
            Singleton<GameManager>.Instance.CameraMgr.FacilityCamController.InvertCameraRotation = invRotation;
        }
    }


    public override void ApplyControlValueToSetting()
    {
        CurrentValue = _invertCamRot.toggle.isOn.ToString();
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);
        _invertCamRot = sectionGroup.ParentWin.AddItem(UISectionItemType.Toggle, sectionGroup) as UISectionItemToggle; 
        _invertCamRot.SetDescriptor(DisplayName);
        _invertCamRot.toggle.isOn = bool.Parse(CurrentValue);
    }

   
}
