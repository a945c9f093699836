/*
 * Builds a save window from a generic section panel: a save list section plus Save and Close
 * buttons. The list section reports selection changes, which only relabel the Save button.
 * Clicking Save with a selection opens an input dialog. Confirming that dialog creates a manual
 * save or overwrites the selected save, then destroys the panel.
 */
using UnityEngine;

class UIWinSaveGameV2 : MonoBehaviour
{
    [Header("Win Save Game")]
    public UISectionPanelGeneric WinPanel;
    public UISectionItemButton SaveBtn;
    public UISectionItemButton CloseBtn;


    private UISectionSaveGameList _saveGameListSection;

    #region UI Functions

    // Use this for initialization
    void Start()
    {
        // The panel must be initialised before sections are added to it.
        WinPanel.Init();
        BuildSections();
    }

    private void BuildSections()
    {
        WinPanel.SetHeaderText(ExtString.Translate("savegame.header"));
        _saveGameListSection =
            WinPanel.AddSection<UISectionSaveGameList>(string.Empty, string.Empty, null, "UI/UISectionV2");
        // The section reports each selection change, which only updates the Save label; the chosen
        // item is read later from SelectedItem.
        _saveGameListSection.CBListItemSelectionChanged += OnSelectedListItemChanged;

        SaveBtn.Init();
        SaveBtn.SetDescriptor(ExtString.Translate("savegame.save.btn"));
        SaveBtn.SetStyle(UISectionItemButton.EButtonStyle.Primary);
        SaveBtn.SetIcon(null);
        SaveBtn.OnButtonClick += OnSaveGameClicked;


        CloseBtn.Init();
        CloseBtn.SetDescriptor(ExtString.Translate("uigen.close"));
        CloseBtn.SetIcon(null);
        CloseBtn.OnButtonClick += OnCloseClicked;
    }

    private void OnSelectedListItemChanged(UISectionSaveGameList list, UISectionItemSaveGameListItem item)
    {
        if (item.IsNewGameOption())
        {
            SaveBtn.SetDescriptor(ExtString.Translate("savegame.save.btn"));
        }
        else
        {
            SaveBtn.SetDescriptor(ExtString.Translate("savegame.overwrite.btn"));
        }
    }

    private void OnCloseClicked(UISectionItemButton obj)
    {
        // Closing destroys the whole panel rather than just this component.
        WinPanel.Destroy();
    }

    #endregion

    #region Events

    private void OnSaveGameClicked(UISectionItemButton obj)
    {
        // The Save button is never disabled here, so a click with nothing selected is simply
        // ignored.
        if (_saveGameListSection.SelectedItem == null)
        {
            return;
        }

        GameObject winObj = MF.Core.GM.UIMgr.SpawnWindow("ui_wininputconfirmdialog");
        UIWinInputConfirm inputWin = winObj.GetComponent<UIWinInputConfirm>();

        // The new-game option gets a generated file name, while an existing save is offered under
        // its current name for overwriting.
        if (_saveGameListSection.SelectedItem.IsNewGameOption())
        {
            inputWin.Init(
                ExtString.Translate("savegame.createnewsave.label"),
                ExtString.Translate("uigen.name"),
                MF.Core.GM.SaveGameMgr.GenerateValidFileName(),
                ExtString.Translate("uigen.cancel"),
                ExtString.Translate("savegame.save.btn"));

            inputWin.CBConfirmClicked += OnConfirmCreateSave;
        }
        else
        {
            inputWin.Init(
                ExtString.Translate("savegame.overwritesave.label"),
                ExtString.Translate("uigen.name"),
                _saveGameListSection.SelectedItem.SaveFileInfo.Name,
                ExtString.Translate("uigen.cancel"),
                ExtString.Translate("savegame.overwrite.btn"));
            inputWin.CBConfirmClicked += OnConfirmOverwriteSave;
        }
    }

    private void OnConfirmOverwriteSave(UIWinInputConfirm inputWin, string inputText)
    {
        // SelectedItem is read when the dialog is confirmed, not when the dialog was opened.
        MF.Core.GM.SaveGameMgr.OverwriteSaveGame(_saveGameListSection.SelectedItem.SaveFileInfo,
            inputText);

        WinPanel.Destroy();
    }


    private void OnConfirmCreateSave(UIWinInputConfirm inputWin, string inputText)
    {
        MF.Core.GM.SaveGameMgr.SaveGame(ESaveGameType.ManualSave, inputText);

        WinPanel.Destroy();
    }

    #endregion
}
