/*
 * Builds a tabbed settings window with one tab per settings category from the settings manager.
 * Each tab holds a header-less section into which every setting builds its own controls, and the
 * first tab opens once all are built. Apply pushes the settings and then saves them; Close
 * destroys the tab panel.
 */
using UnityEngine;

public class UIGameSettingsWindow : MonoBehaviour
{
	public UISectionPanelTabbed tabPanel;

	private void Start()
	{
		tabPanel.Init();
		BuildContent();
		tabPanel.Show();
	}

	private void BuildContent()
	{
		tabPanel.SetHeaderText(ExtString.Translate("uiwin.settings.header"));

		foreach (var kvp in Singleton<GameManager>.Instance.SettingsMgr.Settings)
		{
			// GetOrAdd reuses an existing tab with this name, so a repeated key fills the same
			// tab.
			UISectionPanelTabbed.SectionPanelTabGroup tabGroup = tabPanel.GetOrAddTabGroup("tab_settings_" + kvp.Key);
			tabGroup.TabButton.ShowLabel();

			if (tabGroup == null) { Debug.LogError(this + " :: Error Building Settings Tab Group. No Tab Goup Found With Name: " + kvp.Key); continue; }

			var secName = string.Format("uisecheader.setting_{0}", kvp.Key);
			UISectionSettingGroup secSetting = tabGroup.TabContent.AddSection<UISectionSettingGroup>(secName, string.Empty, null, "UI/UISectionV2");
			secSetting.HideHeader();
			foreach (var setting in kvp.Value)
			{
				setting.BuildControls(secSetting);
			}
		}

		// Called only after every tab exists, so index 0 is the first category.
		tabPanel.GoToTab(0);
	}

	public void OnApplyBtnClicked()
	{
		MF.Core.GM.SettingsMgr.ApplySettings(true);

		// save the settings!
		MF.Core.GM.SettingsMgr.SaveSettings();
	}

	public void OnCloseBtnClicked()
	{
		tabPanel.Destroy();
	}
}
