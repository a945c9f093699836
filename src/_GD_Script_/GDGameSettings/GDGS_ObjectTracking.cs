/*
 * Toggle setting stored as "True" or "False" that turns object tracking on or off for both the
 * facility and the planet camera controllers.
 */
using System;
using MF.Core;

public class GDGS_ObjectTracking : GDGameSetting
{
    private UISectionItemToggle _toggleControl;

    public GDGS_ObjectTracking()
    {

    }


    public override void ApplySetting()
    {
        base.ApplySetting();
        bool usingTracking;
        // An unparsable value falls back to off, while BuildControls uses Boolean.Parse, which
        // throws on such a value.
        if (!Boolean.TryParse(this.CurrentValue, out usingTracking)){
            usingTracking = false; // default
        }

        // Each controller is set only if it exists, so a missing one does not affect the other.
        if (GameManager.Instance.CameraMgr.FacilityCamController != null)
        {
            GameManager.Instance.CameraMgr.FacilityCamController.UseTrackObject = usingTracking;
        }       	    

        if (GameManager.Instance.CameraMgr.PlanetCamController != null)
        {
            GameManager.Instance.CameraMgr.PlanetCamController.UseTrackObject = usingTracking;
        }
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        this.CurrentValue = _toggleControl.toggle.isOn.ToString();
    }


    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);
        _toggleControl = sectionGroup.ParentWin.AddItem(UISectionItemType.Toggle, sectionGroup) as UISectionItemToggle;
        _toggleControl.SetDescriptor(this.DisplayName);
        _toggleControl.toggle.isOn = Boolean.Parse(this.CurrentValue);
    }
}
