/*
 * Holds tooltip text and receives pointer enter and exit events from Unity's event system.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIHoverToolTip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

	public string ToolTipText;

	public void OnPointerEnter(PointerEventData eventData) {

	}

	public void OnPointerExit(PointerEventData eventData) {

	}

}
