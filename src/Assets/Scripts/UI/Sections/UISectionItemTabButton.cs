/*
 * A tab button driven by GDUITab data. SetData stores the data, calls Init and hides the label.
 * OnInit fills the icon, a simple-text tooltip and the label text from that data, so _tabData must
 * already be set. SetSelected switches between full white and the inactive colours, showing the
 * overlay only when unselected.
 */
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using UnityEngine;

using MF;

public class UISectionItemTabButton : UISectionItemButton
{
    [Header("Tab Button")]
    public Image InactiveOverlay;
    public Color InactiveTabColor;
    public Color InactiveIconColor;
    
    private GDUITab _tabData;

    public void SetData(GDUITab tabData) 
    { 
        _tabData = tabData;
        Init();

        HideLabel();
    }

    public void HideLabel() 
    {
        ButtonTextMesh.gameObject.SetActive(false);
    }

    public void ShowLabel() 
    {
        ButtonTextMesh.gameObject.SetActive(true);
    }

    public void SetSelected(bool selected) 
    {
        if (selected)
        {
            buttonImage.color = Color.white;
            InactiveOverlay.gameObject.SetActive(false);
            buttonIcon.color = Color.white;
            // Selected label text uses the shared default text colour.
            ButtonTextMesh.color = GColors.TextColorDefault;
        } 
        else 
        {
            buttonImage.color = InactiveTabColor;
            InactiveOverlay.gameObject.SetActive(true);
            buttonIcon.color = InactiveIconColor;
            // Unselected label text reuses the icon's inactive colour, not InactiveTabColor.
            ButtonTextMesh.color = InactiveIconColor;
        }
    }

    public override void OnInit()
    {
        base.OnInit();

        SetIcon(_tabData.SpriteIcon);
        TooltipData.Type = ToolTipType.SimpleText;
        TooltipData.Text = _tabData.DisplayName;
        ButtonTextMesh.text =  _tabData.DisplayName;
    }

    public GDUITab TabData 
    {
        get { return _tabData; }
    }
}
