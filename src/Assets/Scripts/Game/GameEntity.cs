using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

public class GameEntity : GameData
{
    protected CTransform			_transform;
    protected CGameObject			_gameObject;
	protected CGraphicModel			_graphic;
	protected bool					_useSubGameObject;

	private CBuildable				_buildable;

	protected Cell						_primaryCell;			//Since we are a GameData type here, _position does not survive loading/saving (we don't want it to) because Cell objects contain references to other Cell objects.  So cyclical. So this will be null when we first load, and must be re-set when we get plopped on the world again.
	protected Dictionary<Cell, EFootprintCellType>	_footprintCells;		//All the Cells we are occupying that EFootprintCellType.Occupied in the footprint.  (Note that _footprint[] array might include Avoid, Walkable, or others, which cells don't actually need since that info can be looked up in List<Tile> _footprint!)
	protected List<Cell>				_walkableCells;			//All the Cells we are occupying that EFootprintCellType.Walkable or '0'.
	protected List<Cell>				_borderCells;			//All the Cells we are NOT occupying that are neighbors to cells that we ARE occupying.  Practically: not part of the footprint, but within 1 tile.
	protected Enums.ECellLayer			_cellLayer;
	private bool						_selected;				//Gets set to true when the tile is selected for viewing/acting. 

	protected Enums.EFacingDirection	_facingDirection;

	protected string					_linkLayer;		//String indicating what group this Entity goes in for calculating what tiles it will connect to.  If empty, this entity won't ever connect to anyone.

	protected bool						_hidden;                //If true, it is invisible but logically exists. 
	protected bool						_blocksLOS;             //shotsblockLOS
	protected bool						_walkable;              //Can we cross over this? Most of the time something can't be walked over, but for some Entities like a Bridge, then it is possible. Or a Door, or others.
	protected bool						_isBuildBlueprint;		

	protected IntVec2					_size;
	private EFootprintCellType[,]		_footprint;   //2d array map of what _size of table the tile will take up, and the types of tiles that should be considered it's 'footprint.'

	protected string					_requiredRoomID;     //Needed 'type' of room for us to be built.  (We can only be where our RequiredRoomName is a part of the UniqueRoomID of all our neighbors.)
	protected string					_requiredFloorID;
	protected string					_requiredGroundID;
	protected string					_selectAudioID;			//Audio to play when this tile is selected.

	private float						_moveMultiplier;        //How easy it is to cross this tile.  A movement speed modifier.

	private bool						_useRndRot;				//should spawn with a random direction
	private bool						_useRndFreeRot;			//should spawn with a random direction (full rnd, not directionalish)
	private float						_rndOffsetAmt;			//Offsets the position randomly between 0-1 in x,z

    protected Enums.CUpdateFrequency	_updateFrequency;       //How often our entity will be Updated.  None means it probably doesn't need it.

    //Temp
    private bool						_hideLowerLayers;

	//Map colors (to use in the UI mostly, in the Facility Map components)
	private string						_mapHexColor;
	private Color						_mapColor;
	private bool						_hasMapColor;

	//Event Callbacks
	protected Action<GameEntity> _updateVisualsCB;

	public Action<GameEntity> CBEntityPlaced;			//Entity was placed in a cell
	public Action<GameEntity, Enums.EMessageType> CBEntityMessageReceived;			//Entity receiving a message
	public Action<GameEntity> CBSelected;           //Entity was selected
	public Action<GameEntity> CBDeselected;           //Entity was deselected
	public Action<GameEntity, Cell> CBEnterCell;           //Entity/Colonist enters a cell
	public Action<GameEntity> CBOperationalStatusChanged;				//The operational status of this entity changed. 

	//TEMP Stuff for colonist entering cell 'intent'
	private CNavAgent _navAgent;
	private bool _navCheck = false;
	private Cell _nextTileInPath;

	//Save/Load properties
	private static readonly string SL_PROP_ELEMENT = "e";
	private static readonly string SL_PROP_ID = "id";
	private static readonly string SL_PROP_INSTANCE_ID = "iid";
	private static readonly string SL_PROP_ENABLED = "enabled";
	private static readonly string SL_PROP_DIRECTION = "dir";
	private static readonly string SL_PROP_DECONSTRUCTION_FLAG = "decon";

	/// <summary>
	/// Transform and game object components exist from construction, so every clone gets its own
	/// instances before OnCreated().
	/// </summary>
	public GameEntity() : base()
    {
		//For core components like transform and gameobject, create them here instead of in OnCreated().  This is because GameEntity got created and then cloned any number of times, before OnCreated() got called on it.  This gets us our own instances sooner. 
		_transform = AddComponent(new CTransform(), true) as CTransform;
		_gameObject = AddComponent(new CGameObject(), true) as CGameObject;

		_facingDirection = Enums.EFacingDirection.North;
		_isBuildBlueprint = false;
		_hidden = false;
		_walkable = false;
		_updateFrequency = Enums.CUpdateFrequency.None;  //Default, can be changed as needed.
		_selected = false;
	}

	public void RegisterUpdateVisualsCallback(Action<GameEntity> updateVisualsCB) {
		_updateVisualsCB += updateVisualsCB;
	}
	public void UnregisterUpdateVisualsCallback(Action<GameEntity> updateVisualsCB) {
		_updateVisualsCB -= updateVisualsCB;
	}

	/// <summary>
	/// Clones must not share the prototype's listeners. Only these two callbacks are reset here.
	/// </summary>
	public override void OnCloned()
    {
		//Nulling these out, so instantiated entities won't have them, since unique prototypes (like event callbacks, are inappropriate for prototypes and their clones)
		_updateVisualsCB = null;
		CBEntityPlaced = null;
	}

	public override void OnLoaded()
	{
		base.OnLoaded();

		if (HasPropertyValue("hide_lower_layers"))
		{
			_hideLowerLayers = GetPropertyValue<bool>("hide_lower_layers");
		}
		else
		{
			_hideLowerLayers = false;
		}
		 
		if (HasPropertyValue("size"))
		{
			_size = GetPropertyValue<IntVec2>("size");
		}
		else
			_size = IntVec2.One;

		_linkLayer = GetPropertyValue<string>("link_layer");
		
		_blocksLOS = GetPropertyValue<bool>("blocks_los");

		if (HasPropertyValue("uimap_color"))
		{
			_mapColor = GenUtil.HexStrToColor(GetPropertyValue<string>("uimap_color"), 1f);
			_hasMapColor = true;
		}
		else
			_hasMapColor = false;
		
		//Default to no room requirements.
		_requiredRoomID = string.Empty;

		if (HasPropertyValue("required_room")) {
			_requiredRoomID = GetPropertyValue<string>("required_room");
		}

		if (HasPropertyValue("required_floor")) {
			_requiredFloorID = GetPropertyValue<string>("required_floor");
		}

		//Default to no ground requirements
		_requiredGroundID = string.Empty;
		if (HasPropertyValue("required_ground")) {
			_requiredGroundID = GetPropertyValue<string>("required_ground");
		}

		if (HasPropertyValue("walkable"))
		{
			_walkable = GetPropertyValue<bool>("walkable");
		}
		else
		{
			_walkable = false;      //Default.
		}
		if (HasPropertyValue("move_multiplier"))
		{
			_moveMultiplier = GetPropertyValue<float>("move_multiplier");
		}
		else
		{
			_moveMultiplier = 1f;   //Default.
		}

		//Audio
		if (HasPropertyValue("sfx_select")) {
			_selectAudioID = GetPropertyValue<string>("sfx_select");
		}
		else {
			// The default sound applies only when sfx_select is missing; an empty value in data
			// turns the sound off.
			_selectAudioID = "Audio/UI/sfx_SelectItemDefault";		//Only place a default value, all other GameEntity get a default of "" (empty) - or what was set in their data file.
		}

		//Random rotation
		if(HasPropertyValue("rnd_rot")) {
			_useRndRot = GetPropertyValue<bool>("rnd_rot");
		}

		if(HasPropertyValue("rnd_rot_free")) {
			_useRndFreeRot = GetPropertyValue<bool>("rnd_rot_free");
		}

		if(HasPropertyValue("rnd_offset_amt")) {
			_rndOffsetAmt = GetPropertyValue<float>("rnd_offset_amt");
		}


		if (HasPropertyValue("footprint"))
		{
			string footprintString = ExtString.CleanXmlStr(GetPropertyValue<string>("footprint"));

			// Loading continues after this log. The string still has to hold at least size.x *
			// size.y characters for the Substring calls below.
			if (footprintString.Length != _size.x * _size.y) {
				Debug.LogError(_name + " :: Footprint size mismatch!");
			}
			    
			_footprint = new EFootprintCellType[_size.x, _size.y];

			for (int x = 0; x < _size.x; x++)
			{
				for (int y = 0; y < _size.y; y++)
				{
					//Compact memory size here (because it's okay if we are a little slow and create some garbage at load time, not ok at runtime).  Not worried about structure overhead, since part of anything that gets saved/loaded probably gets cloned at runtime anyway.
					int footLoc = x + y * _size.x;	//footprint string is layed out sequentially across the first row, then up to the next row, the sequentially across that one, etc. like reading a book.

					string footprintCharacter = footprintString.Substring(footLoc, 1);
					switch (footprintCharacter)
					{
						case "X": _footprint[x,y] = EFootprintCellType.Occupied; break;
						case "A": _footprint[x,y] = EFootprintCellType.Avoid; break;
						case "W": _footprint[x,y] = EFootprintCellType.Walkable; break;
						case "0": _footprint[x,y] = EFootprintCellType.Empty; break;
						case "T": _footprint[x,y] = EFootprintCellType.RequireWall; break;
						// Any other character, including spaces, becomes None.
						default: _footprint[x,y] = EFootprintCellType.None; break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Re-fetches components, because by now clones and loaded components may have replaced the
	/// ones made in the constructor.
	/// </summary>
	public override void OnCreated()
	{
		//Cache our component accessors for common ones, We get these here because this is the only guarantee that all our components have been created and loaded.
		_transform	= FindComponent<CTransform>();
		_graphic	= FindComponent<CGraphicModel>();
		_gameObject = FindComponent<CGameObject>();
		_buildable  = FindComponent<CBuildable>();

		if (HasPropertyValue("collider") && GetPropertyValue <bool>("collider")) {
			AddComponent(new CCollision(), true);
		}

		//Listen to the interact spots
		List<CInteractSpot> interactSpots = FindComponents<CInteractSpot>();
		foreach (CInteractSpot spot in interactSpots) {
			spot.CBOccupied += OnInteractSpotOccupied;
			spot.CBUnccupied += OnInteractSpotUnOccupied;
		}

		//Initialize a bunch of variables now that memory is allocated for them.
		_footprintCells = new Dictionary<Cell, EFootprintCellType>();
		_walkableCells	= new List<Cell>();
		_borderCells	= new List<Cell>();
		_hidden			= false;						//Not hidden by default.
		_isBuildBlueprint = false;						//Not a Build Blueprint by default.

		CAIController aiMovement = FindComponent<CAIController>();
        // Only AI-driven entities follow their transform from cell to cell; other entities get
        // their cell from PlaceEntity().
        if (aiMovement != null)
        {
            _transform.CBPositionChanged += OnTransformPositionChanged;
        }
    }

    protected virtual void OnInteractSpotOccupied(CInteractSpot spot, GameEntity entity) {}
	protected virtual void OnInteractSpotUnOccupied(CInteractSpot spot, GameEntity entity) {}

	public bool HasNeededResources() {
		// Both checks must pass. An entity with no consumers of either kind counts as resourced.
		return HasNeededResourcesNew() && HasNeededResourcesLegacy();
	}

	public bool HasNeededResourcesNew() {
		//List needs:  Is this empty?  Are they all true?
		List<CElectricConsumer> electricConsumers = FindComponents<CElectricConsumer>();
		if (electricConsumers == null || electricConsumers.Count == 0) {
			return true;
		}

		//Go through each electric consumer, and see if we have power, if so we are resourced, if not, we aren't.
		foreach (CElectricConsumer consumer in electricConsumers) {
			if (!consumer.HasNeededPower) {
				return false;
			}
		}

		return true;
	}

	public bool HasNeededResourcesLegacy() {
		List<CResourceConsumer> consumers = FindComponents<CResourceConsumer>();
		if (consumers == null || consumers.Count == 0) {
			return true;
		}

		foreach (CResourceConsumer consumer in consumers) {
			if (!consumer.HasResourceConnection()) {
				return false;
			}
		}
		return true;
	}

	public override void OnEnabled()
    {
        base.OnEnabled();

        if (CBOperationalStatusChanged != null) {
            CBOperationalStatusChanged(this);
        }
	}

	public override void OnDisabled()
    {
        base.OnDisabled();

		if (CBOperationalStatusChanged != null) {
            CBOperationalStatusChanged(this);
        }
	}


	public Enums.ECellLayer CellLayer {
		get { return _cellLayer; }
	}

	public string LinkLayer {
		get { return _linkLayer; }
	}

	public bool HasMapColor {
        get { return _hasMapColor; }
    }

    public Color UIMapColor {
        get { return _mapColor; }
    }

    public bool BlocksLOS {
        get { return _blocksLOS; }
    }

	public IntVec2 Size
	{
		get { return _size; }
	}

	public Cell PrimaryCell
	{
		get { return _primaryCell; }
	}

	/// <summary>
	/// A null cell is ignored, so this cannot clear the primary cell.
	/// </summary>
	virtual public void SetPrimaryCell(Cell c){
		if(c == null)
			return;
		
		_primaryCell = c;
	}

	public Dictionary<Cell, EFootprintCellType> Footprint {
		get { return _footprintCells; }
	}

	public List<Cell> BorderCells {
		get { return _borderCells; }	
	}

	public bool HideLowerLayers {
		get { return _hideLowerLayers; }
	}

    public string RequiredFloorID {
        get { return _requiredFloorID; }
    }

    public string RequiredRoomID {
        get { return _requiredRoomID; }
    }

	public string RequiredGroundID {
		get { return _requiredGroundID; }
	}
 
	public CBuildable BuildInfo {
        get { return _buildable; }
	}

	virtual public bool IgnoreWalkableCheck {
		get { return false; }
	}
  
	public float MoveMultiplier {
		get { return _moveMultiplier; }
	}

	public virtual Cell ClosestWalkableBorderCell(Vector3 fromPos) {
		if (_walkableCells == null && _borderCells == null)
			return null;
		
		// The cell under fromPos wins outright when it is already one of our walkable or border
		// cells.
		Cell candidateCell = MF.Core.GM.WorldMgr.GetFacility().CellAt(fromPos);
		if (candidateCell != null)
		{
			if (_walkableCells.Contains(candidateCell) || _borderCells.Contains(candidateCell))
			{
				//Then this candidateCell is a border or walkable cell so is actually the closest, and we can end here.
				return candidateCell;
			}
		}
		
		Cell closest = null;
		float closestDist = float.MaxValue;

		//Walkables first
		for (int i = 0; i < _walkableCells.Count; i++)
		{
			Cell thisCell = _walkableCells[i];
			if (thisCell.IsWalkable() == false)
			{
				continue;
			}

			float thisDist = Vector3.Distance(fromPos, thisCell.WorldPosition);
			if (thisDist < closestDist)
			{
				// The path query runs only for a cell closer than the best so far, which keeps the
				// number of path checks down.
				if (CNavAgent.IsPathPossible(fromPos, thisCell.WorldPosition, 0))
				{
					closestDist = thisDist;
					closest = thisCell;
				}
			}
		}

		if (closest == null)
		{
			//Then look at border cells too.
			for (int i = 0; i < _borderCells.Count; i++)
			{
				Cell thisCell = _borderCells[i];
				if (thisCell.IsWalkable() == false)
				{
					continue;
				}

				float thisDist = Vector3.Distance(fromPos, thisCell.WorldPosition);
				if (thisDist < closestDist)
				{
					if (CNavAgent.IsPathPossible(fromPos, thisCell.WorldPosition, 0))
					{
						closestDist = thisDist;
						closest = thisCell;
					}
				}
			}
		}

		return closest;
	}

	public bool IsNeighborCell(Cell c) {
        if (_footprintCells == null) {
            return false;
        } 

        foreach (KeyValuePair<Cell, EFootprintCellType> kvp in _footprintCells) {
            // True for a neighbour of any footprint cell, whatever its type, or for one of our own
            // Walkable cells.
            if (c.IsNeighbor(kvp.Key) || (kvp.Key == c && kvp.Value == EFootprintCellType.Walkable)) {
                return true;
            }
        }

        return false;
    }

	/*
	 * Called right before a colonist enters the Cell.
	 * Returns: Amount of time to wait (in seconds) before actually entering the cell.  Default 0.
	 */
	public virtual float OnColonistEnterCellIntent(GameEntity entity, Cell c) {
		return 0f;
	}

	public virtual void OnColonistExitCell(GameEntity entity) {
	}

	private void OnTransformPositionChanged(CTransform transform, Vector3 position)
    {
        SetCurrentCellFromTransform();
    }

    //Check translation and set our current cell when we pass the barrier into any new cell.
    private void SetCurrentCellFromTransform()
    {
		// Position changes arrive while the facility data does not exist yet, for example during
		// loading; CellAt() would have nothing to look in.
		if (Singleton<GameManager>.Instance.GetFacilityData() == null) {		//This method gets called a lot during loading.  Catch it at a low level here and bail.
			return;
		}

        Cell c = MF.Core.GM.WorldMgr.GetFacility().CellAt(_transform.Position.x, _transform.Position.z);
        // Work happens only when the entity crosses into a different cell. The old cell is told
        // first, then the new one becomes primary.
        if (_primaryCell != c)
        {
			if (_primaryCell != null) {
				_primaryCell.EntityExit(this);
			}
			_primaryCell = c;

			//NEW: Try the navigation agent to get a sense of where I'm about to go.
			if (_navAgent == null && !_navCheck) {
				_navAgent = FindComponent<CNavAgent>();
				_navCheck = true;
			}

			if (_navAgent != null && _navAgent.CurrentPath != null) {

				// When we reach the cell predicted last time, that cell's enter-intent delay
				// becomes the agent's wait time. Then the next cell is predicted.
				if(_nextTileInPath != null && _primaryCell == _nextTileInPath) {
					_navAgent.SetWaitTime(_nextTileInPath.EntityEnterIntent(this, _nextTileInPath));     
				}

				_nextTileInPath = NextCellInPath(_navAgent);
			}
			

			//anyway here goes, this callback is for colonist enter cell for now.
			if (CBEnterCell != null) {
                CBEnterCell(this, _primaryCell);
			}
        }
    }

	private Cell NextCellInPath(CNavAgent NavAgent) {
		if(NavAgent == null || NavAgent.CurrentPath == null) {
			return null;
		}

		List<Vector3> pathPoints = NavAgent.CurrentPath.vectorPath;
		int lastPathIndex = NavAgent.CurrentPathIndex;

		if (pathPoints != null) {
			Cell lastCellInPath = MF.Core.GM.WorldMgr.GetFacility().CellAt(pathPoints[lastPathIndex]);
			Vector3 directionV3 = Vector3.zero;

			//Special case if we are at the end.
			if (lastCellInPath == _primaryCell && lastPathIndex+1 == pathPoints.Count) {
				return null;
			}

			//We haven't gotten to our next cell point yet, get a direction going there from the last one.
			if (lastCellInPath == _primaryCell && lastPathIndex+1 != pathPoints.Count) {
				directionV3 = pathPoints[lastPathIndex+1] - pathPoints[lastPathIndex];
			}
			else if (lastCellInPath != _primaryCell) {	//we have found a new cell that we didn't know about yet.  Find it's direction from our current position
				directionV3 = pathPoints[lastPathIndex] - _primaryCell.WorldPosition;
			}

			if (directionV3 != Vector3.zero) {
				// The predicted cell is one direction step from our cell's centre. It is null when
				// that falls off the grid.
				Cell testCell = MF.Core.GM.WorldMgr.GetFacility().CellAt(_primaryCell.WorldPosition + directionV3);
				if (testCell != null) {
					return testCell;
				}
			}
		}
		return null;
	}

	public bool IsMultiSelected() {
		CSelected css = FindComponent<CSelected>();
		if (css == null) {
			return false;
		}
        
		return true;
	}

    public void SetMultiSelected(bool selected, SelectionManager.EMultiSelectType selectionType = SelectionManager.EMultiSelectType.None) {
		CSelected cssFlag = FindComponent<CSelected>();

		// Adds or removes the marker only when the state changes. A second call with a different
		// selectionType does not replace the existing one.
		if (selected && cssFlag == null) {
			AddComponent(new CSelected(selectionType), true);
		}
		else if (!selected && cssFlag != null) {
			RemoveComponent(cssFlag);
		}
	}

    #region Selection
    public bool Selected
    {
        get { return _selected; }
        set { _selected = value; }
    }

    public virtual void OnSelected()
    {
        _selected = true;
		if (!string.IsNullOrEmpty(_selectAudioID)) {
			Singleton<GameManager>.Instance.AudioMgr.PlayUIOneShot(_selectAudioID, 0.6f, 1f);
		}


		//Add a material highlight.
		_gameObject.SetMaterialHighlight(true);

		//Event Callback
		if (CBSelected != null) {
			CBSelected(this);
		}
	}

	public virtual void OnDeselected()
    {
        _selected = false;

		//Remove material highlight
		_gameObject.SetMaterialHighlight(false);

		//Event Callback
		if (CBDeselected != null) {
			CBDeselected(this);
		}
	}
	#endregion Selection

	//overridable
	public virtual void TakeDamage(float dmgAmount) {
	}

	public virtual void TakeDamagePercent(float percentAmt) {
	}

	public virtual void RepairDamage(float repairAmount) {
	}

	public virtual void RepairDamageToFull() {
	}

	public Enums.CUpdateFrequency UpdateFrequency
	{
		get { return _updateFrequency; }
	}

	public string UIToolTipName	{
		get { return "EntityToolTipSimple"; }		//Default
	}


	//Data stuff
	public void SetPositionRotationScale(Vector3 position, Quaternion rotation, Vector3 scale, bool apply=true)
	{
		SetPosition(position, false);
		SetRotation(rotation);
		SetScale(scale);

		if (apply && _gameObject != null)
		{
			_gameObject.SetTransform(_transform);
		}
	}

	public void SetPosition(Vector3 position, bool apply = false)
	{
		_transform.Position = position;
		if (apply && _gameObject != null)
		{
			_gameObject.SetTransform(_transform);
		}		
	}

	public void SetRotation(Quaternion rotation)
	{
		_transform.Rotation = rotation;
	}

	public virtual void SetScale(Vector3 scale)
	{
		_transform.Scale = scale;
	}	
	
	public Enums.EDragPlaceMode PlaceMode {
		// Read from properties on every access.
		get { return GetPropertyValue<Enums.EDragPlaceMode>("place_mode"); }
	}

	public CGameObject GameObjectComp {
		get { return _gameObject; }
	}
	public CGraphicModel GraphicModel {
		get { return _graphic; }
	}

	public bool UseSubGameObject {
		get { return _useSubGameObject;  }
	}

	public CInteractSpot GetInteractSpot(string pointName)
	{
		List<CInteractSpot> spots = FindComponents<CInteractSpot>();
		foreach (CInteractSpot spot in spots)
		{
			if (spot.PointName == pointName)
			{
				return spot;		//Return as soon as we find a spot that matches the given point name.
			}
		}
		return null;			//Or null if we couldn't find one.
	}

	public List<CInteractSpot> GetInteractSpots()
	{
		return FindComponents<CInteractSpot>();
	}

	public Enums.EFacingDirection FacingDirection {
		get { return _facingDirection; }
		set { _facingDirection = value;  }
	}

	public bool Walkable {
		get { return _walkable; }
	}

	public bool IsBuildBlueprint {
		get { return _isBuildBlueprint; }
		set { _isBuildBlueprint = value; }
	}

	public bool Deconstructable {
		get
		{
			//Return true or false depending on if we have the 'destroyable' property or not.
			CBuildable build = FindComponent<CBuildable>();
            // Any CBuildable makes this true, whatever destroyable says.
            if (build != null || GetPropertyValue<bool>("destroyable"))
            {
				return true;
            }
			return false;
		}
	}

	public CTransform Transform {
		get { return _transform; }
	}

	public virtual bool IsValidPosition(Vector3 position) {
		return true;
	}

	public bool AllowPlacementRotate() {
		return GetPropertyValue<bool>("rotatable");
	}

	public virtual void OnMouseOver() {
		// Hover never touches the highlight of a selected entity; selection owns it until
		// deselected.
		if(_selected) {
			return;
		}

		//Add a material highlight.
		_gameObject.SetMaterialHighlight(true);
	}

    public virtual void OnMouseExit() {
        if (_selected) {
			return;
        }

        //Remove material highlight
        _gameObject.SetMaterialHighlight(false);
	}

	public virtual bool UpdateVisuals()
	{
		//Bail out if we aren't supposed to be visible, or we don't have graphics at all, so nothing to show anyway.
		if (_hidden || _destroyed) {
			return false;
		}

		bool showYourself = true;   //Is this entity "visible" we have two flavors of that.  Either the old _hidden property is true, in which case our graphics shouldn't be shown at all. Or somebody (like one of the FacilityMap layers) set Primary Cell to null manually to make whatever graphic shows us, not show us, but we exist logically still (mostly for bookkeeping, things like links, etc)
		if (_primaryCell == null) {
			showYourself = false;
		}

		// A hidden-from-map entity uses link sum 0; otherwise the sum of linked neighbours picks
		// the graphic variant through LinkSumOrder.
		int sum = (!showYourself) ? 0 : GenUtil.GetLinkSum(this, _primaryCell, _graphic.ConnectType);
		GameObject graphic = _graphic.GetInstance(NumUtil.LinkSumOrder[sum]);
		_gameObject.SetGameObject(graphic);
		_gameObject.SetMaterialHighlight(false);   //Default off. Turned on when the mouse is hovering over something.

		ShowInteractSpots();

		if (graphic == null) {
			Debug.Log(_name + " :: Game Object is null?");  
		}

		// Without a primary cell the graphic is neither parented nor positioned, but the entity
		// still exists logically.
		if (showYourself) {
			_gameObject.GameObject.transform.SetParent(_primaryCell.CellGameObject.transform, true);
			UpdateTransform(_primaryCell);
		}

		//Hey folks, do you need to update anything?
		if (_updateVisualsCB != null) {
			_updateVisualsCB(this);
		}

		return true;			//Successfully updated, in other words.
	}

	public virtual void ReceiveMessage(Enums.EMessageType type) {
		if (CBEntityMessageReceived != null) {
			CBEntityMessageReceived(this, type);
		}

		if (CBOperationalStatusChanged != null) {
			CBOperationalStatusChanged(this);
		}
    }

	private void ShowInteractSpots()
    {
		// Interact spot markers are drawn only for build blueprints. They are parented to the
		// entity's game object.
		if (_isBuildBlueprint==false)
        {
			return;
        }

		List<CInteractSpot> interactSpots = FindComponents<CInteractSpot>();
		if (interactSpots != null && interactSpots.Count > 0)
		{
			foreach (CInteractSpot spot in interactSpots)
			{
				GameObject prefab = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("Misc/InteractSpotGraphic");
				GameObject go = (GameObject)UnityEngine.Object.Instantiate(prefab);
				go.transform.SetParent(_gameObject.GameObject.transform, true);

                GameObject attacherPoint = spot.PointGameObject;
                if (attacherPoint != null) {
                    go.transform.position = attacherPoint.transform.position;
                }
                else {
                    // Without an attach point, the spot's 2D local position is used as x/z, lifted
                    // 0.1 above the floor.
                    go.transform.localPosition = new Vector3(spot.LocalPosition.x, 0.1f, spot.LocalPosition.y);
                }                 
            }
		}
	}

	public virtual void PlaceEntity(Cell c, bool updateVisuals = true) {		//If updateVisuals is true, this function will call UpdateVisuals(), which requires us to have a _graphic loaded etc.  For some placed entities, this is ok, for others, we have graphics sets applied later, or for placeholder links, graphics should never be entered (they don't have any anyway, and the method asks for prityped graphics we don't get when links are added)
		_primaryCell = c;
		_isBuildBlueprint = false;

		// Random rotation happens BEFORE calculating footprint
		if(_useRndRot) {
			// Integer Random.Range excludes its max, so this yields 1 to 4. Those values have to
			// be the four facing directions.
			float rr = UnityEngine.Random.Range(1, 5); // (1-4) inclusive
			_facingDirection = (Enums.EFacingDirection) ((int) rr);
		}

		if(_useRndFreeRot) {
			float rr = UnityEngine.Random.Range(0f, 360f); // (0-364.?) inclusive, random degrees
        	_transform.Rotation = Quaternion.Euler(Vector3.up * rr); // y rotation
		}

		
		//Get our cell footprint, so to speak.  This entities _footprintCells, btw.
		_footprintCells = CalcFootprintCells(_primaryCell);
		_walkableCells = CalcWalkableCells(_primaryCell);
		

		//each cell object knows about this entity
		foreach (KeyValuePair<Cell, EFootprintCellType> kvp in _footprintCells) {
			Cell uCell = kvp.Key;
			EFootprintCellType tileType = kvp.Value;

			uCell.SetEntity(this, true);

			//Put the cell in our group of possible border cells since we are now aware of all of it's neighbors (within range: +/- footprint size here)
			if (kvp.Value == EFootprintCellType.Occupied || kvp.Value == EFootprintCellType.Avoid) {
				foreach(Cell nCell in uCell.Neighbors) {

					if(nCell == null) {
						continue;
					}

					// A border cell is a neighbour of an Occupied or Avoid cell that is either
					// outside the footprint or a Walkable/Empty cell inside it. The Contains check
					// keeps each cell listed once.
					if(!_footprintCells.ContainsKey(nCell) || _footprintCells[nCell] == EFootprintCellType.Walkable || _footprintCells[nCell] == EFootprintCellType.Empty) {
						if (!_borderCells.Contains(nCell)) {
							_borderCells.Add(nCell);
						}
					}
				}
			}
		}

		UpdateTransform(_primaryCell);
		if (updateVisuals)
		{
			UpdateVisuals();
		}

		//Event
		if (CBEntityPlaced != null) {
			CBEntityPlaced(this);
		}
    }

	public Dictionary<Cell, EFootprintCellType> CalcFootprintCells(Cell startCell) {
		Dictionary<Cell, EFootprintCellType> footPrints = new Dictionary<Cell, EFootprintCellType>();

		/*
		 *                    N
		 * A B C        G D A
		 * D E F      W H E B X
		 * G H I        Y I F C
		 *                    S
		 */

		if (_size == null || (_size.x == 1 && _size.y == 1)) {   // non multi-tile entity. might not have footprint set depending on data file
			
			// A 1x1 entity is Avoid only when its single footprint entry is Avoid; every other
			// case, including no footprint data, counts as Occupied.
			if (_footprint != null && _footprint.Length > 0 && _footprint[0, 0] == EFootprintCellType.Avoid) {
				footPrints.Add(startCell, EFootprintCellType.Avoid);
			}
			else {
				footPrints.Add(startCell, EFootprintCellType.Occupied);
			}
		}
		else {  //multi tile entity (must have footprint data)

			int x = startCell.GridPosition.x; //primary grid x
			int y = startCell.GridPosition.y; //primary grid y
			// Start of the footprint box, chosen so the primary cell sits at its centre. For size
			// 3: floor(1.5 - 0.5) = 1, so the box covers x-1..x+1. For size 4: floor(2 - 0.5) = 1,
			// so it covers x-1..x+2. Even sizes reach one cell further on the positive side, which
			// matches the half-cell shift in UpdateTransform().
			int bx = x - Mathf.FloorToInt(_size.x * 0.5f - 0.5f); //footprint first grid x
			int by = y - Mathf.FloorToInt(_size.y * 0.5f - 0.5f); //footprint first grid y

			int ax = bx + _size.x; //footprint last grid x (not inclusive, only used for reference)
			int ay = by + _size.y; //footprint last grid y (not inclusive, only used for reference)

			// East and West turn the footprint a quarter, so the grid box uses size.y along grid x
			// and size.x along grid y.
			if (_facingDirection == Enums.EFacingDirection.East || _facingDirection == Enums.EFacingDirection.West) { // swap for east or west
				bx = x - Mathf.FloorToInt(_size.y * 0.5f - 0.5f); 
				by = y - Mathf.FloorToInt(_size.x * 0.5f - 0.5f);
				ax = bx + _size.y;
				ay = by + _size.x;
			}
			
			int fp_x = 0; //current x of footprint array
			int fp_y = 0; //current y of footprint array

			//before we figure out the footprint, make sure every cell it covers exists
			for (int i = bx; i < ax; i++) {
				for (int j = by; j < ay; j++) {
					if (Singleton<GameManager>.Instance.GetFacilityData()[i, j] == null) {
						//bug out
						return footPrints;
					}
				}
			}

			//worldtile loop
			for (int i = bx; i < ax; ++i) {
				for (int j = by; j < ay; ++j) {
					
					Cell w = Singleton<GameManager>.Instance.GetFacilityData()[i, j];
					if (w == null) {
						continue;
					}

					//footprint loop
					if (_footprint == null) {
						footPrints.Add(w, EFootprintCellType.Occupied);
					}
					else {
						// Maps each grid cell to a footprint array entry for the facing. North and
						// South walk footprint y along grid y; East and West walk footprint x
						// along grid y. North reads row size.y-1-fp_y, so the first row of the
						// footprint string lands on the highest grid y. A facing outside these
						// four cases adds nothing for that cell.
						switch (_facingDirection) {
							case Enums.EFacingDirection.North:
								 footPrints.Add(w, _footprint[fp_x, _size.y-1-fp_y]);
								
								break;
							case Enums.EFacingDirection.South:
								 footPrints.Add(w, _footprint[_size.x-1-fp_x, fp_y]);
								
								break;
							case Enums.EFacingDirection.East:
								 footPrints.Add(w, _footprint[_size.x-1-fp_x, _size.y-1-fp_y]);
								
								break;
							case Enums.EFacingDirection.West:
								 footPrints.Add(w, _footprint[fp_x, fp_y]);
								
								break;
						}
					}

					// These counters must advance in the same order as the grid loops above.
					// Otherwise array indices drift away from the cells they describe.
					if (_facingDirection == Enums.EFacingDirection.North || _facingDirection == Enums.EFacingDirection.South) {
						fp_y++; //next tile on the y
					}
					else {
						fp_x++; // next tile on the x
					}
				}

				if (_facingDirection == Enums.EFacingDirection.North || _facingDirection == Enums.EFacingDirection.South) {
					fp_x++; //jump to x+1
					fp_y = 0; //reset y
				}
				else {
					fp_y++; //jump to y+1
					fp_x = 0; //reset x;
				}
			}
		}

		return footPrints;
	}

	public List<Cell> CalcBorderCells(Dictionary<Cell, EFootprintCellType> footPrintCells) {
		List<Cell> borderTiles = new List<Cell>();
		if (footPrintCells == null) {
			// A null argument means the footprint is recomputed from the current primary cell.
			footPrintCells = CalcFootprintCells(_primaryCell);
		}

		foreach (KeyValuePair<Cell, EFootprintCellType> kvp in footPrintCells) {

			Cell uCell = kvp.Key;

			if (kvp.Value == EFootprintCellType.Occupied || kvp.Value == EFootprintCellType.Avoid) {
				foreach (Cell nCell in uCell.Neighbors) {

					if (nCell == null) {
                        continue;
					}

					if (!footPrintCells.ContainsKey(nCell) || footPrintCells[nCell] == EFootprintCellType.Walkable || footPrintCells[nCell] == EFootprintCellType.Empty) {
                        if (!borderTiles.Contains(nCell)) {
                            borderTiles.Add(nCell);
                        }
                    }
				}
			}
		}
		return borderTiles;
	}

	/// <summary>
	/// startCell is not used. The result comes from _footprintCells as it stands, and is empty for
	/// 1x1 entities or when no footprint has been placed yet.
	/// </summary>
	public List<Cell> CalcWalkableCells(Cell startCell) 
	{
		List<Cell> walkableTiles = new List<Cell>();

		if (_size == null || (_size.x == 1 && _size.y == 1)) {
			return walkableTiles;
		}
		
		if(_footprintCells==null || _footprintCells.Count <= 0)
			return walkableTiles;

		foreach(KeyValuePair<Cell, EFootprintCellType> kvp in _footprintCells) {
			if(kvp.Value == EFootprintCellType.Walkable || kvp.Value == EFootprintCellType.Empty) {
				walkableTiles.Add(kvp.Key);
			}
		}

		return walkableTiles;
	}

	public List<Cell> CalcInteractSpotCells() {

		//Cast the pokey net to locate our interact spots for this entity and where they polarize in the cell map.

		List<Cell> foundSpots = new List<Cell>();

		if (_primaryCell == null) {
			//nah bruh
			return foundSpots;
		}

		List<CInteractSpot> interactSpotsComps = GetInteractSpots();

		foreach (CInteractSpot csItr in interactSpotsComps) {

			if(csItr != null) {



				 //calc offset north
				IntVec2 myOffset = IntVec2.Zero;

				// Rotates the spot's cell offset by the facing before adding it to the primary
				// cell. An offset of (1, 0) facing East lands at (x, y-1); facing South it lands
				// at (x-1, y).
				switch (FacingDirection) {
					case Enums.EFacingDirection.North:
						myOffset.x = Mathf.RoundToInt(_primaryCell.GridPosition.x + csItr.CellOffset.x);
						myOffset.y = Mathf.RoundToInt(_primaryCell.GridPosition.y + csItr.CellOffset.y);
						break;
					case Enums.EFacingDirection.East:
						myOffset.x = Mathf.RoundToInt(_primaryCell.GridPosition.x + csItr.CellOffset.y);
						myOffset.y = Mathf.RoundToInt(_primaryCell.GridPosition.y - csItr.CellOffset.x);
						break;
					case Enums.EFacingDirection.South:
						myOffset.x = Mathf.RoundToInt(_primaryCell.GridPosition.x - csItr.CellOffset.x);
						myOffset.y = Mathf.RoundToInt(_primaryCell.GridPosition.y - csItr.CellOffset.y);
						break;
					case Enums.EFacingDirection.West:
						myOffset.x = Mathf.RoundToInt(_primaryCell.GridPosition.x - csItr.CellOffset.y);
						myOffset.y = Mathf.RoundToInt(_primaryCell.GridPosition.y + csItr.CellOffset.x);
						break;
				}
				

				Cell spotTile = Singleton<GameManager>.Instance.GetFacilityData()[myOffset.x, myOffset.y];

				//add it!
				foundSpots.Add(spotTile);
			}
		}

		return foundSpots;
	}

	public void UpdateTransform(Cell cell) {

        if (cell == null) {
            return;
        }

		// Placing the transform also moves the primary cell to this cell.
		_primaryCell = cell;

		Vector3 p = cell.WorldPosition;

		//subtract 0.5f if we want to offcenter the entity.
		float sizeOffsetY = _size.y % 2 == 0 ? 0.5f : 0f; 
		float sizeOffsetX = _size.x % 2 == 0 ? 0.5f : 0f;

		if (_facingDirection == Enums.EFacingDirection.North || _facingDirection == Enums.EFacingDirection.South)
        {
			p.x += sizeOffsetX;
			p.z += sizeOffsetY;
		}
		else
        {
			// Sideways facings swap which size offset goes on x and which on z, matching the
			// swapped footprint box.
			p.x += sizeOffsetY;
			p.z += sizeOffsetX;
		}

		//rnd offset position? (doesn't overlap cell boundries, haha)
		if(_rndOffsetAmt != 0f) {
			// Adds 0 to _rndOffsetAmt on both x and z, chosen again on every call.
			_transform.Position = p + new Vector3(UnityEngine.Random.Range(0f, 1f), 0f, UnityEngine.Random.Range(0f, 1f)) * _rndOffsetAmt;
		}
		else {
			_transform.Position = p;
		}

        // Scale is only written when the model asks for one, so a scale set elsewhere survives for
        // ModelScale 1.
        if (_graphic.ModelScale != 1f)
        {
			_transform.Scale = Vector3.one * _graphic.ModelScale;
        }

		// With free rotation, the random yaw set in PlaceEntity() is kept instead of being
		// replaced by the facing direction.
		if(!_useRndFreeRot) { // we have some sort of rotational direction
			Vector3 facingDir = Vector3.zero;

			switch (_facingDirection) {
				case Enums.EFacingDirection.North:
					facingDir.x = 0f;
					facingDir.z = 1.0f;
					break;
				case Enums.EFacingDirection.East:
					facingDir.x = 1.0f;
					facingDir.z = 0f;
					break;
				case Enums.EFacingDirection.South:
					facingDir.x = 0f;
					facingDir.z = -1.0f;
					break;
				case Enums.EFacingDirection.West:
					facingDir.x = -1.0f;
					facingDir.z = 0f;
					break;
			}

			_transform.Rotation = Quaternion.LookRotation(facingDir.normalized, Vector3.up);
		}

		_gameObject.SetTransform(_transform);

		OnTransformChanged();
	}

	protected virtual void OnTransformChanged() {
	}

	public void SetRotation(Enums.EFacingDirection dir) {
		_facingDirection = dir;
		OnRotationChanged();
	}

	protected virtual void OnRotationChanged() {

	}

	public void Rotate() {
		if (_facingDirection == Enums.EFacingDirection.West) {
			_facingDirection = Enums.EFacingDirection.North;
		}
		else {
			// Relies on the facing values running North, East, South, West in steps of one; West
			// wraps back to North.
			_facingDirection = _facingDirection + 1;
		}
	}

	public virtual void Hide()
    {
		_hidden = true;
		// Hiding destroys the game object; Show() rebuilds it through UpdateVisuals().
		_gameObject.Destroy();
	}

	public bool Visible
    {
		get { return !_hidden; }
	}

	public virtual void Show()
    {
		// A destroyed entity stays hidden.
		if (_destroyed) {
			return;
		}

		_hidden = false;
		UpdateVisuals();
	}

	public override void Destroy()
    {
		// The entity is taken out of the world before base.Destroy() and before its cells are
		// released.
		Singleton<GameManager>.Instance.WorldMgr.RemoveFacilityEntity(this);

		SpawnOnDestroyEffect();
		base.Destroy();


		// While the world is unloading, the cells are not updated and the game object is left
		// alone. The cell lists and callbacks below are still dropped.
		if (Singleton<GameManager>.Instance.WorldMgr.UnLoading == false)
        {
			if (_footprintCells != null)
			{
				foreach (KeyValuePair<Cell,EFootprintCellType> kvp in _footprintCells) {

					if (Singleton<GameManager>.Instance.Mode == GameMode.GameWorld) {
						bool connectionCheck = true;
						// An entity with no link layer and a Single connect type has no neighbours
						// to relink, so cells skip the connection check for it.
						if (string.IsNullOrEmpty(_linkLayer) && _graphic.ConnectType == CGraphicModel.EConnectedType.Single) {
							connectionCheck = false;
						}

						kvp.Key.RemoveEntity(this, _hideLowerLayers, connectionCheck);
					}
					else {
						// Outside the game world, removal skips both hiding lower layers and the
						// connection check.
						kvp.Key.RemoveEntity(this, false, false);
					}
				}
				_footprintCells.Clear();
				_footprintCells = null;
			}

			_gameObject.Destroy();
		}

        if (_borderCells != null)
        {
            _borderCells.Clear();
            _borderCells = null;
        }

        if (_walkableCells != null)
        {
            _walkableCells.Clear();
            _walkableCells = null;
        }

        //Events
        _updateVisualsCB = null;
        CBEntityPlaced = null;
		CBEntityMessageReceived = null;
		CBSelected = null;
		CBDeselected = null;
	}

	private void SpawnOnDestroyEffect()
    {
		if(Singleton<GameManager>.Instance.WorldMgr.UnLoading)
        {
			return;
        }

		if(HasPropertyValue("spawn_on_destroy"))
        {
			string entityID = GetPropertyValue<string>("spawn_on_destroy");
			GameEntity entity = MF.Core.GM.DB.GetInstanceOf(entityID, -1, true) as GameEntity;
			if (entity != null)
            {
				// Visuals are built first so SetPosition(..., true) has a game object to move.
				entity.UpdateVisuals();
                entity.SetPosition(_transform.Position, true);
			}
			else
            {
				Debug.LogError(this + " :: Error Spawning Destroy Effect. '" + entityID + "' not found.");
            }
		}	
	}

	public override bool SetFromXml(XmlElement node)
	{
		if (!base.SetFromXml(node)) {
			return false;
		}

		return true;
	}
	
	public override void OnSaveGame(XmlWriter writer)
	{
		base.OnSaveGame(writer);

		writer.WriteStartElement(SL_PROP_ELEMENT);
			// Save continues without a primary cell; only the error is logged.
			if (_primaryCell == null) {
				Debug.LogError(_name + " :: Missing Primary Cell");
			}
			writer.WriteAttributeString(SL_PROP_ID, _name);
			writer.WriteAttributeString(SL_PROP_INSTANCE_ID, InstanceID.ToString());
			
			// Enabled is written only when false. A missing element loads as enabled.
			if (!Enabled) {
				writer.WriteElementString(SL_PROP_ENABLED, Enabled.ToString());
			}

			// Stored as the enum's number. Enum.Parse on load accepts numeric strings.
			writer.WriteElementString(SL_PROP_DIRECTION, ((int)_facingDirection).ToString());


		//Deconstruction Flag
		if (MF.Core.GM.SelectionMgr.IsEntitySelectedFor(this, SelectionManager.EMultiSelectType.Deconstruction)) {
			writer.WriteElementString(SL_PROP_DECONSTRUCTION_FLAG, true.ToString());
		}

			//Save all the components
			foreach (EntityComponent component in Components) {
				component.OnSaveGame(writer);
			}

		writer.WriteEndElement(); //</e> 
	}

	public override void OnLoadGame(XmlNode node)
	{
		base.OnLoadGame(node);

		XmlElement xmlEntity = node as XmlElement;


		// facing direction
		XmlNode facingDirection = xmlEntity.SelectSingleNode(SL_PROP_DIRECTION);
		if(facingDirection != null) {
			_facingDirection = (Enums.EFacingDirection) System.Enum.Parse(typeof(Enums.EFacingDirection), facingDirection.InnerXml.Trim());
		}

		//Is this entity enabled (GameData)
		bool boolStateFlag = true;
		// Enabled is only changed when the element is present.
		if(XmlUtil.XmlNodeBoolValue(xmlEntity, SL_PROP_ENABLED, out boolStateFlag)) {
			Enabled = boolStateFlag;
		}

		//Is the flag for deconstruction set or not (special-case for this specific entity)
		bool boolDeconFlag = false;
		XmlUtil.XmlNodeBoolValue(xmlEntity, SL_PROP_DECONSTRUCTION_FLAG, out boolDeconFlag);

		//Put in a faciity at the end, so our FacilityMgr automatically adds the entity to the Map.
		Singleton<GameManager>.Instance.WorldMgr.AddFacilityEntity(this);

		//Load component data (assumes the same component instance already exists since that happens in the XML files, not via save/load (though some components might also store save/load data)
		LoadComponents(xmlEntity);

		//Set things up if our deconstruction flag is on.  Do this after LoadComponents() since LoadComponents() sets the construction progress to done.
		if (boolDeconFlag) {
			MF.Core.GM.SelectionMgr.AddToSelection(this as GameEntity, SelectionManager.EMultiSelectType.Deconstruction);
		}
	}
}
