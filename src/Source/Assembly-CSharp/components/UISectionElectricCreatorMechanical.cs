/*
 * Shows a mechanical generator: a charged-by line with a job-role icon, a charge bar, and a power
 * output line. Each Build subscribes to charge changes, which update the bar's text and fill;
 * Destroy removes one subscription. The output line is set once in Build and not updated
 * afterwards.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class UISectionElectricCreatorMechanical : UISectionContainer
{
	CElectricCreatorMechanical _electricCreator;
	UISectionItemIconText _chargedByLabel;
	UISectionItemIconText _outputLabel;
	UISectionItemProgress _chargeTimeRemaining;

	public UISectionElectricCreatorMechanical()
	{
	}

	public override void Build()
	{
		base.Build();

		if (_electricCreator == null)
		{
			_electricCreator = _dataObject as CElectricCreatorMechanical;
		}

		// This sits outside the null check, so each Build adds a subscription.
		_electricCreator.CBChargeRemainingChanged += OnChargeAmountChanged;


		_chargedByLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		_chargedByLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("JobRoles", "IconJR_Technician"));
		_chargedByLabel.SetDescriptor("uisecresgenerator.chargedby.label".Translate());

		_chargeTimeRemaining = _parentWin.AddItem(UISectionItemType.Progress, this) as UISectionItemProgress;
		_chargeTimeRemaining.SetDescriptor("uisecresgenerator.charge.label".Translate());
		// ChargeAmountPercent is a fraction, because the P format multiplies it by 100; for
		// example, 0.4567 is shown as about 45.7 percent.
		_chargeTimeRemaining.SetInnerText(string.Format("{0:P1}", _electricCreator.ChargeAmountPercent()));
		_chargeTimeRemaining.SetProgress(_electricCreator.ChargeAmountPercent());

		_outputLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		_outputLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
		_outputLabel.HideRightcon();
		_outputLabel.SetDescriptor("uisecresgenerator.output.label".Translate(ExtNumber.PowerToWattageFormat(_electricCreator.OutputAmount())));
	}

	public override void Destroy()
	{
		base.Destroy();
		_electricCreator.CBChargeRemainingChanged -= OnChargeAmountChanged;
	}

	void OnChargeAmountChanged(CElectricCreatorMechanical arg1, float arg2)
	{
		// This uses the culture's default percent precision, not the one decimal used in Build, so
		// 0.4567 typically shows as 45.67 percent after the first change.
		_chargeTimeRemaining.SetInnerText(string.Format("{0:P}", _electricCreator.ChargeAmountPercent()));
		_chargeTimeRemaining.SetProgress(_electricCreator.ChargeAmountPercent());
	}

}
