/*
 * Grid container with an optional header and progress slider. Child items are parented under the
 * grid layout and tracked in a list. Removing or clearing calls each item's own Destroy before its
 * GameObject is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
 
public class UISectionItemGrid : UISectionItem
{
    public GridLayoutGroup LayoutGrid;
    public Text HeaderText;
    public Slider Progress;
    
    private List<UISectionItem> _items;

    /// <summary>
    /// The list is created once and reused on later inits; ClearItems then empties anything left
    /// over.
    /// </summary>
    public override void OnInit()
    {
        if (_items == null)
        {
            _items = new List<UISectionItem>();
        }

        ShowProgress(false);
        ClearItems();
    }

    public override void SetDescriptor(string descriptor)
    {
        // An empty descriptor hides the header, but a non-empty one does not show it again.
        if (string.IsNullOrEmpty(descriptor))
        {
            HeaderText.gameObject.SetActive(false);
        }
        else
        {
            HeaderText.text = descriptor;
        }
    }

    public void ShowProgress(bool show)
    {
        Progress.gameObject.SetActive(show);
    }

    /// <summary>
    /// Range defaults to 0..1; progress is assigned unscaled.
    /// </summary>
    public void SetProgress(float progress,float min=0,float max=1)
    {
        Progress.minValue = min;
        Progress.maxValue = max;
        Progress.value = progress;
    }

    public void AddGridItem(UISectionItem item)
    {
        item.transform.SetParent(LayoutGrid.transform, false);
        _items.Add(item);
    }

    public void RemoveGridItem(UISectionItem item)
    {
        if (item == null)
        {
            return;
        }
        item.Destroy();
        _items.Remove(item);
        
        // Item cleanup runs first, then the GameObject is removed from the scene.
        Object.Destroy(item.transform.gameObject);
    }

    public List<UISectionItem> Items => _items;

    public void ClearItems()
    {
        foreach (var i in _items)
        {
            i.Destroy();
        }
        // Also destroys children under the grid that were never added through AddGridItem.
        GenUtil.DestroyChildren(LayoutGrid.transform);
        _items.Clear();
    }

    public void SetCellSize(int x, int y)
    {
        var newSize = LayoutGrid.cellSize;
        newSize.x = x;
        newSize.y = y;
        LayoutGrid.cellSize = newSize;
    }
    
}
