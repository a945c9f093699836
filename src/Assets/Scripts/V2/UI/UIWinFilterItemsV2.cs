/*
 * MonoBehaviour panel for choosing which items an inventory accepts, with select-all, select-none,
 * cancel and apply buttons. SetInventory must be called first, because it initialises the panel,
 * adds the filter list and wires the buttons. Apply builds a disallowed list from every unchecked
 * item. It then adds every database item whose type is not among the inventory's allowed types,
 * writes the list to the inventory and destroys the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIWinFilterItemsV2 : MonoBehaviour
{
    public UISectionPanelGeneric SectionPanel;
    public UISectionItemButton SelectAllButton;
    public UISectionItemButton SelectNoneButton;
    public UISectionItemButton CancelButton;
    public UISectionItemButton ApplyButton;

    private CInventory _inventory;
	private UISectionItemFilterList _filterList;

    public Action<List<string>> CBApplyFilter;

    /// <summary>
    /// Buttons have no handlers, and _filterList stays null, until this has run.
    /// </summary>
    public void SetInventory(CInventory inventory)
    {
        _inventory = inventory;
        SectionPanel.Init();
        BuildContent();        
    }

    private void BuildContent()
    {
        SectionPanel.SetHeaderText(ExtString.Translate("uisecheader.filteritems"));
        _filterList = SectionPanel.AddSection<UISectionItemFilterList>("uisecheader.filteritems", string.Empty, _inventory);
        SelectAllButton.Init();
        SelectAllButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSelectAll"));
        // A null descriptor makes the button icon-only; its label appears only in the tooltip.
        SelectAllButton.SetDescriptor(null);
        SelectAllButton.TooltipData.Type = ToolTipType.WordWrap;
        SelectAllButton.TooltipData.Text = ExtString.Translate("uigen.selectall");
        SelectAllButton.OnButtonClick += OnSelectAllButtonClicked;

        SelectNoneButton.Init();
        SelectNoneButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSelectNone"));
        SelectNoneButton.SetDescriptor(null);
        SelectNoneButton.TooltipData.Type = ToolTipType.WordWrap;
        SelectNoneButton.TooltipData.Text = ExtString.Translate("uigen.selectnone");
        SelectNoneButton.OnButtonClick += OnSelectNoneButtonClicked;

        CancelButton.Init();
        // A null icon leaves this button as text only.
        CancelButton.SetIcon(null);
        CancelButton.SetDescriptor(ExtString.Translate("uigen.cancel"));
        CancelButton.OnButtonClick += OnCancelButtonClicked;

        ApplyButton.Init();
        ApplyButton.SetIcon(null);
        ApplyButton.SetDescriptor(ExtString.Translate("uigen.apply"));
        ApplyButton.OnButtonClick += OnApplyButtonClicked;
    }

    public void OnSelectAllButtonClicked(UISectionItemButton button)
    {
        _filterList.SelectAll();
    }

    public void OnSelectNoneButtonClicked(UISectionItemButton button)
    {
        _filterList.DeselectAll();
    }

    public void Destroy()
    {
        // Clears the callback before the panel is destroyed, so no listener stays attached.
        CBApplyFilter = null;
        SectionPanel.Destroy();
    }

    public void OnApplyButtonClicked(UISectionItemButton button)
	{
		// Starts with the items whose toggle is unchecked.
		var disallowedItems = new List<string>();
		foreach (var itemToggleGrp in _filterList.ToggleListGroups)
		{
			foreach (var itemToggle in itemToggleGrp.Items)
			{
				if (!itemToggle.Toggle.isOn)
				{
					disallowedItems.Add(itemToggle.Data);
				}
			}
		}
        // always disallow items not in allowed types
        try
        {
            // Adds every GDItem whose ItemType.Name is not in AllowedTypes. For example, if
            // AllowedTypes holds only it_food, every item of any other type is disallowed even if
            // its toggle was on. A name can appear twice when it is both unchecked and outside the
            // allowed types.
            var itemTypes = MF.Core.GM.DB.GetAllOfType(typeof(GDItem)).Cast<GDItem>().Where((e) => { return _inventory.AllowedTypes.Contains(e.ItemType.Name) == false; }).Select((e) => { return e.Name; }).ToList();
            if(itemTypes != null && itemTypes.Count > 0)
            {
                disallowedItems.AddRange(itemTypes);
            }
        }
        catch
        {
            Debug.LogError(this + " :: Error Adding Items Not In Allowed Types");
        }
		// Replaces the inventory's disallowed set with this array.
		_inventory.SetDisallowedItems(disallowedItems.ToArray());
		Destroy();
    }

    public void OnCancelButtonClicked(UISectionItemButton button)
    {
        Destroy();
    }
}
