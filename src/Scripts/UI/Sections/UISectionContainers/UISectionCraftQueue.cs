/*
 * Shows a crafting station's order queue: a row with an add-order button and the room's
 * efficiency, then one item per queued order with remove and open callbacks. Orders are added or
 * edited in a separate management window, which this section spawns and whose Apply triggers a
 * refresh. Build subscribes to the queue's crafted and removed events after unsubscribing the
 * previous queue, and Destroy drops those events and the window. When a recipe is crafted, a grid
 * of output icons with counts is rebuilt, and clicking one of them removes that recipe from the
 * queue.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class UISectionCraftQueue : UISectionContainer
{
    /// <summary>
    /// Data object of the last Build, kept so its events can be unsubscribed before a rebuild or on
    /// Destroy.
    /// </summary>
    CCraftQueue _craftQueue;
    /// <summary>
    /// Management window spawned by this section; the reference is cleared only in Destroy.
    /// </summary>
    UIWinManageCraftQueueItemV2 _winManageCraftItem;
   
    UISectionItemDropdown _recipeDropdown;
    UISectionItem _jobLabel;
    UISectionItem _descLabel;
    UISectionItemGrid _ingredientGrid;

    UISectionItemGrid _craftQueueGrid;
    UISectionItemButton _addOneBtn;
    UISectionItemButton _addFiveBtn;
    UISectionItemButton _addInfiniteBtn;
    

    public UISectionCraftQueue() { }

    public override void Build()
    {
        base.Build();


        // Unsubscribing from the previous queue before subscribing again keeps repeated builds
        // from adding duplicate handlers.
        if (_craftQueue != null) {
            _craftQueue.OnRecipeCrafted -= OnRecipeCrafted;
            _craftQueue.CBCraftItemRemoved -= OnCraftItemRemoved;
        }
        _craftQueue = _dataObject as CCraftQueue;
        _craftQueue.OnRecipeCrafted += OnRecipeCrafted;
        _craftQueue.CBCraftItemRemoved += OnCraftItemRemoved;

        UISectionItemHGroup buttonGrp = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;

        // Added with no parent section and then moved into the horizontal group, as is the
        // efficiency label below.
        UISectionItemButton craftItemBtn = _parentWin.AddItem(UISectionItemType.Button, null) as UISectionItemButton;
        craftItemBtn.SetDescriptor(ExtString.Translate("uiseccraftqueue.additemorder.btn"));
        craftItemBtn.OnButtonClick += OnAddOrderBtnClicked;
        buttonGrp.AddItem(craftItemBtn);

        // Efficiency comes from the room containing the station's primary cell; outside any room
        // it shows 0%.
        GDRoom room = MF.Core.GM.RoomMgr.GetRoomAtCell(_craftQueue.ParentAsEntity.PrimaryCell);
        UISectionItemIconText efficiencyLabel = _parentWin.AddItem(UISectionItemType.IconText, null) as UISectionItemIconText;
        efficiencyLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconEfficiency"));
        efficiencyLabel.TooltipData.Type = ToolTipType.WordWrap;
        efficiencyLabel.TooltipData.Text = ExtString.Translate("uiseccraftqueue.efficiency.tt");
        if (room == null) {
            efficiencyLabel.SetDescriptor("0%");
        }
        else {
            // P0 formats the fraction as a whole percent, e.g. 0.85 becomes 85%.
            efficiencyLabel.SetDescriptor(string.Format("{0:P0}", room.Efficiency));
        }
        buttonGrp.AddItem(efficiencyLabel);

        // Each queued order gets its own item; its remove click goes to the queue, and the item is
        // taken out when the queue raises CBCraftItemRemoved.
        foreach (CraftQueueItem cqItem in _craftQueue.RecipeQueue)
        {
            UISectionItemCraftQueueItem cqSectionItem = _parentWin.AddItem(UISectionItemType.CraftQueueItem, this) as UISectionItemCraftQueueItem;
            cqSectionItem.SetData(cqItem);
            cqSectionItem.CBRemoveClicked += OnCraftItemRemoveClicked;
            cqSectionItem.CBOutputItemClicked += OnCraftItemClicked;
        }      
    }

    private void OnCraftItemClicked(UISectionItemCraftQueueItem cqSectionItem, CraftQueueItem cqItem)
    {
        // Does nothing while a window reference is held; otherwise opens the window on the clicked
        // order.
        if (_winManageCraftItem == null) {
            GameObject go = Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_winmanagecraftqueueitemV2");
            _winManageCraftItem = go.GetComponent<UIWinManageCraftQueueItemV2>();
            _winManageCraftItem.SetData(_craftQueue, cqItem);
            _winManageCraftItem.CBApplyClicked += OnWinApplyClicked;
        }
    }

    private void OnCraftItemRemoved(CCraftQueue craftQeue, CraftQueueItem craftQueueItem)
    {
        // Finds the item showing this order by reference and removes only the first match.
        foreach (UISectionItem section in this.SectionItems) {
            UISectionItemCraftQueueItem cqSection = section as UISectionItemCraftQueueItem;
            if (cqSection != null && cqSection.CraftQueueItem == craftQueueItem) {
                this.RemoveItem(cqSection);
                break;
            }
        }
    }

    private void OnCraftItemRemoveClicked(UISectionItemCraftQueueItem cqSectionItem, CraftQueueItem cqItem)
    {
        // Removal is done by the queue; the display follows through OnCraftItemRemoved.
        _craftQueue.RemoveCraftItem(cqItem);
    }

    private void OnAddOrderBtnClicked(UISectionItemButton obj)
    {
        if (_winManageCraftItem == null) {
            GameObject go = Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_winmanagecraftqueueitemV2");
            _winManageCraftItem = go.GetComponent<UIWinManageCraftQueueItemV2>();
            // Passes no queue item, unlike OnCraftItemClicked, which passes the clicked order.
            _winManageCraftItem.SetData(_craftQueue, null);
            _winManageCraftItem.CBApplyClicked += OnWinApplyClicked;
        }
    }

    void OnWinApplyClicked(CraftQueueItem craftItem)
    {
        // The window has changed the queue, so the whole section is refreshed.
        Refresh();
    }

    void OnRecipeCrafted(GDRecipe recipe, CCraftQueue craftQueue)
    {
        // Only the icon grid is rebuilt on a craft, not the per-order items made in Build.
        UpdateCraftQueue();
    }

    void OnRecipeDropdownChanged(int idx)
    {
        UpdateCraftInfo();
    }

    void UpdateCraftInfo()
    {
        GDRecipe recipe = null;
        if (_recipeDropdown.OptionsCount > 0) {
            recipe = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDRecipe>(_recipeDropdown.GetSelectedOption().data);
        }

        if (recipe != null) {

            GDJobRole jobRole = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDJobRole>(recipe.ProfessionID);
            if(jobRole != null)
            {
                if(_jobLabel == null) {
                    _jobLabel = this._parentWin.AddItem(UISectionItemType.Text, this);
                }
                _jobLabel.SetDescriptor(ExtString.Translate("uiseccraftqueue.jobrole.label", jobRole.DisplayName));
            }
           
            GDItem outputItem = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(recipe.OutputItemID);
            if(_descLabel == null) {
                _descLabel = this._parentWin.AddItem(UISectionItemType.Text, this);
            }
            _descLabel.SetDescriptor(outputItem.Description);

            if(_ingredientGrid == null) {
                _ingredientGrid = this._parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
            }
            _ingredientGrid.SetDescriptor(ExtString.Translate("uiseccraftqueue.ingredients.label"));
            _ingredientGrid.ClearItems();

            foreach (KeyValuePair<string, int> kvp in recipe.IngredientsInventory.Items) {
                GDItem item = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(kvp.Key);
                UISectionItemEntityItemQty itemQtyItem = this._parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
                itemQtyItem.SetDescriptor(kvp.Value.ToString());
                itemQtyItem.SetIcon(item.SpriteIcon);
                itemQtyItem.button.interactable = false;
                itemQtyItem.TooltipData.Type = ToolTipType.WordWrap;
                itemQtyItem.TooltipData.Text = item.TooltipText;
                itemQtyItem.ShowOutline();
                if(Singleton<GameManager>.Instance.InventoryMgr.ItemExistsInWorld(kvp.Key, kvp.Value)) {
                    itemQtyItem.SetOutlineColor(GColors.HasItemOutlineColor);
                    itemQtyItem.IconSprite.color = Color.white;
                }
                else {
                    itemQtyItem.SetOutlineColor(GColors.HasNotItemOutlineColor);
                    itemQtyItem.IconSprite.color = Color.white * 0.75f;
                }              
                _ingredientGrid.AddGridItem(itemQtyItem);
            }
        }
    }

    void UpdateCraftQueue()
    {
        // The grid is created once and cleared on each update, so repeated crafts reuse it.
        if(_craftQueueGrid == null) {
            _craftQueueGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;            
        }
        _craftQueueGrid.ClearItems();

        if (_craftQueue.RecipeQueue.Count == 0) {
            _craftQueueGrid.SetDescriptor(ExtString.Translate("uiseccraftqueue.queueempty.label"));
        }
        else {
            _craftQueueGrid.SetDescriptor(ExtString.Translate("uiseccraftqueue.queueitems.label"));

            foreach (CraftQueueItem cqItem in _craftQueue.RecipeQueue)
            {
                GDItem outputItem = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(cqItem.Recipe.OutputItemID);

                UISectionItemEntityItemQty itemQtyBtn = _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
                // A count above zero is shown as a number; zero or less shows as infinite, e.g.
                // Count 0 displays ∞.
                if (cqItem.Count > 0) {
                    itemQtyBtn.SetDescriptor(cqItem.Count.ToString());
                }
                else {
                    itemQtyBtn.SetDescriptor("∞");
                }
                
                itemQtyBtn.SetIcon(outputItem.SpriteIcon);

                // The recipe Name stored here is the key OnCraftQueueBtnClicked uses to find the
                // order again.
                itemQtyBtn.CustomData = cqItem.Recipe.Name;
                itemQtyBtn.TooltipData.Type = ToolTipType.WordWrap;
                itemQtyBtn.TooltipData.Text = outputItem.TooltipText;
                itemQtyBtn.CBButtonClicked += OnCraftQueueBtnClicked;
                _craftQueueGrid.AddGridItem(itemQtyBtn);
            }
        }

        
    }

    void OnCraftQueueBtnClicked(UISectionItemEntityItemQty item, string data)
    {
        // The button is unhooked and removed from the grid before the queue is changed.
        item.CBButtonClicked -= OnCraftQueueBtnClicked;
        _craftQueueGrid.RemoveGridItem(item);

        GDRecipe craftedRecipe = null;
        // Takes the first order whose recipe Name matches; if none matches, only the button is
        // removed.
        foreach(CraftQueueItem cqItem in _craftQueue.RecipeQueue)
        {
            if (cqItem.Recipe.Name == data) {
                craftedRecipe = cqItem.Recipe;
                break;
            }
        }

        if (craftedRecipe != null) {
            _craftQueue.RemoveCraftItem(craftedRecipe);
        }        
    }

    public override void Destroy()
    {
        base.Destroy();

        // Unsubscribed after the base teardown so the queue no longer calls back into this
        // section.
        if (_craftQueue != null) {
            _craftQueue.OnRecipeCrafted -= OnRecipeCrafted;
            _craftQueue.CBCraftItemRemoved -= OnCraftItemRemoved;
        }

        // The management window is destroyed along with the section.
        if(_winManageCraftItem != null) {
            _winManageCraftItem.Destroy();
            _winManageCraftItem = null;
        }
    }
}
