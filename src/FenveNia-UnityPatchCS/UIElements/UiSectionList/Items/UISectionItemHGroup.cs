/*
 * Horizontal row of section items taken from the HorizontalLayoutGroup on the same GameObject.
 * Items are kept in a list for lookup by ID, and clearing runs each item's Destroy before the
 * child objects are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemHGroup : UISectionItem
{
    private List<UISectionItem> _items;
    private HorizontalLayoutGroup _layoutGroup;
    
    public override void OnInit()
    {
        // SetSpacing, SetPadding and LayoutGroup all depend on this lookup having run.
        _layoutGroup = transform.GetComponent<HorizontalLayoutGroup>();
        _items = new List<UISectionItem>();
        ClearItems();
    }

    public override void Destroy()
    {
        base.Destroy();
        ClearItems();
    }

    /// <summary>
    /// Null items are ignored, and the list is created on demand in case OnInit has not run yet.
    /// </summary>
    public void AddItem(UISectionItem item)
    {
        if (item == null)
        {
            return;
        }

        if (_items == null)
        {
            _items = new List<UISectionItem>();
        }
        _items.Add(item);
        // worldPositionStays false keeps the item's local layout values under the new parent.
        item.transform.SetParent(this.transform,false);
    }

    /// <summary>
    /// Null checks let this run from Destroy even when OnInit never created the list.
    /// </summary>
    public void ClearItems()
    {
        if (_items != null)
        {
            foreach (var i in _items)
            {
                i.Destroy();
            }
        }
        GenUtil.DestroyChildren(transform);

        if (_items != null)
        {
            _items.Clear();
        }
    }

    /// <summary>
    /// Linear search that returns the first item with a matching ID, or null.
    /// </summary>
    public UISectionItem GetItem(string itemID)
    {
        if (_items == null)
        {
            return null;
        }
        foreach (var item in _items)
        {
            if (item.ID == itemID)
            {
                return item;
            }
        }
        return null;
    }

    public void SetSpacing(float spacing)
    {
        _layoutGroup.spacing = spacing;
    }

    public HorizontalLayoutGroup LayoutGroup => _layoutGroup;

    public void SetPadding(int left, int right, int top, int bottom)
    {
        _layoutGroup.padding.left = left;
        _layoutGroup.padding.right = right;
        _layoutGroup.padding.top = top;
        _layoutGroup.padding.bottom = bottom;
    }
}
