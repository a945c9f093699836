/*
 * A colour picker window that builds one picker section. It forwards the first picked hex colour
 * through CBColorPicked, then destroys itself and clears both callbacks.
 */
using System;
using UnityEngine;

public class UIWinColorPicker : UISectionPanel
{
    #region Unity/MonoBehavior Methods
    
    private void Start()
    {
        Init();
        Refresh();
    }
    #endregion

    private UISectionColorPicker _pickerSection;

    public Action<UIWinColorPicker, string> CBColorPicked;
    private string _selectedHexColor;
    
    protected override void BuildSections()
    {
        base.BuildSections();
        // Existing sections are cleared first so that a rebuild yields a single picker.
        ClearSections();

        _pickerSection = AddSection<UISectionColorPicker>(string.Empty);
        _pickerSection.SetSelectedColor(_selectedHexColor);
        _pickerSection.HideHeader();
        _pickerSection.CBColorPicked += OnColorPicked;
    }

    /// <summary>
    /// Before the section exists, the colour is stored and then applied when BuildSections creates
    /// the section; afterwards it goes straight to the section.
    /// </summary>
    public void SetColor(string hexColor)
    {
        if (_pickerSection == null)
        {
            _selectedHexColor = hexColor;
        }
        else
        {
            _pickerSection.SetSelectedColor(hexColor);
        }
    }

    private void OnColorPicked(UISectionColorPicker picker, string hexColor)
    {
        CBColorPicked?.Invoke(this, hexColor);
        Destroy();
    }

    public override void Destroy()
    {
        base.Destroy();

        if (_pickerSection != null)
        {
            _pickerSection.CBColorPicked = null;
        }
        CBColorPicked = null;
    }
}
