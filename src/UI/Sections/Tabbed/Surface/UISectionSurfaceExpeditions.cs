/*
 * Fills the planet-map expeditions tab. If a built map table exists or debug mode is on, it shows
 * a create button and one item per expedition; otherwise it shows an offline notice. Build
 * subscribes to the parent window and planet-map show events, and, in the online case, to
 * expedition added and removed events; every one of these handlers calls Refresh. Refresh removes
 * each subscription that Build adds before calling base.Refresh, which keeps handlers from piling
 * up across rebuilds.
 */
using MF.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[UITabID("tab_pm_expeditions")]
public class UISectionSurfaceExpeditions : UISectionContainer
{
  private UISectionItemButton _createExpeditionBtn;

  public UISectionSurfaceExpeditions() { }

  public override void Build()
  {
    base.Build();

    // Header
    SetHeader(ExtString.Translate("uisecheader.expeditions"));
    _parentWin.CBWindowShow += OnShowSection;
    GM.PlanetMapUI.CBWindowShow += OnPlanetMapShow;

    // When debug mode is on, the list is shown even if no map table is online.
    if (!MapTableOnline() && !GM.DebugMgr.DebugOn)
    {
      UISectionItem spacerItem = _parentWin.AddItem(UISectionItemType.Text, this);
      spacerItem.SetDescriptor(ExtString.Translate("expeditioninfo.maptableoffline.label"));
    }
    else
    {
      _createExpeditionBtn = _parentWin.AddItem(UISectionItemType.Button, this) as UISectionItemButton;
      _createExpeditionBtn.SetDescriptor("+");
      _createExpeditionBtn.TooltipData.Type = ToolTipType.WordWrap;
      _createExpeditionBtn.TooltipData.Text = ExtString.Translate("uisecexpeditions.create.tooltip");
      _createExpeditionBtn.OnButtonClick += OnCreateExpeditionBtnClicked;

      // The expedition list is copied because RemoveExpedition below changes the planet map's
      // collection during the loop.
      List<GDExpedition> expClone = new List<GDExpedition>(GM.PlanetMap.Expeditions);
      foreach (GDExpedition expedition in expClone)
      {
        // An expedition without a vehicle is removed from the planet map itself, not just left out
        // of the list.
        if (expedition.VehicleEntity == null)
        {
          GM.PlanetMap.RemoveExpedition(expedition);
          continue;
        }
        UISectionItemExpedition exp = _parentWin.AddItem("UI/SectionItems/UISectionItemExpedition", this) as UISectionItemExpedition;
        exp.SetExpeditionData(expedition);
      }

      GM.PlanetMap.CBExpeditionAdded += OnExpeditionAdded;
      GM.PlanetMap.CBExpeditionRemoved += OnExpeditionRemoved;
    }
  }

  private void OnShowSection(UIWindowPanel panel)
  {
    Refresh();
  }

  private void OnPlanetMapShow(UIWindowPanel panel)
  {
    Refresh();
  }

  public override void Destroy()
  {
    base.Destroy();

    // The null checks let Destroy run when the planet map, the parent window or the map UI is
    // already gone.
    if (GM.PlanetMap != null)
    {
      GM.PlanetMap.CBExpeditionAdded -= OnExpeditionAdded;
      GM.PlanetMap.CBExpeditionRemoved -= OnExpeditionRemoved;
    }

    if (_parentWin != null)
    {
      _parentWin.CBWindowShow -= OnShowSection;
    }

    if (GM.PlanetMapUI != null)
    {
      GM.PlanetMapUI.CBWindowShow -= OnPlanetMapShow;
    }
  }

  public bool MapTableOnline()
  {
    // Check for at least 1 planetary map tables
    List<EMapTable> mapTables = GM.WorldMgr.FindFacilityEntities<EMapTable>("map_table");

    // A null entry or an unbuilt table does not count. The list may come back empty, and then this
    // returns false.
    return (mapTables.Where(m => m != null && GenUtil.IsEntityBuilt(m) && GenUtil.IsEntityBuilt(m)).Any());
  }

  public override void Refresh()
  {
    if (GM.PlanetMap != null)
    {
      GM.PlanetMap.CBExpeditionAdded -= OnExpeditionAdded;
      GM.PlanetMap.CBExpeditionRemoved -= OnExpeditionRemoved;
    }

    if (_parentWin != null)
    {
      _parentWin.CBWindowShow -= OnShowSection;
    }

    if (GM.PlanetMapUI != null)
    {
      GM.PlanetMapUI.CBWindowShow -= OnPlanetMapShow;
    }

    base.Refresh();
  }

  private void OnExpeditionAdded(GDExpedition expedition)
  {
    Refresh();
  }

  private void OnExpeditionRemoved(GDExpedition expedition)
  {
    Refresh();
  }

  private void OnCreateExpeditionBtnClicked(UISectionItemButton btn)
  {
    GM.PlanetMap.ShowCreateExpedition(null);
  }
}
