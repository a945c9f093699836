/*
 * Storage bin that shows one of four fill meshes depending on how full its inventory is. It
 * registers for inventory changes in OnCreated, and UpdateVisuals looks up the four child meshes
 * by name. The displayed level is refreshed whenever visuals are rebuilt and on every inventory
 * change.
 */
using UnityEngine;

public class ECropBin : EStorageContainer
{
  private GameObject _storeVisual01;
  private GameObject _storeVisual02;
  private GameObject _storeVisual03;
  private GameObject _storeVisual04;

  public ECropBin()
  {
  }

  public override void OnCreated()
  {
    base.OnCreated();

    _inventory = FindComponent<CInventory>();
    // The callback can fire before visuals exist; UpdateStoreVisuals returns early until all four
    // meshes are found.
    _inventory.ItemInventory.RegisterChangedCallBack(OnInventoryCountChanged);
  }

  public override bool UpdateVisuals()
  {
    if (!base.UpdateVisuals())
    {
      return false;
    }

    // The child meshes are looked up again by name on every rebuild of the GameObject.
    _storeVisual01 = _gameObject.GameObject.transform.Find("mesh_cropfill_01").gameObject;
    _storeVisual02 = _gameObject.GameObject.transform.Find("mesh_cropfill_02").gameObject;
    _storeVisual03 = _gameObject.GameObject.transform.Find("mesh_cropfill_03").gameObject;
    _storeVisual04 = _gameObject.GameObject.transform.Find("mesh_cropfill_04").gameObject;

    UpdateStoreVisuals();

    return true;
  }

  private void OnInventoryCountChanged(Inventory inventory, string itemID)
  {
    UpdateStoreVisuals();
  }

  private void UpdateStoreVisuals()
  {
    if (_storeVisual01 == null || _storeVisual02 == null || _storeVisual03 == null || _storeVisual04 == null)
    {
      return;
    }

    // An unbuilt bin, or one with no inventory, shows no fill.
    if (_inventory == null || !GenUtil.IsEntityBuilt(this))
    {
      _storeVisual01.SetActive(false);
      _storeVisual02.SetActive(false);
      _storeVisual03.SetActive(false);
      _storeVisual04.SetActive(false);
      return;
    }

    // 0 shows nothing, above 0.98 mesh 04, 0.68 and up mesh 03, 0.35 and up mesh 02, anything else
    // mesh 01. So 0.5 → 02, 0.98 exactly → 03 and 0.99 → 04.
    float percent = _inventory.QuantityProgress();

    if (percent == 0f)
    {
      _storeVisual01.SetActive(false);
      _storeVisual02.SetActive(false);
      _storeVisual03.SetActive(false);
      _storeVisual04.SetActive(false);
    }
    else
    {
      if (percent > 0.98f)
      {
        _storeVisual01.SetActive(false);
        _storeVisual02.SetActive(false);
        _storeVisual03.SetActive(false);
        _storeVisual04.SetActive(true);
      }
      else if (percent >= 0.68f)
      {
        _storeVisual01.SetActive(false);
        _storeVisual02.SetActive(false);
        _storeVisual03.SetActive(true);
        _storeVisual04.SetActive(false);
      }
      else if (percent >= 0.35f)
      {
        _storeVisual01.SetActive(false);
        _storeVisual02.SetActive(true);
        _storeVisual03.SetActive(false);
        _storeVisual04.SetActive(false);
      }
      else
      {
        _storeVisual01.SetActive(true);
        _storeVisual02.SetActive(false);
        _storeVisual03.SetActive(false);
        _storeVisual04.SetActive(false);
      }
    }
  }
}
