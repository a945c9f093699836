/*
 * Panel holding a single colonist debug section. SetEntity stores the entity for GetEntity and
 * then calls Refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIColonistWin_Debug : UISectionPanel, IGameDataInfoWindow
{
  GameData _entity;

  protected override void BuildSections()
  {
    base.BuildSections();

    ClearSections();
    // The section is given null as its data object.
    AddSection<UISectionDbg_Colonist>("uisecheader.dbg_colonist", string.Empty, null, "UI/UISectionV2");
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
