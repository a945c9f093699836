/*
 * Hosts a single info section for the GameData picked in the build menu, rebuilding only when the
 * item changes and handing build requests back to that menu.
 */
using UnityEngine;

public class UIHUDBuildItemInfo : UISectionPanel
{
	public UIHUDBuildMenu BuildMenu;

	private GameData _gameData;

	public void SetData(GameData gd)
	{
		if (_gameData != gd)
		{
			_gameData = gd;

			ClearSections();
			Refresh();
		}
	}

	protected override void BuildSections()
	{
		var sectionName = string.Empty;
		AddSection<UIHUDBuildItemInfoSection>(sectionName, string.Empty, _gameData, "UI/UISectionV2");
	}

	public void BuildActiveEntity()
	{
		BuildMenu.OnBuildObjectBtnClicked(_gameData);
	}
}
