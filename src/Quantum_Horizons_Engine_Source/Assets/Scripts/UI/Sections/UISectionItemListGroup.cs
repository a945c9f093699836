/*
 * Holds child section items under ItemContainer and destroys them together: AddItem records an
 * item and reparents it, and ClearItems destroys the recorded items and then every remaining child
 * of the container.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A vertical group of section items inside a section.
/// </summary>
public class UISectionItemListGroup : UISectionItem
{
    [Header("List Group")]
    public GameObject ItemContainer;

    private List<UISectionItem> _items;

    public override void OnInit()
    {
        base.OnInit();
        _items = new List<UISectionItem>();
        ClearItems();
    }

    public void AddItem(UISectionItem item)
    {
        if (item == null)
        {
            return;
        }

        // Created here as well, so AddItem works even before OnInit has run.
        if (_items == null)
        {
            _items = new List<UISectionItem>();
        }

        _items.Add(item);
        item.transform.SetParent(ItemContainer.transform, false);
    }

    public void ClearItems()
    {
        if (_items != null)
        {
            foreach (UISectionItem item in _items)
            {
                if (item != null)
                {
                    item.Destroy();
                }
            }
            _items.Clear();
        }

        // Also removes children of the container that were never passed to AddItem.
        GenUtil.DestroyChildren(ItemContainer.transform);
    }

    public override void Destroy()
    {
        base.Destroy();
        ClearItems();
    }
}
