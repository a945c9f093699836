using System;
using TMPro;
using UnityEngine;

/// <summary>
/// An entry of the save game list: a save file (name and date), or the option to create a new save
/// (a SaveFileInfo without a name). Selected through its toggle, which belongs to the list's toggle group.
/// </summary>
public class UISectionItemSaveGameListItem : UISectionItem
{
    [Header("Save Game List Item")]
    public UISectionItemToggle Toggle;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DateText;

    public Action<UISectionItemSaveGameListItem, SaveFileInfo> CBListItemSelected;

    private SaveFileInfo _saveFileInfo;

    public override void OnInit()
    {
        base.OnInit();
        Toggle.Init();
        Toggle.OnValueChanged += OnToggleValueChanged;
    }

    public void SetData(SaveFileInfo saveFileInfo)
    {
        _saveFileInfo = saveFileInfo;

        if (IsNewGameOption())
        {
            NameText.text = ExtString.Translate("savegame.createnewsave.label");
            DateText.text = string.Empty;
        }
        else
        {
            NameText.text = _saveFileInfo.Name;
            DateText.text = _saveFileInfo.DateStr;
        }
    }

    public SaveFileInfo SaveFileInfo
    {
        get { return _saveFileInfo; }
    }

    /// <summary>
    /// True for the entry that creates a new save instead of overwriting a save file.
    /// </summary>
    public bool IsNewGameOption()
    {
        return string.IsNullOrEmpty(_saveFileInfo.Name);
    }

    private void OnToggleValueChanged(UISectionItemToggle toggle)
    {
        if (toggle.toggle.isOn && CBListItemSelected != null)
        {
            CBListItemSelected(this, _saveFileInfo);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBListItemSelected = null;
        Toggle.Destroy();
    }
}
