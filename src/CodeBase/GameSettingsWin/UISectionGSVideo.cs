/*
 * Builds a video settings section with a resolution dropdown filled from the screen's resolutions,
 * a fullscreen toggle and a three-level quality dropdown, each set from the settings manager's
 * stored string values. ApplySettings writes the controls' current state back as strings, so Build
 * must run first.
 */
using UnityEngine;

public class UISectionGSVideo : UISectionContainer
{
	UISectionItemDropdown _resDropdown;
	UISectionItemToggle _fullscreen;
	UISectionItemDropdown _gfxQualityDropdown;

	/// <summary>
	/// Setting keys shared by Build and ApplySettings.
	/// </summary>
	string resSettingID = "gs_resolution";
	string fullscreenSettingID = "gs_fullscreen";
	string qualitySettingID = "gs_gfxquality";


	public UISectionGSVideo()
	{}

	public override void Build()
	{
		base.Build();

		_resDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_resDropdown.SetDescriptor(ExtString.Translate("uisecgsvideo.res.label"));

		Resolution[] diff = Screen.resolutions;
		foreach(Resolution res in diff)
		{
			_resDropdown.AddOption(res.ToString());
			// Matching is by the resolution's text form, so nothing is selected here when no entry
			// matches, and the last match wins if several do.
			if (res.ToString() == Singleton<GameManager>.Instance.SettingsMgr.GetSetting(resSettingID).CurrentValue)
			{
				// The option just added is the last one, so adding the third resolution selects
				// index 2.
				_resDropdown.SetSelectedOption(_resDropdown.OptionsCount - 1, true);
			}
		}

		_fullscreen = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
		_fullscreen.SetDescriptor(ExtString.Translate("uisecgsvideo.fullscreen.label"));
		// bool.Parse throws on stored text other than true or false; ApplySettings writes
		// bool.ToString, which reads back.
		_fullscreen.toggle.isOn = bool.Parse(Singleton<GameManager>.Instance.SettingsMgr.GetSetting(fullscreenSettingID).CurrentValue);

		_gfxQualityDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_gfxQualityDropdown.SetDescriptor(ExtString.Translate("uisecgsvideo.quality.label"));
		_gfxQualityDropdown.AddOption(ExtString.Translate("uisecgsvideo.qual_1.label"), null, "1");
		_gfxQualityDropdown.AddOption(ExtString.Translate("uisecgsvideo.qual_2.label"), null, "2");
		_gfxQualityDropdown.AddOption(ExtString.Translate("uisecgsvideo.qual_3.label"), null, "3");
		// the three options are the quality levels 0 to 2 of gs_gfxquality
		_gfxQualityDropdown.SetSelectedOption(int.Parse(Singleton<GameManager>.Instance.SettingsMgr.GetSetting(qualitySettingID).CurrentValue), true);
	}

	public void ApplySettings()
	{
		// The stored text is the resolution's ToString form, the same form Build compares against.
		string rez = _resDropdown.GetSelectedOption().text;
		bool fscreen = _fullscreen.toggle.isOn;

		Singleton<GameManager>.Instance.SettingsMgr.SetSettingValue(resSettingID, rez);
		Singleton<GameManager>.Instance.SettingsMgr.SetSettingValue(fullscreenSettingID, fscreen.ToString());
		// The dropdown's value, not the option values 1 to 3, is stored, which is what Build
		// parses back as the selected option.
		Singleton<GameManager>.Instance.SettingsMgr.SetSettingValue(qualitySettingID, _gfxQualityDropdown.DropDown.value.ToString());
	}
}
