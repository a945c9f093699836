using System.Xml;
using UnityEngine;


/// <summary>
/// Represents an entity that can spawn a story when visited.
/// </summary>
public class ESurfacePOI : PlanetEntity
{
    private CPOIData _poiData = null;

    public ESurfacePOI() : base()
    {
        _infoUISectionClass = "UISectionInfo_POI";
        _hoverIconFade = false;
        _visionRange = -1;
    }

    public override string DisplayName
    {
        // Relies on OnCreated having found or added the CPOIData component.
        get { return _poiData.Data.DisplayName; }
    }

    /// <summary>
    /// Sets the GDE data for this POI.
    /// </summary>
    public void SetData( GDMapPOI poiData )
    {
        // A POI without its data component removes itself instead of keeping the data.
        if (_poiData != null)
        {
            _poiData.Data = poiData;
        }
        else
        {
            UnityEngine.Debug.LogError(this + "Error Setting POI Data. Missing CPOIData Component!");
            Destroy();
        }
    }

    public override void OnCreated()
    {
        base.OnCreated();

        // A component from config takes precedence; one is added only when none exists.
        _poiData = FindComponent<CPOIData>();
        if (_poiData == null)
            _poiData = AddComponent(new CPOIData(), true) as CPOIData;
    }

    /// <summary>
    /// Show when tile is explored and we are visitable.
    /// </summary>
    public override void OnActiveTileExplored()
    {
        base.OnActiveTileExplored();

        // Shown on exploration; UpdateVisuals hides it again while the tile is unexplored.
        Show();
    }

    public override bool UpdateVisuals()
    {
        // Hide if not explored..
        if (!base.UpdateVisuals() || !_activeTile.Explored)
        {
            Hide();
            return false;
        }

        return true;
    }

    /// <summary>
    /// Override to remove arrow icon if set.
    /// </summary>
    public override void Destroy()
    {
        // The hover icon group is removed before base teardown runs.
        MF.Core.GM.PlanetMapUI.RemoveEntityHoverIconGroup(this);
        base.Destroy();
    }

    /// <summary>
    /// Get the POI data component.
    /// </summary>
    public CPOIData POIData
    {
        get { return _poiData; }
    }

    /// <summary>
    /// Called when driver has arrive at the POI. Start the story through the POI data component if we're runnable.
    /// </summary>
    public GDStory StartStory(ESurfaceVehicle vehicle)
    {
        if (_poiData == null)
            return null;

        // Make sure the vehicle has living passengers.
        CVehiclePassengers passengerComp = vehicle.FindComponent<CVehiclePassengers>();
        // The vehicle must have a CVehiclePassengers component. A dead team gets the fixed
        // dead-team story instead of the POI's own.
        if ( passengerComp.AllPassengersDead() )
        {
            // All passengers are dead, start the dead team story.
            return MF.Core.GM.UIMgr.SpawnStory("cs_expeditionteamdead", Enums.EStoryType.World);
        }

        // Start the POI's story.
        return _poiData.StartStory(vehicle);
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);

        // Load POI data if it's there.
        CPOIData poi = FindComponent<CPOIData>();
        // A loaded POI without its data component cannot run a story, so it removes itself.
        if (poi == null)
        {
            UnityEngine.Debug.Log(this + "Error Loading POI. Missing CPOIData Component!");
            Destroy();
            return;
        }
    }
}
