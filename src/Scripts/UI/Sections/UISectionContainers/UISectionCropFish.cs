/*
 * Shows a fish grower in one of three layouts chosen from the grower's current crop: none, chosen
 * but not active, or active. A growth-info item loaded from a prefab path is always shown and lets
 * the player choose a crop type. Choosing, planting, harvesting, cancelling, clearing and debug
 * auto-grow all refresh the section. While waiting, the section says whether eggs are missing or a
 * biologist is awaited and offers Cancel. While growing, it shows the food level from the crop's
 * food attribute, a toggle for dropping the harvest on the ground and a clear-crop button.
 */
using UnityEngine;

public class UISectionCropFish : UISectionContainer
{
    CCropGrower _grower;
    GDCropFish _fishCrop;
    UISectionItemCropGrowthInfo _growthInfo;
    UISectionItemButton _cancelPlanting;

    UISectionItemIconText _foodLevel;
    UISectionItemToggle _dropOnGroundToggle;
    UISectionItemButton _clearCropButton;

    public UISectionCropFish() { }

    public override void Build()
    {
        base.Build();

        // Grower lookup and plant/harvest subscriptions run only on the first Build.
        if (_grower == null) {
            _grower = (_dataObject as CFishGrower).Parent.FindComponent<CCropGrower>();
            _grower.CBCropPlanted += OnCropPlanted;
            _grower.CBCropHarvested += OnCropHarvested;
        }

        _growthInfo = _parentWin.AddItem("UI/SectionItems/UISectionItemFishCropGrowthInfo", this) as UISectionItemCropGrowthInfo;
        _growthInfo.SetCropData(_grower.CurrentCrop, _grower);
        // Each Build subscribes its newly added growth-info item; picking a crop type refreshes
        // the section.
        _growthInfo.CBCropTypeChosen += OnCropTypeSelected;

        // With no crop only the growth-info item is shown; in the other layouts the crop is kept
        // as GDCropFish for the food-level code.
        if(_grower.CurrentCrop == null) {
        }
        else if(_grower.CurrentCrop.Active == false) {
            _fishCrop = _grower.CurrentCrop as GDCropFish;
            Build_WaitingForFishCrop();
        }
        else {
            _fishCrop = _grower.CurrentCrop as GDCropFish;
            Build_GrowingCrop();
        }        
    }

    public override void Refresh()
    {
        base.Refresh();
        if (_grower != null) {
            
        }
        else {
            Debug.Log(this.ToString() + " :: Refresh :: Grower is null!");
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        // Food handler removal depends on _fishCrop, which is set only in the waiting and growing
        // layouts.
        if (_grower != null) {
            _grower.CBCropPlanted -= OnCropPlanted;
            _grower.CBCropHarvested -= OnCropHarvested;

            if(_fishCrop != null) {
                _fishCrop.FoodAttribute.CBValueChanged -= OnFoodLevelChanged;
            }
        }
        else {
            Debug.Log(this.ToString() + " :: Destroy :: Grower is null!");
        }
    }

    void Build_WaitingForFishCrop()
    {
        // A seed quantity of zero or less across the world shows the unavailable message;
        // otherwise the label names the biologist role and the crop being waited on.
        if (_grower.CurrentCrop.Active == false) {
            // See DRY note in UIWinBreedingPen.
            if (MF.Core.GM.InventoryMgr.ItemQuantityInWorld(_grower.CurrentCrop.SeedItemID) <= 0)
            {
                UISectionItem eggNotAvailableLabel = _parentWin.AddItem(UISectionItemType.Text, this);
                eggNotAvailableLabel.SetDescriptor(ExtString.Translate("uiseccropfish.eggunavailable.label", _grower.CurrentCrop.SeedItem.DisplayName));
            }
            else
            {
                UISectionItem waitingLabel = _parentWin.AddItem(UISectionItemType.Text, this);
                waitingLabel.SetDescriptor(ExtString.Translate("uiseccropfish.waiting.label", ExtString.Translate("GDJobRole.prof_biologist.name"), _grower.CurrentCrop.DisplayName));
            }
        }

        _cancelPlanting = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _cancelPlanting.SetDescriptor(ExtString.Translate("uigen.cancel"));
        // Assigned with = so it replaces any handler on this button; clearing the selected crop
        // then refreshes the layout.
        _cancelPlanting.OnButtonClick = delegate (UISectionItemButton b)
        {
            _grower.SetSelectedCrop(null);
            Refresh();
            return;
        };       
    }

    void Build_GrowingCrop()
    {
        _foodLevel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
        // Food level is the attribute's percent rounded to a whole number, e.g. 0.456 gives 46.
        _foodLevel.SetDescriptor(ExtString.Translate("uisecfishgrower.foodlvl.label", Mathf.RoundToInt( _fishCrop.FoodAttribute.CurrentPercent * 100f)));
        _foodLevel.SetLeftIcon(_fishCrop.FoodItem.SpriteIcon);     
        _foodLevel.TooltipData.Type = ToolTipType.WordWrap;
        _foodLevel.TooltipData.Text = _fishCrop.FoodItem.TooltipText;
        // Marked with the missing-item colour when food is empty.
        if(_fishCrop.FoodAttribute.Current <= 0f) {
            _foodLevel.SetColor(GColors.HasNotItemOutlineColor);
        }
        _fishCrop.FoodAttribute.CBValueChanged += OnFoodLevelChanged;


        _dropOnGroundToggle = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _dropOnGroundToggle.SetDescriptor(ExtString.Translate("uiseccropfield.droponground.toggle"));
        _dropOnGroundToggle.SetValue(_grower.DropHarvestOnGround, true);
        _dropOnGroundToggle.OnValueChanged += OnDropOnGroundToggleValueChanged;

        _clearCropButton = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
        _clearCropButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSickle"));
        _clearCropButton.SetDescriptor(ExtString.Translate("uiseccropfish.clearcrop.btn"));
        _clearCropButton.OnButtonClick += OnClearCropClicked;
        if (Singleton<GameManager>.Instance.DebugMgr.DebugOn) {
            UISectionItemButton autoGrowBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
            autoGrowBtn.SetDescriptor(ExtString.Translate("uiseccropfield.autogrow.btn"));
            autoGrowBtn.OnButtonClick += OnAutoGrowClicked;
        }
    }

    void OnFoodLevelChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
    {
        _foodLevel.SetDescriptor(ExtString.Translate("uisecfishgrower.foodlvl.label",
                Mathf.RoundToInt(_fishCrop.FoodAttribute.CurrentPercent * 100f)));
        // Only the empty case changes the colour in this handler.
        if (_fishCrop.FoodAttribute.Current <= 0f) {
            _foodLevel.SetColor(GColors.HasNotItemOutlineColor);
        }
    }

    void OnCropTypeSelected(GDCrop crop)
    {
        Refresh();
    }

    void OnCropPlanted(CCropGrower obj)
    {
        Refresh();
    }

    void OnCropHarvested(CCropGrower grower)
    {
        Refresh();
    }

    void OnAutoGrowClicked(UISectionItemButton btn)
    {
        _grower.CompleteGrowProgress();
        Refresh();
    }

    private void OnDropOnGroundToggleValueChanged(UISectionItemToggle toggle)
    {
        if (_grower != null) {
            // Copies the toggle's isOn to the grower, guarded against a missing grower.
            _grower.DropHarvestOnGround = _dropOnGroundToggle.toggle.isOn;
        }
    }

    private void OnClearCropClicked(UISectionItemButton btn)
    {
        // Clears the crop and refreshes so the layout matches the grower's new state.
        _grower.ClearSelectedCrop();
        Refresh();
    }
}
