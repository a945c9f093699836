/*
 * Builds the research generator's section: a button that opens the facility management window at
 * its research section, and a row showing the generator's research bonus chance. The row's tooltip
 * shows the efficiency of the room at the generator entity's primary cell. When that cell is in no
 * room, the tooltip shows the translated none label instead.
 */
using System;

public class UISectionGenResearch : UISectionContainer
{
	UISectionItemProgress _researchProgress;
	CGenResearch _resGen; 
	UISectionItemIconText _doubleResearchBonus;
	public UISectionGenResearch()
	{}

	public override void Build()
	{
		base.Build();

		// The component is read from the data object only on the first build.
		if(_resGen == null)
		{
			_resGen = _dataObject as CGenResearch;
		}

		UISectionItemButton chooseBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
		chooseBtn.SetDescriptor(ExtString.Translate("uisecgenres.choose.btn"));
		chooseBtn.OnButtonClick += OnChooseResearchClicked;

		// The room is looked up once here, and the tooltip text is set only in Build.
		GDRoom room = MF.Core.GM.RoomMgr.GetRoomAtCell(this._resGen.ParentAsEntity.PrimaryCell);

		_doubleResearchBonus = _parentWin.AddItem(UISectionItemType.IconText, this) as UISectionItemIconText;
		_doubleResearchBonus.SetLeftIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconEfficiency"));
		_doubleResearchBonus.SetDescriptor(ExtString.Translate("uisecgenres.doublebonus.label", _resGen.ResearchBonusChance()));
		_doubleResearchBonus.TooltipData.Type = ToolTipType.WordWrap;
		if(room != null)
		{
			_doubleResearchBonus.TooltipData.Text = ExtString.Translate("uisecgenres.doublebonus.tt", room.Efficiency);
		}
		else
		{
			_doubleResearchBonus.TooltipData.Text = ExtString.Translate("uisecgenres.doublebonus.tt", ExtString.Translate("uigen.none"));
		}
	}

	void OnChooseResearchClicked(UISectionItemButton obj)
	{
		Singleton<GameManager>.Instance.UIMgr.GameHUD.UIFacilityManagement.ShowToSection("research");
	}
}
