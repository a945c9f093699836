/*
 * Builds the general info section for a selected game object. It always shows the description.
 * Only for an entity whose build work is done does it add further rows, each when its condition
 * holds: move speed modifier, decor bonus, current AI action, structure durability with a
 * repair-threshold slider, debug details and outfit colour buttons. Build subscribes live rows to
 * the AI agent's action event and the durability attribute's value event. Destroy looks the same
 * objects up again from _gameData to unsubscribe, so the data object must not change in between.
 * Colour editing remembers the last clicked button in _activeBtn and applies picked colours to
 * that button's slot.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISectionInfo : UISectionContainer
{
	UIWinColorPicker _picker;
	/// <summary>
	/// The colour button clicked most recently; its CustomData holds its index in the component's
	/// Colors array.
	/// </summary>
	UISectionItemColorButton _activeBtn;
	UISectionItemProgress _durabilityMeter;
	UISectionItemSlider _durabilityMinRepairSlider;
	UISectionItemProgress _healthMeter;
	UISectionItemText _aiActionLabel;
	GameData _gameData;
	GDAttribute _durability;
	public UISectionInfo()
	{}

	public override void Build()
	{
		UISectionItem desc = _parentWin.AddItem(UISectionItemType.Text, this);
		_gameData = _dataObject as GameData;
		GameEntity entity = _gameData as GameEntity;

		desc.SetDescriptor(_gameData.Description);

		//entity doesn't yet exist
		if(entity == null || (entity.BuildInfo != null && !entity.BuildInfo.IsDoneWork()))
		{
			// Non-entity data and unfinished entities stop after the description, so none of the
			// later rows or subscriptions exist for them.
			return;
		}

		// A multiplier of exactly 1 adds no row.
		if(entity != null && entity.MoveMultiplier != 1f)
        {
			UISectionItemIconText moveText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
			moveText.ShowLeftIcon();
			moveText.SetLeftIcon(Singleton<GameManager>.Instance.UIMgr.GetSprite("GenUI", "IconSmallDot"));
			// The change from 1 is shown as a whole percentage with its sign passed separately:
			// 1.25 gives "+" and 25, and 0.8 gives "-" and 20.
			int val = Mathf.RoundToInt(Mathf.Abs((entity.MoveMultiplier - 1) * 100));
			string sign = entity.MoveMultiplier > 1 ? "+" : "-";
			moveText.SetDescriptor(ExtString.Translate("uisecgeninfo.movespeed.label", sign, val));
			moveText.HideRightcon();
        }

		CDecorProvider decorProvider = _gameData.FindComponent<CDecorProvider>();
		if(decorProvider != null && decorProvider.DecorBonus != 0)
        {
			UISectionItemIconText decorText = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
			// The bonus is scaled by 100 before formatting, so a DecorBonus of 0.5 is passed as
			// 50.
			decorText.SetDescriptor(ExtString.Translate("uisecgeninfo.decor.label", decorProvider.DecorBonus * 100));
			decorText.SetLeftIcon(Singleton<GameManager>.Instance.UIMgr.GetSprite("StructCat", "IconCatFurniture"));
			decorText.HideRightcon();
        }


		CAIController controller = _gameData.FindComponent<CAIController>();
		if (controller != null)
        {
			_aiActionLabel = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;

			// Both a missing agent and an agent with no current action show the none label.
			if(controller.GOAPAgent == null || controller.GOAPAgent.CurrentAction == null)
            {
				_aiActionLabel.SetDescriptor(ExtString.Translate("uisecgeninfo.actionnone.label"));
            }
            else
            {
				_aiActionLabel.SetDescriptor(ExtString.Translate("uisecgeninfo.action.label", controller.GOAPAgent.CurrentAction.Action.ActionDescription()));
            }
			

			if(controller.GOAPAgent != null)
            {
				// Subscribes only when an agent exists; Destroy makes the same check before
				// unsubscribing.
				controller.GOAPAgent.CBActionChanged += OnAIActionChanged;
            }
			
        }

		EStructure structEntity = _gameData as EStructure;
		
		if (structEntity != null)
        {
			if(structEntity.Durability != null)
            {
				_healthMeter = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
				_healthMeter.SetDescriptor(string.Empty);
				// The int cast truncates, so a CurrentPercent of 0.999 shows as 99%.
				_healthMeter.SetInnerText(ExtString.Translate("uiseccinfo.durability.label") + " " + (int)(structEntity.Durability.CurrentPercent * 100) + "%");
				_healthMeter.SetColor(Color.red);
				_healthMeter.TooltipData.Type = ToolTipType.WordWrap;
				_healthMeter.TooltipData.Text = structEntity.Durability.TooltipText;
				structEntity.Durability.CBValueChanged += OnHealthValueChanged;
				// Calls the handler once by hand so the bar's progress is set now rather than only
				// after a change; the handler does not read the null effect.
				OnHealthValueChanged(structEntity.Durability, null, Enums.EAttrEffectTarget.Current, structEntity.Durability.CurrentRaw);


				// A structure with a Durability attribute must also carry a CDurability component,
				// because the result is used below without a null check.
				CDurability durability = structEntity.FindComponent<CDurability>();
				_durabilityMinRepairSlider = _parentWin.AddItem(UISectionItemType.Slider, this) as UISectionItemSlider;
				// The threshold is shown as a percentage: a RepairAtPercent of 0.5 shows as 50.
				_durabilityMinRepairSlider.SetDescriptor(ExtString.Translate("uiseccinfo.durabilityrepairat.label", durability.RepairAtPercent * 100));
				_durabilityMinRepairSlider.Progress.minValue = 0;
				// The slider runs from 0 to the component's MaxRepairPercent, in the same fraction
				// units as RepairAtPercent.
				_durabilityMinRepairSlider.Progress.maxValue = durability.MaxRepairPercent;
				_durabilityMinRepairSlider.Title.fontSize = 12;
				_durabilityMinRepairSlider.SetValue(durability.RepairAtPercent);
				_durabilityMinRepairSlider.Progress.onValueChanged.AddListener(OnMinRepairSliderChanged);

				if(MF.Core.GM.DebugMgr.DebugOn)
				{
					_parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("Marked For Repair: " + durability.MarkedForRepair);
					_parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("In World Repair List: " + MF.Core.GM.WorldMgr.ObjectInNeedOfRepair(_gameData as EStructure));
					UISectionItemHGroup repairDebugGroup = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;

					// The two debug buttons are created without this section as owner and then
					// placed in the horizontal group so they sit side by side.
					UISectionItemButton increaseBtn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
					increaseBtn.SetDescriptor("+ 5");
					increaseBtn.OnButtonClick += delegate (UISectionItemButton btn)
					{
						// Debug only: changes the durability attribute by a raw 5.
						structEntity.Durability.IncrementValue(5);
					};
					repairDebugGroup.AddItem(increaseBtn);
					UISectionItemButton decreaseBtn = _parentWin.AddItem(UISectionItemType.Button) as UISectionItemButton;
					decreaseBtn.SetDescriptor("- 5");
					decreaseBtn.OnButtonClick += delegate (UISectionItemButton btn)
					{
						structEntity.Durability.DecrementValue(5);
					};
					repairDebugGroup.AddItem(decreaseBtn);
				}
			}	
        }
		
        if(MF.Core.GM.DebugMgr.DebugOn)
        {
			_parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("Instance ID: " + _gameData.InstanceID);
			_parentWin.AddItem(UISectionItemType.Text, this).SetDescriptor("Mod ID: " + _gameData.ModId);
        }

		// Runs last, after the early return for unfinished entities, so colour buttons appear only
		// for finished entities.
		BuildColorSelectionElements();
	}

	/// <summary>
	/// Handler for the agent's CBActionChanged event; a null action means the agent has no current
	/// action.
	/// </summary>
	void OnAIActionChanged(CGOAPAgent agent, GDGOAPAction action)
    {
        if(action != null)
        {
			_aiActionLabel.SetDescriptor("Action: " + action.ActionDescription());
        }   
        else
        {
			_aiActionLabel.SetDescriptor("Action: None");
		}
    }

	/// <summary>
	/// Stores the slider value unchanged on the CDurability component, then redraws the label with
	/// that value times 100.
	/// </summary>
	void OnMinRepairSliderChanged(float value)
    {
		EStructure structEntity = _gameData as EStructure;
		if(structEntity != null)
        {
			CDurability durability = structEntity.FindComponent<CDurability>();
            durability.RepairAtPercent = value;
			_durabilityMinRepairSlider.SetDescriptor(ExtString.Translate("uiseccinfo.durabilityrepairat.label", durability.RepairAtPercent * 100));
		}
	}

	void OnHealthValueChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
	{
		_healthMeter.SetProgress(attribute.CurrentPercent);
		_healthMeter.TooltipData.Text = attribute.TooltipText;
		_healthMeter.SetInnerText(ExtString.Translate("uiseccinfo.durability.label") +" "+ (int)(attribute.CurrentPercent * 100) + "%");
	}

	void OnDurabilityChanged(GDAttribute attribute, GDAttributeEffect effect, Enums.EAttrEffectTarget target, float value)
	{
		_durabilityMeter.SetProgress(_durability.CurrentPercent);
		_durabilityMeter.TooltipData.Text = _durability.TooltipText;
	}

    public override void Destroy()
    {
        base.Destroy();
        if(_durability != null)
        {
			_durability.CBValueChanged -= OnDurabilityChanged;
        }

        // Looks up the controller and structure again from _gameData to remove the handlers Build
        // added, skipping any that are missing.
        if(_gameData != null)
        {
			CAIController controller = _gameData.FindComponent<CAIController>();
			if(controller != null && controller.GOAPAgent != null)
			{
				controller.GOAPAgent.CBActionChanged -= OnAIActionChanged;
			}

			EStructure structEntity = _gameData as EStructure;
			if(structEntity != null && structEntity.Durability != null)
			{
				structEntity.Durability.CBValueChanged -= OnHealthValueChanged;
			}
        }

        if(_picker != null)
        {
			_picker.Destroy();
        }

        if(_durabilityMinRepairSlider != null)
        {
			// Removes every listener on the slider's value event, not only
			// OnMinRepairSliderChanged.
			_durabilityMinRepairSlider.Progress.onValueChanged.RemoveAllListeners();
        }
		
    }
	/// <summary>
	/// Adds one colour button for each entry in the component's Colors array, inside a horizontal
	/// group whose children do not stretch to fill its width. Does nothing for objects without a
	/// CObjectColorChange.
	/// </summary>
	void BuildColorSelectionElements()
    {
		CObjectColorChange changeColor = _gameData.FindComponent<CObjectColorChange>();
        if(changeColor == null)
        {
			return;
        }

		UISectionItemHGroup group = _parentWin.AddItem(UISectionItemType.HorizontalGroup, this) as UISectionItemHGroup;
		group.LayoutGroup.childForceExpandWidth = false;
		group.LayoutGroup.spacing = 4;
		for(int i = 0; i < changeColor.Colors.Length; i++)
        {
			Color c = changeColor.Colors[i];
			UISectionItemColorButton btn = _parentWin.AddItem(UISectionItemType.ColorButton) as UISectionItemColorButton;
			btn.SetHexColor(ColorUtility.ToHtmlStringRGB(c));
			// The array index is stored as text so that OnColorSelected can parse it back to find
			// which colour slot to change.
			btn.CustomData = i.ToString();
			btn.TooltipData.Type = ToolTipType.WordWrap;
			// The tooltip numbers slots from 1, so index 0 is shown as 1.
			btn.TooltipData.Text = ExtString.Translate("uiseccinfo.outfitcolor.tt", i + 1);
			btn.CBColorClicked += OnColorButtonClicked;
			btn.CBColorSelected += OnColorSelected;
			group.AddItem(btn);
        }
    }

	void OnColorButtonClicked(UISectionItemColorButton btn, string color)
    {
        // Keeps only one picker open: clicking a different button hides the previous button's
        // picker.
        if(_activeBtn != null && _activeBtn != btn)
        {
			_activeBtn.HideColorPicker();
        }
        _activeBtn = btn;
    }

	/// <summary>
	/// Applies the colour to the slot of _activeBtn, the last clicked button, not to the btn
	/// argument; with no button clicked yet it does nothing.
	/// </summary>
	void OnColorSelected(UISectionItemColorButton btn, string hexColor)
    {
        if(_activeBtn == null)
        {
			return;
        }

		int index = 0;
		// CustomData that does not parse as an integer logs an error and applies no colour.
		if(!int.TryParse(_activeBtn.CustomData, out index))
        {
			Debug.LogError(this + " :: Error On Color Change. Invalid Color Index");
			return;
        }
		_picker = null;

		_gameData.FindComponent<CObjectColorChange>().SetColor(GenUtil.HexStrToColor(hexColor), index);
	}
}
