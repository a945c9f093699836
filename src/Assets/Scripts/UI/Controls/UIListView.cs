/*
 * Lays out list items by hand inside a content area. Each added item is stretched to the area's
 * width and stacked downward from y 0, with Spacing between rows. Items can be spawned from a
 * prefab that carries a UIListItem, or added directly; in both cases every item is repositioned
 * afterwards.
 */
using UnityEngine;
using System.Collections.Generic;
using MF;

public class UIListView : MonoBehaviour {
	public GameObject ContentArea;
	public GameObject TemplateItem;
	public float Spacing;
	
	private List<UIListItem> _items;
	
	private void Awake() {
		_items = new List<UIListItem>();
	}
	
	public List<UIListItem> Items {
		get {
			if (_items == null) {
				_items = new List<UIListItem>();
			}
			return _items;
		}
	}
	
	public void Clear() {
		GenUtil.DestroyChildren(ContentArea.transform);
		Items.Clear();
	}
	
	public void SpawnAndAddItem(GameObject ItemPrefab) {
		GameObject gobj = Instantiate(ItemPrefab,ContentArea.transform,false);
		
		UIListItem item = gobj.GetComponent<UIListItem>();
		if (!item) {
			Debug.LogError(this + " :: Error Spawning List View Item. Item Prefab does not contain a UIListItem Component!");
			return;
		}
		AddItem(item);
	}
	
	public void AddItem(UIListItem item) {
		_items.Add(item);
		RefreshViewContent();
	}
	
	private void RefreshViewContent() {
		float currentY = 0.0f;
		float width = ContentArea.GetComponent<RectTransform>().rect.width;
		
		foreach(UIListItem item in Items) {
			RectTransform it = item.GetComponent<RectTransform>();
			Vector2 size = it.sizeDelta;
			size.x = width;
			it.sizeDelta = size;
			
			it.localPosition = new Vector3(0,currentY,0);
			// Example: rows 30 high with Spacing 5 end up at y 0, -35 and -70.
			currentY -= size.y + Spacing;
		}
	}
}
