/*
 * Lets the user reorder the children of ListContainer by dragging them vertically with the left
 * mouse button. Each frame, Update picks up the tagged item under the cursor and moves it under
 * the main canvas, where it follows the mouse. An empty placeholder, _dummyGO, stays at the
 * sibling slot the cursor is over, and on release the item goes back into ListContainer at the
 * placeholder's index. Only objects tagged UIDraggable can be picked up or act as drop targets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIReorderableVerticalList : MonoBehaviour
{
    public GameObject ListContainer;
    private const string TAG_DRAGGABLE = "UIDraggable";
    /// <summary>
    /// Reused for every raycast and filled in place by EventSystem.RaycastAll.
    /// </summary>
    private List<RaycastResult> _raycastResults;
    private GameObject _objectToDrag;
    private Vector3 _originalPosition;
    /// <summary>
    /// Empty placeholder child of ListContainer that holds the dragged item's spot; it is inactive
    /// and last whenever no drag is running.
    /// </summary>
    private GameObject _dummyGO;

    // Use this for initialization
    void Start()
    {
        _raycastResults = new List<RaycastResult>();
        // create a dummy to take the place of the hovered object
        _dummyGO = new GameObject("ListItemDummy", typeof(RectTransform));
        _dummyGO.transform.SetParent(ListContainer.transform);
        _dummyGO.transform.SetAsLastSibling();
        _dummyGO.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _objectToDrag = GetUIObjectUnderMouse();
            if (_objectToDrag != null)
            {
                _originalPosition = _objectToDrag.transform.position;
                // Move Dummy to be under mouse when pick up
                _dummyGO.SetActive(true);
                SetDummyTransform(_objectToDrag.GetComponent<RectTransform>());
                // The placeholder takes the item's current index before the item leaves the
                // container, so the gap first appears where the item was picked up.
                _dummyGO.transform.SetSiblingIndex(_objectToDrag.transform.GetSiblingIndex());
                // Move dragged object to the end of the hierarchy
                _objectToDrag.transform.SetAsLastSibling();
                // Under the main canvas the item is no longer among the list entries, so only the
                // placeholder marks where it will land.
                _objectToDrag.transform.SetParent(MF.Core.GM.UIMgr.MainCanvas.transform);
            }
        }

        if (_objectToDrag != null)
        {
            UpdateObjectDragPosition();

            // Move Dummy to new hovered
            GameObject overObject = GetUIObjectUnderMouse();
            if (overObject != null)
            {
                // The placeholder takes the hovered entry's index, so the gap follows the cursor
                // through the list.
                _dummyGO.transform.SetSiblingIndex(overObject.transform.GetSiblingIndex());
            }
        }

        if (Input.GetMouseButtonUp(0) && _objectToDrag != null)
        {
            // Drop at sibling index
            _objectToDrag.transform.SetParent(ListContainer.transform);
            // Reparenting appends the item last, so its index is set from the placeholder
            // afterwards.
            _objectToDrag.transform.SetSiblingIndex(_dummyGO.transform.GetSiblingIndex());
            _objectToDrag = null;
            // reset dummy, hide and send to the end
            _dummyGO.SetActive(false);
            _dummyGO.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Only y follows the mouse, clamped between ListContainer's bottom and top corners
    /// (GetWorldCorners gives bottom-left then top-left first), while x and z keep their current
    /// values.
    /// </summary>
    private void UpdateObjectDragPosition()
    {
        Vector3 newPos = _objectToDrag.transform.position;
        Vector3 mouse = Input.mousePosition;
        Vector3[] v = new Vector3[4];
        ListContainer.GetComponent<RectTransform>().GetWorldCorners(v);
        newPos.y = Mathf.Clamp(Input.mousePosition.y, v[0].y, v[1].y);
        _objectToDrag.transform.position = newPos;
    }

    /// <summary>
    /// Copies anchors, position and size so the placeholder occupies the same space as the
    /// picked-up item.
    /// </summary>
    private void SetDummyTransform(RectTransform t)
    {
        RectTransform dummyRT = _dummyGO.GetComponent<RectTransform>();
        dummyRT.anchorMin = t.anchorMin;
        dummyRT.anchorMax = t.anchorMax;
        dummyRT.anchoredPosition = t.anchoredPosition;
        dummyRT.sizeDelta = t.sizeDelta;
    }

    /// <summary>
    /// Looks only at the topmost raycast hit. If that hit is the dragged item itself, it skips to
    /// the next hit so the entry underneath can be found. It returns null unless that hit is tagged
    /// UIDraggable.
    /// </summary>
    private GameObject GetUIObjectUnderMouse()
    {
        var pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;
        EventSystem.current.RaycastAll(pointer, _raycastResults);
        if (_raycastResults.Count == 0)
        {
            return null;
        }
        int index = 0; // top item in the hierarchy
        if (_raycastResults[index].gameObject == _objectToDrag)
        {
            index++;
        }
        if (index >= _raycastResults.Count)
        {
            return null;
        }
        if (_raycastResults[index].gameObject.tag == TAG_DRAGGABLE)
        {
            if (_raycastResults[index].gameObject != _objectToDrag)
            {
                return _raycastResults[index].gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns 0 both when nothing suitable is under the mouse and when the placeholder is hit.
    /// </summary>
    private int SiblingIndexUnderMouse()
    {
        var uiObject = GetUIObjectUnderMouse();
        if (uiObject != null && uiObject != _dummyGO)
        {
            return uiObject.transform.GetSiblingIndex();
        }
        return 0;
    }
}
