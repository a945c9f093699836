/*
 * Lets the player edit a hologram emitter. A dropdown lists every game entity tagged
 * "hologramdisplay", showing each by display name and keying it by entity name, and starts on the
 * emitter's current hologram id. A colour button shows the emitter's colour. Changing either
 * control writes straight back to the emitter.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISectionHologramEmitter : UISectionContainer
{
	CHologramEmitter _emitter;
	UISectionItemDropdown _dropdown;
	UISectionItemColorButton _colorBtn;
	public UISectionHologramEmitter()
	{}

	public override void Build()
	{
		base.Build();

		if(_emitter == null)
		{
			_emitter = _dataObject as CHologramEmitter;
		}

		List<GameEntity> holograms = MF.Core.GM.DB.FindGameDataByTag<GameEntity>("hologramdisplay");

		_dropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
		_dropdown.SetDescriptor("Hologram: ");
		foreach(GameEntity holo in holograms)
		{
			_dropdown.AddOption(holo.DisplayName, null, holo.Name);
		}
		_dropdown.SetSelectedOptionFromData(_emitter.HologramEntityId, false);
		_dropdown.CBValueChanged += OnDropdownValueChanged;

		_colorBtn = _parentWin.AddItem(UISectionItemType.ColorButton, this) as UISectionItemColorButton;
		_colorBtn.SetColor(_emitter.Color);
		_colorBtn.CBColorSelected += OnColorSelected;
	}

	void OnColorSelected(UISectionItemColorButton btn, string color)
	{
		if(_emitter == null)
			return;

		// The hex string is turned into a colour with alpha fixed at 1.
		_emitter.Color = GenUtil.HexStrToColor(color, 1f);
	}

	void OnDropdownValueChanged(UISectionItemDropdown dropdown, int index)
	{
		// Uses the selected option's data, the entity name set in Build, rather than the index
		// argument; an empty value leaves the emitter unchanged.
		string holoID = _dropdown.GetSelectedOption().data;

		if(!string.IsNullOrEmpty(holoID))
		{
			_emitter.SetHologramEntity(holoID);
		}
	}
}
