/*
 * A pooled list row that holds child section items and can be dragged to a new slot among its
 * siblings. SetData supplies the parent container and a build function, and OnInit clears old
 * children and calls that function to fill the row. While dragging, the row moves to the main
 * canvas and a placeholder of the same height holds its slot in the container. At the end the row
 * takes the placeholder's slot and CBItemIndexChanged reports the old and new sibling indexes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MF;
using MF.Core;

public class UIReorderableListItem : UISectionItem, IBeginDragHandler, IDragHandler, IEndDragHandler, IPoolObject {
	
	GameObject _parentContainer;
	System.Func<UIReorderableListItem,bool> _buildFunc;
	
	RectTransform _rectTransform;
	object _dataObject;
	GameObject _placeholder;
	
	int _startDragIndex;
	int _newDragIndex;
	
	List<UISectionItem> _items;
	
	/// <summary>
	/// Gets this row, its sibling index before the drag, and the index it was dropped at. The two
	/// indexes are equal when the row is dropped in place.
	/// </summary>
	public System.Action<UIReorderableListItem,int,int> CBItemIndexChanged;

	public void SetData(System.Func<UIReorderableListItem,bool> buildFunc, GameObject ParentContainer, object dataObject = null) {
		_parentContainer = ParentContainer;
		_buildFunc = buildFunc;
		_rectTransform = GetComponent<RectTransform>();
		_dataObject = dataObject;
	}

	#region IPoolObject Implementation
		
	/// <summary>
	/// Besides the base teardown, this clears the callback and destroys all child items.
	/// </summary>
	public override void Destroy() {
		base.Destroy();
		
		CBItemIndexChanged = null;
		
		ClearItems();
	}
	
	public void OnBecomeActive()
	{
	}

	/// <summary>
	/// Drops the per-use data, so SetData must run again before the row is reused.
	/// </summary>
	public void OnReturnedToPool()
	{
		_parentContainer = null;
		_buildFunc = null;
		_rectTransform = null;
		_dataObject = null;
		_initialized = false;
	}
	
	#endregion
	
	#region Properties
	
	public object DataObject {
		get { return _dataObject; }
	}
	
	public override void OnInit() {
		// Because the list is fresh, the ClearItems that follows only removes leftover child
		// objects.
		_items = new List<UISectionItem>();
		
		ClearItems();
		
		// A missing or failing build function is logged and leaves the row empty.
		if (_buildFunc == null || !_buildFunc(this)) {
			Debug.LogError(this + " :: Error Building List Item");
			return;
		}		
	}
	
	#endregion
	
	#region UISectionItem Implementation
	
	public void AddItem(UISectionItem item) {
		
		if (item == null) {
			return;
		}
		
		if (_items == null) {
			_items = new List<UISectionItem>();
		}
		
		_items.Add(item);
		// Passing false keeps the child's local layout values rather than its world position.
		item.transform.SetParent(this.transform, false);
	}
	
	public void ClearItems() {
		
		if (_items != null) {
			// Items are torn down through their own Destroy first, then any remaining child
			// objects are removed.
			foreach(UISectionItem i in _items) {
				i.Destroy();
			}
		}
		
		GenUtil.DestroyChildren(this.transform);
		
		if (_items != null) {
			_items.Clear();
		}
	}

	public UISectionItem GetItem(string itemID) {
		if (_items == null) {
			return null;
		}

		foreach(UISectionItem item in _items) {
			if (item.ID == itemID) {
				return item;
			}
		}
		
		return null;
	}

	#endregion
	
	#region IBeginDragHandler, IDragHandler, IEndDragHandler
	
	public void OnBeginDrag(PointerEventData eventData) {
		
		int placeholderInitIndex = this.transform.GetSiblingIndex();
		_startDragIndex = placeholderInitIndex;
		// Leaving the container lets the row move freely while the placeholder keeps its slot.
		this.transform.SetParent(GM.UIMgr.MainCanvas.transform);
		
		_placeholder = new GameObject("Placeholder",new System.Type[]{typeof(RectTransform)});
		LayoutElement le = _placeholder.AddComponent<LayoutElement>();
		// The placeholder has the row's height, so the rows around the gap do not shift.
		le.minHeight = _rectTransform.rect.height;
		
		_placeholder.transform.SetParent(_parentContainer.transform);
		_placeholder.transform.SetSiblingIndex(placeholderInitIndex);
	}
	
	public void OnDrag(PointerEventData eventData) {
		Vector2 pos = eventData.position;
		// The row keeps its x position and follows the pointer's y, raised by half its height.
		pos.x = _rectTransform.transform.position.x;
		pos.y += _rectTransform.rect.height * 0.5f;
		_rectTransform.transform.position = pos;
		
		List<RaycastResult> hits = new List<RaycastResult>();
		EventSystem.current.RaycastAll(eventData,hits);
		
		foreach(RaycastResult r in hits) {
			// Only objects tagged UIDraggable are targets. If the pointer is below a hit's
			// position less half its height, the placeholder takes that hit's sibling index.
			if (r.gameObject.tag == "UIDraggable") {
				RectTransform rt = r.gameObject.GetComponent<RectTransform>();
				float y = rt.transform.position.y - rt.rect.height * 0.5f;
				if (eventData.position.y < y) {
					_placeholder.transform.SetSiblingIndex(r.gameObject.transform.GetSiblingIndex());
				}
			}
		}
	}
	
	public void OnEndDrag(PointerEventData eventData) {	
		// The placeholder's index becomes the new index, and the row returns to the container at
		// that slot.
		int placeholderInitIndex = _placeholder.transform.GetSiblingIndex();
		_newDragIndex = placeholderInitIndex;
		Destroy(_placeholder);
		this.transform.SetParent(_parentContainer.transform);
		this.transform.SetSiblingIndex(placeholderInitIndex);
		
		if (CBItemIndexChanged != null) {
			CBItemIndexChanged(this, _startDragIndex, _newDragIndex);
		}
	}
	
	#endregion
}
