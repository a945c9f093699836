/*
 * Draws an inventory as a fixed set of slot objects. SetInventory unregisters from the previous
 * inventory and stores the new one with a slot count. Init then destroys the children, creates
 * that many slot prefabs, clears them and registers for change callbacks. Each change refills the
 * slots from the inventory's slot data in order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIInventoryElement : MonoBehaviour
{
  public GameObject ItemSlotPrefab;

  Inventory _inventory;
  int _maxSlots = 0;

  List<GameObject> _itemSlots;

  public void SetInventory(CInventory invComp)
  {
    if(_inventory != null)
    {
      _inventory.UnregisterChangedCallBack(OnInventoryChanged);
    }

    _inventory = invComp.ItemInventory;
    _maxSlots = invComp.MaxItems;
    Init();
  }

  public void SetInventory(Inventory inventory, int maxSlots)
  {
    if(_inventory != null)
    {
      _inventory.UnregisterChangedCallBack(OnInventoryChanged);
    }

    _inventory = inventory;
    _maxSlots = maxSlots;
    Init();
  }

  void Init()
  {
    // Removes whatever sits under this transform before fresh slots are added.
    GenUtil.DestroyChildren(transform);

    UpdateSlotGraphics();
    ClearSlotItems();

    _inventory.RegisterChangedCallBack(OnInventoryChanged);

    UpdateSlots();
  }

  void OnDestroy()
  {
    if(_inventory != null)
    {
      _inventory.UnregisterChangedCallBack(OnInventoryChanged);
    }
  }

  void UpdateSlotGraphics()
  {
    if(_itemSlots != null)
    {
      // Cleanup Controllers for Slots
      while(_itemSlots.Count > 0)
      {
        var slotObj = _itemSlots[0];
        _itemSlots.RemoveAt(0);
        Destroy(slotObj);
      }
    }
    else
    {
      _itemSlots = new List<GameObject>();
    }

    // The slot count comes from _maxSlots, not from the inventory contents.
    for(int i = 0; i < _maxSlots; i++)
    {
      var slotObj = Instantiate(ItemSlotPrefab);
      slotObj.transform.SetParent(transform);

      _itemSlots.Add(slotObj);
    }
  }

  void OnInventoryChanged(Inventory inv, string itemID)
  {
    UpdateSlots();
  }

  void ClearSlotItems()
  {
    foreach(var slot in _itemSlots)
    {
      if(slot != null)
      {
        slot.GetComponent<UIInventorySlotElement>().Clear();
      }
    }
  }

  void UpdateSlots()
  {
    List<InventorySlot> slotInfo = _inventory.SlotData();

    for(int i = 0; i < _maxSlots; i++)
    {
      var inventorySlot = _itemSlots[i].GetComponent<UIInventorySlotElement>();

      // Slots beyond the inventory's slot data are cleared, and data entries past _maxSlots are
      // not displayed. For example, 3 data entries with 5 max slots fill slots 0 to 2 and clear
      // slots 3 and 4.
      if(i >= slotInfo.Count)
      {
        inventorySlot.Clear();
        continue;
      }

      var slotData = slotInfo[i];
      inventorySlot.SetSlotInfo(slotData.Item, slotData.Quantity);
    }

  }

}
