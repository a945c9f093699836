/*
 * Shows one discovery entry as a clickable tile. Its icon and frame sprite reflect whether the
 * item has been found and whether the tile is selected. Init binds the item, reads its found state
 * from the discovery manager and subscribes to the discovery callback, which OnDestroy removes;
 * Init must run before the tile is used. Hover, exit and click swap the frame sprite, and a click
 * hands the tile to whoever listens on CBItemSelected.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UIFacMgr_DiscoveryItem : UIElementBase, IPointerClickHandler
{
    public Sprite NormalUndiscoveredSprite;
    public Sprite NormalDiscoveredSprite;
    public Sprite HoverSprite;
    public Sprite SelectedSprite;
    public Image ItemBtnImage;
    public Image ItemIcon;
    /// <summary>
    /// Put on ItemIcon while the item is unfound, and set back to null once it is found.
    /// </summary>
    public Material UndiscoveriedMaterial;


    private bool _selected = false;
    private bool _discovered = false;

    /// <summary>
    /// Raised on click with this tile; click does not change _selected, so the listener decides
    /// when to set Selected.
    /// </summary>
    public System.Action<UIFacMgr_DiscoveryItem> CBItemSelected;

    private GDDiscoveryItem _item;

    public void Init(GDDiscoveryItem item)
    {
        _item = item;
        ItemIcon.sprite = _item.SpriteIcon;
        _discovered = Singleton<GameManager>.Instance.DiscoveryMgr.IsFound(_item);
        if (_discovered)
        {
            // Reuses the live discovery handler, so an item that is already found clears the
            // material and sets _discovered the same way a new discovery does.
            OnItemDiscovered(_item);
            ItemBtnImage.sprite = NormalDiscoveredSprite;
            ItemIcon.material = null;
        }
        else
        {
            ItemBtnImage.sprite = NormalUndiscoveredSprite;
            ItemIcon.material = UndiscoveriedMaterial;
        }

        Singleton<GameManager>.Instance.DiscoveryMgr.CBItemDiscovered += OnItemDiscovered;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        Singleton<GameManager>.Instance.DiscoveryMgr.CBItemDiscovered -= OnItemDiscovered;
    }

    /// <summary>
    /// Receives every discovery, but acts only when the reported item is this tile's item. The
    /// frame sprite is chosen again later by Selected or OnPointerExit, both of which read
    /// _discovered.
    /// </summary>
    private void OnItemDiscovered(GDDiscoveryItem item)
    {
        if (item == _item)
        {
            ItemIcon.material = null;
            _discovered = true;
        }
    }

    public GDDiscoveryItem Item
    {
        get { return _item; }
    }

    public bool Discovered
    {
        get { return _discovered; }
    }


    public bool Selected
    {
        get { return _selected; }

        set
        {
            _selected = value;
            if (_selected)
            {
                ItemBtnImage.sprite = SelectedSprite;
            }
            else
            {
                ItemBtnImage.sprite = _discovered ? NormalDiscoveredSprite : NormalUndiscoveredSprite;
            }
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        ItemBtnImage.sprite = HoverSprite;
    }

    /// <summary>
    /// Restores the frame after a hover: a selected tile keeps SelectedSprite, and any other tile
    /// goes back to its found or unfound frame.
    /// </summary>
    public override void OnPointerExit(PointerEventData eventData)
    {
        if (!_selected)
        {
            ItemBtnImage.sprite = _discovered ? NormalDiscoveredSprite : NormalUndiscoveredSprite;
        }
        else
        {
            ItemBtnImage.sprite = SelectedSprite;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ItemBtnImage.sprite = SelectedSprite;
        if (CBItemSelected != null)
        {
            CBItemSelected(this);
        }
    }
}
