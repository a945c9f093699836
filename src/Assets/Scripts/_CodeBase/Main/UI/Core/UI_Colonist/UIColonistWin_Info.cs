/*
 * Builds the colonist info panel from the stored entity, read as an EColonist. Each section gets a
 * different part of that colonist. A components section is added only while debug mode is on.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIColonistWin_Info : UISectionPanel, IGameDataInfoWindow
{
  GameData _entity;

  public override void Show()
  {
    base.Show();
  }

  protected override void BuildSections()
  {
    ClearSections();

    // The entity is read through an EColonist reference; the sections below take its attributes
    // component, inventory and job roles controller from it.
    var coln = _entity as EColonist;

    AddSection<UISectionColonistInfo>("uisecheader.cinfo", string.Empty, coln, "UI/UISectionV2");
    AddSection<UISectionColonistAttributes>("uisecheader.cattributes", "guidetopic_attributes", coln.FindComponent<CAttributesColonist>(), "UI/UISectionV2");
    AddSection<UISectionInventory>("uisecheader.inventory", string.Empty, coln.ColonistData.Inventory, "UI/UISectionV2");

    AddSection<UISectionColonistJobs>("uisecheader.cjobs", string.Empty, coln.ColonistData.JobRolesController, "UI/UISectionV2");
    AddSection<UISectionEquipment>("uisecheader.equipment", "guidetopic_equipment", _entity.FindComponent<CEquipment>(), "UI/UISectionV2");

    // The debug flag is read each time the sections are built.
    if(MF.Core.GM.DebugMgr.DebugOn)
    {
      AddSection<UISectionDebugComponents>("Components", string.Empty, _entity, "UI/UISectionV2");
    }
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
