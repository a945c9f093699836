/*
 * Builds the crop-growing panel for an entity whose parent carries a CCropGrower. Build finds the
 * grower once, subscribes to its planted and harvested callbacks and always adds a growth-info
 * item. It then adds nothing more when no crop is set, a waiting layout with a cancel button when
 * the crop is set but not active, or growing controls when it is active. Every user action first
 * changes the grower and then calls Refresh, and so do the grower's callbacks. Destroy removes the
 * two grower subscriptions that Build added.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISectionCropPlant : UISectionContainer
{
	/// <summary>
	/// Found in the first Build and kept afterwards, so the null check there makes the grower
	/// subscriptions happen once per instance.
	/// </summary>
	CCropGrower             _grower;
	/// <summary>
	/// Both this and _cropAlgae come from "as" casts of the current crop, so each is null when the
	/// crop is not of that type.
	/// </summary>
	GDCropPlant             _cropPlant;
	GDCropAlgae             _cropAlgae;

	UISectionItemDropdown   _cropDropdown;
	UISectionItemCropGrowthInfo _growthInfo;
	UISectionItemButton     _cancelPlanting;

	UISectionItemDropdown   _fertilizerDropdown;
	UISectionItemIconText   _fertilizerInfo;

	UISectionItemText       _growthRateLabel;
	UISectionItemText       _yieldAmountLabel;

	UISectionItemToggle     _dropOnGroundToggle;
	UISectionItemButton     _clearCropButton;


	// Constructor
	public UISectionCropPlant()
	{
	}
	//-------------------------------------------------------
	public override void Build()
	{
		base.Build();

		if (_grower == null)
		{
			// Needs the data object to be an EntityComponent whose parent entity has a
			// CCropGrower; the grower is looked up on that parent, not on the data object.
			_grower = ((_dataObject as EntityComponent).Parent).FindComponent<CCropGrower>();
			// Removed again in Destroy, which only unsubscribes when a grower was found.
			_grower.CBCropPlanted       += OnCropPlanted;
			_grower.CBCropHarvested     += OnCropHarvested;


		}
		// Added on every build, even without a crop, so the player can pick a crop type; that
		// choice reaches OnCropTypeSelected.
		_growthInfo = _parentWin.AddItem("UI/SectionItems/UISectionItemPlantCropGrowthInfo", this) as UISectionItemCropGrowthInfo;
		_growthInfo.SetCropData(_grower.CurrentCrop, _grower);
		_growthInfo.CBCropTypeChosen += OnCropTypeSelected;


		// With no crop selected the panel holds only the growth-info item.
		if (_grower.CurrentCrop == null)
		{
			return;
		}

		// A crop that is set but not active gets the waiting layout with a cancel button; an
		// active crop gets the growth, drop and clear controls.
		if(!_grower.CurrentCrop.Active)
		{
			_cropAlgae  = _grower.CurrentCrop as GDCropAlgae;
			_cropPlant  = _grower.CurrentCrop as GDCropPlant;

			Build_WaitingForPlanting();
		}
		else
		{
			_cropAlgae = _grower.CurrentCrop as GDCropAlgae;
			_cropPlant = _grower.CurrentCrop as GDCropPlant;

			Build_GrowingCrop();
		}


	}
	//-------------------------------------------------------
	public override void Refresh()
	{
		base.Refresh();

		if (_grower == null)
		{
			 Debug.Log(this + " :: Refresh :: Grower is null!");
			return;
		}


	}
	//-------------------------------------------------------
	public override void Destroy()
	{
		base.Destroy();

		// The grower is still null when Build never ran, so there is nothing to unsubscribe.
		if (_grower != null)
		{
			_grower.CBCropPlanted       -= OnCropPlanted;
			_grower.CBCropHarvested     -= OnCropHarvested;
		}
		else
		{
			Debug.Log(this + " :: Destroy :: Grower is null!");
		}


	}


	/// <summary>
	/// Picks one status text from the seed stock, then adds a cancel button that runs whether or
	/// not a crop is set.
	/// </summary>
	void Build_WaitingForPlanting()
	{
		if (_grower.CurrentCrop != null)
		{
			// A seed count of 0 or less in the world shows the seed-unavailable text with the
			// seed's name; for example, 3 seeds shows the waiting text with the botanist role name
			// and the crop name.
			if (MF.Core.GM.InventoryMgr.ItemQuantityInWorld(_grower.CurrentCrop.SeedItemID) <= 0)
			{ 	
				_parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("uiseccropfield.seedunavailable.label".Translate(_grower.CurrentCrop.SeedItem.DisplayName));
			}
			else
			{
				_parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("uiseccropfield.waiting.label".Translate("GDJobRole.prof_botonist.name".Translate(), _grower.CurrentCrop.DisplayName));
			}
		}

		_cancelPlanting = (UISectionItemButton)_parentWin.AddItem(UISectionItemType.Button, this);
		_cancelPlanting.SetDescriptor("uigen.cancel".Translate());
		// Cancelling clears the selection through SetSelectedCrop(null), unlike the clear button,
		// which calls ClearSelectedCrop.
		_cancelPlanting.OnButtonClick = (UISectionItemButton b) =>
		{
			_grower.SetSelectedCrop(null);
			Refresh();
		};

	}
	//-------------------------------------------------------

	void Build_GrowingCrop()
	{
		// Growth speed is shown only for plant crops; an algae crop skips this label.
		if (_cropPlant != null)
		{
			_growthRateLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
			// GrowthSpeedPercent is a fraction: 1.25 is shown as 125 and turns green because it
			// exceeds 1, while 1.0 shows 100 in the default colour.
			float growthspd = (float)_cropPlant.GrowthSpeedPercent;
			_growthRateLabel.SetDescriptor("uiseccropfield.growthspeed.label".Translate(_cropPlant.GrowthSpeedPercent * 100f));
			if (growthspd > 1) { _growthRateLabel.SetColor(Color.green); }
		}


		// The toggle starts from the grower's current DropHarvestOnGround value; its changes are
		// written back in OnDropOnGroundToggleValueChanged.
		_dropOnGroundToggle = _parentWin.AddItem(UISectionItemType.Toggle, this) as UISectionItemToggle;
		_dropOnGroundToggle.SetDescriptor("uiseccropfield.droponground.toggle".Translate());
		_dropOnGroundToggle.SetValue(_grower.DropHarvestOnGround, true);
		_dropOnGroundToggle.OnValueChanged += OnDropOnGroundToggleValueChanged;

		_clearCropButton = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
		_clearCropButton.SetIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconSickle"));
		_clearCropButton.SetDescriptor("uiseccropfield.clearcrop.btn".Translate());
		_clearCropButton.OnButtonClick += OnClearCropClicked;


		// The button that finishes growth at once is added only while the debug manager is on.
		if(Singleton<GameManager>.Instance.DebugMgr.DebugOn)
		{
			UISectionItemButton ghettoRush = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
			ghettoRush.SetDescriptor("uiseccropfield.autogrow.btn".Translate());
			ghettoRush.OnButtonClick += OnAutoGrowClicked;
		}
	}

	//-------------------------------------------------------
	void OnAutoGrowClicked(UISectionItemButton btn)
	{
		_grower.CompleteGrowProgress();
		Refresh();
	}
	//-------------------------------------------------------
	void OnDropOnGroundToggleValueChanged(UISectionItemToggle toggle)
	{
		// Reads the state from the stored toggle field rather than from the callback argument.
		if (_grower != null)
			_grower.DropHarvestOnGround = _dropOnGroundToggle.toggle.isOn;
	}
	//-------------------------------------------------------
	void OnCropPlanted(CCropGrower obj)
	{
		// Planting, harvesting, crop-type choice and nutrient use all lead to the same Refresh.
		Refresh();
	}
	//-------------------------------------------------------

	//-------------------------------------------------------
	void OnCropHarvested(CCropGrower grower)
	{
		Refresh();
	}
	//-------------------------------------------------------
	void OnCropTypeSelected(GDCrop crop)
	{
		Refresh();
	}
	//-------------------------------------------------------

	//-------------------------------------------------------
	void OnClearCropClicked(UISectionItemButton btn)
	{
		// Clears an active crop on the grower; the view is then refreshed.
		_grower.ClearSelectedCrop();
		Refresh();
	}

	//-------------------------------------------------------
	void OnNutrientItemApplied(CCropGrower grower, GDItem nutrientItem)
	{
		Refresh();
	}

	//-------------------------------------------------------
	void OnCropDropDownChanged(UISectionItemDropdown dropdown, int index)
	{
		// Index 0 is ignored, so picking the first option never changes the grower's crop.
		if (index == 0) {
			return;
		}

		// Reads the option at the dropdown's current value, which must be a
		// CustomDropDownOptionData; its data becomes the grower's selected crop.
		CustomDropDownOptionData data = _cropDropdown.DropDown.options[_cropDropdown.DropDown.value] as CustomDropDownOptionData;

		_grower.SetSelectedCrop( data.data );
		Refresh();
	}
	//---------------------------------------------------------
}
