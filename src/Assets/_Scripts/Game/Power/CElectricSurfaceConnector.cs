/*
 * Surface power relay on a planet entity. Its reach is the set of map tiles within the entity's
 * VisionRange of its ActiveTile. That range sets both which built surface connectors become
 * neighbours and which entities' devices join or leave the network. A parent that is not a
 * PlanetEntity logs an error and does nothing.
 */
using System.Collections.Generic;
using UnityEngine;


public class CElectricSurfaceConnector : CElectricConnector
{
    private List<LineRenderer>              _connectionVisuals;

    //--------------------------------
    // Initialization
    //--------------------------------
    public CElectricSurfaceConnector() {
    }

    //--------------------------------
    // Manipulators
    //--------------------------------

    protected override void BuildNeighbors() {

        // The early return also skips base.BuildNeighbors, so no neighbour-changed callback fires.
        if (!(Parent is PlanetEntity)) {
            Debug.LogError(this + " :: Error Building Neighbors. Component is not attached to a planet entity!");
            return;
        }

        PlanetEntity bEntity = Parent as PlanetEntity;

        // A connector with range 2 links to every built surface connector on tiles within 2 of its
        // own tile. Links go both ways.
        List<PlanetMapTile> tilesInRange = MF.Core.GM.PlanetMap.GetTilesInRange(bEntity.ActiveTile, bEntity.VisionRange);
        foreach (var tile in tilesInRange) {
            foreach (var entity in tile.Entities) {

                CElectricSurfaceConnector surfConnector = entity.FindComponent<CElectricSurfaceConnector>();
                if (surfConnector != null && GenUtil.IsEntityBuilt(surfConnector.ParentAsEntity)) {
                    AddNeighborConnector(surfConnector);
                    surfConnector.AddNeighborConnector(this);
                }
            }
        }

        // The base callback runs after the links are added, so observers see the updated neighbour
        // list.
        base.BuildNeighbors();


    }

    protected override void UpdateConnectedDevices(GameEntity parentEntity, PowerNetwork oldNetwork, PowerNetwork newNetwork) {
        base.UpdateConnectedDevices(parentEntity, oldNetwork, newNetwork);

        if (!(parentEntity is PlanetEntity)) {
            Debug.LogError(this + " :: Error Building Neighbors. Component is not attached to a planet entity!");
            return;
        }

        PlanetEntity pEntity = parentEntity as PlanetEntity;

        // Devices on every entity in range are attached to the new network or detached from the
        // old one, not just devices on this entity.
        List<PlanetMapTile> tilesInRange = MF.Core.GM.PlanetMap.GetTilesInRange(pEntity.ActiveTile, pEntity.VisionRange);
        foreach (var tile in tilesInRange) {
            foreach (var entity in tile.Entities) {
                AddConnectedEntityDevice(entity, oldNetwork, newNetwork);
            }
        }
    }

}
