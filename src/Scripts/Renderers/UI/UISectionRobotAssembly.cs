/*
 * Builds the control panel for a colonist assembly, taken from the section's data object. Build
 * picks one of two layouts. If the assembly has an active recipe, the panel shows either the
 * required-materials grid or the robot type, then a progress bar and a cancel button, and it
 * subscribes to the construction and materials-delivered callbacks. If there is no active recipe,
 * the panel shows a dropdown of buildable recipes, the chosen robot's description, its material
 * cost grid and a construct button. The construct and cancel clicks change the assembly and call
 * Refresh so the panel rebuilds in the other layout. Each material entry is outlined and tinted by
 * whether the world holds that quantity.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISectionRobotAssembly : UISectionContainer
{
    /// <summary>
    /// Read from _dataObject only while still null, so later Builds after a Refresh keep working on
    /// the same assembly.
    /// </summary>
    CColonistAssembly _colonistAssembly;
    UISectionItemDropdown _colonistType;
    UISectionItem _colonistDescription;
    UISectionItemSpendPoints _smartPoints;
    UISectionItemSpendPoints _musclesPoints;
    UISectionItemSpendPoints _athleticsPoints;
    UISectionItemGrid _materialsGrid;
    UISectionItem _pointsLeft;

    GDAttrConstructMaterials _smartsMaterials;
    GDAttrConstructMaterials _musclesMaterials;
    GDAttrConstructMaterials _athleticsMaterials;

    UISectionItemButton _constructBtn;
    UISectionItemProgress _constructProgress;
    UISectionItemButton _cancelConstructBtn;

    /// <summary>
    /// Total of Points over every spend-point entry not gated by research, filled in by
    /// UpdateMaxPoints and compared against TotalPointsSpent.
    /// </summary>
    int _maxPoints;
    /// <summary>
    /// The recipe the panel shows: the assembly's active recipe while one is set, otherwise the
    /// dropdown's current choice.
    /// </summary>
    GDColonistRecipe _selectedRecipe;

    /// <summary>
    /// Scratch inventory that UpdateMaterialsGrid refills from the selected recipe's ingredients
    /// before drawing the grid.
    /// </summary>
    Inventory _materialsInventory;

    public UISectionRobotAssembly() {}

    public override void Build()
    {
        base.Build();

        if (_colonistAssembly == null) {
            _colonistAssembly = _dataObject as CColonistAssembly;
        }

        // An active recipe means construction is already set up, so only status, progress and
        // cancel are shown and the recipe cannot be changed here.
        if (_colonistAssembly.ActiveRecipe != null) {
            GDColonist robo = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDColonist>(_colonistAssembly.ActiveRecipe.OutputColonistID);

            _selectedRecipe = _colonistAssembly.ActiveRecipe;
            GDJobRole jobRole = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDJobRole>(_selectedRecipe.ProfessionID);

            // While waiting for materials, the grid lists the assembly's RequiredMaterials instead
            // of the recipe cost, and the section listens for delivery so it can rebuild once they
            // arrive.
            if (_colonistAssembly.ReadyForMaterials) {
                UISectionItem label = _parentWin.AddItem(UISectionItemType.Text, this);
                label.SetDescriptor(ExtString.Translate("uisecrobotass.rdy_mats.label", jobRole.DisplayName));

                _materialsGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
                _materialsGrid.SetDescriptor(ExtString.Translate("uisecrobotass.finalcost.label"));
                _materialsGrid.ShowProgress(false);

                UpdateWaitingForMaterialsGrid();

                _colonistAssembly.CBMaterialsDelivered += OnMaterialsDelivered;
            }
            else {
                UISectionItem text = _parentWin.AddItem(UISectionItemType.Text, this);
                text.SetDescriptor(ExtString.Translate("uisecrobotass.rtype.label", robo.DisplayName));
            }

            _constructProgress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
            _constructProgress.SetDescriptor(ExtString.Translate("uisecrobotass.progress.label"));

            _colonistAssembly.CBConstructing += OnColonistConstruction;

            _cancelConstructBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
            _cancelConstructBtn.SetDescriptor(ExtString.Translate("uisecrobotass.cancelconstruct.btn"));
            _cancelConstructBtn.OnButtonClick += OnCancelConstructionClicked;

            // Sets the bar from the current ProgressPercent right away instead of waiting for the
            // first construction callback.
            UpdateProgress();
        }
        else {

            _smartsMaterials = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttrConstructMaterials>("robo_smarts_mattable");
            _musclesMaterials = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttrConstructMaterials>("robo_muscles_mattable");
            _athleticsMaterials = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttrConstructMaterials>("robo_athletics_mattable");

            _materialsInventory = new Inventory();

            _colonistType = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
            _colonistType.SetDescriptor(ExtString.Translate("uigen.type"));

            List<GDColonistRecipe> recipes = Singleton<GameManager>.Instance.GameDataDB.FindAllOfType<GDColonistRecipe>();
            // Cleared so the loop below chooses the selection afresh from the filtered recipes.
            _selectedRecipe = null;

            // Recipes whose output colonist is not found or that need research are skipped.
            // ActiveRecipe is null in this branch, so the first recipe that passes becomes the
            // selection. Example: recipes A (needs research), B, C give options B and C with B
            // selected.
            for (int i = 0; i < recipes.Count; i++) {
                GDColonist robo = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDColonist>(recipes[i].OutputColonistID);
                if (robo == null || recipes[i].NeedsResearchComplete) continue;

                if (_colonistAssembly.ActiveRecipe == null) {
                    if (_selectedRecipe == null) {
                        _selectedRecipe = recipes[i];
                    }
                }
                else if (_colonistAssembly.ActiveRecipe.Name == recipes[i].Name) {
                    _selectedRecipe = recipes[i]; // match what is sent in
                }

                // The option's data is the recipe Name, which OnRobotTypeChanged reads back to
                // look the recipe up.
                _colonistType.AddOption(robo.DisplayName, recipes[i].SpriteIcon, recipes[i].Name);
            }
            _colonistType.DropDown.onValueChanged.AddListener( OnRobotTypeChanged );

            _colonistDescription = _parentWin.AddItem(UISectionItemType.Text, this);
            // The description item must exist before UpdateDescription writes to it; the update
            // returns early when no recipe passed the filter.
            UpdateDescription();

            _materialsGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
            _materialsGrid.SetDescriptor(ExtString.Translate("uisecrobotass.finalcost.label"));
            _materialsGrid.ShowProgress(false);

            // Draws the cost of the initially selected recipe; like UpdateDescription it does
            // nothing when _selectedRecipe is null.
            UpdateMaterialsGrid();

            _constructBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
            _constructBtn.SetDescriptor(ExtString.Translate("uisecrobotass.construct.btn"));
            _constructBtn.OnButtonClick += OnConstructButtonClicked;
        }
    }

    /// <summary>
    /// Removes both assembly handlers; removing a handler that was never added, as in the selection
    /// layout, leaves the delegate unchanged.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();
        
        _colonistAssembly.CBConstructing -= OnColonistConstruction;
        _colonistAssembly.CBMaterialsDelivered -= OnMaterialsDelivered;
    }

    /// <summary>
    /// Sums Points over spend-point entries not needing research, e.g. entries of 3 and 2 plus a
    /// research-gated 5 give 5, and stores the sum in _maxPoints.
    /// </summary>
    int UpdateMaxPoints()
    {
        _maxPoints = 0;

        List<GDColonistSpendPoints> spentPoints = Singleton<GameManager>.Instance.GameDataDB.FindAllOfType<GDColonistSpendPoints>();
        foreach (GDColonistSpendPoints sp in spentPoints) {
            if (sp.NeedsResearchComplete) { continue; }
            _maxPoints += sp.Points;
        }

        return _maxPoints;
    }

    /// <summary>
    /// Unsubscribes itself before Refresh so one delivery causes one rebuild; the rebuilt panel
    /// subscribes again only if the assembly is still ReadyForMaterials.
    /// </summary>
    private void OnMaterialsDelivered(CColonistAssembly colonistAssembly)
    {
        colonistAssembly.CBMaterialsDelivered -= OnMaterialsDelivered;
        Refresh();
    }

    /// <summary>
    /// The progress item exists only in the active-recipe layout, hence the null check before
    /// updating.
    /// </summary>
    void OnColonistConstruction(CColonistAssembly colonistAssembly)
    {
        if (_constructProgress != null) {
            UpdateProgress();
        }
    }

    /// <summary>
    /// ProgressPercent is used as a 0–1 fraction. The "##" format drops leading zeros, so 0.456
    /// shows "46%" and 0 shows just "%".
    /// </summary>
    void UpdateProgress()
    {
        _constructProgress.SetProgress(_colonistAssembly.ProgressPercent);
        _constructProgress.SetInnerText(string.Format("{0:##}%", _colonistAssembly.ProgressPercent*100.0f));
    }

    /// <summary>
    /// The handler is removed first so a second click before the rebuild cannot call
    /// SetForConstruction again. The three numeric arguments are passed as zero.
    /// </summary>
    void OnConstructButtonClicked(UISectionItemButton btn)
    {
        _constructBtn.OnButtonClick -= OnConstructButtonClicked;

        _colonistAssembly.SetForConstruction(_selectedRecipe, 0, 0, 0);

        Refresh();
    }

    /// <summary>
    /// Stops the assembly's construction with the flag set to true, then rebuilds so the recipe
    /// selection layout appears.
    /// </summary>
    void OnCancelConstructionClicked(UISectionItemButton obj)
    {
        _colonistAssembly.StopConstruction(true);
        Refresh();
    }

    /// <summary>
    /// The recipe is looked up by the Name stored as option data. Choosing the recipe that is
    /// already selected skips the grid and description updates.
    /// </summary>
    void OnRobotTypeChanged(int index)
    {
        string data = _colonistType.GetSelectedOption().data;

        if (_selectedRecipe == null || data != _selectedRecipe.Name) {
            _selectedRecipe = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDColonistRecipe>(data);
            
            UpdateMaterialsGrid();
            UpdateDescription();
        }
    }

    /// <summary>
    /// After any point change, the increment buttons, the remaining-points label and the cost grid
    /// are updated in that order.
    /// </summary>
    void OnPointsChanged(UISectionItemSpendPoints pointSpendItem, int current)
    {
        UpdatePointControls();
        UpdatePointsLeft();
        UpdateMaterialsGrid();
    }

    /// <summary>
    /// All three increment buttons are disabled together once the total reaches the cap, e.g. max 5
    /// with 2+2+1 spent; dropping below it enables all three again.
    /// </summary>
    void UpdatePointControls()
    {
        if (TotalPointsSpent() >= _maxPoints) {
            _smartPoints.IncrementBtn.interactable = false;
            _musclesPoints.IncrementBtn.interactable = false;
            _athleticsPoints.IncrementBtn.interactable = false;
        } else {
            _smartPoints.IncrementBtn.interactable = true;
            _musclesPoints.IncrementBtn.interactable = true;
            _athleticsPoints.IncrementBtn.interactable = true;
        }
    }

    void UpdatePointsLeft()
    {
        // Shows the remaining points as _maxPoints minus the total spent, e.g. 5 − 3 gives 2.
        _pointsLeft.SetDescriptor(ExtString.Translate("uisecrobotass.pointsleft.label", _maxPoints - TotalPointsSpent()));
    }

    void UpdateDescription()
    {
        if (_selectedRecipe == null) return;
        
        // The description comes from the GDColonistRobot record with the recipe's output colonist
        // ID.
        GDColonistRobot robo = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDColonistRobot>(_selectedRecipe.OutputColonistID);

        _colonistDescription.SetDescriptor(robo.Description);
    }

    /// <summary>
    /// Lists what the assembly still needs, from its RequiredMaterials. Item IDs with no GDItem
    /// record are left out of the grid.
    /// </summary>
    void UpdateWaitingForMaterialsGrid()
    {
        _materialsGrid.ClearItems();

        foreach (KeyValuePair<string, int> kvp in _colonistAssembly.RequiredMaterials.Items) {
            GDItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(kvp.Key);
            if (item != null) {
                AddToMaterialGrid(item, kvp.Value);
            }
        }
    }

    void UpdateMaterialsGrid()
    {
        if (_selectedRecipe == null) return;
        _materialsGrid.ClearItems();

        // The scratch inventory is emptied first so items from a previously selected recipe do not
        // carry over.
        _materialsInventory.ClearItems();

        foreach (KeyValuePair<string, int> kvp in _selectedRecipe.IngredientsInventory.Items) {
            _materialsInventory.IncrementItem(kvp.Key, kvp.Value);
        }

        foreach (KeyValuePair<string, int> kvp in _materialsInventory.Items) {
            GDItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(kvp.Key);
            if (item != null) {
                AddToMaterialGrid(item, kvp.Value);
            }
        }
    }

    /// <summary>
    /// Creates a read-only icon and quantity cell with a word-wrapped tooltip and adds it to the
    /// materials grid. If the world lacks the quantity, the outline uses the missing color and the
    /// icon is multiplied by 0.75, which also lowers its alpha to 0.75.
    /// </summary>
    void AddToMaterialGrid(GDItem item, int quantity)
    {
        UISectionItemEntityItemQty entityQty = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
        entityQty.SetDescriptor(quantity.ToString());
        entityQty.SetIcon(item.SpriteIcon);
        entityQty.button.interactable = false;
        entityQty.TooltipData.Type = ToolTipType.WordWrap;
        entityQty.TooltipData.Text = item.TooltipText;
        entityQty.ShowOutline();

        if (Singleton<GameManager>.Instance.InventoryMgr.ItemExistsInWorld(item.Name, quantity)) {
            entityQty.SetOutlineColor(GColors.HasItemOutlineColor);
            entityQty.IconSprite.color = Color.white;
        }
        else {
            entityQty.SetOutlineColor(GColors.HasNotItemOutlineColor);
            entityQty.IconSprite.color = Color.white*0.75f;
        }

        _materialsGrid.AddGridItem(entityQty);
    }

    /// <summary>
    /// Adds the Current value of the smarts, muscles and athletics point controls.
    /// </summary>
    int TotalPointsSpent()
    {
        int total = 0;

        total += _smartPoints.PIPProgress.Current;
        total += _musclesPoints.PIPProgress.Current;
        total += _athleticsPoints.PIPProgress.Current;

        return total;
    }
}
