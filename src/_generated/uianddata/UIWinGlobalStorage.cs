using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists every item type twice: overstock counts from the global inventory, and counts summed over
/// facility inventories.
/// </summary>
public class UIWinGlobalStorage : UIWindowPanel
{
    public GameObject OverstockContent;
    public GameObject FacilityContent;
    public GameObject itemPrefab; // Adjust depending of need
    private Dictionary<string, UIItemQty> _overstockItems;
    private Dictionary<string, UIItemQty> _facilityItems;

    void Start()
    {
        // Zeroes the anchored position so the window sits at its anchor wherever the prefab was
        // placed.
        GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        _overstockItems = new Dictionary<string, UIItemQty>();
        _facilityItems = new Dictionary<string, UIItemQty>();
        // Rows must exist first, because UpdateInventoryCount only updates names already in the
        // dictionaries.
        LoadItemPrefabs();
        UpdateInventoryCount();
        Show();
    }

    private void LoadItemPrefabs()
    {
        GenUtil.DestroyChildren(OverstockContent.transform);
        GenUtil.DestroyChildren(FacilityContent.transform);
        // Iterate through all item game data
        var itemList = Singleton<GameManager>.Instance.GameDataDB.GetAllOfType(typeof(GDItem));
        foreach (var dbItem in itemList)
        {
            var item = dbItem as GDItem;
            // Dictionary.Add throws on a duplicate key, so every GDItem name must be unique.
            _overstockItems.Add(item.Name, SpawnItemPrefab(OverstockContent, item));
            _facilityItems.Add(item.Name, SpawnItemPrefab(FacilityContent, item));
        }
    }

    private UIItemQty SpawnItemPrefab(GameObject ContentList, GDItem item)
    {
        // Spawn an instance of the prefab as a child of the content list
        GameObject instance = Instantiate(itemPrefab, ContentList.transform, false);
        // Get UIItemQty component and set item value
        UIItemQty uiItemRow = instance.GetComponent<UIItemQty>();
        uiItemRow.SetItem(item, 0);
        // Rows start dimmed at half alpha and go to full alpha only when a nonzero quantity is
        // found.
        instance.GetComponent<CanvasGroup>().alpha = 0.5f;
        return uiItemRow;
    }
    private void UpdateInventoryCount()
    {
        // Iterate through inventory stock
        foreach (var kvp in Singleton<GameManager>.Instance.WorldMgr.GlobalInventory.Items)
        {
            // Update item in table
            if (_overstockItems.ContainsKey(kvp.Key))
            {
                _overstockItems[kvp.Key].SetQty(kvp.Value);
                if (kvp.Value == 0)
                {
                    _overstockItems[kvp.Key].GetComponent<CanvasGroup>().alpha = 0.5f;
                }
                else
                {
                    _overstockItems[kvp.Key].GetComponent<CanvasGroup>().alpha = 1.0f;
                }
            }
        }

        // reset all facility item quantities to 0
        foreach (var uiItem in _facilityItems.Values)
        {
            // Facility totals are built up with IncQty, so they are zeroed first.
            uiItem.SetQty(0);
        }

        // iterate through all inventory components on facilities, sum up the items and update the UI
        var allInv = Singleton<GameManager>.Instance.InventoryMgr.InventoriesAll;
        if(allInv != null)
        {
            foreach(CInventory inv in allInv)
            {
                // get the id of the parent. if it's an item continaer, ignore it. if it's the global
                // storage, ignore it as well
                if (inv.ParentAsEntity == null || inv.ParentAsEntity is EItemContainer || inv.UseGlobalInventory)
                {
                    continue;
                }

                foreach(var item in inv.ItemInventory.Items)
                {
                    if (_facilityItems.ContainsKey(item.Key))
                    {
                        _facilityItems[item.Key].IncQty(item.Value);
                        if(item.Value == 0)
                        {
                            _facilityItems[item.Key].GetComponent<CanvasGroup>().alpha = 0.5f;
                        }
                        else
                        {
                            _facilityItems[item.Key].GetComponent<CanvasGroup>().alpha = 1.0f;
                        }
                    }
                }
            }
        }
    }
}
