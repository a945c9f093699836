/*
 * Wraps a colonist-selection section in a window with apply and cancel buttons. Init copies the
 * caller's starting selection, stores the limit, multiselect flag and validator, then builds the
 * list, filtered by the validator and preselected with the copy. Apply reports a new list of the
 * current selection, and Cancel reports the starting list. Both then tear the panel down and clear
 * the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWinColonistSelector : MonoBehaviour
{
    public UISectionPanelGeneric SectionPanel;
    public UISectionItemButton ApplyButton;
    public UISectionItemButton CancelButton;
    
    private UISectionSelectColonists _selectList;
    
    private Func<GDColonist, bool> _colonistValidatorFunc;
    private List<GDColonist> _startingSelectedColonists;
    private int _selectionLimit;
    private bool _allowMultiselect;
    
    public Action<List<GDColonist>> CBSelectionComplete;

    public void Init(Func<GDColonist, bool> ColonistValidatorFunc, List<GDColonist> SelectedColonists, 
        int maxSelectionCount, bool allowMultiselect)
    {
        SectionPanel.Init();

        _colonistValidatorFunc = ColonistValidatorFunc;
        _startingSelectedColonists = new List<GDColonist>();
        // Copied so that later changes to the caller's list do not alter what Cancel reports.
        _startingSelectedColonists.AddRange(SelectedColonists);
        _selectionLimit = maxSelectionCount;
        _allowMultiselect = allowMultiselect;
           
        BuildContent();
    }

    private void BuildContent()
    {
        SectionPanel.SetHeaderText("uisecheader.selectcolonists".Translate());
        _selectList = SectionPanel.AddSection<UISectionSelectColonists>(string.Empty);
        _selectList.MaxSelectionCount = _selectionLimit;
        _selectList.AllowMultiples = _allowMultiselect;
        _selectList.FilterColonists(_colonistValidatorFunc);
        _selectList.SetSelectedColonists(_startingSelectedColonists);
        
        CancelButton.Init();
        CancelButton.SetDescriptor("uigen.cancel".Translate());
        CancelButton.OnButtonClick += OnCancelButtonClicked;
        
        ApplyButton.Init();
        ApplyButton.SetDescriptor("uigen.apply".Translate());
        ApplyButton.OnButtonClick += OnApplyButtonClicked;
    }

    public void Destroy()
    {
        SectionPanel.Destroy();
        // Clearing the callback after each invoke means it fires at most once per window.
        CBSelectionComplete = null;
    }

    private void OnCancelButtonClicked(UISectionItemButton obj)
    {
        CBSelectionComplete?.Invoke(_startingSelectedColonists);
        Destroy();
    }

    private void OnApplyButtonClicked(UISectionItemButton obj)
    {
        // A fresh list is passed, so the receiver does not hold the section's own collection.
        CBSelectionComplete?.Invoke(new List<GDColonist>(_selectList.GetSelectedColonists()));
        Destroy();
    }
}
