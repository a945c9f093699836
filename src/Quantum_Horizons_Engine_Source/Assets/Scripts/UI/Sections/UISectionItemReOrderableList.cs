using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A vertical list whose items the user reorders by dragging them (UIReorderableListItem).
/// Each list item is built by the owner's build function from the data object it holds.
/// </summary>
public class UISectionItemReOrderableList : UISectionItem
{
    [Header("Reorderable List")]
    [Tooltip("Parent of the list items.")]
    public GameObject ListContainer;
    [Tooltip("List item prefab (UIReorderableListItem); not a child of ListContainer.")]
    public GameObject ListItemPrefab;

    public Action<UIReorderableListItem, int, int> CBListItemIndexChanged;

    private List<UIReorderableListItem> _listItems = new List<UIReorderableListItem>();

    /// <summary>
    /// The list items in their on-screen order.
    /// </summary>
    public List<UIReorderableListItem> ListItems
    {
        get { return _listItems; }
    }

    public UIReorderableListItem CreateListItem(Func<UIReorderableListItem, bool> buildFunc, object dataObject = null)
    {
        GameObject go = Instantiate(ListItemPrefab, ListContainer.transform, false);
        go.SetActive(true);

        UIReorderableListItem listItem = go.GetComponent<UIReorderableListItem>();
        listItem.SetData(buildFunc, ListContainer, dataObject);
        listItem.CBItemIndexChanged += OnListItemIndexChanged;
        _listItems.Add(listItem);

        listItem.Init();
        return listItem;
    }

    public void RemoveItem(UIReorderableListItem listItem)
    {
        if (listItem == null)
        {
            return;
        }

        listItem.CBItemIndexChanged -= OnListItemIndexChanged;
        _listItems.Remove(listItem);
        listItem.Destroy();
    }

    public override void Destroy()
    {
        base.Destroy();

        foreach (UIReorderableListItem listItem in _listItems)
        {
            if (listItem != null)
            {
                listItem.Destroy();
            }
        }
        _listItems.Clear();
        CBListItemIndexChanged = null;
    }

    private void OnListItemIndexChanged(UIReorderableListItem listItem, int originalIndex, int newIndex)
    {
        // keep the list in the order shown
        if (_listItems.Remove(listItem))
        {
            _listItems.Insert(Mathf.Clamp(newIndex, 0, _listItems.Count), listItem);
        }

        if (CBListItemIndexChanged != null)
        {
            CBListItemIndexChanged(listItem, originalIndex, newIndex);
        }
    }
}
