/*
 * Collapsible section: a header with an arrow sprite, and a container that holds child section
 * items and is shown or hidden as a unit. Added items are tracked in a list and parented under the
 * container. Opening swaps the arrow to ArrowDown and activates the container, and closing does
 * the reverse. OnInit empties the container and starts closed, and Destroy destroys every tracked
 * item.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISectionItemCollapseGroup : UISectionItem
{
    public Sprite ArrowRight;
    public Sprite ArrowDown;

    public Image ArrowIcon;

    public Text HeaderText;

    public GameObject GroupContainer;

    public bool HoverOpen;

    private bool _open;
    private List<UISectionItem> _items;

    public override void OnInit()
    {
        base.OnInit();
        _open = false;
        _items = new List<UISectionItem>();

        // Removes any children already under the container, so only items added through AddItem
        // appear.
        GenUtil.DestroyChildren(GroupContainer.transform);
        UpdateOpenState();
    }

    public override void Destroy()
    {
        base.Destroy();

        if(_items != null)
        {
            foreach (var item in _items)
            {
                item.Destroy();
            }

            _items.Clear();
            _items = null;
        }
    }

    public override void SetDescriptor(string descriptor)
    {
        HeaderText.text = descriptor;
    }

    public void AddItem(UISectionItem item)
    {
        if(item == null)
        {
            return;
        }

        if (_items == null)
        {
            _items = new List<UISectionItem>();
        }

        _items.Add(item);

        // add to UI tree
        item.transform.SetParent(GroupContainer.transform, false);
    }
   

    public void RemoveItem(UISectionItem item, bool destroy = true)
    {
        if(_items == null)
        {
            return;
        }

        // Removal does not reparent the item; without destroy, it stays under the container.
        _items.Remove(item);
        if (destroy)
        {
            item.Destroy();
        }
    }

    public List<UISectionItem> GroupItems
    {
        // Returns the live list itself, which is null after Destroy.
        get { return _items; }
    }

    public void OnHeaderClicked()
    {
        SetOpen(!_open);
        UpdateOpenState();
    }

    public void SetOpen(bool open)
    {
        // An unchanged state is a no-op, so repeated calls do not rewrite the arrow or the
        // container.
        if(open == _open)
        {
            return;
        }

        _open = open;
        UpdateOpenState();
    }

    private void UpdateOpenState()
    {
        if(_open)
        {
            ArrowIcon.sprite = ArrowDown;
            GroupContainer.SetActive(true);
        }
        else
        {
            ArrowIcon.sprite = ArrowRight;
            GroupContainer.SetActive(false);
        }
    }

    public void OnHeaderMouseEnter()
    {
        
    }

    public void OnHeaderMouseExit()
    {
        
    }
}
