/*
 * Shows the inventory of the selected structure. Update registers a selection callback once the
 * selection manager exists. On each selection change, a structure with a CInventory shows the
 * panel with that inventory; any other selection hides the panel by setting its alpha to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIStorageContainer : MonoBehaviour
{
  public Text HeaderText;
  public UIInventoryElement Inventory;

  public CanvasGroup canvasGroup;

  private bool initialized = false;

  GameEntity _activeEntity;

  void Update()
  {
    if(!initialized && Singleton<GameManager>.Instance.SelectionMgr != null)
    {
      Singleton<GameManager>.Instance.SelectionMgr.RegisterSelectionChangedCB(OnSelectionChange);
      canvasGroup.blocksRaycasts = false;
      initialized = true;
    }
  }

  void OnSelectionChange(GameEntity entity)
  {
    if(entity == null || !(entity is EStructure) || entity.FindComponent<CInventory>() == null)
    {
      _activeEntity = null;
      canvasGroup.alpha = 0f;
      return;
    }

    canvasGroup.alpha = 1f;
    _activeEntity = entity;
    Inventory.SetInventory(_activeEntity.FindComponent<CInventory>());
  }

  void SetInfo()
  {
    if(_activeEntity == null)
    {
      return;
    }

    HeaderText.text = _activeEntity.Name;
  }
}
