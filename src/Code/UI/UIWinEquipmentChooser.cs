/*
 * Panel-based equipment chooser for one slot. SetData stores the equipment component and slot
 * index before Init and Refresh, so that BuildSections can hand the component to the chooser
 * section. Selecting an item reports it through CBEquipmentSelected with the stored index, then
 * destroys the panel. Close destroys it without reporting.
 */
using System;
using UnityEngine;

public class UIWinEquipmentChooser : UISectionPanel
{
	public Action<UIWinEquipmentChooser, GDEquipmentItem, int> CBEquipmentSelected;

	private CEquipment _equipmentComp;
	private UISectionEquipmentChooser _chooser;
	private int _index;

	public void SetData(CEquipment equipmentComp, int index)
	{
		_equipmentComp = equipmentComp;
		_index = index;
		Init();
		Refresh();
	}

	protected override void BuildSections()
	{
		base.BuildSections();
		SetHeaderText(ExtString.Translate("uiwin.vehicleequipchooser.header"));
		// The chooser gets the component stored by SetData; if that was not set first, it receives
		// null.
		_chooser = AddSection<UISectionEquipmentChooser>(string.Empty, string.Empty, _equipmentComp);
		_chooser.CBEquipmentSelected += OnEquipmentSelected;
	}

	public void OnCloseButtonClicked()
	{
		Destroy();
	}

	void OnEquipmentSelected(UISectionEquipmentChooser chooser, GDEquipmentItem eItem)
	{
		// The callback is optional; the panel is destroyed after a selection whether or not anyone
		// is listening.
		if(CBEquipmentSelected != null)
		{
			CBEquipmentSelected(this, eItem, _index);
		}
		Destroy();
	}
}
