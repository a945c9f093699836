/*
 * Vertical sync toggle stored as "True" or "False" and applied as a vSyncCount of 1 or 0.
 */
using System;
using UnityEngine;
using MF.Core;

public class GDGS_VSync : GDGameSetting
{
    private UISectionItemToggle _toggleControl;

    public GDGS_VSync()
    {

    }


    public override void ApplySetting()
    {
        base.ApplySetting();
        bool useVSync;
        // Unparsable values fall back to vsync on, while Boolean.Parse in BuildControls throws on
        // them.
        if (!Boolean.TryParse(this.CurrentValue, out useVSync))
        {
            useVSync = true; // default
        }

        // A count of 1 waits for each vertical blank; 0 turns syncing off.
        QualitySettings.vSyncCount = (useVSync ? 1 : 0);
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
