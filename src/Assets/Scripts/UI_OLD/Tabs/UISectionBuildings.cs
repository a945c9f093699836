/*
 * Lists the planet map's surface outposts, one building item each, and keeps the list in step with
 * the map's outpost added and removed events. _buildingList tracks the created items, so a removed
 * outpost can be matched to its item and taken out of the section.
 */
using System.Collections.Generic;

[UITabID("tab_pm_buildings")]
public class UISectionBuildings : UISectionContainer
{
    private List<UISectionItemBuilding> _buildingList;

    public override void Build()
    {
        base.Build();

        SetHeader(ExtString.Translate("uisecheader.buildinglist"));

        _buildingList = new List<UISectionItemBuilding>();

        foreach (ESurfaceOutpost outpost in MF.Core.GM.PlanetMap.SurfaceOutposts.Values)
        {
            AddBuildingListItem(outpost);
        }

        MF.Core.GM.PlanetMap.CBAddedSurfaceOutpost += OnSurfaceOutpostAdded;
        MF.Core.GM.PlanetMap.CBRemoveSurfaceOutpost += OnSurfaceOutostRemoved;
    }

    public override void Destroy()
    {
        // Each unsubscription is guarded because the planet map can be null by the time this runs.
        if (MF.Core.GM.PlanetMap != null)
        {
            MF.Core.GM.PlanetMap.CBAddedSurfaceOutpost -= OnSurfaceOutpostAdded;
        }

        if (MF.Core.GM.PlanetMap != null)
        {
            MF.Core.GM.PlanetMap.CBRemoveSurfaceOutpost -= OnSurfaceOutostRemoved;
        }

        _buildingList.Clear();
        _buildingList = null;

        base.Destroy();
    }

    private void AddBuildingListItem(ESurfaceOutpost outpost)
    {
        UISectionItemBuilding buildingItem = _parentWin.AddItem("UI/SectionItems/UISectionItemBuilding", this) as UISectionItemBuilding;
        buildingItem.SetData(outpost);
        _buildingList.Add(buildingItem);
    }

    private void OnSurfaceOutpostAdded(ESurfaceOutpost outpost)
    {
        AddBuildingListItem(outpost);
    }

    private void OnSurfaceOutostRemoved(ESurfaceOutpost outpost)
    {
        // Did we hold this guy?
        foreach (UISectionItemBuilding building in _buildingList)
        {
            // Matches by reference. The return right after Remove ends the foreach, which would
            // otherwise throw once the list changes during enumeration.
            if (building.BuildingData == outpost)
            {
                _buildingList.Remove(building);
                RemoveItem(building, true);
                return;
            }
        }
    }
}
