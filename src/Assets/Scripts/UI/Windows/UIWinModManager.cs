/*
 * Runs the mod manager window. Set-up waits until the game manager has initialised, then clears
 * the detail fields, sets up the Steam buttons according to whether Steam is enabled, loads the
 * user mods and clones a hidden template into one list entry per mod. The shared field
 * _selectedMod is set by clicking an entry, and every detail refresh and button handler reads it.
 * Clicking an entry also asks Steam for data when the mod has a Steam id, and each mod's
 * details-changed callback refreshes the view. Closing writes each entry's list position back into
 * its mod's Index, reloads the mods, opens the main menu and destroys the window.
 */
using UnityEngine;
using UnityEngine.UI;

  public class UIWinModManager : UIWindowPanel {
    public GameObject ModListContainer;
    public GameObject ModListItemTemplate;
    public Text ModNameText;
    public Text AuthorText;
    public Text VersionText;
    public UISectionItemButton URLBtn;
    public Text SummaryText;
    public UISectionItemButton ViewOnWorkshopBtn;
    public UISectionItemButton UploadToWorkshopBtn;
    public UISectionItemButton BrowseSteamWorkshopBtn;
    public UISectionItemButton CloseBtn;

    private GameMod _selectedMod;

    #region MonoBehaviour

    /// <summary>
    /// Init runs exactly once on either path: at once if the game manager is ready, otherwise from
    /// its CBInitialized callback.
    /// </summary>
    private void Start() {
      if (!MF.Core.GM.GameMgr.Initialized) {
        MF.Core.GM.GameMgr.CBInitialized += OnGameMgrInitialized;
      }
      else {
        Init();
      }
    }

    #endregion

    private void OnGameMgrInitialized(GameManager gameMgr) {
      Init();
    }

    public override void Init() {
      // Hide the template object
      ModListItemTemplate.SetActive(false);

      // Clear details to start
      SetHeaderText(ExtString.Translate("modmgr.header.label"));
      // Details stay blank until a mod is selected, which fills them in
      // SetModInfoDetailsFromSelected.
      ModNameText.text = string.Empty;
      AuthorText.text = string.Empty;
      VersionText.text = string.Empty;
      SummaryText.text = string.Empty;
      URLBtn.SetDescriptor(string.Empty);
      // The URL button opens whatever text it shows, so setting its descriptor to the mod's URL is
      // what makes it work.
      URLBtn.OnButtonClick += OnURLButtonClicked;

      // The view button stays hidden until the selection comes from the Steam Workshop.
      ViewOnWorkshopBtn.gameObject.SetActive(false);
      CloseBtn.SetDescriptor(ExtString.Translate("uigen.close"));

      if (MF.Core.GM.SteamMgr.SteamEnabled) {
        // _selectedMod is normally null during Init, so the upload wording is chosen. The label is
        // set only here, so a later selection does not switch it.
        if (_selectedMod == null || _selectedMod.SteamId == 0) {
          UploadToWorkshopBtn.SetDescriptor(ExtString.Translate("modmgr.uploadtosteam.btn"));
        }
        else {
          UploadToWorkshopBtn.SetDescriptor(ExtString.Translate("modmgr.updateonsteam.btn"));
        }

        BrowseSteamWorkshopBtn.SetDescriptor(ExtString.Translate("modmgr.browseworkshop.btn"));
        ViewOnWorkshopBtn.SetDescriptor(ExtString.Translate("modmgr.viewmodonworkshop.btn"));

        // Shown later only when the mod has no Steam id or the logged-in user is its Steam owner.
        UploadToWorkshopBtn.gameObject.SetActive(false); // It will be enabled if the user has permission to edit the workshop item
        UploadToWorkshopBtn.OnButtonClick += OnUploadToWorkshopBtnClicked;
        BrowseSteamWorkshopBtn.OnButtonClick += OnBrowseWorkshopBtnClicked;
        ViewOnWorkshopBtn.OnButtonClick += OnViewOnWorkshopBtnClicked;
      }
      else {
        // Without Steam, SetModInfoDetailsFromSelected returns before touching these buttons, so
        // they stay hidden.
        UploadToWorkshopBtn.gameObject.SetActive(false);
        BrowseSteamWorkshopBtn.gameObject.SetActive(false);
      }


      // Create a button for each mod that was found
      MF.Core.GM.ModMgr.LoadUserMods(false);
      // Each mod in UserMods gets one entry, in the order of that collection.
      foreach (var localMod in MF.Core.GM.ModMgr.UserMods) {
        CreateModListItem(localMod);
      }
    }

    private void OnUploadToWorkshopBtnClicked(UISectionItemButton btn) {
      // Nothing is uploaded on this click. The upload waits for OK in the confirmation window.
      // This button is only activated after a non-null selection, so _selectedMod is set here.
      MF.Core.GM.UIMgr.SpawnOKCancelWin(ExtString.Translate("modmgr.uploadtosteam.win.label", _selectedMod.DisplayName),
        UIWinOKCancel.EWinOkCancelMode.OKCancel).CBOkButtonClicked += OnConfirmUploadButtonClicked;
    }

    private void OnConfirmUploadButtonClicked(UIWinOKCancel confirmWin) {
      // The confirmation window is closed first, and then the selected mod is handed to the Steam
      // manager.
      confirmWin.Destroy();
      MF.Core.GM.SteamMgr.UploadMod(_selectedMod);
    }

    private void OnBrowseWorkshopBtnClicked(UISectionItemButton btn) {
      if (MF.Core.GM.SteamMgr.SteamEnabled) {
        MF.Core.GM.SteamMgr.OpenOverlayToURL("https://steamcommunity.com/app/704510/workshop/");
      }
      else {
        // Without Steam the same workshop page opens through the system browser instead of the
        // overlay.
        Application.OpenURL("https://steamcommunity.com/app/704510/workshop/");
      }
    }

    private void OnViewOnWorkshopBtnClicked(UISectionItemButton btn) {
      if (_selectedMod == null) {
        return;
      }

      MF.Core.GM.SteamMgr.ViewModOnWorkshop(_selectedMod);
    }

    private void OnURLButtonClicked(UISectionItemButton btn) {
      // Currently the URL path is set in the button text 
      if (string.IsNullOrEmpty(btn.ButtonText.text)) {
        // A mod with no URL leaves the button text empty, so nothing is opened.
        return;
      }

      Application.OpenURL(btn.ButtonText.text);
    }

    private void CreateModListItem(GameMod mod) {
      // The template is inactive, so each clone must be activated. Parenting with
      // worldPositionStays false keeps the clone's local layout.
      var go = Instantiate(ModListItemTemplate, ModListContainer.transform, false);
      go.SetActive(true);
      var listItem = go.GetComponent<UIModListItem>();
      listItem.Init(mod);
      listItem.CBClicked += OnModItemClicked;
      // Every listed mod is subscribed, so OnModDetailsChanged must filter for the selected one.
      mod.CBModDetailsChanged += OnModDetailsChanged;
    }
    

    private void OnModItemClicked(UIModListItem mod) {
      _selectedMod = mod.Mod;
      SetModInfoDetailsFromSelected();
      // Steam data is requested only for mods with a positive Steam id. Detail updates then arrive
      // through OnModDetailsChanged.
      if (_selectedMod.SteamId > 0) {
        MF.Core.GM.SteamMgr.GetModSteamData(_selectedMod);
      }
    }

    private void OnModDetailsChanged(GameMod mod) {
      // The change is matched to the selection by Steam id, not by object.
      if (_selectedMod.SteamId == mod.SteamId) {
        SetModInfoDetailsFromSelected();
      }
    }

    private void SetModInfoDetailsFromSelected() {
      if (_selectedMod == null) {
        return;
      }

      ModNameText.text = _selectedMod.DisplayName;
      AuthorText.text = ExtString.Translate("modmgr.author.label", _selectedMod.Author);
      VersionText.text = ExtString.Translate("modmgr.version.label", _selectedMod.Version);
      URLBtn.SetDescriptor(_selectedMod.URL);
      SummaryText.text = _selectedMod.Summary;

      // The text details are filled even without Steam. Only the workshop button states depend on
      // Steam.
      if (!MF.Core.GM.SteamMgr.SteamEnabled) {
        return;
      }

      if (_selectedMod.Source == GameModSource.SteamWorkshop) {
        ViewOnWorkshopBtn.gameObject.SetActive(true);
      }
      else {
        ViewOnWorkshopBtn.gameObject.SetActive(false);
      }

      // Disable upload to workshop button if the mod belongs to someone else
      if (_selectedMod.SteamId > 0 && MF.Core.GM.SteamMgr.LoggedInUserId != _selectedMod.SteamOwnerId) {
        UploadToWorkshopBtn.gameObject.SetActive(false);
      }
      else {
        UploadToWorkshopBtn.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// Saves the on-screen order of the list entries as each mod's Index before leaving.
    /// </summary>
    public void OnCloseBtnClicked() {
      // Parse through the list and assign the new index values back to the mods
      foreach (Transform t in ModListContainer.transform) {
        var item = t.GetComponent<UIModListItem>();
        // Inactive children, including the template, and children without a UIModListItem are
        // skipped. GetSiblingIndex counts every child, skipped ones too, so the stored indexes
        // need not start at 0 or be consecutive.
        if (!t.gameObject.activeSelf || item == null) {
          continue;
        }

        item.Mod.Index = t.GetSiblingIndex();
      }

      // The mods are reloaded only after every Index has been written.
      MF.Core.GM.ModMgr.ReloadMods();
      UploadToWorkshopBtn.OnButtonClick -= OnUploadToWorkshopBtnClicked;
      BrowseSteamWorkshopBtn.OnButtonClick -= OnBrowseWorkshopBtnClicked;
      // The selection is cleared so no handler acts on the old mod while the window is torn down.
      _selectedMod = null;
      GameManager.Instance.UIMgr.SpawnWindow("ui_mainmenu");
      Destroy();
    }
  }
