/*
 * Runs the main menu. Once the game manager is initialised, the menu switches the game to
 * main-menu mode, wires the buttons, fills translated texts and subscribes to language and
 * game-mode changes. Any later game-mode change destroys the menu, which also detaches those two
 * handlers. Buttons spawn other windows by id, load the latest save, or quit. The continue button
 * is shown only when a latest save exists, and it is refreshed when the load window closes. Link
 * buttons open external pages, and the button bar shows a translated hint.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class UIMainMenu : UIWindowPanel {

    #region Unity/MonoBehavior Methods

    private void Start()
    {
        // If the game manager is not ready yet, Init is deferred until its initialised event
        // fires; otherwise Init runs at once.
        if (!MF.Core.GM.GameMgr.Initialized)
        {
            MF.Core.GM.GameMgr.CBInitialized += OnGameMgrInitialized;
        }
        else
        {
            Init();
        }
    }

    private void OnGameMgrInitialized(GameManager GameMgr)
    {
        // Unsubscribes first so that a later initialised event cannot run Init a second time.
        MF.Core.GM.GameMgr.CBInitialized -= OnGameMgrInitialized;
        Init();
    }

    #endregion
    
    public override void Init()
    {
        // This is called before the CBGameModeChanged handler is attached, so this mode switch
        // cannot make the menu destroy itself.
        Singleton<GameManager>.Instance.SetGameMode(GameMode.MainMenu);
        
        InitButtons();
        UpdateDescriptors();
        MF.Core.GM.LanguageMgr.CBLanguageChanged += OnCurrentLanguageChanged;

        MF.Core.GM.GameMgr.CBGameModeChanged += OnGameModeChanged;
    }

    private void OnGameModeChanged(GameMode mode)
    {
        Destroy();
    }

    #region Buttons

    public UISectionItemButton ContinueButton;
    public UISectionItemButton NewGameBtn;
    public UISectionItemButton LoadGameBtn;
    public UISectionItemButton SettingsBtn;
    public UISectionItemButton ModsBtn;
    public UISectionItemButton QuitBtn;
    
    /// <summary>
    /// The continue button is shown only when this save info has a non-empty Name.
    /// </summary>
    private SaveFileInfo _latestSaveFile;

    private void InitButtons()
    {
        UpdateLatestSaveFile();
        
        NewGameBtn.OnButtonClick += OnNewGameBtnClicked;
        LoadGameBtn.OnButtonClick += OnLoadGameBtnClicked;
        SettingsBtn.OnButtonClick += OnSettingsBtnClicked;
        ModsBtn.OnButtonClick += OnModsBtnClicked;
        QuitBtn.OnButtonClick += OnQuitBtnClicked;
        
        // The bar starts empty until SetButtonBarInfoText supplies a key.
        ButtonBarInfoText.text = string.Empty;
    }

    private void UpdateLatestSaveFile()
    {
        _latestSaveFile = MF.Core.GM.SaveGameMgr.LatestSaveGameFileInfo();
        if (string.IsNullOrEmpty(_latestSaveFile.Name))
        {
            // no continue button if no latest save file..
            ContinueButton.gameObject.SetActive(false);
        }
        else
        {
            ContinueButton.gameObject.SetActive(true);
            // Removing before adding keeps exactly one handler, because this runs again each time
            // the load window closes.
            ContinueButton.OnButtonClick -= OnContinueButtonClicked;
            ContinueButton.OnButtonClick += OnContinueButtonClicked;
        }
    }

    private void UpdateDescriptors()
    {
        NewGameBtn.SetDescriptor("mainmenu.newgame".Translate());
        ContinueButton.SetDescriptor("mainmenu.continuegame".Translate());
        LoadGameBtn.SetDescriptor("mainmenu.loadgame".Translate());
        
        SettingsBtn.SetDescriptor("mainmenu.settings".Translate());
        ModsBtn.SetDescriptor("mainmenu.mods".Translate());
        QuitBtn.SetDescriptor("mainmenu.quit".Translate());

        WelcomeHeaderText.text = "mainmenu.welcome.title".Translate();
        WelcomeInfoText.text = "mainmenu.welcome.message".Translate();        
        ContactHeaderText.text = "mainmenu.contact.header".Translate();
        
        WebsiteBtn.TooltipData.Text = "mainmenu.website.btn.tt".Translate();
        FacebookBtn.TooltipData.Text = "mainmenu.facebook.btn.tt".Translate();
        TwitterBtn.TooltipData.Text = "mainmenu.twitter.btn.tt".Translate();
        DiscordBtn.TooltipData.Text = "mainmenu.discord.btn.tt".Translate();
    }

    /// <summary>
    /// Re-translates every label when the language changes.
    /// </summary>
    private void OnCurrentLanguageChanged(GDGameLanguage obj)
    {
        UpdateDescriptors();
    }
    
    public override void Destroy()
    {
        base.Destroy();

        // Managers are checked for null before handlers are detached, so Destroy still works if
        // they are gone.
        if (MF.Core.GM.GameMgr != null)
        {
            MF.Core.GM.GameMgr.CBGameModeChanged -= OnGameModeChanged;
        }

        if (MF.Core.GM.LanguageMgr != null)
        {
            MF.Core.GM.LanguageMgr.CBLanguageChanged -= OnCurrentLanguageChanged;
        }
    }

    // ContinueBtn
    private void OnContinueButtonClicked(UISectionItemButton obj)
    {
        var win = MF.Core.GM.UIMgr.SpawnOKCancelWin("mainmenu.win.continue".Translate(), UIWinOKCancel.EWinOkCancelMode.OKCancel);
        // Nothing is loaded unless OK is confirmed.
        win.CBOkButtonClicked += OnContinueConfirmed;
    }

    private void OnContinueConfirmed(UIWinOKCancel confirmWin)
    {
        // The file is registered with the save manager before scene index 1 is loaded.
        MF.Core.GM.SaveGameMgr.SetFileToLoad(_latestSaveFile);
        
        // Load the game and destroy this window
        SceneManager.LoadScene(1);
        Destroy();
    }
    // New Game
    private void OnNewGameBtnClicked(UISectionItemButton obj)
    {
        // New game replaces the menu, while settings, mods and load open over it and keep it
        // alive.
        Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_newgameV2");
        Destroy();
    }
    // Load Game
    private void OnLoadGameBtnClicked(UISectionItemButton obj)
    {
       var newWin = Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_loadgameV2");
       var loadGameWin = newWin.GetComponent<UIWinLoadGameV2>();
       // When the load window closes, the latest save is looked up again and the continue button
       // is updated.
       loadGameWin.CBWindowDestroyed += OnLoadGamWinDestroyed;
    }

    private void OnLoadGamWinDestroyed(UIWinLoadGameV2 win)
    {
        UpdateLatestSaveFile();
    }

    // Settings
    private void OnSettingsBtnClicked(UISectionItemButton obj)
    {
        Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_gamesettingsV2");
    }

    // Mods
    private void OnModsBtnClicked(UISectionItemButton obj)
    {
        Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_winmodmanagerV2");
    }

    // Quit
    private void OnQuitBtnClicked(UISectionItemButton obj)
    {
        Application.Quit();
    }

    #endregion

    #region ButtonBar

    public TextMeshProUGUI ButtonBarInfoText;

    /// <summary>
    /// Takes a language key, not display text; null or empty clears the bar.
    /// </summary>
    public void SetButtonBarInfoText(string langStringId)
    {
        if (string.IsNullOrEmpty(langStringId))
        {
            ButtonBarInfoText.text = string.Empty;
        }
        else
        {
            ButtonBarInfoText.text = langStringId.Translate();
        }
    }

    #region ContactUs

    public TextMeshProUGUI WelcomeHeaderText;
    public TextMeshProUGUI WelcomeInfoText;
    public TextMeshProUGUI ContactHeaderText;

    public UISectionItemButton WebsiteBtn;
    public UISectionItemButton FacebookBtn;
    public UISectionItemButton TwitterBtn;
    public UISectionItemButton DiscordBtn;

    /// <summary>
    /// Link buttons open fixed external pages through the platform's default handler.
    /// </summary>
    public void OnWebsiteBtnClicked()
    {
        Application.OpenURL("http://www.game-site.example");
    }

    public void OnTwitterBtnClicked()
    {
        Application.OpenURL("https://twitter.com/examplegame");
    }

    public void OnFacebookBtnClicked()
    {
        Application.OpenURL("https://www.facebook.com/examplegame/");
    }

    public void OnDiscordBtnClicked()
    {
        Application.OpenURL("https://discord.gg/EXAMPLE");
    }

    public void OnFeedbackBtnClicked()
    {
        Application.OpenURL("http://www.game-site.example/contact/");
    }

    #endregion

    #endregion
}
