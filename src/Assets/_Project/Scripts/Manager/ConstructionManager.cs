/*
 * Drives player construction: a blueprint entity or zone cursor follows the mouse, mouse-drag
 * callbacks preview and place structures or paint zone cells, and a right click cancels.
 * SetBuildStructure and SetBuildZone each begin with CancelBuild, then set the mode and register
 * the mouse callbacks that CancelBuild later removes. Alongside this it keeps a build queue of
 * unfinished CBuildable components, fed by world add and remove events subscribed in
 * OnGameManagerInit, and each item's Priority is kept equal to its list index. Blueprint entities
 * join the queue only once placed, and they leave it when their work is done or the entity is
 * removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MF.Core;

public class ConstructionManager : IManager, IManagerUpdate, IGameInitNotifier
{
    public enum EBuildMode
    {
        None,
        BuildStructure,
        BuildZone,
        Select
    }

    public Action<GameEntity> CBStructurePlaced;
    public Action<int> CBBuildQueueCountChanged;
    public Action<CBuildable> CBBuildQueueItemRemoved;
    public Action<CBuildable> CBBuildQueueItemAdded;
    public Action<CBuildable> CBEntityBuilt;
    public Action<GameEntity> CBStartObjectPlacement;
    public Action<GameEntity> CBStopObjectPlacement;
    
    public GameObject DragSelectedPrefab;
	    
    public Material BuildMaterial;
    private Material ValidBuildMaterial;
    private Material InvalidBuildMaterial;

    /// <summary>
    /// Holds the cell where the current drag began; DragFilterCells and zone painting read it, and
    /// the end of each drag clears it.
    /// </summary>
    private Cell _startDragCell;
    private GameEntity _buildEntity;
    private GDZone _buildZone;
    private GameObject _cursorGameObject;
    private List<GameObject> _cursorGameObjects;

    /// <summary>
    /// Facing applied to rotatable blueprints; the rotate input cycles it and a right-click cancel
    /// resets it to North.
    /// </summary>
    private Enums.EFacingDirection _activeFacingDirection;

    /// <summary>
    /// Set by each drag update and cleared at drag end or cancel; while it is set, the single
    /// blueprint is hidden and per-cell previews are shown instead.
    /// </summary>
    private bool _isMouseDragging;

    private EBuildMode _mode;
    private List<CBuildable> _buildEntities;

    public ConstructionManager()
    {
        _mode = EBuildMode.None;
        _activeFacingDirection = Enums.EFacingDirection.North;
        _cursorGameObjects = new List<GameObject>();
        _buildEntities = new List<CBuildable>();
        _startDragCell = null;
        _isMouseDragging = false;

        DragSelectedPrefab = Resources.Load<GameObject>("Misc/SelectCellPlane");

        BuildMaterial = Resources.Load<Material>("Materials/Misc/m_BuildHighlight_InProcess2");
        ValidBuildMaterial = Resources.Load<Material>("Materials/Misc/m_BuildHighlight_Valid");
        InvalidBuildMaterial = Resources.Load<Material>("Materials/Misc/m_BuildHighlight_Invalid");
    }

    /// <summary>
    /// The queue grows only through these subscriptions, so this must run before entities are added
    /// or a save is loaded.
    /// </summary>
    public void OnGameManagerInit(GameManager gm)
    {
        gm.SaveGameMgr.CBGameLoaded += OnSaveGameLoaded;
        gm.WorldMgr.OnEntityAddedCB += OnEntityAdded;
        gm.WorldMgr.OnEntityRemovedCB += OnEntityRemoved;
    }

    private void OnEntityAdded(GameEntity entity)
    {
        CBuildable b = entity.FindComponent<CBuildable>();
        // Finished buildables are ignored, and the Contains check keeps an entity that is added
        // twice from being queued twice.
        if (b != null && b.IsDoneWork() == false)
        {
            if (_buildEntities.Contains(b) == false)
            {
                // A blueprint still following the cursor is not queued yet; it is queued when its
                // CBEntityPlaced event fires.
                if (b.ParentAsEntity.IsBuildBlueprint)
                {
                    b.ParentAsEntity.CBEntityPlaced += OnBuildEntityPlaced;
                }
                else
                {
                    AddEntityToBeBuilt(b);
                }
            }
        }
    }

    private void OnBuildEntityPlaced(GameEntity entity)
    {
        AddEntityToBeBuilt(entity.BuildInfo);
        // Unsubscribes itself so that a later placement event on the same entity does not queue it
        // again.
        entity.CBEntityPlaced -= OnBuildEntityPlaced;
    }

    private void AddEntityToBeBuilt(CBuildable b)
    {
        _buildEntities.Add(b);
        if (CBBuildQueueItemAdded != null)
        {
            CBBuildQueueItemAdded(b);
        }

        // When work completes, the item leaves the queue before the remaining items are renumbered
        // and before CBEntityBuilt fires, so that listener sees the queue without it.
        b.CBWorkDone += delegate(CBuildable buildable)
        {
            _buildEntities.Remove(buildable);
            if (CBBuildQueueItemRemoved != null)
            {
                CBBuildQueueItemRemoved(buildable);
            }

            AssignBuildPrioritiesToBuildables();

            if (CBEntityBuilt != null)
            {
                CBEntityBuilt(buildable);
            }
        };

        AssignBuildPrioritiesToBuildables();
    }

    private void OnEntityRemoved(GameEntity entity)
    {
        CBuildable b = entity.FindComponent<CBuildable>();

        // List.Remove returns false for entities that have no CBuildable or are not queued, so
        // nothing is renumbered or announced for them.
        if (_buildEntities.Remove(b))
        {
            if (CBBuildQueueItemRemoved != null)
            {
                CBBuildQueueItemRemoved(b);
            }
            
            AssignBuildPrioritiesToBuildables();
        }
    }
    
    /// <summary>
    /// Reconstruction of the buildEntity List
    /// </summary>
    /// <param name="savegame">Loaded save game</param>
    private void OnSaveGameLoaded(SaveGame savegame)
    {
        if (_buildEntities.Count > 0)
        {
            // Example: loaded Priority values 3, 0 and 7 are sorted to 0, 3, 7 and then renumbered
            // 0, 1, 2, which closes the gaps and keeps the saved order. OrderBy is stable, so
            // equal priorities keep their list order.
            _buildEntities = _buildEntities.OrderBy(b => b.Priority).ToList();
            AssignBuildPrioritiesToBuildables();

            // The count is announced here directly because AssignBuildPrioritiesToBuildables
            // returns without announcing while the mode is LoadingWorld.
            if (CBBuildQueueCountChanged != null)
            {
                CBBuildQueueCountChanged(_buildEntities.Count);
            }
        }
    }

    public void SetBuildStructure(string entityName)
    {
        // Cancelling first destroys any previous blueprint and unregisters the mouse callbacks, so
        // switching targets does not leave a second set registered.
        CancelBuild();
        _mode = EBuildMode.BuildStructure;
        
        // The looked-up instance becomes the blueprint that follows the cursor; an unknown name
        // gives null, and the else branch resets the mode to None.
        _buildEntity = (GameEntity) Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(entityName);

        if (_buildEntity != null)
        {
            _buildEntity.IsBuildBlueprint = true;
            _buildEntity.UpdateVisuals();
            if (CBStartObjectPlacement != null)
            {
                CBStartObjectPlacement(_buildEntity);
            }
            
            RegisterMouseCallbacks();
        }
        else
        {
            CancelBuild();
        }
    }

    public void SetBuildZone(GDZone zone)
    {
        CancelBuild();
        _mode = EBuildMode.BuildZone;
        
        _buildZone = zone;
        // The zone cursor is a single select-cell plane that UpdateCursorGraphic moves under the
        // mouse each frame.
        _cursorGameObject = (GameObject) GameObject.Instantiate(DragSelectedPrefab);
        
        RegisterMouseCallbacks();
    }

    public EBuildMode Mode
    {
        get { return _mode; }
    }

    public void UpdateRaw(float deltaTime)
    {
    }

    public void Update(float deltaTime)
    {
        UpdateCursorGraphic();

        // Releasing the rotate input while a blueprint is active steps the facing to the next enum
        // value and wraps from West back to North; the cursor update applies it on the next frame.
        if (_buildEntity != null && Singleton<GameManager>.Instance.InputMgr.GetButtonUp("ink_rotobject"))
        {
            if (_activeFacingDirection == Enums.EFacingDirection.West)
            {
                _activeFacingDirection = Enums.EFacingDirection.North;
            }
            else
            {
                _activeFacingDirection++;
            }
        }
    }
    
    public void Reset()
    {
        // Only the placement callback is cleared; the queue, the other callbacks and any active
        // build stay as they are.
        CBStructurePlaced = null;
    }

    public void OnGameModeChange(GameMode mode)
    {
    }
    
    #region Build Queue
    
    public List<CBuildable> EntitiesToBeBuild
    {
        get { return _buildEntities; }
    }

    public int EntityBuildIndex(CBuildable b)
    {
        // Returns 0 both for an empty list and for an item not in it, which matches the first
        // slot, so SetBuildEntityToFirstPlace and SetBuildEntityToLastPlace check Contains before
        // relying on it.
        if (_buildEntities == null || _buildEntities.Count == 0)
        {
            return 0;
        }
            
        for (int i = 0; i < _buildEntities.Count; i++)
        {
            if (_buildEntities[i] == b)
            {
                return i;
            }
        }

        return 0;
    }
    
    /// <summary>
    /// newIndex is a position in the list after the item is removed. Example: [A, B, C] with
    /// listIndex 0 and newIndex 2 becomes [B, C] and then [B, C, A], with priorities B=0, C=1, A=2.
    /// Only listIndex is range checked; List.Insert throws if newIndex exceeds the shortened count.
    /// </summary>
    public void SetBuildEntityIndex(int listIndex, int newIndex)
    {
        if (listIndex < 0 || listIndex >= _buildEntities.Count)
        {
            Debug.LogError(this + " :: SetBuildEntityIndex Error. Index Out Of Range");
            return;
        }

        CBuildable b = _buildEntities.ElementAt(listIndex);
        _buildEntities.RemoveAt(listIndex);
        _buildEntities.Insert(newIndex, b);
        AssignBuildPrioritiesToBuildables();
    }
    
    public void SetBuildEntityToFirstPlace(CBuildable b)
    {
        if (b == null || _buildEntities.Count == 0 || _buildEntities.Contains(b) == false)
        {
            return;
        }

        int listIndex = EntityBuildIndex(b);
        // The item is already first, so the list and priorities are left alone and no count event
        // fires.
        if (listIndex == 0)
        {
            return;
        }

        _buildEntities.RemoveAt(listIndex);
        _buildEntities.Insert(0, b);
        AssignBuildPrioritiesToBuildables();
    }

    public void SetBuildEntityToLastPlace(CBuildable b)
    {
        if (b == null || _buildEntities.Count == 0 || _buildEntities.Contains(b) == false)
        {
            return;
        }

        int listIndex = EntityBuildIndex(b);
        if (listIndex == _buildEntities.Count - 1)
        {
            return;
        }

        _buildEntities.RemoveAt(listIndex);
        _buildEntities.Add(b);
        AssignBuildPrioritiesToBuildables();
    }

    private void AssignBuildPrioritiesToBuildables()
    {
        // Skipped while the world is loading, so entities queued during a load keep the Priority
        // they carry, which OnSaveGameLoaded sorts by.
        if (GM.GameMgr.Mode == GameMode.LoadingWorld)
        {
            return;
        }
        
        for (int i = 0; i < _buildEntities.Count; i++)
        {
            // Priority is simply the list index, so the front of the queue holds 0.
            _buildEntities[i].Priority = i;
        }

        if (CBBuildQueueCountChanged != null)
        {
            CBBuildQueueCountChanged(_buildEntities.Count);
        }
    }
    #endregion

    private void UpdateCursorGraphic()
    {
        if (_buildEntity != null)
        {
            // Facility structures snap to grid cells, while surface outposts follow the planet map
            // tile under the mouse.
            if (_buildEntity is EStructure)
            {
                UpdateFacilityStructureCursor();
            }
            else if (_buildEntity is ESurfaceOutpost)
            {
                UpdatePlanetMapCursor();
            }
        }

        if (_buildZone != null)
        {
            Cell cell = GM.MouseController.CellUnderMouseBottom;
            
            if (cell != null)
            {
                _cursorGameObject.transform.position = cell.WorldPosition;
                // The Y scale is the cell's bounds height plus 0.1; for example, a cell 2 units
                // tall gives a scale of 2.1.
                _cursorGameObject.transform.localScale = new Vector3(1f, 1f * cell.GetBounds().size.y + .1f, 1f);
            }
        }
    }

    private void UpdateFacilityStructureCursor()
    {
        Cell c = Singleton<GameManager>.Instance.MouseCtrlr.CellUnderMouseBottom;
        
        // Single-placement blueprints take the primary cell of the entity under the mouse, when
        // there is one, in preference to the bare cell under the mouse.
        if (_buildEntity != null && _buildEntity.PlaceMode == Enums.EDragPlaceMode.Single)
        {
            if (GM.MouseController.EntityUnderMouse != null)
            {
                c = GM.MouseController.EntityUnderMouse.PrimaryCell;
            }
        }
        
        if (c == null)
        {
            return;
        }

        if (_buildEntity != null)
        {
            // While a drag is in progress the single blueprint is hidden, and CB_MouseDragging
            // draws one preview per cell instead.
            if (_isMouseDragging == false)
            {
                _buildEntity.GameObjectComp.GameObject.SetActive(true);
                _buildEntity.GameObjectComp.GameObject.layer = 0;
                _buildEntity.UpdateTransform(c);

                // The material shows validity at the cell's world position, which is the same test
                // CB_EndMouseDrag applies before placing.
                if (_buildEntity.IsValidPosition(c.WorldPosition))
                {
                    _buildEntity.GameObjectComp.GameObject.SetMaterial(ValidBuildMaterial);
                }
                else
                {
                    _buildEntity.GameObjectComp.GameObject.SetMaterial(InvalidBuildMaterial);
                }

                if (_buildEntity.AllowPlacementRotate())
                {
                    _buildEntity.SetRotation(_activeFacingDirection);
                }
            }
            else
            {
                _buildEntity.GameObjectComp.GameObject.SetActive(false);
            }
        }
        else if (_cursorGameObject != null)
        {
            _cursorGameObject.transform.position = c.WorldPosition;
            _cursorGameObject.transform.localScale = new Vector3(1f, 1f * c.GetBounds().size.y + .1f, 1f);
        }
    }

    private void UpdatePlanetMapCursor()
    {
        PlanetMapTile tile = GM.PlanetMapUI.TileUnderMouse;
        if (tile != null)
        {
            // Outposts are positioned at the tile's 3D world coordinates and tinted with the same
            // validity test that OnPlanetMapTileClicked applies.
            _buildEntity.SetPosition(tile.WorldCoords3);

            if (_buildEntity.IsValidPosition(tile.WorldCoords3))
            {
                _buildEntity.GameObjectComp.GameObject.SetMaterial(ValidBuildMaterial);
            }
            else
            {
                _buildEntity.GameObjectComp.GameObject.SetMaterial(InvalidBuildMaterial);
            }
        }
    }

    public void CancelBuild()
    {
        // Resets every piece of build state; object fields are null-checked before teardown
        // because this also runs at the start of each SetBuildStructure and SetBuildZone call.
        _mode = EBuildMode.None;
        
        // The stop event fires before the blueprint is destroyed, so listeners still receive the
        // live entity; the entity may be null when no structure was being placed.
        if (CBStopObjectPlacement != null)
        {
            CBStopObjectPlacement(_buildEntity);
        }
        
        if (_buildEntity != null)
        {
            _buildEntity.Destroy();
            _buildEntity = null;
        }

        if (_buildZone != null)
        {
            _buildZone = null;
        }

        UnregisterMouseCallbacks();

        if (_cursorGameObject != null)
        {
            GameObject.Destroy(_cursorGameObject);
            _cursorGameObject = null;
        }

        _isMouseDragging = false;
        ClearDragCursorGraphics();
    }

    private void ClearDragCursorGraphics()
    {
        while (_cursorGameObjects.Count > 0)
        {
            GameObject go = _cursorGameObjects[0];
            _cursorGameObjects.RemoveAt(0);
            GameObject.Destroy(go);
        }
    }

    /// <summary>
    /// Must stay paired with UnregisterMouseCallbacks, which removes each handler added here.
    /// </summary>
    private void RegisterMouseCallbacks()
    {
        GM.MouseController.RegisterStartMouseDragCB(CB_StartMouseDrag);
        GM.MouseController.RegisterMouseDraggingCB(CB_MouseDragging);
        GM.MouseController.RegisterEndMouseDragCB(CB_EndMouseDrag);
        GM.MouseController.CBMouseClick += OnMouseClicked;
        GM.PlanetMapUI.CBMapTileClicked += OnPlanetMapTileClicked;
    }

    private void UnregisterMouseCallbacks()
    {
        GM.MouseController.UnregisterStartMouseDragCB(CB_StartMouseDrag);
        GM.MouseController.UnregisterMouseDraggingCB(CB_MouseDragging);
        GM.MouseController.UnregisterEndMouseDragCB(CB_EndMouseDrag);
        GM.MouseController.CBMouseClick -= OnMouseClicked;
        GM.PlanetMapUI.CBMapTileClicked -= OnPlanetMapTileClicked;
    }

    private void OnPlanetMapTileClicked(PlanetMapTile clickTile)
    {
        // Only outposts are placed on tile click: a valid click spawns one through the planet map
        // by blueprint name and then ends placement, unlike facility structures, which re-arm a
        // new blueprint.
        if (_buildEntity is ESurfaceOutpost && clickTile != null)
        {
            if (_buildEntity.IsValidPosition(clickTile.WorldCoords3))
            {
                PlanetEntity outpost = GM.PlanetMap.SpawnOutpost(clickTile, _buildEntity.Name);
                outpost.UpdateVisuals();
				
                CancelBuild();
            }
        }
    }

    private void OnMouseClicked(MouseController.EMouseButton mouseButton)
    {
        if (mouseButton == MouseController.EMouseButton.Right)
        {
            // A right click only acts while a structure or zone is being placed: it resets facing,
            // returns the camera to Facility unless the planet map is showing, and cancels.
            if (_buildEntity != null || _buildZone != null)
            {
                _activeFacingDirection = Enums.EFacingDirection.North;

                if (GM.CameraMgr.Mode != CameraManager.CameraMode.PlanetMap)
                {
                    GM.CameraMgr.SetCameraMode(CameraManager.CameraMode.Facility);
                }
                
                CancelBuild();
            }
        }
    }

    private void CB_EndMouseDrag(Cell[] cells)
    {
        _isMouseDragging = false;
        ClearDragCursorGraphics();

        // The placement sound plays in any build mode, whether or not any cell turns out valid.
        if (_mode != EBuildMode.None && _mode != EBuildMode.Select)
        {
            Singleton<GameManager>.Instance.AudioMgr.PlayUIOneShot("Audio/FX/sfx_placeobject", 0.45f, UnityEngine.Random.Range(0.9f, 1.1f));
        }

        if (_mode == EBuildMode.BuildStructure)
        {
            // BuildStructure mode stays set only while _buildEntity is non-null, because
            // SetBuildStructure cancels back to None when the lookup fails.
            if (_buildEntity.PlaceMode == Enums.EDragPlaceMode.Single)
            {
                if (_buildEntity is EStructure)
                {
                    Cell c = GM.MouseController.CellUnderMouseBottom;
                    
                    if (GM.MouseController.EntityUnderMouse != null)
                    {
                        c = GM.MouseController.EntityUnderMouse.PrimaryCell;
                    }
                    
                    if (c != null && _buildEntity.IsValidPosition(c.WorldPosition))
                    {
                        // In single mode the blueprint itself becomes the placed entity.
                        _buildEntity.PlaceEntity(c);
                        c.UpdateVisuals();
                        if (CBStructurePlaced != null)
                        {
                            CBStructurePlaced(_buildEntity);
                        }

                        string entityName = _buildEntity.Name;
                        // The field is cleared before SetBuildStructure so that its CancelBuild
                        // call does not destroy the entity just placed; a new blueprint of the
                        // same name is then created so placement continues.
                        _buildEntity = null;

                        SetBuildStructure(entityName);
                    }
                }
            }
            else
            {
                // Drag modes leave the blueprint in place and spawn a separate entity by name on
                // each valid cell.
                cells = DragFilterCells(cells);

                foreach (Cell c in cells)
                {
                    if (_buildEntity.IsValidPosition(c.WorldPosition))
                    {
                        GameEntity e = c.SpawnEntity(_buildEntity.Name, false);
                        c.UpdateVisuals();
                        if (CBStructurePlaced != null)
                        {
                            CBStructurePlaced(e);
                        }
                    }
                }
            }
        }
        else if (_mode == EBuildMode.BuildZone)
        {
            // Holding Left Control during the drag removes the dragged cells from the zone instead
            // of adding them.
            if (Input.GetKey(KeyCode.LeftControl))
            {
                GM.ZonesMgr.RemoveZoneCells(_buildZone.Name, cells);
            }
            else
            {
                GM.ZonesMgr.AddZoneCells(_buildZone.Name, cells, _startDragCell);
            }
        }

        _startDragCell = null;
    }

    private void CB_MouseDragging(Cell[] cells)
    {
        // Previews are rebuilt from scratch on every drag update: the old ones are destroyed, then
        // one is made per cell.
        _isMouseDragging = true;
        ClearDragCursorGraphics();

        if (_buildEntity != null && _buildEntity.PlaceMode != Enums.EDragPlaceMode.Single)
        {
            cells = DragFilterCells(cells);

            foreach (Cell c in cells)
            {
                if (c == null)
                {
                    continue;
                }

                GameObject cursorGO = null;

                // Each preview is a clone of the blueprint's GameObject, lifted to y = 0.1 and
                // tinted by the same validity test used on placement.
                cursorGO = GameObject.Instantiate(_buildEntity.GameObjectComp.GameObject);

                if (cursorGO != null)
                {
                    cursorGO.SetActive(true);
                    Vector3 pos = c.WorldPosition;
                    pos.y = .1f;
                    cursorGO.transform.position = pos;
                    _cursorGameObjects.Add(cursorGO);

                    if (_buildEntity.IsValidPosition(c.WorldPosition))
                    {
                        cursorGO.SetMaterial(ValidBuildMaterial);
                    }
                    else
                    {
                        cursorGO.SetMaterial(InvalidBuildMaterial);
                    }   
                }
            }
        }
        else if (_buildZone != null)
        {
            // Zone previews are one select-cell plane per dragged cell, scaled to the cell height
            // like the single zone cursor.
            GameObject cursorGO = null;
            foreach (Cell c in cells)
            {
                cursorGO = GameObject.Instantiate(DragSelectedPrefab);
                cursorGO.transform.position = c.WorldPosition;
                cursorGO.transform.localScale = new Vector3(1f, 1f * c.GetBounds().size.y + .1f, 1f);
                _cursorGameObjects.Add(cursorGO);
            }
        }
    }

    private void CB_StartMouseDrag(Cell cell)
    {
        _startDragCell = cell;
    }

    private Cell[] DragFilterCells(Cell[] cells)
    {
        // Only Row mode filters; other modes keep the dragged cells as given.
        if (_buildEntity.PlaceMode != Enums.EDragPlaceMode.Row)
        {
            return cells;
        }

        List<Cell> filteredCells = new List<Cell>();

        bool isHorizonalBuild = true;

        // The dominant axis from the drag's start cell to the current mouse position decides the
        // row. Example: start (2,5) and current (6,7) give xDiff 4 and yDiff 2, so the row is
        // horizontal and only cells with y = 5 stay. Equal differences count as horizontal.
        Cell currentCell = Singleton<GameManager>.Instance.MouseCtrlr.CellUnderMouseBottom;
        
        int xDiff = 0;
        int yDiff = 0;

        if (currentCell != null)
        {
            xDiff = Mathf.Abs(currentCell.GridPosition.x - _startDragCell.GridPosition.x);
            yDiff = Mathf.Abs(currentCell.GridPosition.y - _startDragCell.GridPosition.y);
        }
        else
        {
            // With no cell under the mouse, the mouse's 3D x and z, truncated to int, stand in for
            // the grid x and y.
            xDiff = Mathf.Abs((int)GM.MouseController.Position3D.x - _startDragCell.GridPosition.x);
            yDiff = Mathf.Abs((int)GM.MouseController.Position3D.z - _startDragCell.GridPosition.y);
        }
        
        if (yDiff > xDiff)
        {
            isHorizonalBuild = false;
        }

        foreach (Cell c in cells)
        {
            if (_buildEntity.PlaceMode == Enums.EDragPlaceMode.Row)
            {
                // Vertical rows keep the cells in the start cell's column, and horizontal rows
                // keep those in its row.
                if (isHorizonalBuild == false)
                {
                    if (c.GridPosition.x != _startDragCell.GridPosition.x)
                    {
                        continue;
                    }
                }
                else
                {
                    if (c.GridPosition.y != _startDragCell.GridPosition.y)
                    {
                        continue;
                    }
                }
            }

            filteredCells.Add(c);
        }

        return filteredCells.ToArray();
    }
}

/// <summary>
/// Holds a selection prefab and a PrefabObjectPool built from it.
/// </summary>
internal class DragSelectionGraphic
{
    private Cell[] Cells;
    private GameObject _selectionGraphicPrefab;
    private PrefabObjectPool _graphicPool;

    public DragSelectionGraphic(GameObject selectionPrefab)
    {
        _selectionGraphicPrefab = selectionPrefab;
        _graphicPool = new PrefabObjectPool(_selectionGraphicPrefab);
    }
}
