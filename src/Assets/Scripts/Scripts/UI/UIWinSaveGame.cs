/*
 * Lists save slots, lets the player pick one, and saves through the save game manager once a name
 * is confirmed in an input dialog. Building the list waits until the game manager reports it is
 * initialised. The list starts with a new-save entry, followed by one entry per existing save with
 * autosaves skipped. Selecting any entry stores its SaveFileInfo, relabels the Save button and
 * enables it. Clicking Save opens a confirm dialog whose handler either creates a manual save or
 * overwrites the selected one, then closes this window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIWinSaveGame : UIWindowPanel
{
    public GameObject NewSaveGameItemTemplate;
    public GameObject ExistingSaveGameItemTemplate;
    public GameObject ListContainer;

    public UISectionItemButton SaveBtn;
    public UISectionItemButton CloseBtn;


    private SaveFileInfo _selectedSaveFileInfo;

    #region UI Functions

    // Use this for initialization
    void Start()
    {
        // If the manager is not ready yet, the list is built later from its initialised callback
        // instead of now.
        if (MF.Core.GM.GameMgr.Initialized == false)
        {
            MF.Core.GM.GameMgr.CBInitialized += OnGameMgrInitialized;
        }
        else
        {
            InitList();
        }
    }

    private void OnGameMgrInitialized(GameManager obj)
    {
        InitList();
    }

    private void InitList()
    {
        // The templates stay hidden, and only their clones are shown.
        NewSaveGameItemTemplate.SetActive(false);
        ExistingSaveGameItemTemplate.SetActive(false);


        SetHeaderText(ExtString.Translate("savegame.header"));
        GameObject newSaveItem = (GameObject) Instantiate(NewSaveGameItemTemplate, ListContainer.transform, false);
        UISaveGameListItem newSaveListItem = newSaveItem.GetComponent<UISaveGameListItem>();
        newSaveListItem.Init();
        newSaveListItem.CBListItemSelected += OnListItemSelected;
        newSaveItem.SetActive(true);

        // Refreshes the save list before SaveGameInfo is read below.
        MF.Core.GM.SaveGameMgr.LoadSaveGameList();
        List<SaveFileInfo> saveInfos = Singleton<GameManager>.Instance.SaveGameMgr.SaveGameInfo;

        foreach (SaveFileInfo saveInfo in saveInfos)
        {
            // Names starting with "_autosave" are left out, so autosaves cannot be picked for
            // overwriting here.
            if (saveInfo.Name.StartsWith("_autosave"))
            {
                continue;
            }

            GameObject saveItem = (GameObject) Instantiate(ExistingSaveGameItemTemplate, ListContainer.transform, false);
            UISaveGameListItem saveListItem = saveItem.GetComponent<UISaveGameListItem>();
            saveListItem.Init(saveInfo);
            saveListItem.CBListItemSelected += OnListItemSelected;
            saveItem.SetActive(true);
        }

        CloseBtn.SetDescriptor(ExtString.Translate("uigen.close"));
        CloseBtn.OnButtonClick += OnCloseButtonClicked;

        // Save stays disabled until an entry is selected, which guarantees _selectedSaveFileInfo
        // is set by the time OnSaveButtonClicked runs.
        SaveBtn.button.interactable = false;
        SaveBtn.SetDescriptor(ExtString.Translate("savegame.save.btn"));
        SaveBtn.OnButtonClick += OnSaveButtonClicked;
    }

    #endregion

    #region Events

    private void OnSaveButtonClicked(UISectionItemButton btn)
    {
        GameObject winObj = MF.Core.GM.UIMgr.SpawnWindow("ui_wininputconfirmdialog");
        UIWinInputConfirm inputWin = winObj.GetComponent<UIWinInputConfirm>();

        // An empty FullPath marks the new-save entry, so the dialog is prefilled with a generated
        // file name. Any other entry is offered under its existing name for overwriting.
        if (string.IsNullOrEmpty(_selectedSaveFileInfo.FullPath))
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
                _selectedSaveFileInfo.Name,
                ExtString.Translate("uigen.cancel"),
                ExtString.Translate("savegame.overwrite.btn"));
            inputWin.CBConfirmClicked += OnConfirmOverwriteSave;
        }
    }

    private void OnConfirmOverwriteSave(UIWinInputConfirm inputWin, string inputText)
    {
        // Passes both the selected save and the text the player confirmed in the dialog.
        MF.Core.GM.SaveGameMgr.OverwriteSaveGame(_selectedSaveFileInfo, inputText);

        Destroy();
    }


    private void OnConfirmCreateSave(UIWinInputConfirm inputWin, string inputText)
    {
        MF.Core.GM.SaveGameMgr.SaveGame(ESaveGameType.ManualSave, inputText);

        Destroy();
    }

    private void OnCloseButtonClicked(UISectionItemButton btn)
    {
        Destroy();
    }

    private void OnListItemSelected(UISaveGameListItem listItem, SaveFileInfo saveFileInfo)
    {
        // Both branches store the selection, and only the Save button's label differs between
        // creating and overwriting.
        if (string.IsNullOrEmpty(saveFileInfo.FullPath))
        {
            _selectedSaveFileInfo = saveFileInfo;
            SaveBtn.SetDescriptor(ExtString.Translate("savegame.save.btn"));
        }
        else
        {
            _selectedSaveFileInfo = saveFileInfo;
            SaveBtn.SetDescriptor(ExtString.Translate("savegame.overwrite.btn"));
        }

        SaveBtn.button.interactable = true;
    }

    #endregion
}
