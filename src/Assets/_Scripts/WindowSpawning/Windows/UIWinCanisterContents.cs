/*
 * Shows a canister's contents as a grid of icon-and-count items inside an animated window. Show
 * opens the animator and initialises the grid. SetContents fills the grid, showing a translated
 * none header when the contents are empty. Hide destroys the grid and plays the close animation,
 * and the window destroys itself when OnWindowCloseComplete is called.
 */
using System.Collections.Generic;
using MF.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIWinCanisterContents : UIWindowPanel
{
    public UISectionItemGrid itemGrid;
    public GameObject gridItemPrefab;

    private Animator _animator;
    
    public override void Show()
    {
        base.Show();
        
        _animator = GetComponent<Animator>();
        _animator.SetBool("open", true);

        itemGrid.Init();
    }
    
    public void SetContents(string canisterName, Dictionary<GameData, int> contents)
    {
        SetHeaderText(canisterName);
        itemGrid.ClearItems();

        if (contents.Count == 0)
        {
            itemGrid.SetDescriptor("uigen.none".Translate());
            itemGrid.HeaderText.gameObject.SetActive(true);
        }
        else
        {
            foreach (var pair in contents)
            {
                var go = Instantiate(gridItemPrefab);
                var gridItem = go.GetComponent<UISectionItemEntityItemQty>();

                gridItem.Init();
                // Each entry shows its count as, for example, x12 for a value of 12. Items are
                // display-only because the button is disabled.
                gridItem.SetDescriptor(string.Format("x{0}", pair.Value));
                gridItem.QtyText.fontSize = 14;
                gridItem.SetIcon(pair.Key.SpriteIcon);
                gridItem.button.interactable = false;
                gridItem.TooltipData.Type = ToolTipType.WordWrap;
                gridItem.TooltipData.Text = pair.Key.TooltipText;
                
                itemGrid.AddGridItem(gridItem);
            }
        }
    }

    public override void Hide()
    {
        if (itemGrid != null)
        {
            itemGrid.Destroy();
            // Cleared after destroying, so a second Hide skips the grid and only sets the close
            // animation again.
            itemGrid = null;
        }

        _animator.SetBool("open", false);
    }

    public void OkBtnClicked()
    {
        Hide();
    }

    public void OnDiscoveriesBtnClicked()
    {
        Hide();
        
        Singleton<GameManager>.Instance.UIMgr.GameHUD.UIFacilityManagement.ShowToSection("discoveries");
    }

    public void OnWindowCloseComplete()
    {
        Destroy();
    }
}
