/// <summary>
/// Shows one button that adds the harvestable's parent entity to, or removes it from, the selection
/// manager's harvest-plant multi-selection. _selected holds the membership read when Build runs.
/// Each click changes the manager's selection, flips the cached flag, and calls UpdateElements to
/// relabel the button as select or deselect.
/// </summary>
public class UISectionHarvestable : UISectionContainer
{
	CHarvestable _ch;
	bool _selected;
	UISectionItemButton _harvestBtn;

	public UISectionHarvestable()
	{

	}

	public override void Build()
	{
		base.Build();

		// The data object is read only when no component is cached yet, so a rebuild keeps the
		// first component.
		if(_ch == null)
        {
			_ch = _dataObject as CHarvestable;
        }

		_harvestBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
		_selected = MF.Core.GM.SelectionMgr.IsEntitySelectedFor(_ch.ParentAsEntity, SelectionManager.EMultiSelectType.HarvestPlant);
		UpdateElements();

		// The cached flag decides whether to add or remove; the click does not read membership
		// from the manager again.
		_harvestBtn.OnButtonClick = delegate(UISectionItemButton b) 
		{ 
			if(_selected)
			{
				MF.Core.GM.SelectionMgr.RemoveFromSelection(_ch.ParentAsEntity, SelectionManager.EMultiSelectType.HarvestPlant);
				_selected = false;
			}
			else
			{
				MF.Core.GM.SelectionMgr.AddToSelection(_ch.ParentAsEntity, SelectionManager.EMultiSelectType.HarvestPlant);
				_selected = true;
			}
			UpdateElements();
		};
	}

	void UpdateElements()
    {
		if(_selected)
        {
			_harvestBtn.SetDescriptor(ExtString.Translate("uisecharvestable.deselect"));
		}
		else
        {
			_harvestBtn.SetDescriptor(ExtString.Translate("uisecharvestable.select"));
		}
	}
}
