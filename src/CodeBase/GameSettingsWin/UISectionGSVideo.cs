/*
 * Builds the video settings section with three controls: a resolution dropdown listing every entry
 * in Screen.resolutions, a fullscreen toggle, and a graphics quality dropdown with three
 * translated options whose data is "1", "2" and "3". ApplySettings reads the chosen resolution
 * text and the toggle state and writes both as strings to the settings manager. Build must run
 * before ApplySettings, because ApplySettings reads the controls Build creates.
 */
using UnityEngine;

public class UISectionGSVideo : UISectionContainer
{
	UISectionItemDropdown _resDropdown;
	UISectionItemToggle _fullscreen;
	UISectionItemDropdown _gfxQualityDropdown;

	string resSettingID = "gs_resolution";
	string fullscreenSettingID = "gs_fullscreen";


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
			// Each option's text is the Resolution's ToString output, and ApplySettings stores
			// that same text as the setting value.
			_resDropdown.AddOption(res.ToString());
		}

		_fullscreen = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
		_fullscreen.SetDescriptor(ExtString.Translate("uisecgsvideo.fullscreen.label"));

		_gfxQualityDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_gfxQualityDropdown.SetDescriptor(ExtString.Translate("uisecgsvideo.quality.label"));
		_gfxQualityDropdown.AddOption(ExtString.Translate("uisecgsvideo.qual_1.label"), null, "1");
		_gfxQualityDropdown.AddOption(ExtString.Translate("uisecgsvideo.qual_2.label"), null, "2");
		_gfxQualityDropdown.AddOption(ExtString.Translate("uisecgsvideo.qual_3.label"), null, "3");
	}

	public void ApplySettings()
	{
		string rez = _resDropdown.GetSelectedOption().text;
		bool fscreen = _fullscreen.toggle.isOn;

		Singleton<GameManager>.Instance.SettingsMgr.SetSettingValue(resSettingID, rez);
		// The bool is stored in its string form, "True" or "False".
		Singleton<GameManager>.Instance.SettingsMgr.SetSettingValue(fullscreenSettingID, fscreen.ToString());
	}
}
