/*
 * Links powered conduits to built electric connectors in the four neighbouring cells and attaches
 * devices that share the conduit's cell. BuildNeighbors adds links in both directions.
 * UpdateConnectedDevices hands each entity in the Structure layer to the shared device
 * attach/detach logic.
 */
using System.Collections.Generic;
using UnityEngine;


public class CElectricConduit : CElectricConnector
{
    public CElectricConduit() {
    }


    //--------------------------------
    // Manipulators
    //--------------------------------

    protected override void BuildNeighbors() {
        base.BuildNeighbors();

        // Map-edge cells come back null and are skipped. Connectors on every layer of a cardinal
        // neighbour count, but only once their entity is built.
        foreach (Cell cell in ParentAsEntity.PrimaryCell.NeighborsCardinal) {
            if (cell == null) {
                continue;
            }

            foreach (CellLayer cellLayer in cell.Layers) {
                foreach (var entity in cellLayer.Entities) {

                    CElectricConnector conn = entity.FindComponent<CElectricConnector>();
                    if (conn != null && GenUtil.IsEntityBuilt(conn.ParentAsEntity)) {
                        AddNeighborConnector(conn);
                        conn.AddNeighborConnector(this);
                    }
                }
            }
        }
    }

    protected override void UpdateConnectedDevices(GameEntity parentEntity, PowerNetwork oldNetwork, PowerNetwork newNetwork) {
        base.UpdateConnectedDevices(parentEntity, oldNetwork, newNetwork);


        // Only entities in this conduit's own primary cell, on the Structure layer, gain or lose
        // power through it.
        List<GameEntity> parentStructureLayerEntities = parentEntity.PrimaryCell.GetCellLayer(Enums.ECellLayer.Structure).Entities;
        foreach (var item in parentStructureLayerEntities) {
            AddConnectedEntityDevice(item, oldNetwork, newNetwork);
        }
    }
}
