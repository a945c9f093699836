/*
 * Shows a headerless section with one activate button for an inactive robot. Clicking the button
 * calls ActivateRobot on the component taken from the section's data object during Build.
 */
using UnityEngine;

public class UISectionInactiveRobot : UISectionContainer
{
	CInactiveRobot _inactiveRobot;
	UISectionItemButton _activateBtn;
	public UISectionInactiveRobot()
	{}

	public override void Build()
	{
		base.Build();
		HideHeader();
		if(_inactiveRobot == null)
		{
			_inactiveRobot = _dataObject as CInactiveRobot;
		}

		_activateBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
		_activateBtn.SetDescriptor(ExtString.Translate("uisecinactiverobot.activate.label"));
		_activateBtn.OnButtonClick += OnActivateButtonClicked;
	}

	void OnActivateButtonClicked(UISectionItemButton obj)
    {
		_inactiveRobot.ActivateRobot();
    }
}
