/*
 * Shows an electric creator's output as an icon-and-text row in a UI section and keeps it current.
 * Build binds the data object once and subscribes to output changes, each change rewrites the
 * label, and Destroy unsubscribes.
 */
using UnityEngine;


public class UISectionElectricCreator : UISectionContainer
{
	CElectricCreator      _creator;
	UISectionItemIconText _outputLabel;

	// Constructor
	public UISectionElectricCreator()
	{
	}
	//-------------------------------------------------------
	public override void Build()
	{
		base.Build();

		// Rebuilding skips the cast and does not add a second handler. A data object that is not a
		// CElectricCreator leaves _creator null, so the subscription throws.
		if (_creator == null)
		{
			_creator = _dataObject as CElectricCreator;
			_creator.CBOutputAmountChanged += OnOutputAmountChanged;
		}

		// The row is added on every Build, and UpdateOutputLabel needs it to exist.
		_outputLabel = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		_outputLabel.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconPower"));
		_outputLabel.HideRightcon();
		UpdateOutputLabel();
	}
	//-------------------------------------------------------
	public override void Destroy()
	{
		base.Destroy();
		if (_creator != null)
		{
			// Pairs with the subscription in Build so the creator stops calling into a destroyed
			// section.
			_creator.CBOutputAmountChanged -= OnOutputAmountChanged;
		}
	}
	//-------------------------------------------------------
	void OnOutputAmountChanged(CElectricCreator creator, int amount)
	{
		UpdateOutputLabel();
	}

	//-------------------------------------------------------
	void UpdateOutputLabel()
	{
		_outputLabel.SetDescriptor("uisecresgenerator.output.label".Translate(ExtNumber.PowerToWattageFormat(_creator.OutputAmount())));
	}
	//-------------------------------------------------------


}
