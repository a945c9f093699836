/*
 * Drives a mod manager window built from two section panels, a mod list and a mod info view. Start
 * initialises the window panel first and then builds the content. Clicking a mod in the list
 * passes it to the info section's SetMod. The browse-workshop button is wired only when Steam is
 * enabled. The close button reloads the mods, opens the main menu and destroys the panel.
 */
using UnityEngine;

  public class UIWinModManagerV2 : MonoBehaviour {
    public UIWindowPanel WindowPanel;
    public UISectionPanelGeneric ModListPanel;
    public UISectionPanelGeneric ModInfoPanel;
    public UISectionItemButton BrowseWorkshopButton;
    public UISectionItemButton CloseButton;

    private UISectionModMgr_ModList _modList;
    private UISectionModMgr_ModInfo _modInfo;

    private void Start() {
      // The window panel is initialised before BuildContent sets its header and fills its section
      // panels.
      WindowPanel.Init();
      BuildContent();
    }

    private void BuildContent() {
      WindowPanel.SetHeaderText(ExtString.Translate("modmgr.header.label"));
      ModListPanel.Init();
      // Both sections are added with empty header strings and no data object. The list section
      // supplies mods only through its click callback.
      _modList = ModListPanel.AddSection<UISectionModMgr_ModList>(string.Empty, string.Empty, null, "UI/UISectionV2");
      // This callback is the only link between the list and the info section.
      _modList.CBModItemClicked += OnModItemClicked;
      
      ModInfoPanel.Init();
      _modInfo = ModInfoPanel.AddSection<UISectionModMgr_ModInfo>(string.Empty, string.Empty, null, "UI/UISectionV2");

      BrowseWorkshopButton.Init();
      if (MF.Core.GM.SteamMgr.SteamEnabled) {
        BrowseWorkshopButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSteamLogo"));
        BrowseWorkshopButton.SetDescriptor(ExtString.Translate("modmgr.browseworkshop.btn"));
        BrowseWorkshopButton.OnButtonClick += OnBrowseWorkshopClicked;
      }
      else {
        // Without Steam the button is hidden and its handler is never attached.
        BrowseWorkshopButton.Hide();
      }
      
      CloseButton.Init();
      CloseButton.SetDescriptor(ExtString.Translate("uigen.close"));
      CloseButton.OnButtonClick += OnCloseButtonClicked;
    }

    private void OnModItemClicked(GameMod mod) {
      _modInfo.SetMod(mod);
    }

    private void OnCloseButtonClicked(UISectionItemButton button) {
      // The mods are reloaded before the main menu opens, and the window is destroyed last.
      MF.Core.GM.ModMgr.ReloadMods();
      GameManager.Instance.UIMgr.SpawnWindow("ui_mainmenu");
      WindowPanel.Destroy();
    }

    private void OnBrowseWorkshopClicked(UISectionItemButton button) {
      if (MF.Core.GM.SteamMgr.SteamEnabled) {
        MF.Core.GM.SteamMgr.OpenOverlayToURL("https://steamcommunity.com/app/704510/workshop/");
      }
      else {
        Application.OpenURL("https://steamcommunity.com/app/704510/workshop/");
      }
    }
  }
