/*
 * Base component that keeps one entity's place in the power grid. It owns the neighbour list and
 * the current PowerNetwork. Nothing is wired up until the parent entity is placed. Then, right
 * away or once construction finishes, BuildNeighbors links adjacent connectors and the connector
 * registers with PowerMgr. PowerMgr, which keeps the network membership, later calls SetNetwork,
 * and that moves the attached devices over. Destruction runs the same steps in reverse. Subclasses
 * decide who counts as a neighbour and which entities' devices are attached.
 */
using System.Collections.Generic;
using UnityEngine;


public class CElectricConnector : EntityComponent
{
    /// <summary>
    /// Null until SetNetwork assigns a network. Set back to null when the parent is destroyed.
    /// </summary>
    private PowerNetwork                                _network = null;
    /// <summary>
    /// Stays null until the parent is placed, so AddNeighborConnector must not run before then.
    /// RemoveNeighborConnector tolerates the null.
    /// </summary>
    private List<CElectricConnector>                    _neighborConnectors = null;


    /// <summary>
    /// Observers, such as UI sections, are notified through these. The network callback is cleared
    /// when the parent is destroyed.
    /// </summary>
    public System.Action<CElectricConnector, PowerNetwork>          CBPowerNetworkChanged;
    public System.Action<CElectricConnector, CElectricConnector>    CBNeighborConnectionAdded;
    public System.Action<CElectricConnector, CElectricConnector>    CBNeighborConnectionRemoved;
    public System.Action<CElectricConnector, PowerNetwork>          CBPowerNeighborConnectionChanged;

    public CElectricConnector() {
    }

    public override string SectionUIClass { get { return "UISectionElectricConnector"; } }
    public override string SectionUITabGroup { get { return "tab_info"; } }
    public override string SectionUIHeaderStrID { get { return "uisecheader.celectricconnector"; } }
    public override string SectionGuideTopicID { get { return "guidetopic_power"; } }


    public override void OnAddedToEntity() {
        base.OnAddedToEntity();

        ParentAsEntity.CBEntityPlaced += OnParentEntityPlaced;
        ParentAsEntity.CBDestroyed += OnParentEntityDestroyed;
    }

    /// <summary>
    /// Blueprint entities were never registered or linked, so only real entities go through
    /// teardown.
    /// </summary>
    private void OnParentEntityDestroyed(GameData gd) {
        GameEntity gEntity = gd as GameEntity;
        if (gEntity != null && !gEntity.IsBuildBlueprint) {

            // Teardown order is unregister from PowerMgr, unlink from neighbours, then detach
            // devices from the old network. _network is cleared last so that
            // UpdateConnectedDevices still receives the old network.
            MF.Core.GM.PowerMgr.RemoveConnector(this);

            RemoveNeighborConnections();

            UpdateConnectedDevices(gEntity, _network, null);

            _network = null;
        }

        CBPowerNetworkChanged = null;
    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        GameEntity gEntity = OldParent as GameEntity;
        if (gEntity != null) {

            gEntity.CBEntityPlaced -= OnParentEntityPlaced;
        }
    }

    /// <summary>
    /// A fresh list is made each time the entity is placed, so links from an earlier placement are
    /// dropped.
    /// </summary>
    private void OnParentEntityPlaced(GameEntity entity) {
        _neighborConnectors = new List<CElectricConnector>();

        // Unfinished constructions postpone linking and registration until CBWorkDone fires. That
        // way PowerMgr only ever sees built connectors.
        if (ParentAsEntity != null && ParentAsEntity.BuildInfo != null && !ParentAsEntity.BuildInfo.IsDoneWork()) {
            ParentAsEntity.BuildInfo.CBWorkDone += OnConstructionComplete;
        }
        else {
            // Neighbours are linked before AddConnector, so PowerMgr sees the connector's links
            // once it is registered.
            BuildNeighbors();

            MF.Core.GM.PowerMgr.AddConnector(this);
        }
    }

    private void OnConstructionComplete(CBuildable buildable) {
        BuildNeighbors();

        MF.Core.GM.PowerMgr.AddConnector(this);
    }


    //--------------------------------
    // Manipulators
    //--------------------------------
    protected virtual void BuildNeighbors() {
        // The base version only raises the neighbour-changed callback with the current network.
        // Overrides add the links before or after calling it.
        if (CBPowerNeighborConnectionChanged != null)
            CBPowerNeighborConnectionChanged(this, _network);
    }
    private void RemoveNeighborConnections() {
        // Iterates over a copy so that changes to _neighborConnectors made during the calls cannot
        // break the enumeration. Each neighbour forgets this connector.
        List<CElectricConnector> tempNeighbors = new List<CElectricConnector>(_neighborConnectors);
        foreach (var neighbor in tempNeighbors) {
            neighbor.RemoveNeighborConnector(this);
        }
    }
    public void AddNeighborConnector(CElectricConnector connector) {
        // Duplicates are ignored, and the callback fires only on a real addition. So calling it
        // again from both sides of a link is harmless.
        if (!_neighborConnectors.Contains(connector)) {
            _neighborConnectors.Add(connector);

            if (CBNeighborConnectionAdded != null)
                CBNeighborConnectionAdded(this, connector);
        }
    }
    public void RemoveNeighborConnector(CElectricConnector connector) {
        if (_neighborConnectors != null) {
            _neighborConnectors.Remove(connector);
            if (CBNeighborConnectionRemoved != null)
                CBNeighborConnectionRemoved(this, connector);
        }
    }

    //--------------------------------
    // Target Queriers
    //--------------------------------
    public List<CElectricConnector> Neighbors { get { return _neighborConnectors; } }
    public PowerNetwork PowerNetwork { get { return _network; } }

   //--------------------------------
   // Accessors
   //--------------------------------
    public void SetNetwork(PowerNetwork network) {
        // Setting the same network again does nothing and fires no callback.
        if (_network == network) {
            return;
        }

        // Devices are moved while _network still holds the old value, because detaching compares
        // each device's network with oldNetwork.
        UpdateConnectedDevices(ParentAsEntity, _network, network);

        _network = network;

        if (CBPowerNetworkChanged != null) {
            CBPowerNetworkChanged(this, _network);
        }
    }
    protected virtual void UpdateConnectedDevices(GameEntity parentEntity, PowerNetwork oldNetwork, PowerNetwork newNetwork) {
    }

    protected void AddConnectedEntityDevice(GameEntity e, PowerNetwork oldNetwork, PowerNetwork newNetwork) {
        List<CElectricCreator> creators = e.FindComponents<CElectricCreator>();
        foreach (var item in creators) {
            // If there is a new network, every device is added to it. On detach (new is null), a
            // device is cleared only if it still belongs to oldNetwork. A device already moved to
            // another network keeps its power.
            if (newNetwork != null) {
                newNetwork.AddCreator(item);
            }
            else if (oldNetwork == item.Network) {
                item.SetPowerNetwork(null);

            }
        }

        List<CElectricConsumer> consumers = e.FindComponents<CElectricConsumer>();
        foreach (var item in consumers) {
            if (newNetwork != null) {
                newNetwork.AddConsumer(item);
            }
            else if (oldNetwork == item.Network) {
                item.SetPowerNetwork(null);
            }
        }

        List<CElectricStorage> eStorage = e.FindComponents<CElectricStorage>();
        foreach (var item in eStorage) {
            if (newNetwork != null) {
                newNetwork.AddStorage(item);
            }
            else if (oldNetwork == item.Network) {
                item.SetPowerNetwork(null);
            }
        }
    }
}
