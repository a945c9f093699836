using UnityEngine;

/// <summary>
/// Settings window with one section per settings category. Each setting adds its own controls to
/// its category's section.
/// </summary>
public class UIGameSettings : UISectionPanel
{
	// Use this for initialization
	void Start()
	{
		Init();
		Refresh();
		Show();
	}

	protected override void BuildSections()
	{
		base.BuildSections();

		SetHeaderText(ExtString.Translate("uiwin.settings.header"));

		// add each of the categories
		foreach (var kvp in Singleton<GameManager>.Instance.SettingsMgr.Settings)
		{
			// for each category, add its own section
			var secName = string.Format("uisecheader.setting_{0}", kvp.Key);
			// The section name is a language key built from the category key. For example,
			// category "audio" gives "uisecheader.setting_audio".
			UISectionSettingGroup secSetting = AddSection<UISectionSettingGroup>(secName, string.Empty, null, "UI/UISectionV2");
			foreach (var setting in kvp.Value)
			{
				setting.BuildControls(secSetting);
			}
		}
	}

	/// <summary>
	/// Settings are applied first and then saved.
	/// </summary>
	public void OnApplyBtnClicked()
	{
		Singleton<GameManager>.Instance.SettingsMgr.ApplySettings(true);

		// save the settings!
		Singleton<GameManager>.Instance.SettingsMgr.SaveSettings();
	}

	public void OnCloseBtnClicked()
	{
		Destroy();
	}
}
