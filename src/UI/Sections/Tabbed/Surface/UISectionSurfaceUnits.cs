/*
 * Fills the planet-map vehicles tab. If no vehicle bay outpost exists, it shows a notice and
 * listens for new outposts, and it calls Refresh once the outpost named by VehicleBayEntityName
 * appears. Otherwise it listens for added and removed vehicles and lists vehicles sorted by name.
 * Every event ends in Refresh, which removes all three subscriptions before base.Refresh so
 * handlers do not accumulate.
 */
using MF.Core;
using System.Collections.Generic;
using System.Linq;

[UITabID("tab_pm_vehicles")]
public class UISectionSurfaceUnits : UISectionContainer
{
  private string VehicleBayEntityName = "sf_vehiclebay";

  public UISectionSurfaceUnits() { }

  public override void Build()
  {
    base.Build();

    // Header
    SetHeader(ExtString.Translate("uisecheader.vehiclelist"));


    if (GM.PlanetMap.GetSurfaceOutpost(VehicleBayEntityName) == null)
    {
      GM.PlanetMap.CBAddedSurfaceOutpost += OnSurfaceOutpostCreated;
      UISectionItemText notBuiltText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
      notBuiltText.SetDescriptor(ExtString.Translate("uisecvehiclelist.vehiclebaynotbuilt.label"));
      notBuiltText.Text.alignment = TMPro.TextAlignmentOptions.CenterGeoAligned;
    }
    else
    {
      SetItemSpacing(15);

      GM.PlanetMap.CBVehicleAdded += OnVehicleAdded;
      GM.PlanetMap.CBVehicleRemoved += OnVehicleRemoved;

      // The empty notice depends only on the count, so a list where every vehicle is hidden shows
      // neither items nor the notice.
      if (GM.PlanetMap.CreatedVehicles.Count == 0)
      {
        UISectionItemText noVehiclesText = _parentWin.AddItem(UISectionItemType.Text, this) as UISectionItemText;
        noVehiclesText.SetDescriptor(ExtString.Translate("uisecvehiclelist.novehicles.label"));
        noVehiclesText.Text.alignment = TMPro.TextAlignmentOptions.CenterGeoAligned;
      }
      else
      {
        // OrderBy builds a new list, sorted by Name, so the loop does not walk the planet map's
        // own collection.
        List<GDVehicle> vehiclesClone = GM.PlanetMap.CreatedVehicles.OrderBy(v => v.Name).ToList();
        foreach (GDVehicle data in vehiclesClone)
        {
          if (!data.ShowInVehicleList) { continue; }
          UISectionItemVehicle item = _parentWin.AddItem(UISectionItemType.VehicleItem, this) as UISectionItemVehicle;
          item.SetData(data);
          item.CBVehicleDeconstructed += OnVehicleDeconstructed;
        }
      }
    }
  }

  private void OnSurfaceOutpostCreated(ESurfaceOutpost outpost)
  {
    if (outpost.Name == VehicleBayEntityName)
    {
      // The subscription is dropped before Refresh, and only when the matching outpost appears;
      // other outposts leave the notice in place.
      GM.PlanetMap.CBAddedSurfaceOutpost -= OnSurfaceOutpostCreated;
      Refresh();
    }
  }

  private void OnVehicleRemoved(GDVehicle obj)
  {
    Refresh();
  }

  private void OnVehicleAdded(GDVehicle obj)
  {
    Refresh();
  }

  public override void Refresh()
  {
    GM.PlanetMap.CBVehicleAdded -= OnVehicleAdded;
    GM.PlanetMap.CBVehicleRemoved -= OnVehicleRemoved;
    GM.PlanetMap.CBAddedSurfaceOutpost -= OnSurfaceOutpostCreated;
    base.Refresh();
  }

  public override void Destroy()
  {
    // The subscriptions are removed before base.Destroy, and only when the planet map still
    // exists.
    if (GM.PlanetMap != null)
    {
      GM.PlanetMap.CBVehicleAdded -= OnVehicleAdded;
      GM.PlanetMap.CBVehicleRemoved -= OnVehicleRemoved;
      GM.PlanetMap.CBAddedSurfaceOutpost -= OnSurfaceOutpostCreated;
    }

    base.Destroy();
  }

  private void OnVehicleDeconstructed(UISectionItemVehicle vehicleItem)
  {
    Refresh();
  }
}
