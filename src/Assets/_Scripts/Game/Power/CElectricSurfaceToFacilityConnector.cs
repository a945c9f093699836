/*
 * Surface end of a cross-level link. It links to surface connectors in range and also pairs both
 * ways with every FacilityToSurface connector that ComponentsMgr finds.
 */
using System.Collections.Generic;
using UnityEngine;


public class CElectricSurfaceToFacilityConnector : CElectricSurfaceConnector
{
    public CElectricSurfaceToFacilityConnector() {
    }

    //--------------------------------
    // Manipulators
    //--------------------------------

    protected override void BuildNeighbors() {
        // Surface linking runs first, and the base callback fires before the facility links are
        // added.
        base.BuildNeighbors();

        HashSet<EntityComponent> otherConnectors = MF.Core.GM.ComponentsMgr.FindComponents<CElectricFacilityToSurfaceConnector>();
        foreach (CElectricFacilityToSurfaceConnector connector in otherConnectors) {
            AddNeighborConnector(connector);
            connector.AddNeighborConnector(this);
        }
    }
}
