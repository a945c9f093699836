/*
 * Section-panel load game window. Start titles the panel, adds a save list section and sets up
 * Close, Load and Delete buttons, with Load and Delete disabled until the list reports a selection
 * change. Load hands the selected file to the save manager, resets the managers and loads scene 1.
 * Delete asks for confirmation and, on OK, removes the selected file and refreshes the list. Close
 * raises CBWindowDestroyed and then destroys the panel.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIWinLoadGameV2 : MonoBehaviour
{
    public UISectionPanelGeneric SectionPanel;

    public UISectionItemButton LoadButton;
    public UISectionItemButton CloseButton;
    public UISectionItemButton DeleteButton;

    private UISectionLoadGameList _listSection;

    /// <summary>
    /// Raised only from the close button, not when a load switches scene.
    /// </summary>
    public System.Action<UIWinLoadGameV2> CBWindowDestroyed;

    // Use this for initialization
    void Start()
    {
        BuildContent();
    }
    
    private void BuildContent()
    {
        SectionPanel.SetHeaderText("loadgame.header".Translate());

        _listSection = SectionPanel.AddSection<UISectionLoadGameList>(string.Empty, string.Empty, null, "UI/UISectionV2");
        _listSection.CBListItemSelectionChanged += OnSelectionChanged;

        CloseButton.Init();
        CloseButton.SetDescriptor("uigen.close".Translate());
        CloseButton.SetStyle(UISectionItemButton.EButtonStyle.Normal);
        CloseButton.SetIcon(null);
        CloseButton.OnButtonClick += OnCloseGameClicked;

        LoadButton.Init();
        LoadButton.SetDescriptor("loadgame.load.btn".Translate());
        LoadButton.SetStyle(UISectionItemButton.EButtonStyle.Primary);
        LoadButton.SetIcon(null);
        // Disabled until OnSelectionChanged enables it. The load handler also returns early when
        // nothing is selected.
        LoadButton.SetEnabled(false);
        LoadButton.OnButtonClick += OnLoadGameClicked;

        DeleteButton.Init();
        DeleteButton.SetDescriptor("loadgame.delete.btn".Translate());
        DeleteButton.SetStyle(UISectionItemButton.EButtonStyle.Danger);
        DeleteButton.SetIcon(null);
        DeleteButton.SetEnabled(false);
        DeleteButton.OnButtonClick += OnDeleteGameClicked;
    }

    private void OnLoadGameClicked(UISectionItemButton button)
    {
        if(_listSection.SelectedItem == null)
        {
            return;
        }

        Singleton<GameManager>.Instance.SaveGameMgr.SetFileToLoad(_listSection.SelectedItem.FileInfo);
        Singleton<GameManager>.Instance.ResetManagers();
        SceneManager.LoadScene(1); // 1 is the scene in the Build Settings Scene list
    }

    private void OnCloseGameClicked(UISectionItemButton button)
    {
        if(CBWindowDestroyed != null)
        {
            CBWindowDestroyed(this);
        }
        // The callback is cleared after it is raised, so the window keeps no reference to the
        // caller.
        CBWindowDestroyed = null;
        SectionPanel.Destroy();
    }

    
    private void OnDeleteGameClicked(UISectionItemButton button)
    {
        var confirmWin = Singleton<GameManager>.Instance.UIMgr.SpawnOKCancelWin("loadgame.deleteconfirmwin.label".Translate(_listSection.SelectedItem.FileInfo.Name), UIWinOKCancel.EWinOkCancelMode.OKCancel);
        confirmWin.CBOkButtonClicked += OnDeleteConfirmOK;
    }

    private void OnDeleteConfirmOK(UIWinOKCancel obj)
    {
        // The selection is read again when OK is clicked, so the file removed is whichever row is
        // selected at that moment.
        if (_listSection.SelectedItem == null)
        {
            return;
        }

        if (File.Exists(_listSection.SelectedItem.FileInfo.FullPath))
        {
            File.Delete(_listSection.SelectedItem.FileInfo.FullPath);
        }

        _listSection.Refresh();
    }

    private void OnSelectionChanged(UISectionLoadGameList list, UISectionItemLoadGameListItem item)
    {
        // Both buttons are enabled on any selection change, and nothing here disables them again.
        DeleteButton.SetEnabled(true);
        LoadButton.SetEnabled(true);
    }
}
