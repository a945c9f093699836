/*
 * Measurement unit setting stored as "i" for imperial or "m" for metric, chosen from a two-option
 * dropdown and passed to GameManager when applied.
 */
using UnityEngine;
using MF.Core;

public class GDGS_MeasureUnits : GDGameSetting
{

    private UISectionItemDropdown _unitTypeDropdown;

    public GDGS_MeasureUnits()
    {

    }


    public override void ApplySetting()
    {
        base.ApplySetting();

        // Any other value leaves the current unit unchanged.
        switch (CurrentValue)
        {
            case "i":
                GameManager.Instance.SetMeasureUnit(Enums.EMeasureUnit.Imperial);
                break;
            case "m":
                GameManager.Instance.SetMeasureUnit(Enums.EMeasureUnit.Metric);
                break;
        }
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        // Reads the selected option's code, not its translated label.
        this.CurrentValue = _unitTypeDropdown.GetSelectedOption().data;
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _unitTypeDropdown = sectionGroup.ParentWin.AddItem(UISectionItemType.Dropdown, sectionGroup) as UISectionItemDropdown;
        _unitTypeDropdown.SetDescriptor(this.DisplayName);

        _unitTypeDropdown.AddOption(ExtString.Translate("GDGS_MeasureUnits.measureunit.imperial"), null, "i");
        if (this.CurrentValue == "i")
        {
            // Indexes follow the order of AddOption calls, imperial 0 and metric 1, so each option
            // is selected only after it has been added.
            _unitTypeDropdown.SetSelectedOption(0, false);
        }

        _unitTypeDropdown.AddOption(ExtString.Translate("GDGS_MeasureUnits.measureunit.metric"), null, "m");
        if (this.CurrentValue == "m")
        {
            _unitTypeDropdown.SetSelectedOption(1, false);
        }

    }
}
