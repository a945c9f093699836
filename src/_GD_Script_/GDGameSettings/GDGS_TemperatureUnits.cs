/*
 * Temperature unit setting with three codes, "f", "c" and "k" for Fahrenheit, Celsius and Kelvin,
 * picked from a dropdown and passed to GameManager when applied.
 */
using MF.Core;

public class GDGS_TemperatureUnits : GDGameSetting
{

    private UISectionItemDropdown _tempDropdown;

    public GDGS_TemperatureUnits()
    {

    }


    public override void ApplySetting()
    {
        base.ApplySetting();

        // Unknown codes are ignored and leave the current unit unchanged.
        switch (this.CurrentValue) 
        {
            case "f":
                GameManager.Instance.SetTemperatureUnit(Enums.ETempUnit.Fahrenheit);
                break;
            case "c":
                GameManager.Instance.SetTemperatureUnit(Enums.ETempUnit.Celcius);
                break;
            case "k":
                GameManager.Instance.SetTemperatureUnit(Enums.ETempUnit.Kelvin);
                break;
        }
    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();
        // Stores the option's code, not its translated label.
        this.CurrentValue = _tempDropdown.GetSelectedOption().data;
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _tempDropdown = sectionGroup.ParentWin.AddItem(UISectionItemType.Dropdown, sectionGroup) as UISectionItemDropdown;
        _tempDropdown.SetDescriptor(this.DisplayName);

        _tempDropdown.AddOption(ExtString.Translate("GDGS_TemperatureUnits.tempunit.f"), null, "f");
        if (this.CurrentValue == "f")
        {
            // Option indexes follow the order they are added (f is 0, c is 1, k is 2), so each
            // option is selected right after it exists; a value outside these three leaves nothing
            // selected.
            _tempDropdown.SetSelectedOption(0, false);
        }

        _tempDropdown.AddOption(ExtString.Translate("GDGS_TemperatureUnits.tempunit.c"), null, "c");
        if (this.CurrentValue == "c")
        {
            _tempDropdown.SetSelectedOption(1, false);
        }

        _tempDropdown.AddOption(ExtString.Translate("GDGS_TemperatureUnits.tempunit.k"), null, "k");
        if (this.CurrentValue == "k")
        {
            _tempDropdown.SetSelectedOption(2, false);
        }

    }
}
