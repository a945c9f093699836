/*
 * Shows a grower's crop slot: a crop picker button, a fertilizer picker button, a growth progress
 * bar and a crop state panel. SetCropData must run first; it stores the grower, wires both buttons
 * and picks one of three display modes depending on whether the grower has no crop, an inactive
 * crop or an active crop. Each button opens an item chooser window, and the chosen item is written
 * back to the grower or crop before the buttons are redrawn. Growth and condition events from an
 * active crop keep the bar and state panel current until Destroy unhooks them and tears down the
 * child controls.
 */
using System;
using System.Collections.Generic;
using MF;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UISectionItemCropGrowthInfo : UISectionItem
{
    [Header("Crops")]
    public UISectionItemButton CropSelectBtn;
    public UISectionItemButton FertilizerSelectBtn;
    public Sprite CropIcon_NoCropSelected;
    public Image CropIconPulse;
    public Sprite NutrientItem_NotSelected;
    public UISectionItemProgress GrowthProgress;
    public UISectionItemStateInfo StateInfo;

    /// <summary>
    /// Set by SetCropData and read by every other method, so SetCropData must run before any click,
    /// event or Destroy.
    /// </summary>
    private CCropGrower _grower;
    /// <summary>
    /// Holds whichever chooser window a button last opened; it is set back to null once an item is
    /// chosen, so Destroy only destroys a window that is still open.
    /// </summary>
    private UIWinItemChooser _itemChooserWin;

    /// <summary>
    /// Receives the grower's CurrentCrop after the grower has resolved it from the chosen seed, not
    /// the seed item itself.
    /// </summary>
    public Action<GDCrop> CBCropTypeChosen;

    public void SetCropData(GDCrop crop, CCropGrower grower)
    {
        _grower = grower;

        CropSelectBtn.Init();
        CropSelectBtn.OnButtonClick += OnCropSelectButtonClicked;
        CropSelectBtn.TooltipData.Type = ToolTipType.WordWrap;

        FertilizerSelectBtn.Init();
        FertilizerSelectBtn.SetIcon(null);
        FertilizerSelectBtn.TooltipData.Type = ToolTipType.WordWrap;
        FertilizerSelectBtn.OnButtonClick += OnFertilizerButtonClicked;

        // Progress is drawn in every mode, including when no crop is assigned.
        UpdateProgress();

        // No crop leaves the picker enabled with a placeholder icon; an inactive crop is shown as
        // waiting and locked; only an active crop is tracked live through its events.
        if (_grower.CurrentCrop == null)
        {
            CropSelectBtn.SetEnabled(true);
            CropSelectBtn.SetIcon(CropIcon_NoCropSelected);
            CropSelectBtn.TooltipData.Text = "uiseccrop.unassigned.tt".Translate();

            FertilizerSelectBtn.gameObject.SetActive(false);
            StateInfo.gameObject.SetActive(false);
        }
        else if (_grower.CurrentCrop.Active == false)
        {
            CropSelectBtn.SetEnabled(false);
            CropSelectBtn.SetIcon(_grower.CurrentCrop.SpriteIcon);
            CropSelectBtn.TooltipData.Text = "uiseccrop.waiting.tt".Translate(_grower.CurrentCrop.DisplayName);

            CropIconPulse.gameObject.SetActive(false);

            UpdateNutrientItemButton();
            StateInfo.gameObject.SetActive(false);
        }
        else
        {
            CropSelectBtn.SetEnabled(false);
            CropSelectBtn.SetIcon(_grower.CurrentCrop.SpriteIcon);
            CropSelectBtn.TooltipData.Text = $"{_grower.CurrentCrop.DisplayName}";

            CropIconPulse.gameObject.SetActive(false);

            UpdateNutrientItemButton();


            // These subscriptions exist only for an active crop; Destroy removes them for any
            // current crop, which does nothing for a handler that was never added.
            _grower.CurrentCrop.GrowthAttribute.CBValueChanged += OnGrowthValueChanged;
            _grower.CurrentCrop.CBConditionStateChanged += OnStateConditionChanged;
            StateInfo.gameObject.SetActive(true);
            StateInfo.SetStateInfo(_grower.CurrentCrop.CropState);
        }
    }

    private void UpdateNutrientItemButton()
    {
        // Fertilizer applies only to a GDCropPlant that allows it; otherwise the button is hidden
        // and no icon or tooltip is set.
        GDCropPlant plantCrop = _grower.CurrentCrop as GDCropPlant;

        if (plantCrop == null)
        {
            FertilizerSelectBtn.gameObject.SetActive(false);
            return;
        }

        if (plantCrop.CanUseFertilizer == false)
        {
            FertilizerSelectBtn.gameObject.SetActive(false);
            return;
        }

        // With nothing assigned the button shows the NutrientItem_NotSelected placeholder.
        if (plantCrop.AssignedNutrientItem == null)
        {
            FertilizerSelectBtn.SetIcon(null);
            FertilizerSelectBtn.TooltipData.Text = "uiseccrop.fertilizer_none.tt".Translate();
            FertilizerSelectBtn.SetIcon(NutrientItem_NotSelected);
        }
        else
        {
            FertilizerSelectBtn.SetIcon(plantCrop.AssignedNutrientItem.SpriteIcon);

            // An assigned item that is not yet applied is shown dimmed to 65% alpha with a waiting
            // tooltip; once applied, the tooltip names the applied item.
            if (plantCrop.NutrientItemApplied != null)
            {
                FertilizerSelectBtn.TooltipData.Text =
                    "uiseccrop.fertilizer_ass.tt".Translate(plantCrop.NutrientItemApplied.DisplayName);
            }
            else
            {
                FertilizerSelectBtn.SetIconColor(new Color(1f, 1f, 1f, 0.65f));
                FertilizerSelectBtn.TooltipData.Text = "uiseccrop.fertilizer_waiting.tt"
                    .Translate(plantCrop.AssignedNutrientItem.DisplayName);
            }
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        // Handlers are removed before the grower reference is cleared, because the crop is only
        // reachable through it.
        if (_grower.CurrentCrop != null)
        {
            _grower.CurrentCrop.GrowthAttribute.CBValueChanged -= OnGrowthValueChanged;
            _grower.CurrentCrop.CBConditionStateChanged -= OnStateConditionChanged;
        }

        _grower = null;


        if (_itemChooserWin != null)
        {
            _itemChooserWin.Destroy();
            _itemChooserWin = null;
        }


        // Dropping outside listeners and tearing down the child controls ends every remaining path
        // back into this object.
        CBCropTypeChosen = null;
        CropSelectBtn.Destroy();
        FertilizerSelectBtn.Destroy();
        StateInfo.Destroy();
    }


    private void OnGrowthValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target,
        float value)
    {
        UpdateProgress();
    }

    private void OnStateConditionChanged(GDCrop cropData, GDStateInfo stateInfo)
    {
        StateInfo.SetStateInfo(stateInfo);
    }

    private void UpdateProgress()
    {
        // GrowProgressPercent is used as a fraction; the label shows it as a percentage to one
        // decimal, e.g. 0.4567 becomes 45.67, which rounds to 45.7.
        GrowthProgress.SetProgress(_grower.GrowProgressPercent);
        GrowthProgress.SetInnerText(
            "uiseccropfield.growth.label".Translate(Math.Round(_grower.GrowProgressPercent * 100, 1)));
    }

    private void OnCropSelectButtonClicked(UISectionItemButton btn)
    {
        // Each click spawns a new chooser and overwrites the stored window reference.
        _itemChooserWin = MF.Core.GM.UIMgr.SpawnWindow("ui_itemchooser").GetComponent<UIWinItemChooser>();

        // Items pass the it_seeds argument and then this predicate; the final false and the
        // predicate are the only differences from the fertilizer chooser call.
        _itemChooserWin.LoadItems<GDItem>(null, new string[] { "it_seeds" }, null, "uiwinheader.choosecrop".Translate(),
            false, (gd) =>
            {
                // For each candidate item the whole crop list is scanned; the item is offered only
                // if some crop the grower allows uses it as its seed, has its research complete
                // and has a non-empty output loot table.
                List<GameData> allCrops = MF.Core.GM.DB.GetAllOfType(typeof(GDCrop));

                foreach (var obj in allCrops)
                {
                    GDCrop c = obj as GDCrop;
                    if (c == null) continue;
                    if (!_grower.CropAllowed(c)) continue;

                    if (c.SeedItemID == gd.Name && c.RequiredResearchComplete() &&
                        !string.IsNullOrEmpty(c.OutputLootTableId))
                    {
                        return true;
                    }
                }

                return false;
            });

        _itemChooserWin.CBItemChosen += OnCropTypeChosen;
    }

    private void OnCropTypeChosen(UIWinItemChooser winChooser, GameData item)
    {
        // The grower turns the seed name into its crop; the button shows the seed item's icon
        // until SetCropData redraws.
        _grower.SetSelectedCropFromSeed(item.Name);
        CropSelectBtn.SetIcon(item.SpriteIcon);
        CropIconPulse.gameObject.SetActive(false);

        if (CBCropTypeChosen != null)
        {
            CBCropTypeChosen(_grower.CurrentCrop);
        }

        // Only the reference is dropped here; the window is not destroyed by this class.
        _itemChooserWin = null;
    }

    private void OnFertilizerButtonClicked(UISectionItemButton btn)
    {
        _itemChooserWin = MF.Core.GM.UIMgr.SpawnWindow("ui_itemchooser").GetComponent<UIWinItemChooser>();

        // No predicate is passed, so every item matching the fertilizer argument is offered.
        _itemChooserWin.LoadItems<GDItem>(null, null, new string[] { "fertilizer" },
            "uiwinheader.choosefertilizer".Translate(), true);
        _itemChooserWin.CBItemChosen += OnFertilizerItemChosen;
    }

    private void OnFertilizerItemChosen(UIWinItemChooser winChooser, GameData item)
    {
        GDCropPlant cropPlant = _grower.CurrentCrop as GDCropPlant;

        // SetNutrientItem is called only when the choice differs, but the button is redrawn either
        // way.
        if (cropPlant.AssignedNutrientItem != item)
        {
            cropPlant.SetNutrientItem(item as GDItem);
        }


        UpdateNutrientItemButton();


        _itemChooserWin = null;
    }
}
