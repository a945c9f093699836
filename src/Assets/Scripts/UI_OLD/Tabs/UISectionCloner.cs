/*
 * Shows a cloner in one of three states: a red error when its entity lacks needed resources, a
 * progress bar while a clone grows, or an idle view with a grow button. The idle view also shows a
 * capacity warning when the human colonist group is full. Clicking grow starts the clone and
 * rebuilds the panel. Progress events update the bar in place, and completion rebuilds the panel
 * again.
 */
using UnityEngine;

public class UISectionCloner : UISectionContainer
{
    private CCloner _cloner;
    private UISectionItemButton _growBtn;
    private UISectionItemProgress _growProgress;

    public override void Build()
    {
        base.Build();

        // Growth events are subscribed only on the first Build, so rebuilds do not attach them
        // again.
        if(_cloner == null)
        {
            _cloner = _dataObject as CCloner;
            _cloner.CB_GrowPercentChanged += OnCloneProgressChanged;
            _cloner.CB_GrowCompleted += OnCloneComplete;
        }

        // A resource shortage takes precedence: while it lasts, neither the progress bar nor the
        // grow button is shown, even if a clone is growing.
        if (!_cloner.ParentAsEntity.HasNeededResources())
        {
            UISectionItem noNeededResource = _parentWin.AddItem(UISectionItemType.Text, this);
            noNeededResource.SetDescriptor(ExtString.Translate("uiresgenerror.label.text"));
            noNeededResource.SetColor(Color.red);
        }
        else if (_cloner.GrowingClone)
        {
            UpdateGrowProgress();

            // The instant-complete button exists only while debug mode is on.
            if (MF.Core.GM.DebugMgr.DebugOn)
            {
                UISectionItemButton debugFinish = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
                debugFinish.SetIcon(MF.Core.GM.UIMgr.GetSprite("StructCat", "IconDebug"));
                debugFinish.SetDescriptor("Complete Now");
                debugFinish.OnButtonClick += OnCompleteNowButtonClicked;
            }
        }
        else
        {
            // The warning does not block growing, because the grow button is added either way.
            if(MF.Core.GM.ColonistMgr.ColonistGroupAtCapacity("cgrp_human"))
            {
                UISectionItemIconText capWarning = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                capWarning.HideRightcon();
                capWarning.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
                capWarning.SetDescriptor(ExtString.Translate("uiseccloner.capwarning.label"));
            }

            _growBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
            _growBtn.SetDescriptor(ExtString.Translate("uiseccloner.grow_btn"));
            _growBtn.OnButtonClick += OnGrowButtonClicked;
        }
    }

    private void OnCompleteNowButtonClicked(UISectionItemButton btn)
    {
        if (_cloner == null)
        {
            return;
        }

        _cloner.SpawnGrownColonist();
    }

    private void UpdateGrowProgress()
    {
        // The bar is created on first use and then reused for each progress event.
        if(_growProgress == null)
        {
            _growProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
        }

        _growProgress.SetProgress(_cloner.GrowProgressPercent);
        _growProgress.SetDescriptor(ExtString.Translate("uiseccloner.cloning.label"));
        // The fraction is turned into a percentage for the label, so 0.25 becomes 25.
        _growProgress.SetInnerText(ExtString.Translate("uiseccloner.progress.label", _cloner.GrowProgressPercent * 100.0f));
    }

    private void OnCloneComplete(CCloner cloner)
    {
        Refresh();
    }

    private void OnCloneProgressChanged(CCloner cloner, float progress)
    {
        UpdateGrowProgress();
    }

    private void OnGrowButtonClicked(UISectionItemButton btn)
    {
        _cloner.GrowClone();
        // Rebuilds so the panel reflects the cloner's state after GrowClone.
        Refresh();
    }

    public override void Destroy()
    {
        base.Destroy();

        if(_growBtn != null)
        {
            _growBtn.OnButtonClick -= OnGrowButtonClicked;
        }

        if (_cloner != null)
        {
            _cloner.CB_GrowCompleted -= OnCloneComplete;
            _cloner.CB_GrowPercentChanged -= OnCloneProgressChanged;
        }
    }
}
