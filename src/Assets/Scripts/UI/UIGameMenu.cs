/*
 * Pauses the game while the in-game menu is open and puts the previous speed back when the menu is
 * destroyed. Start stores the current speed mode, sets Paused, labels and wires the six buttons,
 * then shows the panel. Save and Load hide this menu and subscribe to the child window's hide
 * callback so the menu can reappear. Quit opens an OK/Cancel prompt, and only confirming resets
 * the managers and loads scene 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIGameMenu : UIWindowPanel
{
	public UISectionItemButton ResumeGameBtn;
	public UISectionItemButton SettingsBtn;
	public UISectionItemButton SaveGameBtn;
	public UISectionItemButton LoadGameBtn;
	public UISectionItemButton FeedbackBtn;
	public UISectionItemButton QuitGameBtn;
	public Text ButtonBarInfoText;
	private float _masterVolume;
	/// <summary>
	/// Captured in Start before pausing and written back in Destroy, so resuming returns to
	/// whatever speed was running before, not to a fixed default.
	/// </summary>
	private EGameSpeedMode _prevgameSpeed;

	private void Start()
	{
		GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

		_prevgameSpeed = MF.Core.GM.TimeMgr.GameSpeedMode;
		// Must follow the read above: reversed, the stored mode would be Paused and resuming would
		// leave the game paused.
		MF.Core.GM.TimeMgr.GameSpeedMode = EGameSpeedMode.Paused;

		ResumeGameBtn.SetDescriptor(ExtString.Translate("gamemenu.resume.btn"));
		ResumeGameBtn.OnButtonClick += OnResumeBtnClicked;

		SettingsBtn.SetDescriptor(ExtString.Translate("gamemenu.settings.btn"));
		SettingsBtn.OnButtonClick += OnSettingsBtnClicked;

		SaveGameBtn.SetDescriptor(ExtString.Translate("gamemenu.savegame.btn"));
		SaveGameBtn.OnButtonClick += OnSaveGameBtnClicked;

		LoadGameBtn.SetDescriptor(ExtString.Translate("gamemenu.loadgame.btn"));
		LoadGameBtn.OnButtonClick += OnLoadGameBtnClicked;

		FeedbackBtn.SetDescriptor(ExtString.Translate("gamemenu.feedback.btn"));
		FeedbackBtn.OnButtonClick += OnFeedbackBtnClicked;

		QuitGameBtn.SetDescriptor(ExtString.Translate("gamemenu.quit.btn"));
		QuitGameBtn.OnButtonClick += OnQuitBtnClicked;

		ButtonBarInfoText.text = string.Empty;

		Show();
	}

	public override void Destroy()
	{
		base.Destroy();

		// Restored after base teardown; Resume reaches this through Destroy, which is what
		// unpauses the game.
		MF.Core.GM.TimeMgr.GameSpeedMode = _prevgameSpeed;
		ResumeGameBtn.Destroy();
		SettingsBtn.Destroy();
		SaveGameBtn.Destroy();
		LoadGameBtn.Destroy();
		FeedbackBtn.Destroy();
		QuitGameBtn.Destroy();
	}

	public void SetButtonBarInfoText(string langStringId)
	{
		// A null or empty id clears the bar rather than being passed to the translator.
		if (string.IsNullOrEmpty(langStringId))
		{
			ButtonBarInfoText.text = string.Empty;
		}
		else
		{
			ButtonBarInfoText.text = ExtString.Translate(langStringId);
		}
	}

	#region Events
	private void OnResumeBtnClicked(UISectionItemButton obj)
	{
		Destroy();
	}

	private void OnSettingsBtnClicked(UISectionItemButton obj)
	{
		Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_gamesettingsV2");
	}

	private void OnSaveGameBtnClicked(UISectionItemButton obj)
	{
		GameObject winGO = MF.Core.GM.UIMgr.SpawnWindow("ui_winsavegameV2");

		UIWindowPanel winPanel = winGO.GetComponent<UIWinSaveGameV2>().WinPanel;
		if (winPanel != null)
		{
			// The menu hides itself below, and this callback is what can show it again once the
			// save window closes.
			winPanel.CBWindowHide += OnSaveLoadWindowHide;
		}

		Hide();
	}

	private void OnLoadGameBtnClicked(UISectionItemButton obj)
	{
		GameObject winGO = MF.Core.GM.UIMgr.SpawnWindow("ui_loadgameV2");
		// The load window exposes its panel as SectionPanel rather than WinPanel but reports
		// hiding through the same callback.
		UIWindowPanel winPanel = winGO.GetComponent<UIWinLoadGameV2>().SectionPanel;
		if (winPanel != null)
		{
			winPanel.CBWindowHide += OnSaveLoadWindowHide;
		}

		Hide();
	}

	private void OnSaveLoadWindowHide(UIWindowPanel obj)
	{
		// If the load window left a file pending, the menu stays hidden because a load follows;
		// otherwise closing save/load brings the menu back.
		if (!MF.Core.GM.SaveGameMgr.HasFileToLoad)
		{
			Show();
		}
	}

	private void OnFeedbackBtnClicked(UISectionItemButton obj)
	{
		Application.OpenURL("http://www.gamestudio.example/contact/");
	}

	private void OnQuitBtnClicked(UISectionItemButton obj)
	{
		var okcancelWin = MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("gamemenu.quit.confirm"), UIWinOKCancel.EWinOkCancelMode.OKCancel);
		// Only OK is subscribed; Cancel just closes the prompt and leaves the menu open and the
		// game paused.
		okcancelWin.CBOkButtonClicked += OnQuitToMenuConfirmed;
	}

	private void OnQuitToMenuConfirmed(UIWinOKCancel obj)
	{
		// Manager state is reset before the switch to the scene at build index 0.
		MF.Core.GM.GameMgr.ResetManagers();
		SceneManager.LoadScene(0);
	}
	#endregion
}
