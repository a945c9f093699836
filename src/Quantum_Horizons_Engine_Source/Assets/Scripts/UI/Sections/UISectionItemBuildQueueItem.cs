/*
 * Shows one entry of the construction queue: the buildable's icon and a 1-based position label,
 * with four hover-only buttons. These move the entry to the front or back of the queue, select it,
 * or remove it. SetData binds the buildable and subscribes to its priority changes so the label
 * renumbers as the queue is reordered, and Destroy undoes that subscription and every button
 * handler. Each button action forwards to a game manager and does nothing while no buildable is
 * bound.
 */
using System;
using MF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class UISectionItemBuildQueueItem : UISectionItem
{
    public Image Icon;
    public TextMeshProUGUI Label;

    public UISectionItemButton MoveToTopBtn;
    public UISectionItemButton MoveToBottomBtn;
    public UISectionItemButton ViewBtn;
    public UISectionItemButton DeconstructBtn;

    public GameObject ButtonsContainer;

    private CBuildable _buildable;
    
    public override void OnInit()
    {
        base.OnInit();

        MoveToTopBtn.Init();
        MoveToBottomBtn.Init();
        ViewBtn.Init();
        DeconstructBtn.Init();

        MoveToTopBtn.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconArrowMoveUp"));
        MoveToBottomBtn.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconArrowMoveDown"));
        ViewBtn.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconEye"));
        DeconstructBtn.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconDestroy"));

        MoveToTopBtn.OnButtonClick += OnMoveToTopClicked;
        MoveToBottomBtn.OnButtonClick += OnMoveToBottomClicked;
        ViewBtn.OnButtonClick += OnViewBtnClicked;
        DeconstructBtn.OnButtonClick += OnCancelBtnClicked;
    }

    public void SetData(CBuildable buildable)
    {
        _buildable = buildable;

        if(_buildable == null)
        {
            Debug.LogError(this + " :: Error. Buildable set to null!");
            return;
        }

        Icon.sprite = _buildable.ParentAsEntity.SpriteIcon;
        // Priority is zero-based, so a buildable at priority 2 is labelled "3. " followed by its
        // display name.
        Label.text = (_buildable.Priority + 1) + ". " + _buildable.Parent.DisplayName;

        _buildable.CBPriorityChanged += OnPriorityChanged;


        // The action buttons start hidden and only appear while the pointer is over the row.
        ButtonsContainer.SetActive(false);
    }

    public override void Destroy()
    {
        base.Destroy();
        if(_buildable != null)
        {
            // Unsubscribing stops the bound buildable from calling back into this destroyed row;
            // it is skipped when nothing was bound.
            _buildable.CBPriorityChanged -= OnPriorityChanged;
        }
        
        MoveToTopBtn.OnButtonClick -= OnMoveToTopClicked;
        MoveToTopBtn.Destroy();

        MoveToBottomBtn.OnButtonClick -= OnMoveToBottomClicked;
        MoveToBottomBtn.Destroy();

        ViewBtn.OnButtonClick -= OnViewBtnClicked;
        ViewBtn.Destroy();

        DeconstructBtn.OnButtonClick -= OnCancelBtnClicked;
        DeconstructBtn.Destroy();
    }

    public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);

        ButtonsContainer.SetActive(true);
    }

    public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        ButtonsContainer.SetActive(false);
    }

    private void OnPriorityChanged(CBuildable b)
    {
        // Uses the same numbering as SetData, so a move to the front relabels this row as "1. ".
        Label.text = (_buildable.Priority + 1) + ". " + _buildable.Parent.DisplayName;
    }

    private void OnMoveToTopClicked(UISectionItemButton btn)
    {
        if(_buildable == null)
        {
            return;
        }

        MF.Core.GM.ConstructionMgr.SetBuildEntityToFirstPlace(_buildable);
    }

    private void OnMoveToBottomClicked(UISectionItemButton btn)
    {
        if (_buildable == null)
        {
            return;
        }

        MF.Core.GM.ConstructionMgr.SetBuildEntityToLastPlace(_buildable);
    }

    private void OnViewBtnClicked(UISectionItemButton btn)
    {
        if(_buildable == null)
        {
            return;
        }

        MF.Core.GM.SelectionMgr.SetSelectedClickEntity(_buildable.ParentAsEntity);
    }

    private void OnCancelBtnClicked(UISectionItemButton btn)
    {
        if(_buildable == null)
        {
            return;
        }

        // Removal is allowed only while the entity is not yet built, unless the debug
        // AutoDeconstruct flag is on; otherwise the click has no effect.
        if (!GenUtil.IsEntityBuilt(_buildable.ParentAsEntity) || GameManager.Instance.DebugMgr.AutoDeconstruct)
        {
            _buildable.Deconstruct();
            _buildable.ParentAsEntity.Destroy();
        }
    }
}
