using MF.Core;

public class GDGS_Language : GDGameSetting
{

    private UISectionItemDropdown _dropdown;

    public GDGS_Language()
    {

    }


    public override void ApplySetting()
    {
        base.ApplySetting();
        GameManager.Instance.LanguageMgr.SetCurrentLanguage(this.CurrentValue);

    }

    public override void ApplyControlValueToSetting()
    {
        base.ApplyControlValueToSetting();

        if (_dropdown != null)
        {
            this.CurrentValue = _dropdown.GetSelectedOption().data;
        }
    }

    public override void BuildControls(UISectionSettingGroup sectionGroup)
    {
        base.BuildControls(sectionGroup);

        _dropdown = sectionGroup.ParentWin.AddItem(UISectionItemType.Dropdown, sectionGroup) as UISectionItemDropdown;
        _dropdown.SetDescriptor(this.DisplayName);

        foreach (GDGameLanguage l in GameManager.Instance.LanguageMgr.Languages)
        {
            _dropdown.AddOption(l.DisplayName, null, l.Name);
            if (this.CurrentValue == l.Name)
            {
                _dropdown.SetSelectedOptionFromData(l.Name, false);
            }
        }

        if (GameManager.Instance.GameMgr.Mode != GameMode.MainMenu)
        {
            _dropdown.SetEnabled(false);
        }
    }
}
