/*
 * Labels a construction menu button with the item's display_name property, falling back to its
 * Name, and on click asks the construction manager to place a structure (by name) or a zone.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBuildItemBtn : MonoBehaviour {

	public Text BtnText;

	GameData _dataItem;

	public bool SetEntity(GameData entity) {
		_dataItem = entity;
		var name = _dataItem.GetPropertyValue<string>("display_name");
		if(string.IsNullOrEmpty(name)) {
			BtnText.text = _dataItem.Name;
		} else {
			BtnText.text = name;
		}

		return false;
	}

	public void OnBuildItemClicked() {
		if(_dataItem is GameEntity) {
			GameManager.Instance.ConstructionMgr.SetBuildStructure(_dataItem.Name);
		}

		if(_dataItem is GDZone) {
			GameManager.Instance.ConstructionMgr.SetBuildZone((GDZone)_dataItem);
		}
	}

}
