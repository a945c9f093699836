/*
 * Panel holding one colonist job roles section with a guide topic. SetEntity stores the entity and
 * calls Refresh, but the section itself receives null as its data.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIColonistWin_Jobs : UISectionPanel, IGameDataInfoWindow
{
  GameData _entity;

  public override void Show()
  {
    base.Show();
  }

  protected override void BuildSections()
  {
    base.BuildSections();

    ClearSections();
    AddSection<UISectionColonistJobRoles>("uisecheader.cjobroles", "guidetopic_jobroles", null, "UI/UISectionV2");
  }

  public GameData GetEntity()
  {
    return _entity;
  }

  public void SetEntity(GameData entity)
  {
    _entity = entity;
    Refresh();
  }
}
