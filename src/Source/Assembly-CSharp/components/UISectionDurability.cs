/*
 * Shows a CReliability's state: a countdown to the next inspection that is updated on every
 * time-manager tick, a dropdown for inspection frequency, an inspect-now button, and a progress
 * bar with a tooltip that follows durability changes. Build always uses the variant with
 * inspection controls. The durability and time subscriptions added there are removed in Destroy.
 */
using System;


using UnityEngine;

public class UISectionDurability : UISectionContainer
{
	CReliability        _durability;
	UISectionItemProgress _progress;
  UISectionItemText _nextInspectionTimeText;
  UISectionItemDropdown _inspectionTimeDropdown;
  UISectionItemButton _inspectNowButton;
  
	// Constructor
	public UISectionDurability()
	{
	}
	//-------------------------------------------------------
	public override void Build()
	{
		base.Build();

		if (_durability == null)
		{
			_durability = _dataObject as CReliability;
		}
    BuildWithInspectionControls();
  }

  private void BuildWithInspectionControls()
  {
    // Subscribed on every call to this method; Destroy removes one subscription of each.
    _durability.CBDurabilityChanged += OnDurabilityChanged;
    MF.Core.GM.TimeMgr.CBDaySecondsChanged += OnTimeChanged;
    _nextInspectionTimeText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
    // Fills the countdown before the first tick; the argument is not used, because the handler
    // reads TotalTimeSeconds itself.
    OnTimeChanged(MF.Core.GM.TimeMgr.TotalTimeSeconds);
    
    _inspectionTimeDropdown = _parentWin.AddItem(UISectionItemType.Dropdown, this) as UISectionItemDropdown;
    _inspectionTimeDropdown.SetDescriptor("Inspection Frequency");
    // Each option's data string is an hour count that is parsed back into the enum when the
    // selection changes.
    _inspectionTimeDropdown.AddOption("Every 24 Hours", null, "24");
    _inspectionTimeDropdown.AddOption("Every 12 Hours", null, "12");
    _inspectionTimeDropdown.AddOption("Every 6 Hours", null, "6");
    // Selection matches when the enum's integer value equals one of the data strings; for example,
    // a value of 12 selects "Every 12 Hours".
    _inspectionTimeDropdown.SetSelectedOptionFromData(((int)_durability.InspectionFrequency).ToString(), false);
    _inspectionTimeDropdown.DropDown.onValueChanged.AddListener(OnFrequencyDropdownValueChanged);

    _inspectNowButton = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
    _inspectNowButton.SetDescriptor("Inspect Now");
    _inspectNowButton.OnButtonClick += OnInspectNowBtnClicked;

    _progress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
    _progress.SetDescriptor(string.Empty);
    _progress.SetInnerText("uisecdurability.durability.label".Translate());
    _progress.SetProgress(_durability.ReliabilityPercent);
    _progress.TooltipData.Type = ToolTipType.WordWrap;
    _progress.TooltipData.Text = _durability.ReliabilityAttribute.TooltipText;
  }

  private void BuildWithoutInspectionControls()
  {
    _durability.CBDurabilityChanged += OnDurabilityChanged;
    _progress = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
    _progress.SetDescriptor(string.Empty);
    _progress.SetInnerText("uisecdurability.durability.label".Translate());
    _progress.SetProgress(_durability.ReliabilityPercent);
    _progress.TooltipData.Type = ToolTipType.WordWrap;
    _progress.TooltipData.Text = _durability.ReliabilityAttribute.TooltipText;
  }


  private void OnInspectNowBtnClicked(UISectionItemButton btn)
  {
    _durability.SetInspectionTimeToNow();
  }

  private void OnFrequencyDropdownValueChanged(int idx)
  {
    // For example, the option data "6" parses to 6 and is cast straight to EInspectionFrequency,
    // so the enum values must equal these hour counts.
    var freq = (CReliability.EInspectionFrequency)int.Parse(_inspectionTimeDropdown.GetOption(idx).data);
    _durability.InspectionFrequency = freq;
  }

  private void OnTimeChanged(float time)
  {
    // Only a time strictly past NextInspectionTime shows the ready text; at exactly equal times it
    // shows a countdown of zero.
    if(MF.Core.GM.TimeMgr.TotalTimeSeconds > _durability.NextInspectionTime)
    {
      _nextInspectionTimeText.SetDescriptor("uisecdurability.readyinspect.label".Translate());
    }
    else
    {
      // For example, with the next inspection at 1000 and the current time at 940, the 60 real
      // seconds left are turned into a game-time string.
      _nextInspectionTimeText.SetDescriptor("uisecdurability.nextinspect.label".Translate(MF.Core.GM.TimeMgr.RealSecondsToGameSecondsString(_durability.NextInspectionTime - MF.Core.GM.TimeMgr.TotalTimeSeconds)));
    }
  }
  //-------------------------------------------------------

  void OnDurabilityChanged(CReliability durability, float durablityAmt)
	{
		// The percentage comes from the callback's object, but the tooltip text is read from the
		// stored _durability.
		_progress.SetProgress(durability.ReliabilityPercent);
		_progress.TooltipData.Text = _durability.ReliabilityAttribute.TooltipText;
	}
  //-------------------------------------------------------

	public override void Destroy()
	{
		base.Destroy();
    // The time-manager subscription is removed even if the variant without inspection controls was
    // used.
    MF.Core.GM.TimeMgr.CBDaySecondsChanged -= OnTimeChanged;
    _durability.CBDurabilityChanged -= OnDurabilityChanged;
	}
	//-------------------------------------------------------


}
