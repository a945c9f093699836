/*
 * Holds one connected group of electric connectors together with the consumers, creators and
 * storages attached to it, and balances power between them. A coroutine started in the constructor
 * runs every 0.1 seconds while in game world mode. It sums creator output, serves consumers in
 * list order and puts leftover output into storage. When any total changes, the per-total
 * callbacks fire before CBPowerLevelsChanged. Destroy stops the coroutine and drops all listeners,
 * so a destroyed network no longer updates.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class PowerNetwork {

    private enum EPowerNetworkType{
        Facility,
        Surface
    }

    #region class variables
    private List<CElectricConsumer> _consumers;
    private List<CElectricCreator> _creators;
    private List<CElectricStorage> _storages;
    private List<CElectricConnector> _connectors;
    /// <summary>
    /// Connectors split by build state. Unbuilt ones move to the built list when their construction
    /// work finishes.
    /// </summary>
    private List<CElectricConnector> _builtConnectors;
    private List<CElectricConnector> _notBuiltConnectors;
    private int _totalOutput;
    private int _totalConsumption;
    private int _totalStored;
    private YieldRoutine _powerNetworkUpdateRoutine;

    public Action<PowerNetwork, int> CBTotalOutputChanged;
    public Action<PowerNetwork, int> CBTotalConsumptionChanged;
    public Action<PowerNetwork, int> CBTotalStoredChanged;
    public Action<PowerNetwork> CBPowerLevelsChanged;

    /// <summary>
    /// Seconds between update passes.
    /// </summary>
    private float _updateDeltaTime = 0.1f;
    #endregion

    public PowerNetwork(){
        _consumers = new List<CElectricConsumer>();
        _creators = new List<CElectricCreator>();
        _storages = new List<CElectricStorage>();
        _connectors = new List<CElectricConnector>();
        _builtConnectors = new List<CElectricConnector>();
        _notBuiltConnectors = new List<CElectricConnector>();
        _powerNetworkUpdateRoutine = new YieldRoutine( UpdateRoutine() );
    }

    /// <summary>
    /// Nulling the callbacks detaches the handlers that PowerManager attached in AddNetwork.
    /// </summary>
    public void Destroy(){
        _consumers.Clear();
        _creators.Clear();
        _storages.Clear();
        _connectors.Clear();
        _builtConnectors.Clear();
        _notBuiltConnectors.Clear();
        if ( _powerNetworkUpdateRoutine != null ){
            _powerNetworkUpdateRoutine.Cancel();
            _powerNetworkUpdateRoutine = null;
        }
        CBTotalOutputChanged = null;
        CBTotalConsumptionChanged = null;
        CBTotalStoredChanged = null;
        CBPowerLevelsChanged = null;
    }

    #region get/set
    public List<CElectricConnector> Connectors{
        get{ return _connectors; }
    }

    public int NumConnectors{
        get{ return _connectors.Count; }
    }

    public int NumConsumers{
        get{ return _consumers.Count; }
    }

    public int NumCreators{
        get{ return _creators.Count; }
    }

    public int NumStorages{
        get{ return _storages.Count; }
    }

    public int TotalOutput{
        get{ return _totalOutput; }
    }

    public int TotalStored{
        get{ return _totalStored; }
    }

    public int TotalConsumption{
        get{ return _totalConsumption; }
    }

    /// <summary>
    /// Output plus storage minus consumption, floored at zero; for example, 5 output, 0 stored and
    /// 8 consumed gives 0.
    /// </summary>
    public int AvailablePower{
        get{ 
            int availPow = _totalOutput + _totalStored - _totalConsumption;
            return Mathf.Clamp( availPow, 0, Int32.MaxValue ); 
        }
    }

    /// <summary>
    /// Returns 0 when either total is 0, which also avoids dividing by zero. Otherwise, for
    /// example, 30 consumed of 40 output gives 0.75.
    /// </summary>
    public float TotalPowerOutputPercent{
        get{
            if ( _totalOutput == 0 || _totalConsumption == 0 ) return 0.0f;
            return (float)_totalConsumption / (float)_totalOutput;
        }
    }
    #endregion

    #region helpers
    #region helper methods
    /// <summary>
    /// The lists never gain duplicates, but SetNetwork runs on every call. A connector whose parent
    /// has unfinished build work is tracked as unbuilt and subscribed to CBWorkDone once. A
    /// connector with no BuildInfo counts as built.
    /// </summary>
    public void AddConnector( CElectricConnector c ){
        if ( !_connectors.Contains( c )){
            _connectors.Add( c );
        }
        c.SetNetwork( this );

        if ( c.ParentAsEntity.BuildInfo != null && c.ParentAsEntity.BuildInfo.IsDoneWork() == false ){
            if ( !_notBuiltConnectors.Contains( c )){
                _notBuiltConnectors.Add( c );
                c.ParentAsEntity.BuildInfo.CBWorkDone += OnConnectorConstructed;
            }
        } else {
            if ( !_builtConnectors.Contains( c )){
                _builtConnectors.Add( c );
            }
        }
    }

    /// <summary>
    /// The consumer is told its network only when it is newly added.
    /// </summary>
    public void AddConsumer( CElectricConsumer consumer ){
        if ( !_consumers.Contains( consumer ) ){
            consumer.SetPowerNetwork( this );  
            _consumers.Add( consumer );
        }
    }

    public void RemoveConsumer( CElectricConsumer consumer ){
        _consumers.Remove( consumer );
    }

    public void AddCreator( CElectricCreator creator ){
        if ( !_creators.Contains( creator ) ){
            creator.SetPowerNetwork( this );
            _creators.Add( creator );
        }
    }

    public void RemoveCreator( CElectricCreator creator ){
        _creators.Remove( creator );
    }

    public void AddStorage( CElectricStorage storage ){
        if ( !_storages.Contains( storage ) ){
            storage.SetPowerNetwork( this );
            _storages.Add( storage );
        }
    }

    public void RemoveStorage( CElectricStorage storage ){
        _storages.Remove( storage );
    }

    /// <summary>
    /// Unsubscribes first so the handler runs once per connector, then moves the connector from the
    /// unbuilt list to the built list.
    /// </summary>
    private void OnConnectorConstructed( CBuildable buildInfo ){

        CElectricConnector powerConnector = buildInfo.Parent.FindComponent<CElectricConnector>();
        buildInfo.CBWorkDone -= OnConnectorConstructed;
        _notBuiltConnectors.Remove( powerConnector );
        _builtConnectors.Add( powerConnector );
    }
    #endregion

    #region Network Helpers
    /// <summary>
    /// Matches on the primary cell of each connector's parent, skipping missing or destroyed
    /// parents.
    /// </summary>
    public bool ContainsCell( Cell c ){
        foreach( CElectricConnector conn in _connectors ){
            if ( conn.ParentAsEntity == null || conn.ParentAsEntity.Destroyed ) continue;
            if ( conn.ParentAsEntity.PrimaryCell == c )return true;
        }
        return false;
    }
    #endregion

    #endregion

    /// <summary>
    /// Waits frame by frame outside game world mode. Example: creators give 10 and consumers need
    /// 4, then 8. The first consumer is served and 6 remain. The second exceeds 6, so storages are
    /// tried in order, and the first whose ConsumePower(8) succeeds covers it in full without
    /// touching the remaining 6. Those 6 are then offered to storages that can store, each reducing
    /// the remainder by what it took.
    /// </summary>
    private IEnumerator UpdateRoutine(){
        while( true ){
            if ( MF.Core.GM.GameMgr.Mode != GameMode.GameWorld ){
                yield return null;
                continue;
            }

            int runningOutput = 0;
            int newTotalConsumption = 0;
            int newTotalOutput = 0;
            int newTotalStored = 0;

            foreach( CElectricCreator creator in _creators ){
                newTotalOutput += creator.OutputAmount();
            }

            runningOutput = newTotalOutput;
            foreach( CElectricConsumer consumer in _consumers ){
                int needed = consumer.DesiredConsumptionAmount;
                // A consumer wanting nothing is set to zero and adds nothing to consumption.
                if ( needed <= 0 ){
                    consumer.SetCurrentPowerLevel( 0 );
                    continue;
                }
                if ( runningOutput < needed ){
                    bool consuming = false;
                    // Check to see if storage can be used:
                    foreach( CElectricStorage storage in _storages ){
                        if ( storage.ConsumePower( needed )){
                            consumer.SetCurrentPowerLevel( consumer.DesiredConsumptionAmount );
                            newTotalConsumption += needed;
                            consuming = true;
                            break;
                        }
                    }
                    if ( consuming == false )
                        consumer.SetCurrentPowerLevel( 0 ); // 0 power :sadface: >_<
                } else {
                    consumer.SetCurrentPowerLevel( consumer.DesiredConsumptionAmount );
                    newTotalConsumption += needed;
                    runningOutput -= needed;
                }
            }

            foreach( CElectricStorage storage in _storages ){
                if ( storage.CanStorePower && runningOutput > 0){
                    int didStore = storage.StorePower( runningOutput );
                    runningOutput -= didStore;
                }
                // The stored total counts every storage's current amount, including storages that
                // took no power this pass.
                newTotalStored += storage.CurrentStoreAmount;
            }

            // Totals and callbacks are updated only when at least one total differs from the last
            // pass.
            if ( newTotalConsumption != _totalConsumption || newTotalOutput != _totalOutput || newTotalStored != _totalStored ){

                if ( newTotalOutput != _totalOutput ){
                    _totalOutput = newTotalOutput;
                    if( CBTotalOutputChanged != null ) CBTotalOutputChanged( this, _totalOutput );
                }
                if ( newTotalConsumption != _totalConsumption ){
                    _totalConsumption = newTotalConsumption;
                    if( CBTotalConsumptionChanged != null ) CBTotalConsumptionChanged( this, _totalConsumption );
                }

                if ( newTotalStored != _totalStored ){
                    _totalStored = newTotalStored;
                    if( CBTotalStoredChanged != null ) CBTotalStoredChanged( this, _totalStored );
                }

                if( CBPowerLevelsChanged != null ) CBPowerLevelsChanged( this );
            }

            yield return new YTWaitForSeconds( _updateDeltaTime );
        }

    }

}
