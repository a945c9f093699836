/*
 * Shows a grid of clickable GameData icons, optionally led by a "none" entry. Entries can be
 * filtered by a validator and labelled with their world quantity. SetData supplies the items and
 * triggers Refresh, and until it is called Build adds nothing. A click looks up the clicked
 * entry's name in the game database and passes the GameData, or null for the "none" entry, to
 * CBItemSelected.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISectionItemChooser : UISectionContainer {

	public System.Action<UISectionItemChooser, GameData> CBItemSelected;
	private UISectionItemGrid _itemGrid;
    private List<GameData> _dataItems;
    private string header = string.Empty;
    private bool _allowNoneOption;
    private bool _showItemQuantites = true;
    /// <summary>
    /// This validator is optional. When it is null, every item in _dataItems is shown.
    /// </summary>
    private System.Func<GameData, bool> _itemValidator;

    public UISectionItemChooser() : base()
    {

    }

    /// <summary>
    /// Refresh is called after the fields are set, so the grid is rebuilt against the new list.
    /// </summary>
    public void SetData(List<GameData> items, bool allowNoneSelect, System.Func<GameData, bool> itemValidator)
    {
        _dataItems = items;
        _itemValidator = itemValidator;
        _allowNoneOption = allowNoneSelect;
        Refresh();
    }

    public override void Build()
    {
        base.Build();
        // Without data from SetData, only the base build runs.
        if (_dataItems == null)
        {
            return;
        }

        HideHeader();

        _itemGrid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
        _itemGrid.ShowProgress(false);
        _itemGrid.SetDescriptor(string.Empty);
        _itemGrid.LayoutGrid.cellSize = new Vector2(48, 48);
        _itemGrid.LayoutGrid.spacing = new Vector2(8, 10);

        //Should display blank/none as an option
        if (_allowNoneOption)
        {
            UISectionItemEntityItemQty item = _parentWin.AddItem(UISectionItemType.EntityItemQty) as UISectionItemEntityItemQty;
            item.SetDescriptor(string.Empty);
            item.TooltipData.Type = ToolTipType.SimpleText;
            item.TooltipData.Text = ExtString.Translate("uigen.none");
            item.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconNone"));
            item.button.interactable = true;
            // The "none" entry carries null CustomData, while item entries carry their name.
            // OnItemSelected treats a null or empty name as no selection.
            item.CustomData = null;
            item.CBButtonClicked += OnItemSelected;
            _itemGrid.AddGridItem(item);
        }

        foreach (GameData data in _dataItems)
        {
            //make sure its valid
            if (_itemValidator != null && !_itemValidator(data))
            {
                continue;
            }

            UISectionItemEntityItemQty item = _parentWin.AddItem(UISectionItemType.EntityItemQty) as UISectionItemEntityItemQty;

            if (_showItemQuantites)
            {
                // The descriptor shows how many of that item exist in the world. For example, 12
                // in the world shows "12".
                int quantity = MF.Core.GM.InventoryMgr.ItemQuantityInWorld(data.Name);
                item.SetDescriptor(quantity.ToString());
            } else
            {
                item.SetDescriptor(string.Empty);
            }
            
            item.SetIcon(data.SpriteIcon);
            item.button.interactable = true;
            item.CustomData = data.Name;
            item.TooltipData.Type = ToolTipType.WordWrap;
            item.TooltipData.Text = data.TooltipText;
            item.CBButtonClicked += OnItemSelected;
            _itemGrid.AddGridItem(item);
        }
    }

    public override void Destroy()
    {
        base.Destroy();
        // Clearing the delegate drops every subscriber, so no selection can reach them after
        // destruction.
        CBItemSelected = null;
    }

    public bool ShowItemQuantities
    {
        get { return _showItemQuantites; }
        set{ _showItemQuantites = value; }

    }

    private void OnItemSelected(UISectionItemEntityItemQty item, string data)
    {
        GameData gData = null;

        // A null or empty name skips the lookup, so subscribers receive null. The same happens
        // when the lookup finds nothing.
        if (!string.IsNullOrEmpty(data))
        {
            gData = MF.Core.GM.DB.FindGameData(data);
        }

        if (CBItemSelected != null)
        {
            CBItemSelected(this, gData);
        }
    }
}
