using System;
using TMPro;
using UnityEngine;

/// <summary>
/// An entry of the load game list: a save file (name and date), selected through its toggle,
/// which belongs to the list's toggle group.
/// </summary>
public class UISectionItemLoadGameListItem : UISectionItem
{
    [Header("Load Game List Item")]
    public UISectionItemToggle Toggle;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DateText;

    public Action<UISectionItemLoadGameListItem, SaveFileInfo> CBListItemSelected;

    private SaveFileInfo _fileInfo;

    public override void OnInit()
    {
        base.OnInit();
        Toggle.Init();
        Toggle.OnValueChanged += OnToggleValueChanged;
    }

    public void SetData(SaveFileInfo fileInfo)
    {
        _fileInfo = fileInfo;
        NameText.text = _fileInfo.Name;
        DateText.text = _fileInfo.DateStr;
    }

    public SaveFileInfo FileInfo
    {
        get { return _fileInfo; }
    }

    private void OnToggleValueChanged(UISectionItemToggle toggle)
    {
        if (toggle.toggle.isOn && CBListItemSelected != null)
        {
            CBListItemSelected(this, _fileInfo);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        CBListItemSelected = null;
        Toggle.Destroy();
    }
}
