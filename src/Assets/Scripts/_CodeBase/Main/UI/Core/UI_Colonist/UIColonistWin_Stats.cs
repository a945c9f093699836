/*
 * Builds the colonist stats panel with one stats section per CColonistStats component found on the
 * entity, each using that component's own header and guide topic. A quirks section follows, whose
 * UI class comes from the quirks component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIColonistWin_Stats : UISectionPanel, IGameDataInfoWindow
{
  GameEntity _entity;

  public override void Show()
  {
    base.Show();
  }

  protected override void BuildSections()
  {
    base.BuildSections();

    ClearSections();

    var colonistStatComps = _entity.FindComponents<CColonistStats>();
    foreach(var compStats in colonistStatComps)
    {
      AddSection<UISectionColonistStats>(compStats.SectionUIHeaderStrID, compStats.SectionGuideTopicID, compStats, "UI/UISectionV2");
    }

    var quirksComp = _entity.FindComponent<CColonistQuirks>();
    AddSection(quirksComp.SectionUIClass, quirksComp.SectionUIHeaderStrID, quirksComp.SectionGuideTopicID, quirksComp);

  }

  public GameData GetEntity()
  {
    return _entity;
  }

  public void SetEntity(GameData entity)
  {
    // Stored as a GameEntity, so data of any other type is stored as null.
    _entity = entity as GameEntity;
    Refresh();
  }
}
