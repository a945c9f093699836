/*
 * One selectable row in a save-game list, built on a Toggle on the same GameObject. Init fills the
 * name and date texts from a SaveFileInfo where those fields are assigned, then hooks the toggle.
 * When the toggle turns on, CBListItemSelected reports this row and its file info.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISaveGameListItem : MonoBehaviour
{
    public Text NameText;
    public Text DateText;
    private SaveFileInfo _fileInfo;
    private Toggle _toggle;
    public Action<UISaveGameListItem, SaveFileInfo> CBListItemSelected;

    /// <summary>
    /// Hooks the toggle without any file info, so a selection reports a null SaveFileInfo.
    /// </summary>
    public void Init()
    {
        InitToggleControl();

    }

    public void Init(SaveFileInfo fileInfo)
    {
        _fileInfo = fileInfo;
        if (NameText != null)
        {
            NameText.text = _fileInfo.Name;
        }
        if (DateText != null)
        {
            DateText.text = _fileInfo.DateStr;
        }
        InitToggleControl();
    }

    private void InitToggleControl()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(OnToggleValueChanged);
    }

    private void OnToggleValueChanged(bool value)
    {
        if (value && CBListItemSelected != null)
        {
            CBListItemSelected(this, _fileInfo);
        }
    }
}
