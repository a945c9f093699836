/*
 * Underground end of a cross-level link. It acts as a conduit and also pairs with every
 * SurfaceToFacility connector that ComponentsMgr finds, whatever their distance or build state.
 */
using System.Collections.Generic;
using UnityEngine;


public class CElectricFacilityToSurfaceConnector : CElectricConduit
{
    //--------------------------------
    // Initialization
    //--------------------------------
    public CElectricFacilityToSurfaceConnector() {
    }

    //--------------------------------
    // Manipualtors
    //--------------------------------

    protected override void BuildNeighbors() {
        base.BuildNeighbors();

        // Every matching component is linked both ways. Repeated calls add no duplicates, because
        // AddNeighborConnector ignores them.
        HashSet<EntityComponent> otherConnectors = MF.Core.GM.ComponentsMgr.FindComponents<CElectricSurfaceToFacilityConnector>();
        foreach (CElectricSurfaceToFacilityConnector connector in otherConnectors) {
            AddNeighborConnector(connector);
            connector.AddNeighborConnector(this);
        }

    }

}
