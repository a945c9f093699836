/*
 * A debug panel section that takes an item chosen from a dropdown of every GDItem in the database.
 * It lists each recipe and each buildable structure whose ingredients refer to that item, shows
 * their ingredient rows, and reports how much of the item they consume in total. Build creates the
 * dropdown and the total label. Each selection change removes the rows added for the previous
 * selection, rebuilds the recipe and structure lists, then writes the total. Every generated row
 * is tracked in _recipeListItems so the next change can remove it, and _totalAmountUsed is zeroed
 * on clear and grows only inside BuildIngredientItems.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using MF.Core;

[UITabID("tab_debug_options")]
public class UISectionDbg_ResourceUsage : UISectionContainer
{	
	UISectionItemDropdown		_sourceItemDropdown;
	UISectionItemText			_totalUsedLabel;

	/// <summary>
	/// Rows created for the current selection; the dropdown and total label are not in it, so they
	/// survive each rebuild.
	/// </summary>
	List<UISectionItem>			_recipeListItems;

	string						_sourceItemId;
	GDItem						_sourceItem;

	/// <summary>
	/// Sum of the selected item's quantities across all ingredient rows built so far; only complete
	/// after UpdateRecipeList returns.
	/// </summary>
	int							_totalAmountUsed;

	///////////////////////////////////////////////////////////////////////////////

	public UISectionDbg_ResourceUsage() { }

	///////////////////////////////////////////////////////////////////////////////
	

	public override void Build()
	{
		base.Build();

		SetHeader("Resource Usage");

		_recipeListItems	= new List<UISectionItem>();
		_totalAmountUsed	= 0;

		_sourceItemDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_sourceItemDropdown.SetDescriptor("Item");

		var items			= GM.DB.FindAllOfType<GDItem>();

		foreach(var item in items)
		{
			// The option's data is item.Name, which OnSourceItemChanged passes back to the
			// database lookup.
			_sourceItemDropdown.AddOption(item.DisplayName, item.SpriteIcon, item.Name);
		}

		_sourceItemDropdown.CBValueChanged += OnSourceItemChanged;


		_totalUsedLabel		= _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		_totalUsedLabel.SetDescriptor(string.Empty);
	}

	///////////////////////////////////////////////////////////////////////////////
	// event handlers
	///////////////////////////////////////////////////////////////////////////////

	private void OnSourceItemChanged(UISectionItemDropdown dropdown, int optionIndex)
	{
		// Clearing first also zeroes the total, so counts from the previous selection are not
		// carried over.
		ClearRecipeListItems();

		_sourceItem = GM.DB.FindDataByType<GDItem>(_sourceItemDropdown.GetSelectedOption().data, false);

		if(_sourceItem != null)
		{						
			_sourceItemId = _sourceItem.Name;
			UpdateRecipeList();

			// Written after UpdateRecipeList because the total is summed while the ingredient rows
			// are built.
			_totalUsedLabel.SetDescriptor(string.Format("Total Used: {0}", _totalAmountUsed));
		}
		else
		{
			// The old rows are already removed, so an unresolved option leaves only this message.
			_totalUsedLabel.SetDescriptor(string.Format("Total Used: {0}", "Invalid Item"));
		}
	}

	///////////////////////////////////////////////////////////////////////////////
	// methods
	///////////////////////////////////////////////////////////////////////////////

	private void ClearRecipeListItems()
	{
		foreach(var item in _recipeListItems)
		{
			RemoveItem(item, true);
		}

		_recipeListItems.Clear();

		_totalAmountUsed = 0;
	}

	private void UpdateRecipeList()
	{
		var label = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		label.SetDescriptor("Recipes");
		label.Text.fontStyle = FontStyles.Bold;
		_recipeListItems.Add(label);

		// A null result is treated as an empty list, so only the headers are shown.
		var recipes = GM.DB.FindAllOfType<GDRecipe>() ?? new List<GDRecipe>();

		foreach(var r in recipes)
		{
			//filter out possible recipes that dont have an ingredient tieing back to the item we selected
			if(!IsRecipeIngredient(r, _sourceItem))
				continue;

			_recipeListItems.Add(_parentWin.AddSeparator(this));

			BuildRecipeItem(r);
		}

		_recipeListItems.Add(_parentWin.AddSpace(10, this));

		var label2 = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
		label2.SetDescriptor("Structures");
		label2.Text.fontStyle = FontStyles.Bold;
		_recipeListItems.Add(label2);

		var buildables = GM.DB.GetGameDatasWithComponent<CBuildable>();

		foreach(var b in buildables)
		{			
			// Each buildable is matched only by the exact item id in its RequiredResources, not by
			// type or tag as recipes are.
			var compBuild = b.FindComponent<CBuildable>();

			//filter out buildables that dont have an ingredient tieing back to the item we selected
			if(!compBuild.RequiredResources.HasItem(_sourceItemId))
				continue;

			_recipeListItems.Add(_parentWin.AddSeparator(this));

			BuildBuildableItem(compBuild);
		}
	}

	/// <summary>
	/// Returns true on the first hit, checked in this order: the inventory holds the item's name, a
	/// slot lists its name as an ID, a slot lists its item type name, or a slot lists any of its
	/// tags.
	/// </summary>
	private bool IsRecipeIngredient(GDRecipe r, GDItem item)
	{
		Debug.Log(string.Format("{0} :: Checking If Item '{1}' is a possible recipe ingredient", r.Name, item.Name));

		//Inventory based recipe, make sure it has item
		if(r.IngredientsInventory != null && r.IngredientsInventory.HasItem(item.Name))
		{
			return true;
		}

		//Ingredient based recipe...
		if(r.Ingredients != null && r.Ingredients.Slots != null)
		{			
			//check for specific match
			if(r.Ingredients.Slots.Where(s => s.HasIDs && s.IDs.ContainsKey(item.Name)).Any())
			{
				return true;
			}

			//check for type match
			if(r.Ingredients.Slots.Where(s => s.HasTypes && s.Types.ContainsKey(item.ItemType.Name)).Any())
			{
				return true;
			}

			//check for tag match
			if(item.Tags != null)
			{
				foreach(string itemTag in item.Tags)
				{
					if(r.Ingredients.Slots.Where(s => s.HasTags && s.Tags.ContainsKey(itemTag)).Any())
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	private void BuildRecipeItem(GDRecipe r)
	{
		var wtgItem = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		wtgItem.SetLeftIcon(r.SpriteIcon);
		wtgItem.SetDescriptor(r.DisplayName);

		_recipeListItems.Add(wtgItem);

		// Does nothing for a null inventory, so recipes that only use slots still get their slot
		// rows below.
		BuildIngredientItems(r.IngredientsInventory);	

		//ingredient slot recipe: the selected item where a slot takes it, else the slot's first item
		if(r.Ingredients != null && r.Ingredients.Slots != null)
		{
			Inventory slotItems = new Inventory();
			foreach(var slot in r.Ingredients.Slots)
			{
				// When SlotQuantity is positive, the selected item is shown with that amount and
				// counts toward the total, e.g. 3 adds x3. Otherwise a slot with IDs shows its
				// first ID and quantity. A slot that only has types or tags adds nothing.
				int qty = slot.SlotQuantity(_sourceItem);
				if(qty > 0)
					slotItems.IncrementItem(_sourceItemId, qty);
				else if(slot.HasIDs)
					slotItems.IncrementItem(slot.IDs.First().Key, slot.IDs.First().Value);
			}
			BuildIngredientItems(slotItems);
		}
	}

	private void BuildBuildableItem(CBuildable b)
	{
		var wtgItem = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		wtgItem.SetLeftIcon(b.ParentAsEntity.SpriteIcon);
		wtgItem.SetDescriptor(b.ParentAsEntity.DisplayName);

		_recipeListItems.Add(wtgItem);

		BuildIngredientItems(b.RequiredResources);
	}

	private void BuildIngredientItems(Inventory ingredients)
	{
		if(ingredients == null)
			return;

		foreach(var entry in ingredients.Items)
		{
			GDItem data = GM.DB.FindDataByType<GDItem>(entry.Key, false);
			var wtgItem = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;					
			wtgItem.SetLeftIcon(data.SpriteIcon);
			wtgItem.SetDescriptor($"x{entry.Value} {data.DisplayName}");

			_recipeListItems.Add(wtgItem);

			//test for full match
			if(entry.Key == _sourceItemId)
			{
				_totalAmountUsed += entry.Value;
				continue;
			}
		}
	}
	
}
