/*
 * Shows an algae grower. With no crop it offers a dropdown of every algae crop type and a plant
 * button; with a crop it shows the crop's name, a growth progress bar kept current by the grower's
 * growth callback and, in debug mode, an Auto Grow button. The grower is the CCropGrower component
 * on the data object's parent, and planting, harvesting and button clicks all refresh the section
 * so it switches between these layouts.
 */
using System;
using System.Collections.Generic;

public class UISectionCropAlgae: UISectionContainer
{
    CCropGrower _grower;
    UISectionItemProgress _growthProgress;
    UISectionItemButton _chooserBtn;
    UISectionItemDropdown _dropDown;


    public UISectionCropAlgae() { }

    public override void Build()
    {
        base.Build();

        // Grower lookup and plant/harvest subscriptions happen only on the first Build; later
        // refreshes reuse them.
        if (_grower == null) {
            _grower = (_dataObject as CAlgaeGrower).Parent.FindComponent<CCropGrower>();
            _grower.CBCropPlanted += OnCropPlanted;
            _grower.CBCropHarvested += OnCropHarvested;
        }

        bool isGrowing = false;

        // Only draw the seperator for readability if we already have at least one item before this one.
        if (isGrowing) {
            _parentWin.AddItem(UISectionItemType.Separator, this);
        }

        if (_grower.CurrentCrop == null) {

            _dropDown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
            _dropDown.SetDescriptor(ExtString.Translate("uiseccropfield.croptype.label"));
            _dropDown.ClearOptions();
            // Every GDCropAlgae entry becomes an option carrying its display name, icon and Name.
            List<GameData> algaeTypes = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDCropAlgae));
            foreach (GameData gameData in algaeTypes)
            {
                _dropDown.AddOption(gameData.DisplayName, gameData.SpriteIcon, gameData.Name);
            }

            _chooserBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
            _chooserBtn.SetDescriptor(ExtString.Translate("uiseccropfield.plantcrop.btn"));
            _chooserBtn.OnButtonClick += OnChooseCropBtnClicked;
        }
        else if(_grower.CurrentCrop != null) {
            string cropName = (_grower.CurrentCrop == null) ? ExtString.Translate("uigen.none") : _grower.CurrentCrop.DisplayName;

            UISectionItemIconText growingIconLbl = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
            growingIconLbl.HideLeftIcon();
            growingIconLbl.ShowRightIcon();
            growingIconLbl.IconRight.sprite = (_grower.CurrentCrop != null) ? _grower.CurrentCrop.SpriteIcon : null;
            growingIconLbl.SetDescriptor(ExtString.Translate("uiseccropfield.growing.label", new object[] { cropName }));

            if (_grower.CurrentCrop != null) {
                UISectionItem outputLbl = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItem;
                outputLbl.SetDescriptor(ExtString.Translate("uiseccropfield.output.label"));                
            }

            _growthProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
            _growthProgress.SetProgress(_grower.GrowProgressPercent);
            _growthProgress.SetDescriptor(_grower.CurrentCrop.DisplayName);
            // Progress is shown to one decimal place, e.g. GrowProgressPercent 0.4567 becomes
            // 45.7.
            _growthProgress.SetInnerText(ExtString.Translate("uiseccropfield.growth.label", new object[] { Math.Round(_grower.GrowProgressPercent * 100f, 1) }));
            // Removing before adding keeps exactly one growth handler however many times Build
            // runs.
            _grower.CBGrowthPercentChange -= OnGrowthPercentChange;
            _grower.CBGrowthPercentChange += OnGrowthPercentChange;

            // Debug only button - so not added to language files.
            if (Singleton<GameManager>.Instance.DebugMgr.DebugOn) {
                UISectionItemButton autoGrowBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
                autoGrowBtn.SetDescriptor("Auto Grow");
                autoGrowBtn.OnButtonClick += OnAutoGrowClicked;
            }
        }
        
    }

    void OnCropPlanted(CCropGrower growers)
    {
        Refresh();
    }

    private void OnCropHarvested(CCropGrower obj)
    {
        Refresh();
    }

    void OnAutoGrowClicked(UISectionItemButton btn)
    {
        // Finishes growth at once; the refresh then shows the resulting state.
        _grower.CompleteGrowProgress();
        Refresh();
    }

    private void OnGrowthPercentChange(CCropGrower grower, float percent)
    {
        // Reads the grower's current percent rather than the passed value, and writes to the
        // progress item from the latest Build.
        _growthProgress.SetProgress(_grower.GrowProgressPercent);
        _growthProgress.SetInnerText(ExtString.Translate("uiseccropfield.growth.label", new object[] { Math.Round(_grower.GrowProgressPercent * 100f, 1) }));
    }

    public override void Destroy()
    {
        base.Destroy();

        // All three grower subscriptions are removed, including the growth handler added during
        // builds.
        if (_grower != null) {
            _grower.CBCropPlanted -= OnCropPlanted;
            _grower.CBCropHarvested -= OnCropHarvested;
            _grower.CBGrowthPercentChange -= OnGrowthPercentChange;
        }
    }

    void OnChooseCropBtnClicked(UISectionItemButton btn)
    {
        // Reads the option at the dropdown's current index and hands its data to the grower as the
        // crop to plant.
        CustomDropDownOptionData selectedOption = _dropDown.DropDown.options[_dropDown.DropDown.value] as CustomDropDownOptionData;
        _grower.SetSelectedCrop(selectedOption.data);
        Refresh();
    }

    void OnGrowButtonClicked(UISectionItemButton btn)
    {
        _grower.SetSelectedCrop("crop_greenalgae");
        Refresh();
    }
}
