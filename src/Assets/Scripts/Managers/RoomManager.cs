/*
 * Divides the facility into rooms, which are areas of cells closed off by entities tagged
 * tg_roomboundary. On entering game world mode it flood-fills the whole facility once, then
 * listens for boundary entities being added or removed. Each such change breaks up the rooms
 * around the entity's cell and queues that cell. A coroutine takes one queued cell per step,
 * flood-fills from its open neighbors and replaces any rooms overlapping each new area.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class RoomManager : IManager {
    private static readonly string TAG_ROOMBOUNDARY = "tg_roomboundary";

    #region class variables
    private List<GDRoom> _rooms;
    /// <summary>
    /// Cell limit passed to every flood fill.
    /// </summary>
    private int _maxRoomCellCount = 200;
    private Queue<Cell> _ffCellsQueue;

    private YieldRoutine _ffRoomRoutine;
    #endregion

    public RoomManager(){
        _rooms = new List<GDRoom>();
        _ffCellsQueue = new Queue<Cell>();
    }


    #region get/set
    public List<GDRoom> Rooms{
        get{ return _rooms; }
    }
    #endregion

    #region room display helpers
    // Room State Helpers:
    public void HideRooms(){
        foreach( GDRoom room in _rooms ){
            room.Hide();
        }
    }

    public void ShowRooms(){
        foreach( GDRoom room in _rooms ){
            room.Show();
        }
    }
    #endregion

    #region entity life handlers
    /// <summary>
    /// Blueprints and non-boundary entities are ignored. An entity that has no primary cell yet is
    /// queued only once it is placed, and OnEntityPlaced unsubscribes itself so that happens once.
    /// </summary>
    private void OnEntityAdded( GameEntity entity ){
        if ( !entity.HasTag( TAG_ROOMBOUNDARY )|| entity.IsBuildBlueprint ) return;
        if ( entity.PrimaryCell == null){
            entity.CBEntityPlaced += OnEntityPlaced;
        } else {
            QueueEntityForFF( entity );
        }
    }

    private void OnEntityPlaced( GameEntity e){
        e.CBEntityPlaced -= OnEntityPlaced;
        QueueEntityForFF( e );
    }

    private void OnEntityRemoved( GameEntity entity ){
        if ( !entity.HasTag( TAG_ROOMBOUNDARY ) || entity.IsBuildBlueprint) return;
        QueueEntityForFF( entity );
    }

    /// <summary>
    /// The entity's own cell leaves its room, and every room touching a neighbor cell is destroyed.
    /// Those cells have no room until the queued fill rebuilds them.
    /// </summary>
    private void QueueEntityForFF( GameEntity e ){
        // First find the room at the entity cell and remove it from the current room:
        GDRoom room = GetRoomAtCell( e.PrimaryCell );
        if ( room != null ){
            room.RemoveCell( e.PrimaryCell );
        }
        // Then, destroy any rooms at the neighbors so they can be recalcd
        foreach( Cell c in e.PrimaryCell.Neighbors ){
            room = GetRoomAtCell( c );
            if ( room != null ){
                DestroyRoom( room );
            }
        }
        // Queue this entity for FF
        _ffCellsQueue.Enqueue( e.PrimaryCell );
    }

    private void OnLoadGameRefreshRooms(){
        // Flood fill all the rooms in the facility

        List<List<Cell>> cellGroups = FloodFill.FloodGroup( MF.Core.GM.WorldMgr.GetFacility().Cells, FFValidator, FFValidator, _maxRoomCellCount );
        foreach( List<Cell> roomCells in cellGroups ){
            if ( roomCells == null || roomCells.Count == 0) continue;
            SpawnRoom( roomCells );
        }
    }
 
    /// <summary>
    /// Runs for the life of the game world. When the queue is empty it waits half a second before
    /// checking again; otherwise it handles one cell and then yields a frame. Neighbors without a
    /// structure layer, or holding a boundary entity, are skipped. Only groups for which
    /// FloodFill.Flood returns true become rooms. If two neighbors lie in the same open area, each
    /// produces a group and the second replaces the room spawned for the first.
    /// </summary>
    private IEnumerator UpdateFloodFillQueue(){
        while( true ){
            if ( _ffCellsQueue.Count == 0 ) {
                yield return new YTWaitForSeconds( 0.5f, true );
                continue;
            }

            Cell startCell = _ffCellsQueue.Dequeue();
            List<List<Cell>> cellGroups = new List<List<Cell>>();
            foreach( Cell nbr in startCell.Neighbors ){
                if ( nbr == null ) continue; // not valid nbr
                CellLayer cLayer = nbr.GetCellLayer( Enums.ECellLayer.Structure );
                if ( cLayer == null || cLayer.HasEntityWithTag( TAG_ROOMBOUNDARY )) continue;
                List<Cell> group = new List<Cell>();
                if ( FloodFill.Flood( nbr, FFValidator, ref group, _maxRoomCellCount )){
                    cellGroups.Add( group );
                }
            }
            // Remove the current room:
            if ( cellGroups.Count > 0 ){
                foreach( List<Cell> group in cellGroups ){
                    List<GDRoom> comboRooms = GetRoomsFromCells( group );
                    foreach( GDRoom room in comboRooms ){
                        DestroyRoom( room );
                    }
                    SpawnRoom( group );
                }
            }
            yield return null;
        }
    }


    // FF Funcs

    private bool FFValidator( Cell c ){
        // A cell is open unless a boundary-tagged entity occupies it according to that entity's
        // footprint. A cell with no structure layer is never part of a room.
        CellLayer structLayer = c.GetCellLayer( Enums.ECellLayer.Structure );
        if ( structLayer == null ) return false;
        foreach( GameEntity e in structLayer.Entities ){
            if ( e.Footprint.ContainsKey( c ) && e.Footprint[c] == EFootprintCellType.Occupied && e.HasTag( TAG_ROOMBOUNDARY )){
                return false;
            }
        }
        return true;
    }

    private void SpawnRoom( List<Cell> cells ){
        GDRoom room = new GDRoom();
        _rooms.Add( room );
        room.SetCells( cells.ToArray());
    }

    private void DestroyRoom( GDRoom room ){
        room.Destroy();
        _rooms.Remove( room );
    }

    /// <summary>
    /// Returns the distinct rooms holding any of the cells, in first-seen order.
    /// </summary>
    private List<GDRoom> GetRoomsFromCells( List<Cell> cells ){
        List<GDRoom> foundRooms = new List<GDRoom>();
        foreach( Cell c in cells ){
            GDRoom r = GetRoomAtCell( c );
            if ( r != null && !foundRooms.Contains( r )){
                foundRooms.Add( r );
            }
        }
        return foundRooms;
    }
    #endregion

    #region IManager
    /// <summary>
    /// Linear search that returns the first room containing the cell, or null.
    /// </summary>
    public GDRoom GetRoomAtCell( Cell c ){
        if ( _rooms == null || _rooms.Count == 0 ) return null;
        foreach( GDRoom room in _rooms ){
            if ( room.ContainsCell( c ) ) return room;
        }
        return null;
    }

    /// <summary>
    /// The queue routine is started only once, but entity events are subscribed and a full refresh
    /// runs each time game world mode is entered.
    /// </summary>
    public void OnGameModeChange( GameMode mode ){
        if ( mode == GameMode.GameWorld ){
            MF.Core.GM.WorldMgr.OnEntityAddedCB += OnEntityAdded;
            MF.Core.GM.WorldMgr.OnEntityRemovedCB += OnEntityRemoved;
            
            if( _ffRoomRoutine == null )_ffRoomRoutine = new YieldRoutine( UpdateFloodFillQueue(), true);
            OnLoadGameRefreshRooms();
        } 
    }

    /// <summary>
    /// Iterates over a copy because DestroyRoom removes from _rooms. It then unsubscribes from
    /// entity events and cancels the queue routine.
    /// </summary>
    public void Reset(){
        if ( _rooms != null ){
            foreach( GDRoom room in _rooms.ToArray() ){
                DestroyRoom( room );
            }
            _rooms.Clear();
        }
        MF.Core.GM.WorldMgr.OnEntityAddedCB -= OnEntityAdded;
        MF.Core.GM.WorldMgr.OnEntityRemovedCB -= OnEntityRemoved;

        if( _ffRoomRoutine != null ){
            _ffRoomRoutine.Cancel();
            _ffRoomRoutine = null;
        }
    }
    #endregion

}
