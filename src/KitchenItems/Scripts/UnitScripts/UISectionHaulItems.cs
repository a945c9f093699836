/*
 * Adds one plain text row for each entry in the haul component's ReservedItems, showing who
 * reserved it and the inventory's string form. Colonists are named by their colonist name and
 * other entities by display name. A null ReservedItems adds no rows.
 */
using System;
public class UISectionHaulItems : UISectionContainer
{
	CHaulItems _haulItems;
	public UISectionHaulItems()
	{}

	public override void Build()
	{
		base.Build();

		if(_haulItems == null)
		{
			// This is a direct cast, so a data object of another type throws here instead of
			// leaving the field null.
			_haulItems = (CHaulItems)_dataObject;
		}

		if(_haulItems.ReservedItems == null)
			return;
		
		foreach(var entityToInventory in _haulItems.ReservedItems)
		{
			string displayName = (entityToInventory.Key is EColonist) ? ((EColonist)entityToInventory.Key).ColonistData.ColonistName : entityToInventory.Key.DisplayName;
			_parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor(String.Format("Reserved By {0}. Inventory: {1}", displayName, entityToInventory.Value.ToString()));
		}
	}

    public override void Destroy()
    {
        base.Destroy();
		_haulItems = null;
    }
}
