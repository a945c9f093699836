/*
 * Keeps the set of power networks in step with the electric connectors placed in the world, and
 * sums their power figures for the whole game. Placing a connector joins it to its neighbors'
 * networks, merging them when it touches more than one. Removing a connector flood-fills outward
 * from its neighbors and rebuilds whichever networks are still linked. Each network reports
 * output, stored and consumption changes through callbacks attached in AddNetwork, and the totals
 * are re-summed over every network before CBPowerLevelsChanged fires. OnGameManagerInit must run
 * before any other call, since it creates the network list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class PowerManager : IManager, IGameInitNotifier {

    #region class variables

    /// <summary>
    /// Created in Init, so it is null until OnGameManagerInit has run.
    /// </summary>
    private List<PowerNetwork> _networks;

    private int _totalPowerCreated;
    private int _totalPowerStored;
    private int _totalPowerConsumed;

    public Action<PowerManager, int> CBNetworkCountChanged;
    public Action<PowerManager> CBPowerLevelsChanged;

    #endregion

    public PowerManager() {}

    #region IGameInitNotifier implementation

    public void OnGameManagerInit( GameManager gm ){
        Init();
    }

    #endregion

    private void Init(){
        _networks = new List<PowerNetwork>();
        _totalPowerCreated = 0;
    }
		
    #region get/set
    public int NumNetworks {
        get{ return _networks.Count; }
    }
    #endregion

    #region network helpers
    /// <summary>
    /// Gathers the distinct networks of the non-null neighbors, then picks one of three cases.
    /// Example: neighbors in networks A, B and A give the list [A, B]; B's connectors move into A,
    /// B is removed, and the new connector joins A. With one neighbor network the connector simply
    /// joins it. With none, a fresh network is created for it alone.
    /// </summary>
    public void AddConnector( CElectricConnector connector ){
        List<PowerNetwork> excludeNetworks = new List<PowerNetwork>();
        foreach( CElectricConnector neighbor in connector.Neighbors){
            if ( neighbor == null ) continue;
            if ( neighbor.PowerNetwork != null && !excludeNetworks.Contains( neighbor.PowerNetwork )){
                excludeNetworks.Add( neighbor.PowerNetwork );
            }
        }

        if ( excludeNetworks.Count > 1 ){
            PowerNetwork mainNetwork = excludeNetworks[0];
            for (int i = 1; i < excludeNetworks.Count; i++) {
                // Connectors are re-added one by one so that each one's network reference points
                // at the surviving network. The absorbed network is removed only after its list
                // has been copied, because RemoveNetwork destroys it and Destroy clears that list.
                foreach( CElectricConnector pc in excludeNetworks[i].Connectors){
                    mainNetwork.AddConnector( pc );
                }
                RemoveNetwork( excludeNetworks[i] );
            }
            mainNetwork.AddConnector( connector );
        } else if ( excludeNetworks.Count == 1 ){
            excludeNetworks[0].AddConnector( connector );
        } else {
            PowerNetwork newPN = new PowerNetwork();
            newPN.AddConnector( connector );
            AddNetwork( newPN );    
            if( CBNetworkCountChanged != null ) CBNetworkCountChanged( this, NumNetworks );
        }
    }

    /// <summary>
    /// Removal is handled entirely by rebuilding the networks around the connector.
    /// </summary>
    public void RemoveConnector( CElectricConnector connector ){
        RebuildNetworks( connector );
    }

    /// <summary>
    /// The start connector is marked as checked, so no flood fill reaches it and the rebuilt
    /// networks leave it out. The old network is removed and one new network is built per group.
    /// Connectors not reached from any neighbor are dropped along with the old network.
    /// </summary>
    private void RebuildNetworks( CElectricConnector startConnector ){
        // We keep track of which power connectors we've already checked
        HashSet<CElectricConnector> checkedConnectors = new HashSet<CElectricConnector>();
        checkedConnectors.Add( startConnector );  // Make sure we've checked the removed connector

        // List for all our filled groups
        List<List<CElectricConnector>> newNetworks = new List<List<CElectricConnector>>();

        // Iterate through neighbors in each direction.  Create a new group and add it to the
        // groups list.
        foreach( CElectricConnector conn in startConnector.Neighbors ){
            // A neighbor already reached by an earlier fill is skipped, so a loop of connectors
            // around the removed one yields one group rather than one per side.
            if ( conn == null || !ValidFFConnector( conn ) || checkedConnectors.Contains( conn )) continue;
            List<CElectricConnector> group = FloodFillConnectors( conn, ref checkedConnectors );
            if ( group.Count > 0 )
                newNetworks.Add( group );
        }

        // Remove the old network and build new ones
        RemoveNetwork( startConnector.PowerNetwork );
        foreach( List<CElectricConnector> connectors in newNetworks ){
            PowerNetwork pn = new PowerNetwork();
            foreach( CElectricConnector cConn in connectors ){
                pn.AddConnector( cConn );
            }
            AddNetwork( pn );
        }
    }

    /// <summary>
    /// Depth-first fill using an explicit stack. The shared checked set is updated in place, so
    /// later calls from RebuildNetworks skip connectors that are already grouped. Only connectors
    /// passing ValidFFConnector are pushed, so unbuilt or destroyed connectors act as breaks in the
    /// network. PowerNetwork.AddConnector ignores a connector already in its list.
    /// </summary>
    private List<CElectricConnector> FloodFillConnectors( CElectricConnector c, ref HashSet<CElectricConnector> checkedConnectors ){
        List<CElectricConnector> outGroup = new List<CElectricConnector>();
        Stack<CElectricConnector> toCheck = new Stack<CElectricConnector>();
        toCheck.Push( c );

        while ( toCheck.Count > 0 ){
            CElectricConnector conn = toCheck.Pop();
            if ( conn == null ) continue;
            checkedConnectors.Add( conn );
            if ( ValidFFConnector( conn )){
                outGroup.Add( conn );
            }
            foreach( CElectricConnector nbr in conn.Neighbors ){
                if ( nbr == null || !ValidFFConnector( nbr )) continue;
                if ( checkedConnectors.Contains( nbr )) continue;
                toCheck.Push( nbr );
            }
        }
        return outGroup;
    }

    /// <summary>
    /// A connector takes part in a fill only if its parent entity exists, is not destroyed and is
    /// built according to GenUtil.IsEntityBuilt.
    /// </summary>
    private bool ValidFFConnector( CElectricConnector connector ){
        if (( connector.ParentAsEntity == null ) || connector.ParentAsEntity.Destroyed || !GenUtil.IsEntityBuilt( connector.ParentAsEntity )){
            return false;
        }
        return true;
    }

    /// <summary>
    /// Subscribes the manager's recompute handlers to the network's change callbacks.
    /// PowerNetwork.Destroy nulls those callbacks, which detaches the handlers again when the
    /// network is removed.
    /// </summary>
    private void AddNetwork( PowerNetwork network ){
        if ( network == null ){
            Debug.LogError( this + " :: Error adding new network. Network is null?!?"); 
            return;
        }

        _networks.Add( network );
        network.CBTotalOutputChanged += OnNetworkPowerLevelChanged;
        network.CBTotalStoredChanged += OnNetworkPowerLevelChanged;
        network.CBTotalConsumptionChanged += OnNetworkPowerConsumptionChanged;
        if( CBNetworkCountChanged != null ) CBNetworkCountChanged( this, NumNetworks );
    }

    /// <summary>
    /// Null is ignored, which covers a start connector that had no network. Destroy also cancels
    /// the network's update routine.
    /// </summary>
    private void RemoveNetwork( PowerNetwork network ){
        if ( network == null ) return;

        _networks.Remove( network );
        network.Destroy();
        if( CBNetworkCountChanged != null ) CBNetworkCountChanged( this, NumNetworks );
    }
    #endregion

    #region power stats

    public int TotalPowerCreated {
        get{ return _totalPowerCreated; }
    }

    /// <summary>
    /// Sum of generated and stored power; for example, 50 created plus 10 stored gives 60.
    /// </summary>
    public int TotalPowerOutput{
        get{
            int output = _totalPowerCreated + _totalPowerStored;
            return output;
        }
    }

    public int TotalPowerConsumed{
        get{ return _totalPowerConsumed; }
    }

    public int TotalPowerStored{
        get{ return _totalPowerStored; }
    }

    /// <summary>
    /// Share of that output being consumed: with 30 consumed and the output of 60 above, the result
    /// is 0.5.
    /// </summary>
    public float TotalPowerOutputPercent{
        get{
            return (float)_totalPowerConsumed / (float)TotalPowerOutput;
        }
    }

    /// <summary>
    /// Ignores the reported amount and re-sums output and storage over all networks.
    /// CBPowerLevelsChanged is raised only when either total actually changed. Both the output and
    /// the stored callbacks route here.
    /// </summary>
    private void OnNetworkPowerLevelChanged( PowerNetwork network, int amt ){
        int newTotalCreated = 0;
        int newTotalStored = 0;
        foreach( PowerNetwork pn in _networks ){
            newTotalCreated += pn.TotalOutput;
            newTotalStored += pn.TotalStored;
        }
        if ( newTotalCreated != _totalPowerCreated || newTotalStored != _totalPowerStored ){
            _totalPowerCreated = newTotalCreated;
            _totalPowerStored = newTotalStored;
            if( CBPowerLevelsChanged != null ) CBPowerLevelsChanged( this ); 
        }
    }

    /// <summary>
    /// Same pattern for consumption: the total is re-summed over all networks and the event is
    /// raised only on a change.
    /// </summary>
    private void OnNetworkPowerConsumptionChanged( PowerNetwork network, int amt ){
        int newTotalConsumed = 0;
        foreach (PowerNetwork pn in _networks) {
            newTotalConsumed += pn.TotalConsumption;
        }
        if ( newTotalConsumed != _totalPowerConsumed ){
            _totalPowerConsumed = newTotalConsumed;
            if( CBPowerLevelsChanged != null ) CBPowerLevelsChanged( this ); 
        }
    }

    #endregion

    #region power request helpers
    /// <summary>
    /// Looks for the CElectricConsumer on the target itself when it is GameData, or on its parent
    /// when it is an EntityComponent. Any other target, or one without that component, logs an
    /// error and returns null. The request keeps the original target and is registered with the
    /// consumer before being returned.
    /// </summary>
    public PowerConsumptionRequest CreatePowerConsumptionRequest( object requestTarget, int amount, bool active = false){
        CElectricConsumer requester = null;
        if ( requestTarget is GameData ){
            requester = ((GameData)requestTarget).FindComponent<CElectricConsumer>();
        } else if ( requestTarget is EntityComponent ){
            EntityComponent comp = requestTarget as EntityComponent;
            if ( comp.Parent != null ){
                requester = ((EntityComponent)requestTarget).Parent.FindComponent<CElectricConsumer>();
            }
        }
        if ( requester == null ){
            Debug.LogError( this + " :: Error Creating Power Consumption Request. Unable To Find CElectricConsumer component!" );
            return null;
        }
        PowerConsumptionRequest req = new PowerConsumptionRequest( requestTarget, amount, active );
        requester.AddConsumptionRequest( req );
        return req;
    }

    /// <summary>
    /// Collects the connectors an entity can draw from. A structure uses the first entity on the
    /// power conduit layer of each footprint cell marked Occupied or Avoid, keeping only connectors
    /// already in a network. A planet entity instead takes every connector on the planet map tiles
    /// within its vision range, with no network check.
    /// </summary>
    public List<CElectricConnector> FindElectricConnectorsForEntity( GameEntity entity ){
        List<CElectricConnector> validConnectors = new List<CElectricConnector>();
        if ( entity is EStructure ){
            foreach( KeyValuePair<Cell, EFootprintCellType> item in entity.Footprint ){
                if ( item.Value != EFootprintCellType.Occupied && item.Value != EFootprintCellType.Avoid ) continue;
                GameEntity eConnector = item.Key.GetCellLayer( Enums.ECellLayer.PowerConduit ).Entities.FirstOrDefault();
                if ( eConnector != null ){
                    CElectricConnector conn = eConnector.FindComponent<CElectricConnector>();
                    if ( conn != null && conn.PowerNetwork != null ){
                        validConnectors.Add( conn );
                    }
                }
            }
        }

        if ( entity is PlanetEntity ){
            PlanetEntity pSelf = entity as PlanetEntity;
            List<PlanetMapTile> visibleCells = MF.Core.GM.PlanetMap.GetTilesInRange( pSelf.ActiveTile, pSelf.VisionRange);
            foreach( PlanetMapTile tile in visibleCells){
                foreach( PlanetEntity pEnt in tile.Entities ){
                    CElectricConnector conn = pEnt.FindComponent<CElectricConnector>();
                    if ( conn != null ){
                        validConnectors.Add( conn );
                    }
                }
            }
        }

        return validConnectors;
    }
    #endregion

    #region cells
    /// <summary>
    /// Linear search that returns the first network with a live connector whose primary cell is c,
    /// or null.
    /// </summary>
    public PowerNetwork GetNetworkAtCell( Cell c ){
        foreach( PowerNetwork pn in _networks ){
            if ( pn.ContainsCell( c )) return pn;
        }
        return null;
    }
    #endregion

    #region IManager implementation
    public void OnGameModeChange( GameMode mode ){
        
    }

    /// <summary>
    /// Destroys every network, which cancels their update routines and detaches the manager's
    /// handlers, then empties the list.
    /// </summary>
    public void Reset()
    {
        foreach( PowerNetwork network in _networks ){
            network.Destroy();
        }
        _networks.Clear();
    }
    #endregion


}
