/*
 * Models one grid square of a facility world: six fixed layers hold its game entities, and the
 * square derives its walkability, line-of-sight blocking, decor level, minimap color, render
 * bounds and layer visibility from them. Entities come in through SpawnEntity or SetEntity and
 * leave through RemoveEntity. Each of these re-runs the walkable and LOS checks. Layer add and
 * remove events are passed on as the cell's own entity callbacks. UpdateVisuals refreshes entities
 * and rebuilds bounds, hides layers covered by higher ones, and refreshes linked neighbors one
 * level deep. Neighbor arrays are built lazily from the world grid and cached, so SetPosition has
 * to run before they are first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Takes part in flood fills through the FF methods at the end of the class, which expose the
/// eight-way neighbors and the grid coordinates as array indices.
/// </summary>
public class Cell : GameData, IFloodFillableGroups<Cell>
{
  private FaciltyData _world;
  private IntVec2 _position;
  private Vector3 _worldPos;
  /// <summary>
  /// Fixed order: ground, floor, item, power conduit, water conduit, structure. Several scans walk
  /// from the last index down, so structure takes priority over floor and floor over ground.
  /// </summary>
  private CellLayer[] _layers;
  /// <summary>
  /// The same six layers reordered as ground, floor, structure, power conduit, water conduit, item.
  /// IsLayerHidden reads this order to decide which layers cover which.
  /// </summary>
  private CellLayer[] _layerVisibilityOrder;
  private Cell[] _neighbors;
  private Cell[] _neighborsCardinal;
  /// <summary>
  /// Scratch array parallel to _neighbors. UpdateVisuals clears it on every call, and a non-null
  /// slot marks the neighbor in that direction for a follow-up refresh.
  /// </summary>
  private Cell[] _neighborsToUpdate;
  private UnityEngine.GameObject _cellGameObject;
  /// <summary>
  /// Union of the renderer bounds of the entities refreshed by the latest UpdateVisuals, always
  /// containing the cell's ground point.
  /// </summary>
  private Bounds _bounds;
  
  public System.Action<Cell> CBUpdateVisuals;
  public System.Action<Cell> CBWalkableUpdated;
  public System.Action<Cell> CBDecorLevelChanged;
  public System.Action<Cell, Color> CBCellColorChanged;
  public System.Action<Cell, GameEntity> CBEntityAdded;
  public System.Action<Cell, GameEntity> CBEntityRemoved;
  public System.Action<Cell, GameEntity> CBEntityCountChanged;
  public System.Action<Cell> CBBlocksLOSChanged;

  /// <summary>
  /// Sum of active decor provider bonuses, clamped to the range -1 to 1.
  /// </summary>
  private float _decorAmount;
  private List<CDecorProvider> _decorProviders;

  private bool _hidden;

  /// <summary>
  /// Starts false and is changed only by UpdateWalkable.
  /// </summary>
  private bool _walkable;
  private bool _blocksLos;

  private Color _miniMapColor;

  /// <summary>
  /// The cell's GameObject is parented under the world's CellsContainer. The grid position stays
  /// zero until SetPosition is called.
  /// </summary>
  public Cell(FaciltyData world, string name)
  {
    _world = world;
    _position = IntVec2.Zero;
    _bounds = new Bounds(Vector3.zero, Vector3.zero);
    _decorAmount = 0f;
    _decorProviders = new List<CDecorProvider>();
    _cellGameObject = new UnityEngine.GameObject();
    _cellGameObject.name = "Cell(" + name + ")";
    _cellGameObject.transform.SetParent(world.CellsContainer.transform);
    
    _layers = new CellLayer[6];
    _miniMapColor = new Color(0f, 0f, 0f, 0f);

    _layers[0] = new CellLayer("ground", Enums.ECellLayer.Ground, 1, typeof(EFloor));
    _layers[1] = new CellLayer("floor", Enums.ECellLayer.Floor, 1, typeof(EFloor));
    _layers[2] = new CellLayer("item", Enums.ECellLayer.Item, 1, typeof(EItemContainer));
    _layers[3] = new CellLayer("power_conduit", Enums.ECellLayer.PowerConduit, 1, typeof(EPowerConduit));
    _layers[4] = new CellLayer("water_conduit", Enums.ECellLayer.WaterConduit, 1, typeof(EWaterConduit));
    // A count limit of 0 means unlimited, because AddGameEntity skips the limit check when the
    // limit is 0.
    _layers[5] = new CellLayer("structure", Enums.ECellLayer.Structure, 0, typeof(EStructure));

    foreach(CellLayer c in _layers)
    {
      c.CBEntityAdded += OnCellLayerEntityAdded;
      c.CBEntityRemoved += OnCellLayerEntityRemoved;
    }

    _layerVisibilityOrder = new CellLayer[_layers.Length];
    _layerVisibilityOrder[0] = _layers[0];
    _layerVisibilityOrder[1] = _layers[1];
    _layerVisibilityOrder[2] = _layers[5];
    _layerVisibilityOrder[3] = _layers[3];
    _layerVisibilityOrder[4] = _layers[4];
    _layerVisibilityOrder[5] = _layers[2];

    // Starting hidden lets Show's early exit work, and it makes SetEntity hide entities that are
    // added before the cell is shown.
    Hide();
  }

  /// <summary>
  /// Grid y maps to world z with world height 0, so grid (3, 7) sits at world (3, 0, 7). Neighbor
  /// arrays that are already cached are not rebuilt.
  /// </summary>
  public void SetPosition(int x, int y)
  {
    _position.x = x;
    _position.y = y;
    _worldPos = new Vector3(_position.x, 0.0f, _position.y);
    _cellGameObject.transform.position = _worldPos;
  }

  public IntVec2 GridPosition
  {
    get
    {
      return _position;
    }
  }

  public Vector3 WorldPosition
  {
    get
    {
      return _worldPos;
    }
  }

  public GameObject CellGameObject
  {
    get
    {
      return _cellGameObject;
    }
  }

  public CellLayer[] Layers
  {
    get
    {
      return _layers;
    }
  }

  #region GET NEIGHBORS
  public Cell[] Neighbors
  {
    get
    {
      // Built on first access. Both neighbor arrays and the update scratch array are created
      // together.
      if (_neighbors == null)
        BuildNeighbors();

      return _neighbors;
    }
  }

  public Cell[] NeighborsCardinal
  {
    get
    {
      if (_neighborsCardinal == null)
        BuildNeighbors();

      return _neighborsCardinal;
    }
  }

  /// <summary>
  /// _neighbors[i] holds the neighbor in direction i, cast from the enum value. The cardinal array
  /// is ordered North, East, South, West. Callers of these arrays skip null entries.
  /// </summary>
  private void BuildNeighbors()
  {
    _neighbors = new Cell[8];
    _neighborsToUpdate = new Cell[8];

    for (int i = 0; i < 8; i++)
    {
      _neighbors[i] = GetNeighbor((Enums.ECellNeighorDirection)i);
    }

    _neighborsCardinal = new Cell[4];
    _neighborsCardinal[0] = GetNeighbor(Enums.ECellNeighorDirection.North);
    _neighborsCardinal[1] = GetNeighbor(Enums.ECellNeighorDirection.East);
    _neighborsCardinal[2] = GetNeighbor(Enums.ECellNeighorDirection.South);
    _neighborsCardinal[3] = GetNeighbor(Enums.ECellNeighorDirection.West);
  }

  /// <summary>
  /// North is +y and east is +x. For a cell at (5, 5), NorthWest reads _world[4, 6] and SouthEast
  /// reads _world[6, 4]. A direction not listed in the switch returns null.
  /// </summary>
  public Cell GetNeighbor(Enums.ECellNeighorDirection dir)
  {
    Cell c = null;
    switch (dir)
    {
      case Enums.ECellNeighorDirection.NorthWest:
        c = _world[_position.x - 1, _position.y + 1];
        break;

      case Enums.ECellNeighorDirection.North:
        c = _world[_position.x, _position.y + 1];
        break;

      case Enums.ECellNeighorDirection.NorthEast:
        c = _world[_position.x + 1, _position.y + 1];
        break;

      case Enums.ECellNeighorDirection.East:
        c = _world[_position.x + 1, _position.y];
        break;

      case Enums.ECellNeighorDirection.SouthEast:
        c = _world[_position.x + 1, _position.y - 1];
        break;

      case Enums.ECellNeighorDirection.South:
        c = _world[_position.x, _position.y - 1];
        break;

      case Enums.ECellNeighorDirection.SouthWest:
        c = _world[_position.x - 1, _position.y - 1];
        break;

      case Enums.ECellNeighorDirection.West:
        c = _world[_position.x - 1, _position.y];
        break;
    }
    return c;
  }

  /// <summary>
  /// Compares references against the eight neighbors, and builds the neighbor arrays if they don't
  /// exist yet.
  /// </summary>
  public bool IsNeighbor(Cell c)
  {
    foreach (Cell cell in Neighbors)
    {
      if (cell == c)
        return true;
    }
    return false;
  }
  #endregion

  #region MANAGE LAYERS
  /// <summary>
  /// Returns the first entity whose Name equals id, searching layers in _layers order, or null if
  /// none matches.
  /// </summary>
  public GameEntity FindGameEntity(string id)
  {
    foreach (CellLayer l in _layers)
    {
      foreach (GameEntity ge in l.Entities)
      {
        if (ge.Name == id)
          return ge;
      }
    }
    return null;
  }

  /// <summary>
  /// The `is` test also matches subclasses, so asking for a base type returns the first derived
  /// entity found.
  /// </summary>
  public T FindGameEntityOfType<T>() where T : GameEntity
  {
    foreach (CellLayer l in _layers)
    {
      foreach (GameEntity ge in l.Entities)
      {
        if (ge is T)
          return (T)ge;
      }
    }
    return null;
  }

  /// <summary>
  /// Fires the add callback and then the count-changed callback, so listeners to both see the
  /// addition first.
  /// </summary>
  private void OnCellLayerEntityAdded(CellLayer cellLayer, GameEntity entity)
  {
    if (CBEntityAdded != null)
      CBEntityAdded(this, entity);

    if (CBEntityCountChanged != null)
      CBEntityCountChanged(this, entity);
  }

  private void OnCellLayerEntityRemoved(CellLayer cellLayer, GameEntity entity)
  {
    if (CBEntityRemoved != null)
      CBEntityRemoved(this, entity);

    if (CBEntityCountChanged != null)
      CBEntityCountChanged(this, entity);
  }

  /// <summary>
  /// Refuses to spawn when any layer already holds an entity with the same data name, which keeps
  /// at most one such entity per cell. Returns null on that duplicate, or when the database returns
  /// no instance. Rotation is set before placement.
  /// </summary>
  public GameEntity SpawnEntity(string gdName, bool updateVisuals = true, Enums.EFacingDirection facingDirection = Enums.EFacingDirection.North)
  {
    foreach (CellLayer layer in _layers)
    {
      foreach(GameEntity e in layer.Entities)
      {
        if (e.Name == gdName)
          return null;
      }
    }
    
    GameEntity builtEntity = (GameEntity)Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(gdName, -1, true);
    if (builtEntity == null)
      return null;

    builtEntity.SetRotation(facingDirection);
    builtEntity.PlaceEntity(this, updateVisuals);
    return builtEntity;
  }

  /// <summary>
  /// The return value only shows whether a matching layer was found. AddGameEntity can still refuse
  /// the entity for wrong type, duplicate or full layer while this method runs its updates and
  /// returns it. Visuals refresh only in GameWorld mode, and only for this entity and the neighbors
  /// linked to it.
  /// </summary>
  public GameEntity SetEntity(GameEntity entity, bool updateVisuals = true)
  {
    if (entity == null)
      return null;

    CellLayer layer = GetCellLayer(entity.CellLayer);
    if (layer != null)
    {
      layer.AddGameEntity(entity);
      if (updateVisuals && MF.Core.GM.GameMgr.Mode == GameMode.GameWorld)
        UpdateVisuals(false, false, entity);
      // Re-hides the whole layer so that an entity added to a hidden cell doesn't show up.
      if (_hidden)
        layer.HideEntities();

      UpdateWalkable();
      UpdateBlocksLOS();
    }
    else
    {
      Debug.LogError(
        this + " :: Error adding entity to cell layer. No loaded layer found with name: " + entity.CellLayer.ToString());
      return null;
    }
    return entity;
  }

  /// <summary>
  /// Adds up the penalties every entity in the cell reports for the given entity's intent to enter
  /// c. An empty cell gives 0.
  /// </summary>
  public float EntityEnterIntent(GameEntity entity, Cell c)
  {
    float penalty = 0f;
    foreach (CellLayer layer in _layers)
    {
      foreach (GameEntity e in layer.Entities)
      {
        penalty += e.OnColonistEnterCellIntent(entity, c);
      }
    }
    return penalty;
  }

  /// <summary>
  /// Tells every entity in every layer that the given entity has left.
  /// </summary>
  public void EntityExit(GameEntity entity)
  {
    foreach (CellLayer layer in _layers)
    {
      foreach (GameEntity e in layer.Entities)
      {
        e.OnColonistExitCell(entity);
      }
    }
  }

  /// <summary>
  /// The walkable, LOS and visual refresh still run when no layer is found. Passing the removed
  /// entity as the reference lets neighbors that linked to it refresh.
  /// </summary>
  public void RemoveEntity(GameEntity entity, bool updateCellVisuals, bool notifyNeighbors)
  {
    CellLayer layer = GetCellLayer(entity.CellLayer);
    if(layer != null)
    {
      layer.RemoveEntity(entity);
    }
    else
    {
      Debug.Log(
        this + " :: Error removing entity. Unable to find cell layer: " + entity.CellLayer.ToString());
    }

    UpdateWalkable();
    UpdateBlocksLOS();
    UpdateVisuals(false, false, entity);
  }

  /// <summary>
  /// Linear search by layer type. Returns null when nothing matches or after Destroy has nulled the
  /// layers.
  /// </summary>
  public CellLayer GetCellLayer(Enums.ECellLayer layerType)
  {
    if (_layers == null || _layers.Length == 0)
      return null;

    foreach (CellLayer cl in _layers)
    {
      if (cl.LayerType == layerType)
        return cl;
    }
    return null;
  }
  #endregion

  #region MANAGE CELL STATE
  public void Hide()
  {
    foreach (CellLayer l in _layers)
      l.HideEntities();
    _hidden = true;
  }

  /// <summary>
  /// Shows only the layers that no higher layer covers. The minimap color is then recomputed, since
  /// it would otherwise keep the hidden color.
  /// </summary>
  public void Show()
  {
    if (!_hidden)
      return;
    
    for (int i = 0; i < _layers.Length; i++)
    {
      if (!IsLayerHidden(i))
        _layers[i].ShowEntities();
    }
    _hidden = false;
    UpdateMinimapColor();
  }

  public Bounds GetBounds()
  {
    return _bounds;
  }

  /// <summary>
  /// Scans from structure down and uses the first layer whose first entity is built. A built wall
  /// over a floor gives the wall's multiplier. An empty or unbuilt cell gives 1.
  /// </summary>
  public float MoveMultiplier()
  {
    for (int i = _layers.Length - 1; i > -1; i--)
    {
      if (_layers[i].Entities.Count > 0 && GenUtil.IsEntityBuilt(_layers[i].Entities[0]))
      {
        GameEntity e = _layers[i].Entities[0];
        return e.MoveMultiplier;
      }
    }
    return 1f;
  }

  public float WalkHeight
  {
    get
    {
      // The topmost layer whose first entity is a built EFloor sets the offset. With none, the
      // result is 0.
      for (int i = _layers.Length - 1; i > -1; i--)
      {
        if (_layers[i].Entities.Count > 0 && _layers[i].Entities[0] is EFloor && GenUtil.IsEntityBuilt(_layers[i].Entities[0]))
        {
          EFloor e = (EFloor)_layers[i].Entities[0];
          return e.WalkHeightOffset;
        }
      }
      return 0;
    }
  }

  public bool IsWalkable()
  {
    return _walkable;
  }

  /// <summary>
  /// Scans from the top layer down. The first entity that is not an unbuilt floor and doesn't
  /// ignore the check decides the result. An Occupied footprint copies that entity's Walkable, and
  /// an Avoid footprint forces true. If no entity decides, the cell is walkable. For example, a
  /// built wall occupying the cell makes it unwalkable even though a walkable floor lies beneath
  /// it.
  /// </summary>
  public void UpdateWalkable()
  {
    for (int i = _layers.Length - 1; i > -1; i--)
    {
      if (_layers[i].Entities.Count > 0)
      {
        foreach (GameEntity e in Layers[i].Entities)
        {
          if (e is EFloor && !GenUtil.IsEntityBuilt(e))
            continue; //allow walking on unbuilt floors
          
          if (!e.IgnoreWalkableCheck && e.Footprint[this] == EFootprintCellType.Occupied)
          {
            if (e.Walkable != _walkable)
            {
              _walkable = e.Walkable;
              if (CBWalkableUpdated != null)
                CBWalkableUpdated(this);
            }
            return;
          }
          else if (!e.IgnoreWalkableCheck && e.Footprint[this] == EFootprintCellType.Avoid)
          {
            _walkable = true;
            if (CBWalkableUpdated != null)
              CBWalkableUpdated(this);
            return;
          }
        }
      }
    }

    if (!_walkable)
    {
      _walkable = true;
      if (CBWalkableUpdated != null)
        CBWalkableUpdated(this);
    }
  }

  /// <summary>
  /// The cell blocks LOS if any entity in any layer has BlocksLOS, whether built or not. The
  /// callback fires only when the value changes.
  /// </summary>
  public void UpdateBlocksLOS()
  {
    bool blocks = false;
    foreach (CellLayer l in _layers)
    {
      if(l.Entities.Count == 0)
        continue;

      foreach (GameEntity e in l.Entities)
      {
        if (e.BlocksLOS)
        {
          blocks = true;
          break;
        }
      }
      if (blocks)
        break;
    }

    if (blocks != _blocksLos)
    {
      _blocksLos = blocks;
      if (CBBlocksLOSChanged != null)
        CBBlocksLOSChanged(this);
    }
  }

  public bool BlocksLOS()
  {
    return _blocksLos;
  }

  /// <summary>
  /// Returns the first entity whose "type_category" property is the string "room", or null.
  /// </summary>
  public GameEntity GetRoomEntity()
  {
    foreach (CellLayer layer in _layers)
    {
      foreach (GameEntity e in layer.Entities)
      {
        string typeCategory = e.GetPropertyValue<string>("type_category"); 
        if (typeCategory == "room")
        {
          return e;
        }
      }
    }
    return null;
  }
  #endregion

  #region MANAGE DECOR
  public float DecorLevel
  {
    get
    {
      // If the room manager places this cell in a room, the room's average replaces the cell's own
      // amount.
      GDRoom room = MF.Core.GM.RoomMgr.GetRoomAtCell(this);
      return room == null ? _decorAmount : room.DecorAverage;
    }
  }

  public float DecorLevelBase
  {
    get
    {
      return _decorAmount;
    }
  }

  /// <summary>
  /// The same provider is never added twice. Passing apply as false lets callers batch several
  /// changes and then call ApplyDecorProviderChanges once.
  /// </summary>
  public void AddDecorProvider(CDecorProvider decorProvider, bool apply = true)
  {
    if (!_decorProviders.Contains(decorProvider))
      _decorProviders.Add(decorProvider);

    if (apply)
      UpdateDecorLevel();
  }

  public void RemoveDecorProvider(CDecorProvider moodProvider, bool apply = true)
  {
    _decorProviders.Remove(moodProvider);
    if (apply)
      UpdateDecorLevel();
  }

  public void ApplyDecorProviderChanges()
  {
    UpdateDecorLevel();
  }

  /// <summary>
  /// Skips providers with no parent entity and those whose entity's layer in this cell is hidden.
  /// Bonuses of 0.6 and 0.7 sum to 1.3 and clamp to 1. The callback fires only on change.
  /// </summary>
  private void UpdateDecorLevel()
  {
    float value = 0f;
    
    foreach (CDecorProvider dp in _decorProviders)
    {
      if (dp.ParentAsEntity == null)
        continue;

      GameEntity ge = dp.ParentAsEntity;
      if (GetCellLayer(ge.CellLayer).Hidden)
        continue;

      value += dp.DecorBonus;
    }

    value = Mathf.Clamp(value, -1, 1);
    if (value != _decorAmount)
    {
      _decorAmount = value;
      if (CBDecorLevelChanged != null)
        CBDecorLevelChanged(this);
    }
  }
  #endregion

  /// <summary>
  /// With RefEntity null, every entity is refreshed. Neighbor marking for that case happens only in
  /// GameWorld mode. With RefEntity set, only that entity is refreshed. Neighbors calling back pass
  /// fromNeighbor as true, which stops the cascade after one level.
  /// </summary>
  public void UpdateVisuals(bool forceNeighborUpdate = false, bool fromNeighbor = false, GameEntity RefEntity = null)
  {
    if (_layers == null || _layers.Length == 0)
      return;

    //reset bounds
    _bounds.center = new Vector3(WorldPosition.x, 0.0f, WorldPosition.z);
    // Zero-size bounds at the cell center, grown later by UpdateBounds.
    _bounds.size = Vector3.zero;

    //reset neighbors
    if (_neighborsToUpdate == null)
      BuildNeighbors();
    for (int i = 0; i < _neighborsToUpdate.Length; i++)
      _neighborsToUpdate[i] = null;

    for (int i = 0; i < _layers.Length; i++)
    {
      if (RefEntity == null)
      {
        foreach (GameEntity e in _layers[i].Entities)
        {
          e.UpdateVisuals();
          UpdateBounds(e);

          //mark neighbor to update
          if (MF.Core.GM.GameMgr.Mode == GameMode.GameWorld)
          {
            for (int m = 0; m < Neighbors.Length; m++)
            {
              Cell n = Neighbors[m];

              if (n == null) continue;

              // A neighbor is marked when it holds an entity of the same layer and link layer that
              // occupies it, or when a floor here borders a wall there.
              if (n.ShouldLink(e.CellLayer, e.LinkLayer))
                _neighborsToUpdate[m] = n;
              else if (e is EFloor && n.FindGameEntityOfType<EWall>() != null)
                _neighborsToUpdate[m] = n;
            }
          }
        }
      }
      else
      {
        RefEntity.UpdateVisuals();
        UpdateBounds(RefEntity);
        for (int m = 0; m < Neighbors.Length; m++)
        {
          Cell n = Neighbors[m];
          if (n == null) continue;
          
          if (n != null && n.ShouldLink(RefEntity.CellLayer, RefEntity.LinkLayer))
            _neighborsToUpdate[m] = n;
          else if (RefEntity is EFloor && n.FindGameEntityOfType<EWall>() != null)
            _neighborsToUpdate[m] = n;
        }
      }

      // A layer is hidden when the whole cell is hidden or a higher layer covers it.
      if (_hidden || IsLayerHidden(i))
        _layers[i].HideEntities();
      else
        _layers[i].ShowEntities();
    }

    //update neighbors
    if (!fromNeighbor)
    {
      if (forceNeighborUpdate)
        UpdateNeighborVisuals();
      else
      {
        // Refreshes only the neighbors marked above, with fromNeighbor as true so they don't
        // cascade further.
        for (int i = 0; i < _neighborsToUpdate.Length; i++)
        {
          if (_neighborsToUpdate[i] != null)
            _neighborsToUpdate[i].UpdateVisuals(false, true, null);
        }
      }
    }
    
    if(forceNeighborUpdate)
      UpdateNeighborVisuals();

    // Decor and minimap color are recomputed after visibility changes, because both depend on
    // which layers are hidden. The visuals callback fires last.
    UpdateDecorLevel();
    UpdateMinimapColor();

    if (CBUpdateVisuals != null)
      CBUpdateVisuals(this);
  }

  public Color MinimapColor
  {
    get
    {
      return _miniMapColor;
    }
  }

  /// <summary>
  /// A hidden cell gets the hidden color without raising the callback. Otherwise, scanning from the
  /// top layer down, the first entity with a map color whose footprint here is Occupied or Avoid
  /// decides the color. An unbuilt entity gives the build highlight and a built one gives its own
  /// color. If none qualifies, the color stays as it was.
  /// </summary>
  private void UpdateMinimapColor()
  {
    if (_hidden)
    {
      _miniMapColor = GColors.MinimapHidden;
      return;
    }

    for (int i = _layers.Length - 1; i > -1; i--)
    {
      if (_layers[i].Entities.Count > 0)
      {
        foreach (GameEntity e in _layers[i].Entities)
        {
          if (!e.HasMapColor)
            continue;

          if (e.Footprint[this] == EFootprintCellType.Occupied || e.Footprint[this] == EFootprintCellType.Avoid)
          {
            if (!GenUtil.IsEntityBuilt(e))
            {
              if (_miniMapColor != GColors.MinimapBuildHighlight)
              {
                _miniMapColor = GColors.MinimapBuildHighlight;
                if (CBCellColorChanged != null)
                  CBCellColorChanged(this, _miniMapColor);
              }
              return;
            }
            else
            {
              if (_miniMapColor != e.UIMapColor)
              {
                _miniMapColor = e.UIMapColor;
                if (CBCellColorChanged != null)
                  CBCellColorChanged(this, _miniMapColor);
              }
              return;
            }
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Refreshes all eight neighbors with fromNeighbor as true, so the refresh stops there.
  /// </summary>
  private void UpdateNeighborVisuals()
  {
    foreach (Cell c in Neighbors)
    {
      if (c != null)
        c.UpdateVisuals(false, true, null);
    }
  }

  /// <summary>
  /// Grows the bounds to include every child Renderer of the entity. Entities without a GameObject
  /// add nothing.
  /// </summary>
  private void UpdateBounds(GameEntity e)
  {
    if (e.GameObjectComp.GameObject == null) return;

    Renderer[] meshes = e.GameObjectComp.GameObject.GetComponentsInChildren<Renderer>();
    foreach (Renderer m in meshes)
    {
      _bounds.Encapsulate(m.bounds);
    }
  }

  //When a layer is visible it hides all lower layers. This method checks if a lower layer should be hidden or visible.
  private bool IsLayerHidden(int id)
  {
    // Any entity with HideLowerLayers in a later entry of the visibility order hides entry id. For
    // example, a structure at order index 2 with that flag hides index 1, the floor. The last
    // entry is never hidden.
    if (id + 1 != _layerVisibilityOrder.Length) // id is not last layer
    {
      for (int i = id + 1; i < _layerVisibilityOrder.Length; i++)
      {
        if (_layerVisibilityOrder[i].Entities.Count != 0)
        {
          foreach (GameEntity e in _layerVisibilityOrder[i].Entities)
          {
            if (e.HideLowerLayers)
              return true;
          }
        }
      }
    }
    return false;
  }

  /// <summary>
  /// True only when this cell holds an entity in that layer with the same non-empty link layer
  /// whose footprint occupies this cell. ContainsKey is checked before the footprint is indexed.
  /// </summary>
  public bool ShouldLink(Enums.ECellLayer layerType, string linkLayer)
  {
    if (string.IsNullOrEmpty(linkLayer))
      return false;

    CellLayer layer = GetCellLayer(layerType);
    if (layer != null && layer.EntityCount > 0)
    {
      foreach (GameEntity e in layer.Entities)
      {
        if (e.LinkLayer == linkLayer && e.Footprint.ContainsKey(this) && e.Footprint[this] == EFootprintCellType.Occupied)
          return true;
      }
    }
    return false;
  }

  /// <summary>
  /// After this, _layers is null, so GetCellLayer returns null and UpdateVisuals returns at once.
  /// The decor, walkable, visuals and color callbacks are cleared before the GameObject is
  /// destroyed.
  /// </summary>
  public override void Destroy()
  {
    base.Destroy();

    foreach (CellLayer l in _layers)
      l.Destroy();

    _layers = null;

    this.CBDecorLevelChanged = null;
    this.CBWalkableUpdated = null;
    this.CBUpdateVisuals = null;
    this.CBCellColorChanged = null;
    UnityEngine.Object.Destroy(_cellGameObject);
  }

  #region FloodFillable
  public Cell[] FFNeighbors() => Neighbors;
  public int FFArrayIndexX() => _position.x;
  public int FFArrayIndexY() => _position.y;
  #endregion
}


/// <summary>
/// Holds the entities of one expected type in one layer of a cell, up to a count limit where 0
/// means unlimited. It raises add and remove events and can be configured from XML.
/// </summary>
public class CellLayer : GameData
{
  private List<GameEntity> _entities;
  private Type _expectedEntityType;
  private Enums.ECellLayer _layerType;
  private int _countLimit = 1;
  private bool _hidden;
  
  public System.Action<CellLayer, GameEntity> CBEntityAdded;
  public System.Action<CellLayer, GameEntity> CBEntityRemoved;

  /// <summary>
  /// For creation from data. The expected type stays null until SetFromXml reads entity_class.
  /// </summary>
  public CellLayer()
  {
    _countLimit = 1;
    _entities = new List<GameEntity>();
    _expectedEntityType = null;
    _hidden = false;
  }

  public CellLayer(string name, Enums.ECellLayer layerType, int countLimit, Type entityType)
  {
    _name = name;
    _layerType = layerType;
    _countLimit = countLimit;
    _expectedEntityType = entityType;
    _entities = new List<GameEntity>();
  }

  /// <summary>
  /// Callbacks are cleared first, so entities destroyed here are removed without raising
  /// CBEntityRemoved. The list is null afterwards.
  /// </summary>
  public override void Destroy()
  {
    base.Destroy();

    CBEntityAdded = null;
    CBEntityRemoved = null;

    if (_entities == null)
      return;

    while (_entities.Count > 0)
    {
      _entities[0].Destroy();
      _entities.RemoveAt(0);
    }
    _entities.Clear();
    _entities = null;
  }

  public Enums.ECellLayer LayerType
  {
    get
    {
      return _layerType;
    }
  }

  public int CountLimit
  {
    get
    {
      return _countLimit;
    }
  }

  public List<GameEntity> Entities
  {
    get
    {
      return _entities;
    }
  }

  public int EntityCount
  {
    get
    {
      return _entities.Count;
    }
  }

  /// <summary>
  /// Accepts the expected type or a subclass of it. The duplicate test compares only with the first
  /// entity, which covers the whole list in the one-slot layers. A full layer refuses silently;
  /// with a limit of 1 and one entity present, any addition is dropped.
  /// </summary>
  public void AddGameEntity(GameEntity entity)
  {
    // wrong type
    if (entity == null || (entity.GetType() != _expectedEntityType && !entity.GetType().IsSubclassOf(_expectedEntityType)))
      return;
    
    // duplicate
    if (_entities.Count > 0 && _entities[0] == entity)
      return;
    
    //more than count limit
    if (_countLimit != 0 && _entities.Count == _countLimit)
      return;

    // The add event is raised only after the entity is in the list.
    _entities.Add(entity);
    if (CBEntityAdded != null)
      CBEntityAdded(this, entity);
  }

  public GameEntity GetGameEntity(string name)
  {
    foreach (GameEntity e in _entities)
    {
      if (e.Name == name)
        return e;
    }
    return null;
  }

  public bool Hidden
  {
    get
    {
      return _hidden;
    }
  }

  /// <summary>
  /// Always false for an unlimited layer, whose limit is 0.
  /// </summary>
  public bool HasMaxEntities
  {
    get
    {
      return _entities.Count == _countLimit && _countLimit != 0;
    }
  }

  /// <summary>
  /// Matches by Name, not by reference.
  /// </summary>
  public bool HasEntity(GameEntity e)
  {
    if (_entities.Count == 0)
      return false;

    foreach (GameEntity entity in _entities)
    {
      if (entity.Name == e.Name)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Requires the exact type, so subclasses don't count, unlike AddGameEntity's type check.
  /// </summary>
  public bool HasEntityOfType(Type t)
  {
    if (_entities.Count == 0)
      return false;

    foreach (GameEntity entity in _entities)
    {
      if (entity.GetType() == t)
        return true;
    }
    return false;
  }

  public bool HasEntityWithTag(string tag)
  {
    if (_entities.Count == 0)
      return false;
    
    return _entities.Where(e => e.HasTag(tag)).Any();
  }

  public void ShowEntities(bool ignoreIfHidden = false)
  {
    if (!_hidden || ignoreIfHidden)
      return;

    _hidden = false;
    foreach (GameEntity e in _entities)
      e.Show();
  }

  /// <summary>
  /// Sets the flag and hides every entity even if the layer was already hidden.
  /// </summary>
  public void HideEntities()
  {
    _hidden = true;
    foreach (GameEntity e in _entities)
      e.Hide();
  }

  /// <summary>
  /// Replaces the list without destroying entities or raising events. OnCloned uses it to give a
  /// clone its own empty list.
  /// </summary>
  protected void ClearEntities()
  {
    _entities = new List<GameEntity>();
  }

  public void RemoveAllEntities()
  {
    // Iterates over a copy because RemoveEntity changes the list. Each removal raises the remove
    // event.
    foreach (GameEntity e in _entities.ToArray())
    {
      RemoveEntity(e);
    }
  }

  /// <summary>
  /// Entities that aren't in the list are ignored, so no event fires for them.
  /// </summary>
  public void RemoveEntity(GameEntity entity)
  {
    if (_entities.Contains(entity))
    {
      _entities.Remove(entity);

      if (CBEntityRemoved != null)
        CBEntityRemoved(this, entity);
    }
  }

  public override void OnCloned()
  {
    ClearEntities();
  }

  /// <summary>
  /// Runs base parsing first, then reads the count_limit and entity_class children. A bad count
  /// makes TryParse set the limit to 0 before the method returns false. Type.GetType with an
  /// unqualified name only finds types in the calling assembly or the core library. Any failure
  /// returns false and may leave earlier fields already set.
  /// </summary>
  public override bool SetFromXml(System.Xml.XmlElement node)
  {
    if (!base.SetFromXml(node))
      return false;

    System.Xml.XmlNodeList nodes = node.ChildNodes;
    foreach (System.Xml.XmlNode n in nodes)
    {
      if (n.Name == "count_limit" && !int.TryParse(n.InnerXml, out _countLimit))
      {
        Debug.LogError(this + " :: Error parsing xml count_limit tag. Value is not a number.");
        return false;
      }
      if (n.Name == "entity_class")
      {
        _expectedEntityType = Type.GetType(n.InnerXml);
        if (_expectedEntityType == null)
        {
          Debug.LogError(this + " :: Error parsing xml entity_class. Class not found with name " + n.InnerXml);
          return false;
        }
      }
    }
    return true;
  }
}
