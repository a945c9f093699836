/*
 * A clickable research row: it shows the research's display name, sets its background and text
 * colours from whether the research can be started, switches to a hover colour while the pointer
 * is over it, and passes clicks to OnClicked.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIListItemResearch : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
	public Text ItemText;
	public Image Background;
	public Image ItemCheck;

	public Color DefaultColor;
	public Color HoverColor;
	public Color DownColor;
	public Color InactiveColor;
	
	public Color DefaultTextColor;
	public Color InactiveTextColor;
	
	private GDResearch _research;
	private bool _researchable = false;
	
	/// <summary>
	/// Gets this row on each click. If nothing is assigned, clicks are ignored.
	/// </summary>
	public System.Action<UIListItemResearch> OnClicked;
	
	public GDResearch Research {
		get { return _research; }
		set { 
			_research = value; 
			ItemText.text = _research.DisplayName;
		}
	}
	
	public bool Researchable {
		get { return _researchable; }
		set {
			// Colours are reapplied only when the value changes. Since _researchable starts false,
			// setting false on a fresh row keeps its starting colours.
			if (value != _researchable) {
				_researchable = value;
				InitColors();				
			}
		}
	}
	
	private void InitColors() {
		if (_researchable) {
			Background.color = DefaultColor;
			ItemText.color = DefaultTextColor;
		}
		else {
			Background.color = InactiveColor;
			ItemText.color = InactiveTextColor;				
		}
	}	
	
	public void SetActive(bool active) {
		ItemCheck.gameObject.SetActive(active);
	}
	
	#region PointerEvents
	
	public void OnPointerClick(PointerEventData eventData) {
		if (OnClicked != null) {
			OnClicked(this);
		}
	}
	
	public void OnPointerEnter(PointerEventData eventData) {
		Background.color = HoverColor;
	}
	
	/// <summary>
	/// Puts back the background colour that InitColors would choose. The text colour is not
	/// touched.
	/// </summary>
	public void OnPointerExit(PointerEventData eventData) {
		if (_researchable) {
			Background.color = DefaultColor;
		}
		else {
			Background.color = InactiveColor;
		}
	}
	
	#endregion
}
