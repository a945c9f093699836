/*
 * Shows a solar generator: one line with the time-of-day icon and a solar-energy percentage, and
 * one line with power output. The first Build subscribes to output changes, which rewrite both
 * texts, and to time-of-day changes, which swap only the icon. Destroy removes both subscriptions.
 */
using UnityEngine;


public class UISectionElectricCreatorSolar : UISectionContainer
{
  CElectricCreatorSolar _creator;

  UISectionItemIconText _sunOutput;
	UISectionItemIconText _outputLabel;

  public UISectionElectricCreatorSolar()
  {
  }

  public override void Build()
  {
    base.Build();

    if (_creator == null)
    {
      _creator                  = _dataObject as CElectricCreatorSolar;
      _creator.CBOutputAmountChanged  += OnPowerOutputChanged;



      // The time-manager subscription is added only on the first Build, together with the creator
      // subscription.
      MF.Core.GM.TimeMgr.CBTimeOfDayTypeChanged += OnTimeOfDayTypeChanged;
    }
    _sunOutput = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
    _sunOutput.SetLeftIcon(MF.Core.GM.TimeMgr.GetTimeOfDayIcon());

		_outputLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		_outputLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
		_outputLabel.HideRightcon();
		// Fills both texts at once, because no callback fires while building.
		UpdateElements();
	}
  //-------------------------------------------------------
  public override void Destroy()
  {
    base.Destroy();

    if(_creator != null)
    {
      _creator.CBOutputAmountChanged  -= OnPowerOutputChanged;
    }
    // Removed even when the creator was never set, since it sits outside the null check.
    MF.Core.GM.TimeMgr.CBTimeOfDayTypeChanged -= OnTimeOfDayTypeChanged;
  }
	//-------------------------------------------------------
	void OnTimeOfDayTypeChanged(ETimeOfDayType timeOfDayType)
	{
		_sunOutput.SetLeftIcon(MF.Core.GM.TimeMgr.GetTimeOfDayIcon());
	}
	//-------------------------------------------------------
	void OnPowerOutputChanged(CElectricCreator creator, int outputAmt)
	{
		UpdateElements();
	}
	//-------------------------------------------------------
	private void UpdateElements()
	{
		// The percentage comes from NumUtil.SolarChargeRange(1f) scaled by 100, not from this
		// creator; for example, a result of 0.8 shows as 80.
		_sunOutput.SetDescriptor("uisecelectricsolar.solar_energy.label".Translate(NumUtil.SolarChargeRange(1f) * 100f));
		_outputLabel.SetDescriptor("uisecresgenerator.output.label".Translate(ExtNumber.PowerToWattageFormat(_creator.OutputAmount())));
	}
	//-------------------------------------------------------
}
