/*
 * Shows construction details for one CBuildable: warnings about blocked construction, a work
 * progress bar, a grid of required versus acquired materials, the entity's position in the build
 * queue, and buttons to move it to the front or back of that queue. It listens to the buildable,
 * its acquired-resources inventory, its parent entity's visual updates and the construction
 * manager. Each event either updates one part in place or calls Refresh to rebuild the section.
 * Destroy detaches these listeners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISectionBuildable : UISectionContainer
{
    /// <summary>
    /// These are the keys into _warnText, one for each warning line.
    /// </summary>
    private static string areaClearKey = "area_clear";
    private static string floorDoneKey = "floor_constructed";
    private static string reachableKey = "not_reachable";

    private CBuildable _buildable;
    private UISectionItemProgress _progress;
    private UISectionItemGrid _itemGrid;
    private UISectionItemText _buildOrderInfo;
    private Dictionary<string, UISectionItemIconText> _warnText;

    public override void Build()
    {
        base.Build();

        // The inventory, visuals, reachability and entity-built listeners are attached only on the
        // first Build, while _buildable is still null.
        if (_buildable == null)
        {
            _buildable = _dataObject as CBuildable;
            _buildable.ResourcesAcquired.ItemInventory.RegisterChangedCallBack(OnAcquiredResourcesChange);
            _buildable.ParentAsEntity.RegisterUpdateVisualsCallback(OnObjectVisualsUpdated);
            _buildable.CBReachableChanged += OnReachChanged;
            Singleton<GameManager>.Instance.ConstructionMgr.CBEntityBuilt += OnEntityBuilt;
        }

        // The work progress and completion handlers are attached on every Build.
        _buildable.CBWorkProgress += OnWorkProgress;
        _buildable.CBWorkDone += OnWorkDone;

        SetupWarningText();

        _progress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
        _progress.SetDescriptor(ExtString.Translate("uisecbuildable.progress.label"));
        // Here the percentage is rounded to a whole number, so 0.4567 shows 46%. OnWorkProgress
        // later rounds to two decimals instead.
        _progress.SetInnerText(System.Math.Round((_buildable.WorkCompletePercent() * 100.0f)) + "%");
        _progress.SetProgress(_buildable.WorkCompletePercent());
        
        BuildRequiredMaterials();

        _buildOrderInfo = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        UpdateBuildOrderInfo();

        UISectionItemHGroup hg = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;
        
        UISectionItemButton prioHigh = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        prioHigh.SetDescriptor(ExtString.Translate("uisecbuildable.highpriority.button"));
        prioHigh.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconArrowUp"));
        prioHigh.TooltipData.Type = ToolTipType.WordWrap;
        prioHigh.TooltipData.Text = ExtString.Translate("uisecbuildable.highpriority.button.tt");
        prioHigh.OnButtonClick += OnSetHighPriorityClicked;
        hg.AddItem(prioHigh);

        UISectionItemButton prioLow = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
        prioLow.SetDescriptor(ExtString.Translate("uisecbuildable.lowpriority.button"));
        prioLow.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconArrowDown"));
        prioLow.TooltipData.Type = ToolTipType.WordWrap;
        prioLow.TooltipData.Text = ExtString.Translate("uisecbuildable.lowpriority.button.tt");
        prioLow.OnButtonClick += OnSetLowPriorityClicked;
        hg.AddItem(prioLow);
    }

    /// <summary>
    /// A reachability change only redraws the warnings. The reachable flag passed in is not used,
    /// because UpdateWarningText reads _buildable.Reachable itself.
    /// </summary>
    private void OnReachChanged(CBuildable buildable, bool reachable)
    {
        UpdateWarningText();
    }

    private void BuildRequiredMaterials()
    {
        _itemGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _itemGrid.SetDescriptor(ExtString.Translate("uisecbuildable.requirements.label"));
        _itemGrid.ShowProgress(false);
        _itemGrid.SetCellSize(32, 32);

        _itemGrid.LayoutGrid.spacing = new Vector2(25.0f, 6.0f);

        // Ingredients
        foreach (KeyValuePair<string, int> ingredient in _buildable.RequiredResources.Items)
        {
            // Stays 0 when none of this resource has been acquired, which gives a label such as
            // 0/5.
            int available = 0;

            // Scans all acquired items for the ingredient's key. If several entries matched, the
            // last one would win.
            foreach (KeyValuePair<string, int> gotten in _buildable.ResourcesAcquired.ItemInventory.Items)
            {
                if (gotten.Key == ingredient.Key)
                {
                    // we have some of this already, show that amount
                    available = gotten.Value;
                }
            }

            GDItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(ingredient.Key, false);
            
            // Ingredients with no GDItem in the game data database get no grid cell.
            if (item == null)
            {
                continue;
            }

            UISectionItemEntityItemQty itemqty = _parentWin.AddItem(UISectionItemType.EntityItemQty) as UISectionItemEntityItemQty;
            itemqty.IconSprite.sprite = item.SpriteIcon;
            itemqty.SetDescriptor(string.Format("{0}/{1}", available, ingredient.Value));
            itemqty.button.interactable = false;
            itemqty.TooltipData.Type = ToolTipType.WordWrap;
            itemqty.TooltipData.Text = item.TooltipText;
            itemqty.ShowOutline();

            // A full stock of this material gets the fixed has-item outline. Otherwise
            // UpdateAvailabilityOutline picks the outline from the ingredient key and the required
            // count.
            if (_buildable.HasAllOfRequiredMaterial(item.Name))
            {
                itemqty.SetOutlineColor(GColors.HasItemOutlineColor);
            }
            else
            {
                itemqty.UpdateAvailabilityOutline(ingredient.Key, ingredient.Value);
            }

            _itemGrid.AddGridItem(itemqty);
        }
    }

    private void SetupWarningText()
    {
        // All three warning lines are created hidden, and UpdateWarningText decides which of them
        // to show.
        _warnText = new Dictionary<string, UISectionItemIconText>();

        _warnText.Add(areaClearKey, _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText);
        _warnText[areaClearKey].SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
        _warnText[areaClearKey].Hide();

        _warnText.Add(floorDoneKey, _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText);
        _warnText[floorDoneKey].SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
        _warnText[floorDoneKey].Hide();

        _warnText.Add(reachableKey, _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText);
        _warnText[reachableKey].SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
        _warnText[reachableKey].Hide();

        UpdateWarningText();
    }

    /// <summary>
    /// Checks the three conditions independently, so any combination of warnings can be visible at
    /// once. The text is set only when a warning is shown.
    /// </summary>
    private void UpdateWarningText()
    {
        if (_buildable.AreaClearedOfItems())
        {
            _warnText[areaClearKey].Hide();
        }
        else
        {
            _warnText[areaClearKey].Show();
            _warnText[areaClearKey].SetDescriptor(ExtString.Translate("uisecbuildable.areanotclear.label"));
        }

        if (_buildable.RequiredFloorConstructed())
        {
            _warnText[floorDoneKey].Hide();
        }
        else
        {
            _warnText[floorDoneKey].Show();
            _warnText[floorDoneKey].SetDescriptor(ExtString.Translate("uisecbuildable.floornotdone.label"));
        }

        if (_buildable.Reachable)
        {
            _warnText[reachableKey].Hide();
        }
        else
        {
            _warnText[reachableKey].Show();
            _warnText[reachableKey].SetDescriptor(ExtString.Translate("uisecbuildable.notreachable.label"));
        }
    }

    /// <summary>
    /// Visual updates of the parent entity trigger a re-check of all three warnings.
    /// </summary>
    private void OnObjectVisualsUpdated(GameEntity obj)
    {
        UpdateWarningText();
    }

    private void OnSetHighPriorityClicked(UISectionItemButton btn)
    {
        Singleton<GameManager>.Instance.ConstructionMgr.SetBuildEntityToFirstPlace(_buildable);
        UpdateBuildOrderInfo();
    }

    private void OnSetLowPriorityClicked(UISectionItemButton btn)
    {
        Singleton<GameManager>.Instance.ConstructionMgr.SetBuildEntityToLastPlace(_buildable);
        UpdateBuildOrderInfo();
    }

    private void UpdateBuildOrderInfo()
    {
        // EntityBuildIndex is zero-based, so the first buildable in the queue is shown as position
        // 1.
        _buildOrderInfo.SetDescriptor(ExtString.Translate("uisecbuildable.buildqueuepos.label", Singleton<GameManager>.Instance.ConstructionMgr.EntityBuildIndex(_buildable) + 1));
    }

    private void OnEntityBuilt(CBuildable b)
    {
        // The handler does not check b, so every CBEntityBuilt event rebuilds the whole section.
        Refresh();
    }

    /// <summary>
    /// Any change to the acquired inventory, whatever the item, rebuilds the section so the
    /// material counts are redrawn.
    /// </summary>
    private void OnAcquiredResourcesChange(Inventory inv, string itemID)
    {
        // just simple refresh for now
        Refresh();
    }

    private void OnWorkDone(CBuildable b)
    {
        // simple refresh for now
        MF.Core.GM.SelectionMgr.SetSelectedClickEntity(null);
        // Clearing the selection before selecting the parent entity again forces a selection
        // change, even though the same entity ends up selected.
        MF.Core.GM.SelectionMgr.SetSelectedClickEntity(b.ParentAsEntity);
    }

    private void OnWorkProgress(CBuildable b)
    {
        _progress.SetProgress(b.WorkCompletePercent());
        // Rounds to two decimals, so 0.4567 shows 45.67%.
        _progress.SetInnerText(System.Math.Round((_buildable.WorkCompletePercent() * 100.0f), 2) + "%");
    }

    public override void Destroy()
    {
        // If Build never resolved _buildable, nothing was subscribed, so there is nothing to
        // detach.
        if (_buildable != null)
        {
            _buildable.CBWorkProgress -= OnWorkProgress;
            _buildable.CBWorkDone -= OnWorkDone;
            _buildable.CBReachableChanged -= OnReachChanged;
            _buildable.ResourcesAcquired.ItemInventory.UnregisterChangedCallBack(OnAcquiredResourcesChange);
            Singleton<GameManager>.Instance.ConstructionMgr.CBEntityBuilt -= OnEntityBuilt;

            // The visuals callback is unregistered only when a parent entity still exists to hold
            // it.
            if(_buildable.ParentAsEntity != null)
            {
                _buildable.ParentAsEntity.UnregisterUpdateVisualsCallback(OnObjectVisualsUpdated);
            }
        }
    }
}
