/*
 * Tracks three kinds of selection in the game world: the entity under the cursor (hover), a single
 * clicked entity, and per-type multi-selections built by dragging over cells. StartMultiSelect
 * sets the active type and cell layer and hooks the mouse drag callbacks. During a drag, boxes are
 * drawn on cells that pass FilterCell. When the drag ends, entities on those cells are added or
 * removed, depending on whether the drag began on an already selected entity. StopMultiSelect
 * unhooks the drag callbacks and resets the type to None, which is the state click selection
 * needs. UpdateRaw must run each frame to keep hover state and the drag cursor current, and
 * EntitySelectionGroup is a separate click-to-toggle list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MF.Core;
using UnityEngine.EventSystems;

public class SelectionManager : IManager, IManagerUpdate
{
    /// <summary>
    /// The integer values of these members index _selectionPrefabs (None is 0 through HarvestPlant
    /// at 4), so reordering or adding members changes which tile prefab each type gets.
    /// </summary>
    public enum EMultiSelectType { None, Mining, DeepMining, Deconstruction, HarvestPlant };
    /// <summary>
    /// Chosen once per drag in OnMouseStartDragCB: Select adds the entities under the drag,
    /// Deselect removes them.
    /// </summary>
    public enum EMultiSelectMode { Select, Deselect };

    // SELECT ==================
    private GameEntity _selectedEntity;
    private GameEntity _hoverEntity;

    /// <summary>
    /// None means no multi-select is active. Every drag callback returns early in that state, and
    /// OnMouseClickedCB only acts in it.
    /// </summary>
    private EMultiSelectType _selectType = EMultiSelectType.None;

    public EMultiSelectType SelectType { get { return _selectType; } set { _selectType = value; } }

    /// <summary>
    /// Gates click selection only; hover tracking in UpdateSingleSelection still runs when this is
    /// false.
    /// </summary>
    private bool _selectEntitiesEnabled = true;

    public bool SelectEntitiesEnabled { get { return _selectEntitiesEnabled; } set { _selectEntitiesEnabled = value; } }

    private EMultiSelectMode _selectMode;

    /// <summary>
    /// The layer of each cell whose entities drags inspect, set by StartMultiSelect.
    /// </summary>
    private Enums.ECellLayer _selectLayer;

    /// <summary>
    /// One list per multi-select type, created on first use. The lists survive StopMultiSelect, so
    /// selections persist between drags, and one entity can sit in several lists at once.
    /// </summary>
    private Dictionary<EMultiSelectType, List<GameEntity>> _selectedEntities;

    private GameObject _selectGraphicPrefab;
    private GameObject _dragSelectCursor;

    /// <summary>
    /// Boxes drawn for the drag in progress, all taken from _selectBoxPool.
    /// </summary>
    private List<GameObject> _selectionGraphics;

    /// <summary>
    /// Filled by AddSelectedEntity only while DebugMgr.AutoMine is on, and drained when the drag
    /// ends.
    /// </summary>
    private List<CMineable> _autoMineList = new List<CMineable>();

    /// <summary>
    /// Holds entities picked for Deconstruction that are unbuilt or caught by debug
    /// auto-deconstruct. They are deconstructed and destroyed when the drag ends instead of being
    /// selected.
    /// </summary>
    private List<CBuildable> _autDeconstructList = new List<CBuildable>();

    private Action<GameEntity> _selectionChangedCB;

    /// <summary>
    /// Fires once per finished drag with the dictionary's own list for the type, not a copy.
    /// </summary>
    public Action<EMultiSelectType, List<GameEntity>> CBDragSelectionChanged;
    public Action<EMultiSelectType, GameEntity> CBDragSelectionEntityAdded;
    public Action<EMultiSelectType, GameEntity> CBDragSelectionEntityRemoved;
    public Action<EMultiSelectType, SelectionManager> CBStopMultiSelect;
    public Action<EMultiSelectType> CBSelectionTypeChanged;

    private GameObject[] _selectionPrefabs;

    private PrefabObjectPool _selectBoxPool;

    public GameObject MultiSelectTilePrefab(EMultiSelectType type)
    {
        // Example: Mining is 1, so it gets SelectCellPlane_Mine. Any value outside 0 to 4 falls
        // back to the plain SelectCellPlane at index 0.
        int index = (int)type;

        if (index < 0 || index >= _selectionPrefabs.Length)
        {
            index = 0;
        }

        return _selectionPrefabs[index];
    }

    /// <summary>
    /// Requires GameManager.Instance with GameDataDB and MouseCtrlr already built, because the
    /// prefabs are fetched and the click callback is registered here.
    /// </summary>
    public SelectionManager()
    {
        _selectedEntity = null;
        _selectMode = EMultiSelectMode.Select;
        _selectType = EMultiSelectType.None;

        _selectedEntities = new Dictionary<EMultiSelectType, List<GameEntity>>();

        _selectionGraphics = new List<GameObject>();
        _selectGraphicPrefab = Resources.Load<GameObject>("Misc/SelectCellBox");
        _dragSelectCursor = null;

        _selectionPrefabs = new GameObject[5];
        _selectionPrefabs[0] = GameManager.Instance.GameDataDB.GetResource<GameObject>("Misc/SelectCellPlane");
        _selectionPrefabs[1] = GameManager.Instance.GameDataDB.GetResource<GameObject>("Misc/SelectCellPlane_Mine");
        _selectionPrefabs[2] = GameManager.Instance.GameDataDB.GetResource<GameObject>("Misc/SelectCellPlane_DeepMine");
        _selectionPrefabs[3] = GameManager.Instance.GameDataDB.GetResource<GameObject>("Misc/SelectCellPlane_Deconstruct");
        _selectionPrefabs[4] = GameManager.Instance.GameDataDB.GetResource<GameObject>("Misc/SelectCellPlane_Harvest");

        _selectBoxPool = new PrefabObjectPool(_selectGraphicPrefab);

        GameManager.Instance.MouseCtrlr.RegisterMouseClickCB(OnMouseClickedCB);
    }

    public void RegisterSelectionChangedCB(Action<GameEntity> cb_selectionchanged) { _selectionChangedCB += cb_selectionchanged; }
    public void UnregisterSelectionChangedCB(Action<GameEntity> cb_selectionchanged) { _selectionChangedCB -= cb_selectionchanged; }

    // MULTI SELECT (DRAG) ==================
    public void StartMultiSelect(Enums.ECellLayer layer, EMultiSelectType type)
    {
        // The drag callbacks read these two fields. The list is created here so AddSelectedEntity
        // can index it without a check.
        _selectType = type;
        _selectLayer = layer;

        if (!_selectedEntities.ContainsKey(type))
        {
            _selectedEntities.Add(type, new List<GameEntity>());
        }

        // Drag callbacks stay hooked only while multi-select is active; StopMultiSelect unhooks
        // them.
        GameManager.Instance.MouseCtrlr.RegisterStartMouseDragCB(OnMouseStartDragCB);
        GameManager.Instance.MouseCtrlr.RegisterMouseDraggingCB(OnMouseDragCB);
        GameManager.Instance.MouseCtrlr.RegisterEndMouseDragCB(OnMouseEndDragCB);
    }

    public void StopMultiSelect()
    {
        // Listeners get the type being stopped before it is reset. If no multi-select was active,
        // they receive None.
        if (CBStopMultiSelect != null)
        {
            CBStopMultiSelect(_selectType, this);
        }

        _selectType = EMultiSelectType.None;

        // Destroys the pooled boxes rather than returning them to the pool.
        DestroySelectionGraphics();

        GameManager.Instance.MouseCtrlr.UnregisterStartMouseDragCB(OnMouseStartDragCB);
        GameManager.Instance.MouseCtrlr.UnregisterMouseDraggingCB(OnMouseDragCB);
        GameManager.Instance.MouseCtrlr.UnregisterEndMouseDragCB(OnMouseEndDragCB);
    }

    public bool IsEntitySelectedFor(GameEntity e, EMultiSelectType type)
    {
        if (e == null || !_selectedEntities.ContainsKey(type))
        {
            return false;
        }

        return _selectedEntities[type].Contains(e);
    }

    public bool IsCellSelectedFor(Cell c, EMultiSelectType type)
    {
        if (c == null || !_selectedEntities.ContainsKey(type))
        {
            return false;
        }

        // Matches only on PrimaryCell, so an entity spanning several cells counts only for its
        // primary one.
        foreach (GameEntity e in _selectedEntities[type])
        {
            if (e.PrimaryCell == c)
            {
                return true;
            }
        }

        return false;
    }

    public List<GameEntity> GetSelectedEntities(EMultiSelectType type)
    {
        // Returns null for a type never started. Otherwise it returns the live list, so changing
        // it changes the selection.
        if (!_selectedEntities.ContainsKey(type))
        {
            return null;
        }

        return _selectedEntities[type];
    }

    public GameEntity SelectedEntity { get { return _selectedEntity; } }
    public GameEntity HoverEntity { get { return _hoverEntity; } }

    public void AddToSelection(GameEntity e, EMultiSelectType type)
    {
        // UseItem AddSelectedEntity rather that pass the entity into StartMultiSelect as a filter as it allows us
        // to ensures we pass all the right callbacks to the listeners for adding the entity.
        StartMultiSelect(e.CellLayer, type);
        // This bypasses FilterCell and FilterEntity, but AddSelectedEntity's own checks still
        // apply. For example, an entity without CMineable is not added for Mining.
        AddSelectedEntity(e);
        // An empty cell array skips the cell loop but still processes the auto-mine and
        // auto-deconstruct lists and fires CBDragSelectionChanged. The StopMultiSelect that
        // follows leaves the type at None, which also ends any multi-select that was in progress.
        OnMouseEndDragCB(new Cell[0]);
        StopMultiSelect();
    }

    public void RemoveFromSelection(GameEntity e, EMultiSelectType type)
    {
        StartMultiSelect(e.CellLayer, type);
        // Passing false removes the entity from every type's list, not only type's. The type
        // argument only affects what the Start/Stop callbacks see.
        RemoveSelectedEntity(e, false);
        StopMultiSelect();
    }

    public void DeselectAll(EMultiSelectType type)
    {
        if (!_selectedEntities.ContainsKey(type) || _selectedEntities[type].Count == 0)
        {
            return;
        }

        // Iterates a copy because RemoveSelectedEntity removes from this same list. With false,
        // each entity also leaves the other types' lists.
        List<GameEntity> entities = new List<GameEntity>(_selectedEntities[type]);
        foreach (GameEntity e in entities)
        {
            RemoveSelectedEntity(e, false);
        }
    }

    // SELECTION DRAG CALLBACKS ==================
    private void OnMouseStartDragCB(Cell startCell)
    {
        if (_selectType == EMultiSelectType.None)
        {
            return;
        }

        if(_selectType == EMultiSelectType.Mining || _selectType == EMultiSelectType.DeepMining)
		{
            // Only the two mining types play the click sound.
            GameManager.Instance.AudioMgr.PlayUIOneShot("Audio/UI/sfx_MineClick", 0.35f);
        }

        // The mode starts as Select and switches to Deselect if any entity on the start cell's
        // layer is already selected for this type. For example, starting a drag on a rock already
        // marked for mining unmarks the whole dragged area.
        _selectMode = EMultiSelectMode.Select;

        // Check to see if we're going to be selecting or deselecting ALL the entities on this layer of this tile.
        if (_selectedEntities.ContainsKey(_selectType))
        {
            CellLayer layer = startCell.GetCellLayer(_selectLayer);

            foreach (GameEntity e in layer.Entities)
            {
                if (layer.EntityCount != 0)
                {
                    if (_selectedEntities[_selectType].Contains(e))
                    {
                        _selectMode = EMultiSelectMode.Deselect;
                        break;
                    }
                }
            }
        }
    }

    private void OnMouseDragCB(Cell[] cells)
    {
        if (_selectType == EMultiSelectType.None)
        {
            return;
        }

        // Boxes are returned to the pool and respawned on every drag update, so only the cells of
        // the current rectangle stay marked.
        RefreshSelectionGraphics();

        foreach (Cell c in cells)
        {
            if (FilterCell(c))
            {
                SpawnDragSelectGraphic(c);
            }
        }
    }

    private void OnMouseEndDragCB(Cell[] cells)
    {
        if (_selectType == EMultiSelectType.None)
        {
            return;
        }

        DestroySelectionGraphics();

        // Ensures the list exists because AddSelectedEntity indexes it directly.
        if (!_selectedEntities.ContainsKey(_selectType))
        {
            _selectedEntities.Add(_selectType, new List<GameEntity>());
        }

        foreach (Cell c in cells)
        {
            // FilterCell decides whether a cell is considered at all. In Select mode each entity
            // must also pass FilterEntity. In Deselect mode any entity already selected for this
            // type is removed, with no further filtering.
            if (FilterCell(c))
            {
                foreach (GameEntity e in c.GetCellLayer(_selectLayer).Entities)
                {
                    switch (_selectMode)
                    {
                        case EMultiSelectMode.Select:
                            if (FilterEntity(e, c))
                            {
                                AddSelectedEntity(e);
                            }
                            break;

                        case EMultiSelectMode.Deselect:
                            if (IsEntitySelectedFor(e, _selectType))
                            {
                                // The default useSelectType of true removes the entity only from
                                // the current type's list.
                                RemoveSelectedEntity(e);
                            }
                            break;
                    }
                }
            }
        }

        // Debug auto-mine finishes mining at once by passing the full WorkTotal. It then drops the
        // returned count of the resource on the entity's primary cell, which is read before Mine
        // runs, and marks that cell explored.
        foreach (CMineable m in _autoMineList)
        {
            Cell primaryCell = m.ParentAsEntity.PrimaryCell;
            int count = m.Mine(null, m.WorkTotal);
            GameManager.Instance.InventoryMgr.DropOnFloor(primaryCell, m.ResourceDroppedID, count);
            GameManager.Instance.WorldMgr.AddExploredCell(primaryCell);
        }
        _autoMineList.Clear();

        foreach (CBuildable b in _autDeconstructList)
        {
            // Each collected CBuildable is deconstructed and its owning entity destroyed. A
            // missing parent only logs an error.
            b.Deconstruct();
            if (b.ParentAsEntity != null)
            {
                b.ParentAsEntity.Destroy();
            }
            else
            {
                Debug.LogError(this + " :: Error Removing Deconstruct Target. Parent is null for CBuildable Component!");
            }
        }
        _autDeconstructList.Clear();

        // Fires even when nothing changed, as in the empty drag that AddToSelection runs.
        if (CBDragSelectionChanged != null)
        {
            CBDragSelectionChanged(_selectType, _selectedEntities[_selectType]);
        }
    }

    private void AddSelectedEntity(GameEntity selectEntity)
    {
        // Skips entities already in this type's list, so repeated drags neither duplicate them nor
        // subscribe to CBDestroyed twice for the same type.
        if (!IsEntitySelectedFor(selectEntity, _selectType))
        {
            // If we're selecting for Deconstruction and this entity is built & not in debug auto deconstruct mode, mark
            // the entity for deconstruction and add it to list that is processed when mouse screen drag ends is called.
            if (_selectType == EMultiSelectType.Deconstruction)
            {
                // Unbuilt entities, or every entity while AutoDeconstruct is on, go to the
                // deconstruct list and are never selected. Built entities fall through and become
                // a normal selection.
                if (!selectEntity.IsEntityBuilt() || GameManager.Instance.DebugMgr.AutoDeconstruct)
                {
                    CBuildable b = selectEntity.FindComponent<CBuildable>();
                    if (b != null)
                    {
                        if (!_autDeconstructList.Contains(b))
                        {
                            _autDeconstructList.Add(b);
                        }
                    }
                    return;
                }
            }

            // If we're selecting for mining, the entities we're saving and listening too have a mineable component.
            // Keep track of which ones are being auto mined for debug mode.
            if (_selectType == EMultiSelectType.Mining)
            {
                // Only Mining rejects entities here, namely those without CMineable; the other
                // types add any entity that reaches this point.
                CMineable quickMine = selectEntity.FindComponent<CMineable>();

                if (quickMine != null)
                {
                    if (GameManager.Instance.DebugMgr.AutoMine)
                    {
                        _autoMineList.Add(quickMine);
                    }
                }
                else
                {
                    return;
                }
            }

            // If we've made it here, we're going to add this entity to our selection list,
            // mark it as multi selected with a specific color,
            // listen for its destruction in case we need to remove it,
            // and notify those interested that this entity has been selected.
            _selectedEntities[_selectType].Add(selectEntity);
            selectEntity.SetMultiSelected(true, _selectType);
            // The subscription lets OnEntityDestroyed drop a destroyed entity from every list.
            selectEntity.CBDestroyed += OnEntityDestroyed;

            if (CBDragSelectionEntityAdded != null)
            {
                CBDragSelectionEntityAdded(_selectType, selectEntity);
            }
        }
    }

    private void RemoveSelectedEntity(GameEntity selectEntity, bool useSelectType = true)
    {
        // Normally we only want to remove this entity from the _selectType entity list we're deselecting,
        // but there are times we want to remove the given entity from any data type it might be in,
        // hince we give the option to not do this based on select type and therefore completely remove the entity.
        if (useSelectType)
        {
            // Requires a list to exist for _selectType, which StartMultiSelect and
            // OnMouseEndDragCB ensure.
            _selectedEntities[_selectType].Remove(selectEntity);

            if (CBDragSelectionEntityRemoved != null)
            {
                CBDragSelectionEntityRemoved(_selectType, selectEntity);
            }
        }
        else
        {
            foreach (KeyValuePair<EMultiSelectType, List<GameEntity>> kvp in _selectedEntities)
            {
                kvp.Value.Remove(selectEntity);
            }

            if (CBDragSelectionEntityRemoved != null)
            {
                // None tells listeners the entity was removed from all types, not from one.
                CBDragSelectionEntityRemoved(EMultiSelectType.None, selectEntity);
            }
        }

        // No matter which entity list we found this entity in, we want to update its indicator,
        // stop listening for its destruction,
        selectEntity.SetMultiSelected(false);
        selectEntity.CBDestroyed -= OnEntityDestroyed;
    }

    private void OnEntityDestroyed(GameData data)
    {
        // CBDestroyed hands over GameData, so anything other than an entity is ignored.
        if (!(data is GameEntity))
        {
            return;
        }

        // Clear out our reference to clicked entity, which runs off of a different system
        // than our selection manager
        if (data == SelectedEntity)
        {
            // Clearing through SetClickedEntity runs the deselect hooks and notifies selection
            // listeners with null.
            SetClickedEntity(null);
        }

        RemoveSelectedEntity((GameEntity)data, false);
    }

    private void SpawnDragSelectGraphic(Cell c)
    {
        GameObject go = _selectBoxPool.Get();
        go.transform.position = c.WorldPosition;
        // A height of 1.85 matches the default drag cursor height in UpdateDragCursor.
        go.transform.localScale = new Vector3(1.0f, 1.85f, 1.0f);
        _selectionGraphics.Add(go);
    }

    private void RefreshSelectionGraphics()
    {
        // Returns boxes to the pool for reuse while a drag is in progress.
        // DestroySelectionGraphics below is used when the drag ends or stops.
        while (_selectionGraphics.Count > 0)
        {
            GameObject graphic = _selectionGraphics[0];
            _selectBoxPool.Return(graphic);
            _selectionGraphics.RemoveAt(0);
        }
    }

    private void DestroySelectionGraphics()
    {
        while (_selectionGraphics.Count > 0)
        {
            GameObject graphic = _selectionGraphics[0];
            _selectBoxPool.Destroy(graphic);
            _selectionGraphics.RemoveAt(0);
        }
    }

    private bool FilterCell(Cell c)
    {
        // Returns true when any entity on the layer meets the rule for the current type, and false
        // for an empty layer.
        CellLayer layer = c.GetCellLayer(_selectLayer);

        if (layer.Entities.Count == 0)
        {
            return false;
        }

        bool allow = false;
        foreach (GameEntity e in layer.Entities)
        {
            switch (_selectType)
            {
                case EMultiSelectType.Mining:
                    // Mining accepts any layer except Floor.
                    if (layer.LayerType != Enums.ECellLayer.Floor && e.FindComponent<CMineable>() != null)
                    {
                        allow = true;
                    }
                    break;

                case EMultiSelectType.DeepMining:
                    // DeepMining needs the Ground layer, a walkable cell and nothing on the Floor
                    // layer above it.
                    if (layer.LayerType == Enums.ECellLayer.Ground && e.FindComponent<CMineable>() != null && c.IsWalkable() && c.GetCellLayer(Enums.ECellLayer.Floor).EntityCount == 0)
                    {
                        allow = true;
                    }
                    break;

                case EMultiSelectType.Deconstruction:
                    if (e.Footprint[c] != EFootprintCellType.None)
                    {
                        // Because allow is assigned rather than combined, the result follows the
                        // last entity whose footprint covers c.
                        allow = e.Deconstructable;
                    }
                    break;

                case EMultiSelectType.HarvestPlant:
                    if (layer.LayerType != Enums.ECellLayer.Floor && e.FindComponent<CHarvestable>() != null)
                    {
                        allow = true;
                    }
                    break;
            }
        }

        return allow;
    }

    private bool FilterEntity(GameEntity e, Cell c)
    {
        if (e == null)
        {
            return false;
        }

        bool allow = true;
        // Only Deconstruction filters per entity: the entity's footprint must cover c and it must
        // be Deconstructable. For the other types every non-null entity passes, leaving
        // AddSelectedEntity's checks as the remaining gate.
        switch (_selectType)
        {
            case EMultiSelectType.Deconstruction:
                if (e.Footprint[c] != EFootprintCellType.None)
                {
                    allow = e.Deconstructable;
                }
                else
                {
                    allow = false;
                }
                break;
        }

        return allow;
    }

    // SELECTION CLICK/SINGLE CALLBACKS ==================
    private void OnMouseClickedCB()
    {
        // Click selection works only with no multi-select active, selection enabled and no build
        // mode.
        if (_selectType != EMultiSelectType.None) { return; }
        if (!_selectEntitiesEnabled) { return; }
        if (GameManager.Instance.ConstructionMgr.Mode != ConstructionManager.EBuildMode.None) { return; }

        // Clicking empty space passes null, which clears the current selection.
        SetClickedEntity(GameManager.Instance.MouseCtrlr.EntityUnderMouse);
    }

    /// <summary>
    /// Hack to conditionally override user clicking on an entity
    /// add additional state checking to the UpdateSelectionClick function.
    /// ex: if we're in character view, they can only edit themselves, so must lock/hold selection until a save happens or they leave the viewer.
    /// </summary>
    /// <param name="e">GameEntity</param>
    public void SetSelectedClickEntity(GameEntity e)
    {
        SetClickedEntity(e);
    }

    private void SetClickedEntity(GameEntity e)
    {
        // The old entity is deselected first: the IOnDeSelected component on its GameObject, then
        // the entity itself. Passing the already selected entity runs a full deselect followed by
        // a select.
        if (_selectedEntity != null)
        {
            if (_selectedEntity.GameObjectComp.GameObject != null)
            {
                IOnDeSelected onDeselectedComponent = _selectedEntity.GameObjectComp.GameObject.GetComponent<IOnDeSelected>();
                if (onDeselectedComponent != null)
                {
                    onDeselectedComponent.OnDeSelected();
                }
            }

            _selectedEntity.OnDeselected();
            _selectedEntity = null;
        }

        _selectedEntity = e;
        if (_selectedEntity != null)
        {
            if (_selectedEntity.GameObjectComp.GameObject != null)
            {
                IOnSelected onSelectedComponent = _selectedEntity.GameObjectComp.GameObject.GetComponent<IOnSelected>();
                if (onSelectedComponent != null)
                {
                    onSelectedComponent.OnSelected(_selectedEntity);
                }
            }

            _selectedEntity.OnSelected();
        }

        // Listeners are told even when the new selection is null.
        if (_selectionChangedCB != null)
        {
            _selectionChangedCB(_selectedEntity);
        }
    }

    // RAW UPDATE ==========================
    public void UpdateRaw(float deltaTime)
    {
        // Hover and drag-cursor state are refreshed every frame before the right-click check.
        UpdateSingleSelection();
        UpdateDragCursor();

        // Right click cancels multi-select and drops the clicked entity. StopMultiSelect fires
        // CBStopMultiSelect even when no multi-select was active, in which case it reports None.
        // Only the entity's own OnDeselected runs here.
        if (Input.GetMouseButtonDown(1))
        {
            StopMultiSelect();

            if (_selectedEntity != null)
            {
                _selectedEntity.OnDeselected();
                _selectedEntity = null;
            }
        }
    }

    private void UpdateShortcuts()
    {
        if (Input.GetKeyUp(KeyCode.M))
        {
            if (_selectType == EMultiSelectType.None)
            {
                _selectType = EMultiSelectType.Mining;
            }
            else
            {
                int type = (int)_selectType;
                type++;

                if(type >= Enum.GetNames(typeof(EMultiSelectType)).Length)
                {
                    type = 1;
                }

                _selectType = (EMultiSelectType)type;
            }

            if (CBSelectionTypeChanged != null)
            {
                CBSelectionTypeChanged(_selectType);
            }
        }
    }

    private void UpdateSingleSelection()
    {
        GameEntity entity = GameManager.Instance.MouseCtrlr.EntityUnderMouse;

        // A pointer over UI counts as no entity, so hover ends while the cursor is on the
        // interface.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            entity = null;
        }

        if (entity == null)
        {
            if (_hoverEntity != null)
            {
                _hoverEntity.OnMouseExit();
                _hoverEntity = null;
            }
        }
        else if (entity != _hoverEntity)
        {
            // The previous hover entity gets OnMouseExit before the new one gets OnMouseOver.
            if (_hoverEntity != null)
            {
                _hoverEntity.OnMouseExit();
            }

            _hoverEntity = entity;
            _hoverEntity.OnMouseOver();
        }
    }

    private void UpdateDragCursor()
    {
        // The cursor is hidden, not destroyed, when no multi-select is active or there is no cell
        // under the mouse, so it can be reused.
        if (_selectType == EMultiSelectType.None || GameManager.Instance.MouseCtrlr.CellUnderMouseBottom == null)
        {
            if (_dragSelectCursor != null)
            {
                _dragSelectCursor.SetActive(false);
            }
        }
        else
        {
            if (_dragSelectCursor == null)
            {
                // Created once from the same SelectCellBox prefab and kept outside the pool.
                _dragSelectCursor = GameObject.Instantiate(_selectGraphicPrefab);
            }

            GameEntity entity = GameManager.Instance.MouseCtrlr.EntityUnderMouse;
            Vector3 pos = Vector3.zero;
            Cell cell = null;

            // An entity's primary cell is preferred over the top cell under the mouse.
            if (entity != null)
            {
                pos = entity.Transform.Position;
                cell = entity.PrimaryCell;
            }
            else
            {
                cell = GM.MouseController.CellUnderMouseTop;

                if (cell != null)
                {
                    pos = cell.WorldPosition;
                }
                else
                {
                    pos = GM.MouseController.Position3D;
                }
            }

            // Without a cell, the cursor keeps its previous visibility and position.
            if (cell == null) { return; }

            _dragSelectCursor.SetActive(true);
            _dragSelectCursor.transform.position = cell.WorldPosition;

            // Add 0.1 to have selection block outline end at ceiling
            if (cell.GetBounds().size.y > 0)
            {
                // Example: a cell 2.5 high gives the cursor a height of 2.6.
                _dragSelectCursor.transform.localScale = new Vector3(1, (1 * cell.GetBounds().size.y) + 0.1f, 1);
            }
            else
            {
                // Cells with no height use the same 1.85 height as drag boxes.
                _dragSelectCursor.transform.localScale = new Vector3(1.0f, 1.85f, 1.0f);
            }
        }
    }

    public void Update(float deltaTime)
    {
    }

    public void Reset()
    {
        // Reset empties the per-type lists and hover state, but leaves the clicked entity and all
        // registered callbacks untouched.
        _selectedEntities.Clear();

        _hoverEntity = null;
        _selectType = EMultiSelectType.None;
        _selectMode = EMultiSelectMode.Select;
    }

    public void OnGameModeChange(GameMode mode)
    {
    }
}

/// <summary>
/// Keeps a toggle list of clicked entities: each click on an entity the validator accepts adds it,
/// or removes it if already present. The click callback is registered on construction, and Destroy
/// must be called to unregister it.
/// </summary>
public class EntitySelectionGroup
{
    private List<GameEntity> _selectedEntities;

    private Func<GameEntity, bool> _entityValidator;

    public Action<List<GameEntity>> CBSelectionChanged;

    public EntitySelectionGroup(Func<GameEntity, bool> entityValidator)
    {
        _selectedEntities = new List<GameEntity>();
        _entityValidator = entityValidator;

        GM.MouseController.RegisterMouseClickCB(OnMouseClicked);
    }

    public void Destroy()
    {
        GM.MouseController.UnregisterMouseClickCB(OnMouseClicked);
        // Once the validator is null, AddRemoveEntity ignores every entity.
        _entityValidator = null;
    }

    private void OnMouseClicked()
    {
        AddRemoveEntity(GM.MouseController.EntityUnderMouse);
    }

    private void AddRemoveEntity(GameEntity e)
    {
        if(e == null) { return; }

        // The validator is applied to the entity currently under the mouse, read again from
        // GM.MouseController.
        if (_entityValidator != null && _entityValidator(GM.MouseController.EntityUnderMouse))
        {
            if (_selectedEntities.Contains(e))
            {
                _selectedEntities.Remove(e);
            }
            else
            {
                _selectedEntities.Add(e);
            }

            if(CBSelectionChanged != null)
            {
                // Listeners receive the group's own list, not a copy.
                CBSelectionChanged(_selectedEntities);
            }
        }
    }
}
