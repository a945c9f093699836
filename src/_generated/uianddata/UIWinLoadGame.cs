/*
 * Load game window. Start hides the slot prefab and moves it under the window, then InitList has
 * the save manager rescan the save list and spawns one toggle row per save in a shared toggle
 * group. SetSelectedItem records the row that Delete uses and enables Load and Delete. Delete asks
 * for confirmation and, on OK, removes that file and rebuilds the list. Load starts the save whose
 * toggle is on: it hands the file to the save manager, resets the managers and loads scene 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using UnityEngine.SceneManagement;

public class UIWinLoadGame : UIWindowPanel
{
    public GameObject ListSlotPrefab;
    public GameObject ListContentArea;
    public ToggleGroup ListToggleGroup;

    public UISectionItemButton LoadButton;
    public UISectionItemButton CloseButton;
    public UISectionItemButton DeleteButton;

    private List<Toggle> _saveToggles;
    private UILoadGameListItem _selectedItem = null;

    // Use this for initialization
    void Start()
    {
        // Reset to 0 just in case
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        _saveToggles = new List<Toggle>();
        _selectedItem = null;
        ListSlotPrefab.SetActive(false);
        // Moving the template under the window keeps it out of ListContentArea, whose children
        // InitList destroys. Each clone is activated only after it is initialised.
        ListSlotPrefab.transform.SetParent(transform);
        InitList();
    }

    private void InitList()
    {
        _saveToggles.Clear();
        GenUtil.DestroyChildren(ListContentArea.transform);
        // Both buttons stay disabled until a row is selected, since the delete handler reads the
        // selected row's name text.
        LoadButton.button.interactable = false;
        DeleteButton.button.interactable = false;
        SetHeaderText("loadgame.header".Translate());
        DeleteButton.SetDescriptor("loadgame.delete.btn".Translate());
        LoadButton.SetDescriptor("loadgame.load.btn".Translate());
        CloseButton.SetDescriptor("uigen.close".Translate());
        _selectedItem = null;
        Singleton<GameManager>.Instance.SaveGameMgr.LoadSaveGameList();
        var saveGameList = Singleton<GameManager>.Instance.SaveGameMgr.SaveGameInfo;
        foreach (var saveGameFile in saveGameList)
        {
            GameObject item = MonoBehaviour.Instantiate(ListSlotPrefab, ListContentArea.transform, false);
            item.GetComponent<UILoadGameListItem>().Init(saveGameFile, ListToggleGroup, this);
            _saveToggles.Add(item.GetComponent<Toggle>());
            item.SetActive(true);
        }
    }

    public void SetSelectedItem(UILoadGameListItem item)
    {
        _selectedItem = item;
        LoadButton.button.interactable = true;
        DeleteButton.button.interactable = true;
    }

    public void CancelBtn()
    {
        // Open main menu if game hasn't started yet
        if(MF.Core.GM.GameMgr.Mode == GameMode.MainMenu)
        {
            // In main menu mode, the main menu window is spawned again before this window closes.
            Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_mainmenu");
        }
        Destroy();
    }

    public void DeleteBtnClicked()
    {
        var confirmWin = Singleton<GameManager>.Instance.UIMgr.SpawnOKCancelWin("loadgame.deleteconfirmwin.label".Translate(_selectedItem.NameText.text), UIWinOKCancel.EWinOkCancelMode.OKCancel);
        confirmWin.CBOkButtonClicked += OnDeleteConfirmOK;
    }

    private void OnDeleteConfirmOK(UIWinOKCancel obj)
    {
        if (_selectedItem == null)
        {
            return;
        }

        if (File.Exists(_selectedItem.GetFileInfo.FullPath))
        {
            File.Delete(_selectedItem.GetFileInfo.FullPath);
        }

        // Rebuilding the list also clears the selection and disables both buttons again.
        InitList();
    }

    public void LoadBtn()
    {
        // The save to load is found from the toggle states, not from _selectedItem.
        foreach (var save in _saveToggles)
        {
            if (save.isOn)
            {
                var fileInfo = save.GetComponent<UILoadGameListItem>().Info;
                Singleton<GameManager>.Instance.SaveGameMgr.SetFileToLoad(fileInfo);
                Singleton<GameManager>.Instance.ResetManagers();
                SceneManager.LoadScene(1); // 1 is the scene in the Build Settings Scene list
            }
        }
    }
}
