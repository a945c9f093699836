/*
 * Mirrors an Inventory as a grid of icon-and-quantity entries. SetInventory moves the change
 * callback from the old inventory to the new one, and every change rebuilds all entries from
 * scratch. The callback is released in both Destroy and OnDestroy, so it is unregistered whichever
 * teardown path runs. A missing or empty inventory shows only the empty text.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Shows the items of an inventory as icons with their quantities, and follows the inventory's changes.
/// </summary>
public class UISectionItemInventory : UISectionItem
{
    [Header("Inventory")]
    public TextMeshProUGUI DescriptorText;
    [Tooltip("Parent of the item icons (a grid).")]
    public GameObject ItemContainer;
    [Tooltip("Shown while the inventory is empty.")]
    public TextMeshProUGUI EmptyText;

    /// <summary>
    /// Loaded through the DB on each rebuild; if it fails to load, an error is logged and no
    /// entries are shown.
    /// </summary>
    private const string ItemQtyPrefabPath = "UI/SectionItems/UISectionItemEntityItemQty";

    /// <summary>
    /// The one inventory whose change callback is currently registered.
    /// </summary>
    private Inventory _inventory;
    private List<UISectionItemEntityItemQty> _itemQtys = new List<UISectionItemEntityItemQty>();

    public override void SetDescriptor(string descriptor)
    {
        DescriptorText.gameObject.SetActive(true);
        DescriptorText.text = descriptor;
    }

    public void HideDescriptor()
    {
        DescriptorText.gameObject.SetActive(false);
    }

    public void SetInventory(Inventory inventory)
    {
        // Unregistering first keeps the old inventory from calling OnInventoryChanged after a
        // switch.
        if (_inventory != null)
        {
            _inventory.UnregisterChangedCallBack(OnInventoryChanged);
        }

        _inventory = inventory;

        if (_inventory != null)
        {
            _inventory.RegisterChangedCallBack(OnInventoryChanged);
        }

        // Runs for null too, so SetInventory(null) clears the entries and shows the empty text.
        UpdateItems();
    }

    public override void Destroy()
    {
        base.Destroy();
        ReleaseInventory();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        ReleaseInventory();
    }

    private void ReleaseInventory()
    {
        if (_inventory != null)
        {
            _inventory.UnregisterChangedCallBack(OnInventoryChanged);
            // Nulling the field makes the second release, when Destroy and OnDestroy both run, do
            // nothing.
            _inventory = null;
        }
    }

    private void OnInventoryChanged(Inventory inventory, string itemID)
    {
        UpdateItems();
    }

    private void UpdateItems()
    {
        // The rebuild is total: every existing entry is destroyed before new ones are made.
        foreach (UISectionItemEntityItemQty itemQty in _itemQtys)
        {
            if (itemQty != null)
            {
                itemQty.Destroy();
            }
        }
        _itemQtys.Clear();

        bool empty = _inventory == null || _inventory.Empty;
        if (EmptyText != null)
        {
            EmptyText.gameObject.SetActive(empty);
            EmptyText.text = ExtString.Translate("uigen.empty");
        }

        if (empty)
        {
            return;
        }

        GameObject prefab = MF.Core.GM.DB.GetResource<GameObject>(ItemQtyPrefabPath);
        if (prefab == null)
        {
            Debug.LogError(this + " :: Error Showing Inventory. Missing Item Prefab: " + ItemQtyPrefabPath);
            return;
        }

        foreach (KeyValuePair<string, int> kvp in _inventory.Items)
        {
            // Item ids the DB cannot resolve are skipped; kvp.Value is the quantity, shown as the
            // entry's descriptor.
            GDItem item = MF.Core.GM.DB.FindDataByType<GDItem>(kvp.Key);
            if (item == null)
            {
                continue;
            }

            GameObject go = Instantiate(prefab, ItemContainer.transform, false);
            UISectionItemEntityItemQty itemQty = go.GetComponent<UISectionItemEntityItemQty>();
            itemQty.Init();
            itemQty.CustomData = item.Name;
            itemQty.SetDescriptor(kvp.Value.ToString());
            itemQty.SetIcon(item.SpriteIcon);
            // Entries are display only, though their tooltips still show the item text.
            itemQty.button.interactable = false;
            itemQty.TooltipData.Type = ToolTipType.WordWrap;
            itemQty.TooltipData.Text = item.TooltipText;
            _itemQtys.Add(itemQty);
        }
    }
}
