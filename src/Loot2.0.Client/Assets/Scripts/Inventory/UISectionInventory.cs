/*
 * Shows a CInventory taken from the section's data object as a set of UI items. These are an
 * optional priority dropdown, a capacity bar for finite inventories, an allowed-items warning and
 * filter button, and a grid of item icons with their counts. The first Build binds to the
 * inventory and subscribes to its item-change and max-items events. Both events clear the section
 * and call Build again, so the display is always rebuilt in full rather than patched. Destroy
 * removes those subscriptions and destroys the filter window if one was opened.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISectionInventory : UISectionContainer
{
    /// <summary>
    /// Resolved from _dataObject on the first Build. If the cast gives null, Build returns with
    /// nothing added, and the next Build tries the cast again.
    /// </summary>
    private CInventory _inventory;
    private UISectionItemDropdown _priorityDropDown;
    private UISectionItemButton _filterBtn;
    private UIWinFilterItemsV2 _filterWin;

    public UISectionInventory() : base()
    {

    }

    public override void Build()
    {
        // Subscriptions happen only on the first successful bind. The rebuilds triggered by
        // OnInventoryChanged and OnMaxItemsValueChanged therefore do not add duplicate handlers.
        if (_inventory == null)
        {
            _inventory = _dataObject as CInventory;
            if (_inventory == null)
            {
                return;
            }
            _inventory.ItemInventory.RegisterChangedCallBack(OnInventoryChanged);
            _inventory.CBMaxItemsValueChanged += OnMaxItemsValueChanged;
        }

        if (_inventory != null)
        {
         
            if (_inventory.AllowUserPriority)
            {
                _priorityDropDown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
                _priorityDropDown.SetDescriptor(ExtString.Translate("uisecinventory.priority"));

                //add the options to the drop down, and ignore the NULL option.
                System.Array prioritys = System.Enum.GetValues(typeof(EInventoryPriority));
                // Each enum value becomes one option. The value named "none" (compared in lower
                // case) is skipped. An option's data is the value's integer as a string, for
                // example "2" for a value of 2, which OnPriorityDropDownChanged parses back.
                foreach(EInventoryPriority priority in prioritys)
                {
                    if (priority.ToString().ToLower() == "none")
                    {
                        continue;
                    }
                    _priorityDropDown.AddOption(ExtString.Translate(string.Format("uisecinventory.priority.{0}", priority.ToString().ToLower())), null, ((int)priority).ToString());
                }

                // The current priority is selected before the listener is attached. Any change
                // event raised during this call therefore cannot reach OnPriorityDropDownChanged
                // and write the priority back.
                _priorityDropDown.SetSelectedOptionFromData(((int)_inventory.Priority).ToString(), false);
                _priorityDropDown.DropDown.onValueChanged.AddListener(OnPriorityDropDownChanged);
            }


            //Check size for inventories that allow users to modify size, but always display for read only inventories.
            if (!_inventory.InfiniteQty && !_inventory.UseGlobalInventory)
            {
                UISectionItemProgress progressItem = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
                progressItem.SetDescriptor(ExtString.Translate("uisecinventory.capacity.label"));
                // The label reads as total/max. For example, 7 items with MaxItems 10 shows
                // "7/10".
                progressItem.SetInnerText(string.Format("{0}/{1}", _inventory.ItemInventory.TotalNumItems, _inventory.MaxItems));
                progressItem.SetProgress(_inventory.QuantityProgress());
                // The colour is red when no space remains, and yellow when progress is above 0.75
                // while space remains. For example, progress of 0.8 with room left gives yellow.
                // Anything else is green.
                if (_inventory.ItemSpaceRemaining() == 0)
                {
                    progressItem.SetColor(Color.red);
                }
                else if (_inventory.QuantityProgress() > 0.75f)
                {
                    progressItem.SetColor(Color.yellow);
                } else
                {
                    progressItem.SetColor(Color.green);
                }

            }

            if (_inventory.ShowUIAllowedItems)
            {
                // The warning is added only when the inventory reports that no item at all is
                // allowed. The filter button appears either way.
                if (!_inventory.AnyItemsAllowed())
                {
                    UISectionItemIconText warningText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
                    warningText.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconWarning"));
                    warningText.SetDescriptor(ExtString.Translate("uisecinventory.warnnoitemsallowed.label"));
                }

                _filterBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
                _filterBtn.SetDescriptor(ExtString.Translate("uisecinventory.alloweditems.btn"));
                _filterBtn.SetStyle(UISectionItemButton.EButtonStyle.Info);
                _filterBtn.OnButtonClick += OnFilterBtnClicked;
            }

            UISectionItemGrid itemGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
            itemGrid.SetCellSize(32, 32);
            itemGrid.LayoutGrid.spacing = new Vector2(12, 8);
            itemGrid.ShowProgress(false);

            //we will always show Grid Area, but use a place holder when the list is empty.
            if (_inventory.ItemInventory.Empty)
            {
                itemGrid.SetDescriptor(ExtString.Translate("uigen.empty"));
            }
            else
            {
                itemGrid.SetDescriptor(string.Empty);

                //Build all of the icons in the grid area.
                foreach (KeyValuePair<string, int> pair in _inventory.ItemInventory.Items)
                {
                    // An entry whose key has no matching GDItem is skipped, so the grid can hold
                    // fewer icons than the inventory has entries.
                    GDItem iData = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDItem>(pair.Key);
                    if (iData != null)
                    {
                        UISectionItemEntityItemQty item = _parentWin.AddItem(UISectionItemType.EntityItemQty) as UISectionItemEntityItemQty;
                        item.SetDescriptor(pair.Value.ToString());
                        item.SetIcon(iData.SpriteIcon);
                        // The icons are for display only, with the count as descriptor and the
                        // tooltip carrying the item text.
                        item.button.interactable = false;
                        item.TooltipData.Type = ToolTipType.WordWrap;
                        item.TooltipData.Text = iData.TooltipText;
                        itemGrid.AddGridItem(item);
                    }

                }


            }
        }

    }

    /// <summary>
    /// The arguments are ignored. Any change to the maximum rebuilds the whole section so the
    /// capacity bar and colour are recalculated.
    /// </summary>
    private void OnMaxItemsValueChanged(CInventory _inventory, int maxItems)
    {
        ClearItems();
        Build();
    }

    private void OnPriorityDropDownChanged(int value)
    {
        // The priority is read from the selected option's data, not from the index argument, so
        // the skipped "none" value cannot shift the mapping.
        int priorityValue = int.Parse(_priorityDropDown.GetSelectedOption().data);
        _inventory.SetPriority((EInventoryPriority)priorityValue);
    }

    private void OnFilterBtnClicked(UISectionItemButton btn)
    {
        // The filter window is spawned only once. Later clicks do nothing while _filterWin is set.
        if(_filterWin == null)
        {
            GameObject winObj = Singleton<GameManager>.Instance.UIMgr.SpawnWindow("ui_winitemfilterV2");
            _filterWin = winObj.GetComponent<UIWinFilterItemsV2>();
            _filterWin.SetInventory(_inventory);
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        // These unsubscribes mirror the subscriptions made in the first Build, so the inventory
        // holds no handlers after this section is gone.
        if (_inventory != null)
        {
            _inventory.ItemInventory.UnregisterChangedCallBack(OnInventoryChanged);
            _inventory.CBMaxItemsValueChanged -= OnMaxItemsValueChanged;
        }

        if (_filterBtn != null)
        {
            _filterBtn.OnButtonClick -= OnFilterBtnClicked;
        }

        if (_filterWin != null)
        {
            _filterWin.Destroy();
        }
    }

    /// <summary>
    /// Any item change, whatever the item, clears and rebuilds the full section.
    /// </summary>
    private void OnInventoryChanged(Inventory inv, string itemID)
    {
        ClearItems();
        Build();
    }
}
