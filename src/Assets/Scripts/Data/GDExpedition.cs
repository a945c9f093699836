using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using MF;


/// <summary>
/// An expedition party: the chosen vehicle data, the spawned surface vehicle, and the boarding and
/// hauling set up around it.
/// </summary>
public class GDExpedition : GameData
{
    // Which vehicle did this party select to use in the expedition
    private GDVehicle _partyVehicle;

    // The actual vehicle entity created for this expedition
    private ESurfaceVehicle _surfaceVehicle;

    /// <summary>
    /// On load this is rebuilt from the vehicle name rather than read from the save.
    /// </summary>
    private bool _onFoot;

    // If any POIs had been set as pre-existing waypoints, they will exist in this list
    // They are also present in the surface vehicle's CSurfacecUnitWaypoints 
    private List<ESurfacePOI> _targetPOIs;
    public GDExpedition()
    {
        _partyVehicle = null;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GDExpedition"/> class.
    /// </summary>
    /// <param name="vehicle">Vehicle the party will use</param>
    /// <param name="passengers">Passengers whom will board the vehicle</param>
    /// <param name="partyInventory">Inventory containing items to bring on expedition</param>
    /// <param name="onFoot">If set to <c>true</c> go on foot.</param>
    /// <param name="Waypoints">If set, will do the POIs listed here. expedition's vehicle will spawn in worldmapview</param>
    public GDExpedition(GDVehicle vehicle, List<GDColonist> passengers, Inventory partyInventory, 
        bool onFoot, Dictionary<PlanetMapTile, Func<PlanetMapTile, bool>> Waypoints = null)
    {
        _partyVehicle = vehicle;
        _onFoot = onFoot;

        if (_targetPOIs != null)
        {
            Debug.Log(this + " :: Target POIs Set. Count: " + _targetPOIs.Count);
        }

        // Spawn an instance of the vehicle at the facility
        _surfaceVehicle = Singleton<GameManager>.Instance.WorldMgr.GetPlanetMap().SpawnVehicle(_partyVehicle, new Vector3(MF.Core.GM.PlanetMap.FacilityTile.Neighbors[0].WorldCoords.x, 0, MF.Core.GM.PlanetMap.FacilityTile.Neighbors[0].WorldCoords.y));

        // Set up waypoints they will follow on expedition
        var waypointsComp = _surfaceVehicle.FindComponent<CSurfaceUnitWaypoints>();
        // Waypoints may be null. The explore action only starts later if this component ends up
        // with at least one waypoint.
        waypointsComp.SetWaypoints(Waypoints);
        
        // Set up haul items
        if (!partyInventory.Empty)
        {
            // The haul component is only added when there is something to carry. ExpeditionReady
            // treats a missing component as nothing left to haul.
            var newComp = _surfaceVehicle.AddComponent(new CHaulItems());
            CHaulItems haulItemsComp = newComp as CHaulItems;
            haulItemsComp.HaulTo(_surfaceVehicle.Inventory, partyInventory);
        }
        else
        {
            Debug.Log("Party Inventory is empty. No items to add to expedition.");
        }

        // Set up boarding passengers
        CVehiclePassengers passengersComp = _surfaceVehicle.FindComponent<CVehiclePassengers>();
        // Each passenger is expected to carry a CVehiclePassenger component to be queued for
        // boarding.
        foreach (GDColonist passenger in passengers)
        {
            CVehiclePassenger comp = passenger.FindComponent<CVehiclePassenger>();
            passengersComp.PrepareForBoarding(comp);            
        }

        
        // Set up post-boarding behaviors
        // Will immediately embark into mission without further input
        passengersComp.CBColonistAllBoarded += OnAllPassengersBoarded;
    }

    public override void Destroy()
    {
        base.Destroy();
        _partyVehicle = null;
    }

    /// <summary>
    /// Runs once the passenger component reports everyone aboard. With no waypoints the vehicle
    /// stays idle.
    /// </summary>
    private void OnAllPassengersBoarded(CVehiclePassengers obj)
    {
        if (_surfaceVehicle != null)
        {
            // Tell vehicle to start doing its thing we have waypoints
            CSurfaceUnitWaypoints wpComp = _surfaceVehicle.FindComponent<CSurfaceUnitWaypoints>();
            if (wpComp != null)
            {
                if (wpComp.Waypoints.Count > 0)
                {
                    _surfaceVehicle.StartAction("CVehicleActionExplorePOI");
                }
            }
        }
    }

    /// <summary>
    /// The vehicle is docked before the expedition is removed from the planet map.
    /// </summary>
    public void CancelExpedition()
    {
        // Ground crew will put the unit back in the hangar
        MF.Core.GM.PlanetMap.DockVehicle(_surfaceVehicle);
        // Remove this expedition from the manager
        MF.Core.GM.PlanetMap.RemoveExpedition(this);
    }

    /// <summary>
    /// True when every passenger is aboard and nothing remains to haul. The vehicle is reached
    /// through the party vehicle data, so that data must be set.
    /// </summary>
    public bool ExpeditionReady
    {
        get
        {
            // Check passengers all boarded
            CVehiclePassengers passengersComp = VehicleEntity.FindComponent<CVehiclePassengers>();
            // Check haulitems cleared
            CHaulItems haulComp = VehicleEntity.FindComponent<CHaulItems>();
            if(!passengersComp.AllPassengersBoarded())
            {
                return false;
            }
            if(haulComp != null && !haulComp.ItemsAvailableToHaul().Empty)
            {
                return false;
            }

            return true;
        }
    }

    public GDVehicle VehicleData
    {
        get
        {
            return _partyVehicle;
        }
    }

    public List<ESurfacePOI> TargetPOIs
    {
        get
        {
            return _targetPOIs;
        }
    }

    public bool IsOnFoot
    {
        get
        {
            return _onFoot;
        }
    }

    public ESurfaceVehicle VehicleEntity
    {
        get
        {
            if (_partyVehicle == null)
            {
                return null;
            }
            return _partyVehicle.VehicleEntity;
        }
    }

    /// <summary>
    /// One ration per unit of distance, rounded to the nearest whole number: 3.4 needs 3, 3.6 needs
    /// 4.
    /// </summary>
    public static int RationQuantityRequiredForDistance(float distance)
    {
        return Mathf.RoundToInt(distance);
    }

    #region ISerializeXml

    public static string RootNodeId
    {
        get
        {
            return "pm_exp";
        }
    }

    /// <summary>
    /// Only the vehicle instance id is saved. The surface vehicle and the on-foot flag are restored
    /// from that vehicle on load.
    /// </summary>
    public override void OnSaveGame(XmlWriter writer)
    {
        writer.WriteStartElement(RootNodeId);
        writer.WriteElementString("vii", _partyVehicle.InstanceID.ToString());
        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        XmlElement root = node as XmlElement;

        uint vehicleInstanceId;
        if(XmlUtil.XmlNodeUIntValue(root, "vii", out vehicleInstanceId))
        {
            // The id is stored as uint but looked up as int.
            _partyVehicle = MF.Core.GM.PlanetMap.GetVehicleDataFromInstanceID((int)vehicleInstanceId);
            if(_partyVehicle == null)
            {
                Debug.LogError(this + " :: Error Loading Party Vehicle With Instance Id: " + vehicleInstanceId);
            }
            else
            {
                _surfaceVehicle = _partyVehicle.VehicleEntity;
                // On foot is inferred from the vehicle data name "pmvd_onfoot".
                _onFoot = _partyVehicle.Name == "pmvd_onfoot";
            }
        }
        else
        {
            Debug.LogError(this + " :: Error Loading Vehicle Instance ID!");
        }

    }
    #endregion ISerializeXml
}
