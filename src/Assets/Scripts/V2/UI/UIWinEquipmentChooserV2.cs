/*
 * Shows a panel of equipment choices for one slot. SetData must be called first; it stores the
 * component and slot index and builds the chooser and the close button. Picking an item reports it
 * through CBEquipmentSelected with the slot index, then destroys the panel. Close destroys the
 * panel without reporting.
 */
using System;
using UnityEngine;

class UIWinEquipmentChooserV2 : MonoBehaviour
{
	public UISectionPanelGeneric SectionPanel;
	public UISectionItemButton CloseButton;

	public Action<UIWinEquipmentChooserV2, GDEquipmentItem, int> CBEquipmentSelected;

	private CEquipment _equipmentComp;
	private UISectionEquipmentChooser _chooser;
	private int _index;

	public void SetData(CEquipment equipmentComp, int index)
	{
		_equipmentComp = equipmentComp;
		_index = index;
		SectionPanel.Init();
		BuildContent();
	}

	private void BuildContent()
	{
		SectionPanel.SetHeaderText(ExtString.Translate("uiwin.vehicleequipchooser.header"));
		_chooser = SectionPanel.AddSection<UISectionEquipmentChooser>(string.Empty, string.Empty, _equipmentComp);
		_chooser.CBEquipmentSelected += OnEquipmentSelected;
		CloseButton.Init();
		CloseButton.SetDescriptor(ExtString.Translate("uigen.close"));
		CloseButton.OnButtonClick += OnCancelButtonClicked;
	}

	private void OnCancelButtonClicked(UISectionItemButton button)
	{
		Destroy();
	}

	public void Destroy()
	{
		SectionPanel.Destroy();
		// Clearing the callback stops a destroyed chooser from reporting any later selection.
		CBEquipmentSelected = null;
	}

	void OnEquipmentSelected(UISectionEquipmentChooser chooser, GDEquipmentItem eItem)
	{
		if (CBEquipmentSelected != null)
		{
			// Passes back the index given to SetData, so the receiver knows which slot the item is
			// for.
			CBEquipmentSelected(this, eItem, _index);
		}
		Destroy();
	}
}
