/*
 * Edits one craft queue entry. SetCraftQueueItem stores the entry and calls Build, which groups
 * the queue's non-research recipes by output item type. Build then adds the type and recipe
 * dropdowns, a deliver-to-storage toggle, info labels, an ingredient grid, a craft type dropdown
 * and an amount spinner. Choosing a type rebuilds the recipe list, and choosing a recipe or an
 * ingredient runs UpdateCraftInfo, which writes the recipe into the entry and redraws the labels
 * and ingredient buttons. The handlers write straight into the shared _craftQueueItem, so edits
 * land in the entry as soon as they are made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Ingredients;

public class UISectionManageCraftQueueItem : UISectionContainer
{
    /// <summary>
    /// Option data values for the craft type dropdown; CraftType, OnCraftTypeDropdownChanged and
    /// SetCraftQueueItem compare against these to map options to CraftQueueItemType values.
    /// </summary>
    static string craftXTypeID = "craft_x";
    static string craftIfBelowXTypeID = "craftifbelow_x";

    private CCraftQueue _craftQueue;
    private CraftQueueItem _craftQueueItem;
    private Ingredients _activeIngredients;
    /// <summary>
    /// Slot index set by OnIngredientItemClicked and read back by OnIngredientItemSelected once the
    /// chooser window reports a pick, linking the click to the later callback.
    /// </summary>
    private int _ingredientSlotIdx;
    private UIWinItemChooser _itemChooserWin;

    // store selected recipe
    private GDRecipe _selectedRecipe;

    // item type dropdown
    private UISectionItemDropdown _itemTypeDropdown;
    private UISectionItemDropdown _recipeDropdown;

    private UISectionItemToggle _deliverToStorageToggle;
    private UISectionItem _jobLabel;
    private UISectionItem _amountAvailable;
    private UISectionItem _descLabel;
    private UISectionItemGrid _ingredientGrid;
    private UISectionItemGrid _craftQueueGrid;
    private UISectionItemDropdown _craftTypeDropdown;
    private UISectionItemSpinner _craftAmountSpinner;
    private UISectionItemText _craftInfo;

    /// <summary>
    /// Rebuilt on every Build from the queue's recipes; the keys become the type dropdown options
    /// and each list becomes the recipe options for that type.
    /// </summary>
    private Dictionary<GDItemType, List<GDRecipe>> _recipesByType;

    /// <summary>
    /// Invoked with the new spinner value after the entry's Count has been updated; cleared in
    /// Destroy.
    /// </summary>
    public Action<int> CBCraftAmountChanged;

    /// <summary>
    /// The entry must be stored before Build because Build returns early without one; a null entry
    /// leaves the section unbuilt.
    /// </summary>
    public void SetCraftQueueItem(CraftQueueItem item)
    {
        _craftQueueItem = item;
        if(_craftQueueItem == null)
        {
            return;
        }
        Build();

        if(_craftQueueItem.Recipe != null)
        {
            // The output item's type name is the type dropdown's option data, so the entry's
            // recipe decides which type is shown.
            _itemTypeDropdown.SetSelectedOptionFromData(MF.Core.GM.DB.FindDataByType<GDItem>(_craftQueueItem.Recipe.OutputItemID).ItemType.Name, true);

            // Rebuilt here so the recipe options belong to the type just selected before the
            // recipe is chosen by name.
            BuildRecipeDropdownItems();

            _recipeDropdown.SetSelectedOptionFromData(_craftQueueItem.Recipe.Name, false);
        }

        if(_craftQueueItem.Type == CraftQueueItemType.CraftX)
        {
            _craftTypeDropdown.SetSelectedOptionFromData(craftXTypeID, true);
        }
        if (_craftQueueItem.Type == CraftQueueItemType.CraftIfBelow)
        {
            _craftTypeDropdown.SetSelectedOptionFromData(craftIfBelowXTypeID, true);
        }

        _craftAmountSpinner.Value = item.Count;
        _deliverToStorageToggle.SetValue(_craftQueueItem.DeliverToStorage, true);
        // Redraws labels and ingredient buttons for the restored recipe; because the entry's
        // recipe already matches the selection, SetRecipe is not called again and the entry's
        // chosen ingredients stay.
        UpdateCraftInfo();
    }

    /// <summary>
    /// Looks the recipe up by the selected option's data, which BuildRecipeDropdownItems sets to
    /// the recipe Name.
    /// </summary>
    public GDRecipe Recipe()
    {
        return MF.Core.GM.DB.FindDataByType<GDRecipe>(_recipeDropdown.GetSelectedOption().data); 
    }

    public CraftQueueItemType CraftType()
    {
        // Defaults to CraftX when the selected option matches neither id.
        CraftQueueItemType type = CraftQueueItemType.CraftX;

        string optionValue = _craftTypeDropdown.GetSelectedOption().data;
        if(optionValue == craftXTypeID)
        {
            type = CraftQueueItemType.CraftX;
        }
        if(optionValue == craftIfBelowXTypeID)
        {
            type = CraftQueueItemType.CraftIfBelow;
        }

        return type;
    }

    public int CraftCount()
    {
        return _craftAmountSpinner.Value;
    }

    public override void Build()
    {
        // call base build
        base.Build();
        HideHeader();

        if (_craftQueueItem == null)
        {
            return;
        }

        // The section's data object is expected to be the craft queue whose Recipes feed the
        // dropdowns.
        _craftQueue = _dataObject as CCraftQueue;

        _recipesByType = new Dictionary<GDItemType, List<GDRecipe>>();
        foreach (GDRecipe unlockedRecipe in _craftQueue.Recipes)
        {
            // ignore recipes obtained with research
            if(unlockedRecipe.NeedsResearchComplete)
            {
                continue;
            }

            // Recipes are grouped by the type of the item they produce, so two recipes whose
            // outputs share a type end up in one list.
            GDItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(unlockedRecipe.OutputItemID);
            if(!_recipesByType.ContainsKey(item.ItemType))
            {
                _recipesByType.Add(item.ItemType, new List<GDRecipe>());
            }
            _recipesByType[item.ItemType].Add(unlockedRecipe);
        }

        // item type dropdown
        _itemTypeDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _itemTypeDropdown.SetDescriptor(ExtString.Translate("uigen.type"));
        _itemTypeDropdown.ClearOptions();
        // Options follow the dictionary's enumeration order and the first is selected, so a new
        // section opens on the first type found.
        foreach (GDItemType itemType in _recipesByType.Keys)
        {
            _itemTypeDropdown.AddOption(itemType.DisplayName, null, itemType.Name);
        }
        _itemTypeDropdown.CBValueChanged += OnRecipeItemTypeDropdownChanged;
        _itemTypeDropdown.SetSelectedOption(0);
        // With one type or none the choice adds nothing, so the dropdown is hidden while still
        // holding the selection that BuildRecipeDropdownItems reads.
        if (_recipesByType.Count <= 1)
            _itemTypeDropdown.Hide();


        // recipe dropdown
        _recipeDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _recipeDropdown.SetDescriptor(ExtString.Translate("uiseccraftqueue.recipe.label"));
        // Must run after the type dropdown has a selection, since the recipe list is filtered by
        // it.
        BuildRecipeDropdownItems();
        _recipeDropdown.CBValueChanged += OnRecipeDropdownChanged;

        _deliverToStorageToggle = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
        _deliverToStorageToggle.SetDescriptor(ExtString.Translate("uiseccraftqueue.deliveritemtoggle.label"));
        _deliverToStorageToggle.TooltipData.Type = ToolTipType.WordWrap;
        _deliverToStorageToggle.TooltipData.Text = ExtString.Translate("uiseccraftqueue.deliveritemtoggle.tooltip");
        _deliverToStorageToggle.OnValueChanged += OnDeliverToStorageToggleChanged;

        _jobLabel = _parentWin.AddItem(UISectionItemType.Text, this);

        _amountAvailable = _parentWin.AddItem(UISectionItemType.Text, this);

        _descLabel = _parentWin.AddItem(UISectionItemType.Text, this);

        _ingredientGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;

        _parentWin.AddItem(UISectionItemType.Separator, this);

        _craftTypeDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
        _craftTypeDropdown.SetDescriptor(ExtString.Translate("uiseccraftqueue.win.type.label"));
        _craftTypeDropdown.AddOption(ExtString.Translate("uiseccraftqueue.win.type.craftx"), null, craftXTypeID);
        _craftTypeDropdown.AddOption(ExtString.Translate("uiseccraftqueue.win.type.craftifbelowx"), null, craftIfBelowXTypeID);
        // Listens on the underlying Unity dropdown's index event rather than a CBValueChanged
        // callback, so the handler reads the selected option itself.
        _craftTypeDropdown.DropDown.onValueChanged.AddListener(OnCraftTypeDropdownChanged);

        _craftAmountSpinner = _parentWin.AddItem(UISectionItemType.Spinner, this) as UISectionItemSpinner;
        _craftAmountSpinner.SetDescriptor(ExtString.Translate("uiseccraftqueue.win.craftamt.label"));
        _craftAmountSpinner.HideIcon();
        _craftAmountSpinner.SetNumberInputWidth(100);
        // Counts range from 0 to 9999; a new section starts at 0 until SetCraftQueueItem copies
        // the entry's Count.
        _craftAmountSpinner.MaxValue = 9999;
        _craftAmountSpinner.Value = 0;
        _craftAmountSpinner.CBValueChanged += OnCraftAmountChanged;

        _craftInfo = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
    }

    private void BuildRecipeDropdownItems()
    {
        _recipeDropdown.ClearOptions();
        foreach (KeyValuePair<GDItemType, List<GDRecipe>> unlockedRecipeByType in _recipesByType)
        {
            // Only recipes whose output type name equals the selected type option's data are
            // listed.
            if(unlockedRecipeByType.Key.Name == _itemTypeDropdown.GetSelectedOption().data)
            {
                foreach(GDRecipe activeRecipeByType in unlockedRecipeByType.Value)
                {
                    GDItem activeUnlockedItem = MF.Core.GM.DB.FindDataByType<GDItem>(activeRecipeByType.OutputItemID);
                    // The label shows output count and item name, e.g. a recipe yielding 3 of an
                    // item named Plank reads "x3 Plank"; the option data is the recipe Name used
                    // for later lookups.
                    _recipeDropdown.AddOption("x" + activeRecipeByType.OutputItemCount + " " + activeUnlockedItem.DisplayName, activeUnlockedItem.SpriteIcon, activeRecipeByType.Name);
                }
            }
        }
        // Selects the first recipe of the new list so a recipe is selected whenever the type has
        // any.
        _recipeDropdown.SetSelectedOption(0, true);
    }

    public override void Destroy()
    {
        base.Destroy();

        // Drops outside listeners so they are no longer called from this section.
        CBCraftAmountChanged = null;
    }

    private void OnDeliverToStorageToggleChanged(UISectionItemToggle toggle)
    {
        if (_craftQueueItem == null)
            return;

        // Writes the toggle state straight into the entry; ignored when no entry is set.
        _craftQueueItem.DeliverToStorage = toggle.toggle.isOn;
    }

    private void OnCraftAmountChanged(UISectionItemSpinner spinner, int amount)
    {
        UpdateCraftInfo();

        // update selected craft item
        _craftQueueItem.Count = CraftCount();

        if(CBCraftAmountChanged != null)
        {
            CBCraftAmountChanged(amount);
        }
    }

    private void OnRecipeDropdownChanged(UISectionItemDropdown recipeDropdown, int idx)
    {
        // A new recipe choice reaches the entry through UpdateCraftInfo's SetRecipe call.
        UpdateCraftInfo();
    }
    private void OnRecipeItemTypeDropdownChanged(UISectionItemDropdown typeDropdown, int idx)
    {
        // The recipe list is rebuilt first so UpdateCraftInfo reads a recipe from the newly
        // selected type.
        BuildRecipeDropdownItems();
        UpdateCraftInfo();
    }

    private void OnCraftTypeDropdownChanged(Int32 idx)
    {
        // get amount
        int amount = _craftAmountSpinner.Value;
        // Picks the info text for the chosen type and formats it with the current spinner amount.
        string optionValue = _craftTypeDropdown.GetSelectedOption().data;
        if (optionValue == craftXTypeID)
        {
            _craftInfo.SetDescriptor(ExtString.Translate("uiseccraftqueue.win.type.craftx.info", amount));
        }
        if (optionValue == craftIfBelowXTypeID)
        {
            _craftInfo.SetDescriptor(ExtString.Translate("uiseccraftqueue.win.type.craftifbelowx.info", amount));
        }

        // CraftType re-reads the same selection to map it to the enum stored on the entry.
        _craftQueueItem.Type = CraftType();
    }

    private void UpdateCraftInfo()
    {
        // get the selected recipe
        _selectedRecipe = null;
        // With no recipe options the selected recipe stays null and the labels and grid are left
        // as they were.
        if(_recipeDropdown.OptionsCount > 0)
        {
            _selectedRecipe = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDRecipe>(_recipeDropdown.GetSelectedOption().data);
        }

        // update required ingredients
        if (_selectedRecipe != null)
        {
            //if the items don't match, fill the inputs with first types
            if (_craftQueueItem.Recipe == null || _craftQueueItem.Recipe.Name != _selectedRecipe.Name)
            {
                // SetRecipe only runs on a real change, so re-showing an entry's own recipe keeps
                // its chosen ingredients.
                _craftQueueItem.SetRecipe(_selectedRecipe);
            }
            // update the job label
            GDJobRole job = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDJobRole>(_selectedRecipe.ProfessionID);
            // If the recipe's profession has no job role, the label keeps its previous text.
            if (job != null)
            {
                if (_jobLabel == null)
                {
                    _jobLabel = _parentWin.AddItem(UISectionItemType.Text, this);
                }
                _jobLabel.SetDescriptor(ExtString.Translate("uiseccraftqueue.jobrole.label", job.DisplayName));
            }
            // show num available
            GDItem outputItem = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(_selectedRecipe.OutputItemID);
            // Shows how many of the output item the inventory manager counts in the world.
            int numAvailable = MF.Core.GM.InventoryMgr.ItemQuantityInWorld(_selectedRecipe.OutputItemID);
            _amountAvailable.SetDescriptor(ExtString.Translate("uiseccraftqueue.win.available.label", numAvailable));

            // update description
            if (_descLabel == null)
            {
                _descLabel = _parentWin.AddItem(UISectionItemType.Text, this);
            }
            _descLabel.SetDescriptor(outputItem.Description);


            if (_ingredientGrid == null)
            {
                _ingredientGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
            }
            _ingredientGrid.SetDescriptor(ExtString.Translate("uiseccraftqueue.ingredients.label"));
            // Cleared before re-adding so repeated updates do not stack duplicate buttons.
            _ingredientGrid.ClearItems();
            if (_selectedRecipe.Ingredients != null)
            {
                // One button per ingredient slot up to NumIngredientItems; slot index i is also
                // the index into the entry's Ingredients.
                for(int i = 0; i < _selectedRecipe.Ingredients.NumIngredientItems; ++i)
                {
                    IngredientSlot ingredientSlot = _selectedRecipe.Ingredients.Slots[i];
                    CreateIngredientButton(_selectedRecipe, i);
                }
            }
        }
    }

    /// <summary>
    /// Builds the button for one ingredient slot: the item comes from the entry's stored choice for
    /// that slot, else from the slot's single fixed input, else stays null until the player picks
    /// one.
    /// </summary>
    private void CreateIngredientButton(GDRecipe selectedRecipe, int ingredientSlotId)
    {
        GDItem item = null;
        IngredientSlot slot = selectedRecipe.Ingredients.Slots[ingredientSlotId];
        if (!string.IsNullOrEmpty(_craftQueueItem.Ingredients[ingredientSlotId]))
        {
            item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(_craftQueueItem.Ingredients[ingredientSlotId]);
        }
        else
        {
            //update each spot with that item
            string singleItemInput = slot.SingleItemInput();
            if (singleItemInput != null)
            {
                item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(singleItemInput);
                // The fixed input is written back into the entry so its ingredient list is filled
                // for slots the player never chooses.
                _craftQueueItem.Ingredients[ingredientSlotId] = singleItemInput;
            }
        }

        // Created with no parent section and placed into the ingredient grid at the end.
        UISectionItemEntityItemQty ingredientBtn = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;

        // The required quantity depends on the chosen item, so it is taken after the item is
        // resolved.
        int reqQty = slot.SlotQuantity(item);

        // Slots without a single fixed input are choosable: they show a question mark and no
        // quantity until an item is picked, and stay clickable afterwards to change it.
        if (string.IsNullOrEmpty(slot.SingleItemInput()))
        {
            ingredientBtn.SetDescriptor(item == null ? string.Empty : reqQty.ToString());
            ingredientBtn.SetIcon(item == null ? MF.Core.GM.UIMgr.GetSprite("GenUI", "IconQuestionMark") : item.SpriteIcon);
            // make buttons that are not filled out clickable
            ingredientBtn.button.interactable = true;
            // The slot index travels as a string in CustomData and is parsed back in
            // OnIngredientItemClicked.
            ingredientBtn.CustomData = ingredientSlotId.ToString();
            ingredientBtn.CBButtonClicked += OnIngredientItemClicked;
            ingredientBtn.TooltipData.Type = ToolTipType.WordWrap;
            ingredientBtn.TooltipData.Text = item == null ? ExtString.Translate("uigen.chooseitem") : item.TooltipText;
            ingredientBtn.HideOutline();
        }
        else
        {
            ingredientBtn.SetDescriptor(reqQty.ToString());
            ingredientBtn.SetIcon(item.SpriteIcon);
            // make individual rcp input buttonsnon clickable
            ingredientBtn.button.interactable = false;
            ingredientBtn.TooltipData.Type = ToolTipType.WordWrap;
            ingredientBtn.TooltipData.Text = item.TooltipText;
        }

        if (item != null)
        {
            ingredientBtn.ShowOutline();
            // The outline colour depends on whether the inventory manager reports the item
            // existing in the world in the required quantity; when it does not, the icon is also
            // dimmed to 75% brightness.
            if(Singleton<GameManager>.Instance.InventoryMgr.ItemExistsInWorld(item.Name, reqQty))
            {
                ingredientBtn.SetOutlineColor(GColors.HasItemOutlineColor);
                ingredientBtn.IconSprite.color = Color.white;
            }
            else
            {
                ingredientBtn.SetOutlineColor(GColors.HasNotItemOutlineColor);
                ingredientBtn.IconSprite.color = Color.white * 0.75f;
            }
        }

        _ingredientGrid.AddGridItem(ingredientBtn);
    }

    private void OnIngredientItemClicked(UISectionItemEntityItemQty btn, string data)
    {
        // The clicked slot index is parsed from the button's CustomData and kept for
        // OnIngredientItemSelected.
        _ingredientSlotIdx = Convert.ToInt32(data);
        // show the item chooser
        // get the rcp ingredient type, find matching items and put them in the win item chooser
        IngredientSlot slot = _selectedRecipe.Ingredients.Slots[_ingredientSlotIdx];
        _itemChooserWin = MF.Core.GM.UIMgr.SpawnWindow("ui_itemchooser").GetComponent<UIWinItemChooser>();
        // The chooser is limited to the slot's allowed item IDs, types and tags.
        _itemChooserWin.LoadItems<GDItem>(slot.IDs.Keys.ToArray(), slot.Types.Keys.ToArray(), slot.Tags.Keys.ToArray(), ExtString.Translate("uiwinheader.chooserecipeitem"));
        _itemChooserWin.CBItemChosen += OnIngredientItemSelected;
    }
    
    private void OnIngredientItemSelected(UIWinItemChooser winChooser, GameData item)
    {
        // Stores the chosen item's Name for the remembered slot, then UpdateCraftInfo rebuilds the
        // grid so the button shows it.
        _craftQueueItem.Ingredients[_ingredientSlotIdx] = item.Name;

        UpdateCraftInfo();
    }
}
