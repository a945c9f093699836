/*
 * Each frame, writes the grid position of the cell under the mouse and the name of the entity
 * under the mouse to two text fields, blanking each when nothing is there. Nothing is updated
 * while no mouse controller exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMouseHoverInfo : MonoBehaviour
{
  public Text CellInfoText;
  public Text EntityInfoText;

  void Update()
  {
    var mouseCtrlr = Singleton<GameManager>.Instance.MouseCtrlr;

    if(mouseCtrlr == null)
    {
      return;
    }

    if(mouseCtrlr.CellUnderMouseBottom == null)
    {
      CellInfoText.text = string.Empty;
    }
    else
    {
      CellInfoText.text = mouseCtrlr.CellUnderMouseBottom.GridPosition.ToString();
    }

    if(mouseCtrlr.EntityUnderMouse == null)
    {
      if(!string.IsNullOrEmpty(EntityInfoText.text))
      {
        EntityInfoText.text = string.Empty;
      }
    }
    else
    {
      EntityInfoText.text = mouseCtrlr.EntityUnderMouse.Name;
    }
  }
}
