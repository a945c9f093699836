using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Story result section showing looted items as a grid of non-interactive icon-and-quantity cells.
/// </summary>
public class UISectionStoryResult_LootTable : UISectionContainer
{
	SRH_LootTable					_lootResult;

	///////////////////////////////////////////////////////////////////////////////

	public UISectionStoryResult_LootTable() { }

	///////////////////////////////////////////////////////////////////////////////

	public override void Build()
	{
		base.Build();

		if(_lootResult == null)
		{
			_lootResult = _dataObject as SRH_LootTable;
		}

		HideHeader();

		if(_lootResult == null || _lootResult.LootResult == null)
			return;
		
		UISectionItemGrid grid = _parentWin.AddItem(UISectionItemType.Grid, this) as UISectionItemGrid;
		grid.SetDescriptor(ExtString.Translate(string.Empty));//just put the Icon and qty on the button, no text on the grid item
		grid.ShowProgress(false);
		grid.SetCellSize(32, 32);

		//grab items out of the loot table and show them on the ui
		foreach(KeyValuePair<GameData, int> item in _lootResult.LootResult)
		{
			// Cells are added with a null section and placed inside the grid instead.
			var gridItem				= _parentWin.AddItem(UISectionItemType.EntityItemQty, null) as UISectionItemEntityItemQty;
			gridItem.IconSprite.sprite	= item.Key.SpriteIcon;
			gridItem.SetDescriptor(string.Format("{0}", item.Value));
			// Cells are display-only. The item's tooltip text carries the detail.
			gridItem.button.interactable	= false;
			gridItem.TooltipData.Type	= ToolTipType.WordWrap;
			gridItem.TooltipData.Text	= item.Key.TooltipText;

			grid.AddGridItem(gridItem);
		}
	}
}
