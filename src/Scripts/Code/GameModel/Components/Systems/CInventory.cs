/*
 * Gives an entity or a cell a store of items with a capacity, item filters, a priority and
 * save/load support. The capacity starts as a plain field. Once the parent entity is created, it
 * moves into an attribute whose effects can change it, and those changes are forwarded through
 * CBMaxItemsValueChanged. The component registers with the inventory manager when its parent
 * entity is placed and unregisters on removal, dropping held items near a structure parent. When
 * use_global is set, item operations go to the world's global inventory instead of a local one,
 * and space checks treat it as unlimited.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;

public class CInventory : EntityComponent {
	private static readonly string		PROP_MAX_ITEMS = "max_items";
	private static readonly string		PROP_USE_GLOBAL = "use_global";
	private static readonly string		PROP_UI_SHOWALLOWEDITEMS = "ui_showallowitems";
	private static readonly string		PROP_ALLOWED_TYPES = "allowed_types";
	private static readonly string		PROP_ALLOW_USER_PRIORITY = "user_priority";

	/// <summary>
	/// Base capacity from data or a constructor, where 0 means unlimited. After
	/// OnParentEntityCreated, MaxItems reads the attribute instead.
	/// </summary>
	private int							_maxItems;
	private GDAttribute					_attrMaxItems;
	protected Inventory					_inventory;
	protected EInventoryPriority		_priority;
	private bool						_allowUserPriority;
	private bool						_useGlobal;
	private bool						_allowOverCapacity;
	/// <summary>
	/// Item names excluded by the player-facing filter; IsItemAllowed only enforces them when
	/// _showUIAllowedItems is set.
	/// </summary>
	private string[]					_disAllowedItems;
	/// <summary>
	/// Item type names split from the allowed_types property; null means any type is accepted.
	/// </summary>
	private string[]					_allowedItemTypes;
	private bool						_showUIAllowedItems;

	// Events
	public Action<CInventory, int>	CBMaxItemsValueChanged;

	public CInventory( int maxItems ) {
		_maxItems = maxItems;
		_inventory = null;
		_disAllowedItems = null;
		_showUIAllowedItems = false;
		_allowUserPriority = false;
		_priority = EInventoryPriority.NORMAL;
	}
	public CInventory() {
		_maxItems = 1;
		_inventory = null;
		_disAllowedItems = null;
		_showUIAllowedItems = false;
		_allowUserPriority = false;
		_priority = EInventoryPriority.NORMAL;
	}
	public CInventory( int maxItems, Inventory inv ) {
		_inventory = inv;
		_maxItems = maxItems;
		_disAllowedItems = null;
		_showUIAllowedItems = false;
		_allowUserPriority = false;
		_priority = EInventoryPriority.NORMAL;
	}
	public CInventory( Inventory inv ) {
		_inventory = inv;
		// Capacity here is the number of distinct item keys, not the total quantity: iron 5 and
		// copper 3 give a maximum of 2.
		_maxItems = inv.Items.Count;
		_disAllowedItems = null;
		_showUIAllowedItems = false;
		_allowUserPriority = false;
		_priority = EInventoryPriority.NORMAL;
	}
	public override string SectionUIClass {
		get { return "UISectionInventory"; }
	}
	public override string SectionUIHeaderStrID {
		get { return "uisecheader.inventory"; }
	}
	/// <summary>
	/// Falls back to the invalid grid position when the parent is neither an entity nor a cell.
	/// </summary>
	public Vector3 WorldPosition {
		get {
			if ( _parent is GameEntity ) {
				return ParentAsEntity.Transform.Position;
			} else if ( _parent is Cell ) {
				return ((Cell)_parent).WorldPosition;
			} else {
				return ExtVector3.InvalidGridPos();
			}
		}
	}

	/// <summary>
	/// Picks where a colonist drops items for this inventory. For a structure it is the structure's
	/// nearest walkable border cell. For a planet parent it is the border cell of the nearest
	/// built, operational, non-blueprint elevator or shipping container. Any other hauler or
	/// parent, or no such facility, gives null.
	/// </summary>
	public Cell MaterialDeliveryCell( GameEntity Hauler ) {
		if ( Hauler is EColonist ) {
			if ( _parent is EStructure ) {
				return ParentAsEntity.ClosestWalkableBorderCell( Hauler.Transform.Position );
			} else if ( _parent is PlanetEntity ) {
				// hauler is colonist and this goes into ground, see if we have elevators
				EStructure con = MF.Core.GM.WorldMgr.FindClosestFacilityEntity<EStructure>( null, Hauler.Transform.Position, delegate(GameEntity e) {
					if ( e.Name != "elevator" && e.Name != "shippingcontainer" ) return false;
					if ( e.IsBuildBlueprint ) return false;
					if ( !GenUtil.IsEntityBuilt( e ) ) return false;
					if ( !GenUtil.IsEntityOperational( e ) ) return false;
					return true;
				});
				if ( con != null ) return con.ClosestWalkableBorderCell( Hauler.Transform.Position );
			}
		}
		return null;
	}
	public bool UseGlobalInventory { get { return _useGlobal; } }
	public bool AllowUserPriority {
		get { return _allowUserPriority; }
		set { _allowUserPriority = value; }
	}
	public EInventoryPriority Priority {
		get { return _priority; }
	}
	public void SetPriority( EInventoryPriority p ) { _priority = p; }
	public string[] DisallowedItems {
		get {
			// An output inventory reports every item it holds as disallowed, so its contents count
			// as unwanted.
			if ( ItemInventory.IOType == InventoryIOType.Output ) {
				return ItemInventory.Items.Keys.ToArray();
			}
			return _disAllowedItems;
		}
	}
	public void SetDisallowedItems( string[] disAllowedItems ) {
		_disAllowedItems = disAllowedItems;
		// The hover icon tells the player that the filter blocks every item.
		if ( AnyItemsAllowed() == false ) {
			MF.Core.GM.UIMgr.AddEntityHoverIcon( ParentAsEntity, "ui_ehi_invnoalloweditems" );
		} else {
			MF.Core.GM.UIMgr.RemoveEntityHoverIcon( ParentAsEntity, "ui_ehi_invnoalloweditems" );
		}
	}
	public bool AnyItemsAllowed() {
		// Compares counts only: a list as long as the item database counts as blocking everything,
		// whatever names it holds.
		return ( _disAllowedItems.Length != MF.Core.GM.DB.GetAllOfType( typeof( GDItem ) ).Count );
	}
	public bool HasDisallowedItems() {
		// A non-empty output inventory reports disallowed items before the filter is even
		// consulted.
		if ( ItemInventory.IOType == InventoryIOType.Output && !ItemInventory.Empty ) {
			return true;
		}
		if ( _disAllowedItems == null ) return false;
		foreach( string itemKey in ItemInventory.Items.Keys ) {
			foreach( string disAllowed in _disAllowedItems ) {
				if ( itemKey == disAllowed ) return true;
			}
		}
		return false;
	}

	private void SetAllowedItemTypes( string[] itemTypes ) {
		_allowedItemTypes = itemTypes;
	}

	public string[] AllowedTypes { get { return _allowedItemTypes; } }

	public override void OnAddedToEntity() {
		// Template objects get no local inventory and no placement subscription.
		if ( Parent.IsTemplateObject ) return;

		if ( !_useGlobal && _inventory == null ) {
			_inventory = new Inventory();
		}

		if ( ParentAsEntity != null ) {
			// Registration with the inventory manager waits for placement. The handler
			// unsubscribes itself, so it registers once.
			ParentAsEntity.CBEntityPlaced += OnParentEntityPlaced;
		}
	}
	private void OnParentEntityPlaced(GameEntity e) {
		e.CBEntityPlaced -= OnParentEntityPlaced;
		Singleton<GameManager>.Instance.InventoryMgr.AddInventory( this );
	}
	public override void OnParentEntityCreated() {
		base.OnParentEntityCreated();
		if ( Parent.IsTemplateObject ) return;
		// Capacity moves into an attribute so that effects can change it; both the maximum and the
		// current value start at the base capacity.
		_attrMaxItems = Parent.AddOrGetAttribute( "cinventory_maxitems" );
		if ( _attrMaxItems != null ) {
			_attrMaxItems.SetMaxValue( _maxItems );
			_attrMaxItems.SetCurrentValue( _maxItems, null );
			_attrMaxItems.UseMaxValue = false;
			// Any effect added to or removed from the attribute reports the new MaxItems to
			// listeners.
			_attrMaxItems.CBEffectAdded += OnMaxItemsAffectedAdded;
			_attrMaxItems.CBEffectRemoved += OnMaxItemsAffectRemoved;
		} else {
			Debug.LogError( this+" :: Error Creating CInventory max items attribute. Attribute Not Found");
		}

		if ( _showUIAllowedItems ) {
			// Inventories with a player filter start with every item disallowed. A parent still
			// under construction resets the filter again when its building work finishes.
			SetDisallowedItems( MF.Core.GM.DB.GetAllOfType( typeof( GDItem ) ).Select( i => i.Name).ToArray() );

			if ( ParentAsEntity != null && ParentAsEntity.BuildInfo != null && !ParentAsEntity.BuildInfo.IsDoneWork() ) {
				ParentAsEntity.BuildInfo.CBWorkDone += OnParentConstructed;
			}
		}
	}
	private void OnParentConstructed( CBuildable obj ) {
		ParentAsEntity.BuildInfo.CBWorkDone -= OnParentConstructed;
		if ( _showUIAllowedItems ) {
			SetDisallowedItems( MF.Core.GM.DB.GetAllOfType( typeof( GDItem ) ).Select( i => i.Name ).ToArray() );
		}
	}
	public override void OnRemovedFromEntity( GameData OldParent ) {
		base.OnRemovedFromEntity( OldParent );

		EStructure structureParent = OldParent as EStructure;
		if ( structureParent != null && !_useGlobal ) {
			// drop all items at the first building or walkable footprint cell
			// otherwise, drop the items at the first border cell without a structure on it
			bool droppedItems = false;
			// Items go to the first footprint cell that is a building, walkable or untyped cell,
			// and all held stacks are dropped on that one cell.
			foreach( KeyValuePair<Cell, EFootprintCellType> pair in structureParent.Footprint ) {
				if ( pair.Value != EFootprintCellType.Building && pair.Value != EFootprintCellType.Walkable && pair.Value != EFootprintCellType.None ) {
					continue;
				}
				foreach( KeyValuePair<string, int> itemPair in ItemInventory.Items ) {
					MF.Core.GM.InventoryMgr.DropOnFloor( pair.Key, itemPair.Key, itemPair.Value );
				}
				droppedItems = true;
				break;
			}

			if ( !droppedItems ) {
				// Fallback is the first border cell with no structure entity on it; if no such
				// cell exists, the items are not dropped.
				foreach( Cell cell in structureParent.BorderCells ) {
					if ( cell.GetCellLayer( Enums.ECellLayer.Structure ).EntityCount > 0 ) {
						continue;
					}
					foreach( KeyValuePair<string, int> itemPair in ItemInventory.Items ) {
						MF.Core.GM.InventoryMgr.DropOnFloor( cell, itemPair.Key, itemPair.Value );
					}
					droppedItems = true;
					break;
				}
			}
		}

		if ( _attrMaxItems != null ) {
			_attrMaxItems.CBEffectAdded -= OnMaxItemsAffectedAdded;
			_attrMaxItems.CBEffectRemoved -= OnMaxItemsAffectRemoved;
		}
		if ( OldParent is GameEntity ) {
			GameEntity goldParent = OldParent as GameEntity;
			if ( goldParent.BuildInfo != null ) {
				goldParent.BuildInfo.CBWorkDone -= OnParentConstructed;
			}
		}
		CBMaxItemsValueChanged = null;

		MF.Core.GM.InventoryMgr.RemoveInventory( this );
	}

	public Inventory ItemInventory {
		get {
			if ( _useGlobal ) {
				// With use_global, every caller reads and writes the shared world inventory, and
				// OnAddedToEntity does not create a local one.
				return Singleton<GameManager>.Instance.WorldMgr.GlobalInventory;
			}
			return _inventory;
		}
	}

	private void OnMaxItemsAffectedAdded(GDAttribute arg1, GDAttributeEffect arg2, float arg3) {
		if (CBMaxItemsValueChanged != null) {
			CBMaxItemsValueChanged(this, MaxItems);
		}
	}
	private void OnMaxItemsAffectRemoved(GDAttribute arg1, GDAttributeEffect arg2) {
		if (CBMaxItemsValueChanged != null) {
			CBMaxItemsValueChanged(this, MaxItems);
		}
	}
	public int MaxItems {
		get {
			if ( _attrMaxItems == null ) {
				return _maxItems;
			}
			// The cast truncates the attribute value, so 7.9 becomes 7.
			return (int)_attrMaxItems.Current;
		}
		set {
			_attrMaxItems.SetMaxValue( value );
			_attrMaxItems.SetCurrentValue( value, null );
		}
	}
	/// <summary>
	/// A capacity of 0 means unlimited.
	/// </summary>
	public bool InfiniteQty { get { return MaxItems == 0; } }
	public bool AllowOverCapacity {
		get { return _allowOverCapacity; }
		set { _allowOverCapacity = value; }
	}
	/// <summary>
	/// Only a local, limited inventory can be over capacity, for example 12 items with MaxItems 10.
	/// </summary>
	public bool OverCapacity {
		get {
			if ( InfiniteQty || _useGlobal ) return false;
			return _inventory.TotalNumItems > MaxItems;
		}
	}
	public bool ShowUIAllowedItems {
		get { return _showUIAllowedItems; }
		set { _showUIAllowedItems = value; }
	}

	/// <summary>
	/// Equality is by reference only, so two components with the same contents are not equal.
	/// </summary>
	public override bool Equals(object obj) {
		// If parameter is null return false.
		if (object.ReferenceEquals(null, obj)) {
			return false;
		}

		// Optimization for a common success case.
		if (object.ReferenceEquals(this, obj)) {
			return true;
		}
		return false;
	}

	public override int GetHashCode() {
		return base.GetHashCode();
	}

	public float QuantityProgress() {
		if ( MaxItems == 0 || _inventory == null ) {
			return 0f;
		} else {
			// Fill fraction: 3 items of 12 gives 0.25, and unlimited inventories report 0.
			return ( _inventory.TotalNumItems / (float)MaxItems );
		}
	}
	public int ItemSpaceRemaining() {
		if ( MaxItems == 0 || _useGlobal ) {
			// Unlimited or global inventories report int.MaxValue, so space checks against them
			// pass.
			return int.MaxValue;
		}
		// Clamped at 0 so an over-capacity store never reports negative space: 12 held of 10 gives
		// 0.
		return Mathf.Max(0, MaxItems - _inventory.TotalNumItems);
	}
	public bool IsFull {
		get { return ( ItemSpaceRemaining() <= 0 ); }
	}
	/// <summary>
	/// Checks run in order: full, then item not allowed, then quantity. With 5 free slots and qty 8
	/// this returns false unless ignoreQuantityCheck skips the amount test.
	/// </summary>
	public bool HasSpaceFor( string itemID, int qty, bool ignoreQuantityCheck=false ) {
		if ( IsFull ) return false;
		if ( !IsItemAllowed( itemID ) ) {
			return false;
		}
		if ( ignoreQuantityCheck || ItemSpaceRemaining() >= qty ) {
			return true;
		}
		return false;
	}
	public bool IsItemAllowed( string itemID ) {
		GDItem g = Singleton<GameManager>.Instance.GameDataDB.FindGameData( itemID ) as GDItem;
		// Item ids missing from the game data are never allowed.
		if ( g == null ) return false;

		// Matching compares the item type's name against each allowed type.
		if ( AllowedTypes != null ) {
			bool found = false;
			foreach( string t in _allowedItemTypes ) {
				if ( t == g.ItemType.Name ) {
					found = true;
				}
			}
			if ( !found ) {
				return false;
			}
		}

		// The disallow list only applies when the player filter is shown.
		if ( _disAllowedItems != null && _showUIAllowedItems ) {
			bool found = false;
			foreach ( string t in _disAllowedItems ) {
				if ( t == itemID ) {
					found = true;
					break;
				}
			}
			if ( found ) {
				return false;
			}
		}
		return true;
	}
	public bool AddItem( string item, int qty ) {
		// Adding is all or nothing: if the full quantity does not fit, nothing is added.
		if ( !HasSpaceFor( item, qty ) ) {
			return false;
		}

		ItemInventory.IncrementItem( item, qty );

        // In the game world, each added item marks its discovery ids as found.
        if ( MF.Core.GM.GameMgr.Mode == GameMode.GameWorld ) {
            GDItem itemData = MF.Core.GM.DB.FindDataByType<GDItem>( item );
            if ( itemData != null && itemData.DiscoveryIds != null ) {
                foreach ( string discId in itemData.DiscoveryIds ) {
                    MF.Core.GM.DiscoveryMgr.SetItemFound( discId );
                }
            }
        }

		return true;
	}
	public void Additems( Inventory inv ) {
		foreach ( KeyValuePair<string, int> pair in inv.Items ) {
			// Entries that do not fit or are not allowed are skipped, and the caller gets no
			// result telling it so.
			AddItem( pair.Key, pair.Value );
		}
	}
	/// <summary>
	/// Returns how many were actually removed, capped at what is held: holding 3 and asking for 5
	/// removes and returns 3.
	/// </summary>
	public int TakeItem( string item, int qty ) {
		if ( !ItemInventory.HasItem( item ) ) {
			return 0;
		}

		int numCurrent = ItemInventory.ItemQuantity( item );
		int numToTake = qty;
		if ( numCurrent >= qty ) {
			ItemInventory.DecrementItem( item, qty );
		} else {
			// we have less than required, so decrement only what we have
			ItemInventory.DecrementItem( item, numCurrent );
			numToTake = numCurrent;
		}

		return numToTake;
	}
	public void TakeItems( Inventory inv ) {
		// Keys are copied first so the loop does not enumerate inv while TakeItem changes
		// inventory contents, as happens when inv is this component's own inventory.
		string[] itemArray = new string[inv.Items.Count];

		for ( int i=0; i<inv.Items.Count; i++ ) {
			itemArray[i] = inv.Items.ElementAt(i).Key;
		}

		for ( int i = 0; i < itemArray.Length; i++ ) {
			TakeItem( itemArray[i], inv.ItemQuantity( itemArray[i] ) );
		}
	}
	/// <summary>
	/// Removes and returns the whole stack. An absent or empty item is logged but still passed to
	/// DecrementItem with its count.
	/// </summary>
	public int TakeAll( string item ) {
		int numCurrent = ItemInventory.ItemQuantity( item );
		if ( numCurrent <= 0 ) {
			Debug.Log( this+" :: Attempted to Take All of '"+item+"', but quantity is less than or equal to 0" );
		}
		ItemInventory.DecrementItem( item, numCurrent );
		return numCurrent;
	}
	public void TakeAll() {
		ItemInventory.ClearItems();
	}
	public List<GDItem> FindItemsWithTag(string tag) {
		List<GDItem> itemsWithTag = new List<GDItem>();
		foreach (KeyValuePair<string, int> pair in ItemInventory.Items) {
			GDItem i = MF.Core.GM.DB.FindDataByType<GDItem>( pair.Key );
			if ( i.HasTag( tag ) ) {
				itemsWithTag.Add( i );
			}
		}
		return itemsWithTag;
	}
	public override bool SetFromXml( XmlElement element ) {
		if ( !base.SetFromXml( element ) ) {
			return false;
		}

		int intValue;
		if ( !XmlUtil.XmlNodeIntValue( element, PROP_MAX_ITEMS, out intValue ) ) {
			// A missing max_items means 0, which is unlimited.
			intValue = 0;
		}

		_maxItems = intValue;

		bool boolValue;
		if ( !XmlUtil.XmlNodeBoolValue( element, PROP_USE_GLOBAL, out boolValue ) ) {
			boolValue = false;
		}
		_useGlobal = boolValue;

		if ( !XmlUtil.XmlNodeBoolValue( element, PROP_UI_SHOWALLOWEDITEMS, out boolValue ) ) {
			boolValue = false;
		}
		_showUIAllowedItems = boolValue;

		string s;
		if ( XmlUtil.XmlNodeStringValue( element, PROP_ALLOWED_TYPES, out s ) ) {
			// allowed_types is a '/'-separated list of item type names.
			SetAllowedItemTypes( s.Split( new char[]{'/' }) );
		}

		if ( !XmlUtil.XmlNodeBoolValue( element, PROP_ALLOW_USER_PRIORITY, out boolValue ) ) {
			boolValue = false;
		}
		_allowUserPriority = boolValue;

		return true;
	}
	public override void OnSaveGame( XmlWriter writer ) {
		base.OnSaveGame( writer );
		WriteSaveStartElement( writer );
		// The base field is saved, not the attribute value, so effects on capacity are not written
		// here.
		writer.WriteElementString( "max_items", _maxItems.ToString() );
		writer.WriteElementString( "global", _useGlobal.ToString() );
		// Priority is stored as the enum's integer and cast back on load.
		writer.WriteElementString( "priority", ((int)_priority).ToString() );
		if ( _disAllowedItems != null ) {
			writer.WriteElementString( "disallowed", string.Join( "/", _disAllowedItems ) );
		}
		if ( ItemInventory != null ) {
			ItemInventory.OnSaveGame( writer );
		}
		writer.WriteEndElement();
	}
	public override void OnLoadGame( XmlNode node ) {
		base.OnLoadGame( node );

		XmlElement element = node as XmlElement;

		XmlNode maxItems = element.SelectSingleNode( "max_items" );
		// A max_items value that fails to parse falls back to 1 rather than unlimited.
		if ( int.TryParse( maxItems.InnerXml, out _maxItems ) == false ) {
			_maxItems = 1;
			Debug.LogError( this+" :: Error Loading Max Items");
		}

		XmlNode useGlobalNode = element.SelectSingleNode( "global" );
		if ( bool.TryParse( useGlobalNode.InnerXml, out _useGlobal ) == false ) {
			Debug.LogError( this+" :: Error Loading Use Global");
			_useGlobal = false;
		}

		// The local store must exist before ItemInventory loads into it below.
		if ( !_useGlobal && _inventory == null ) {
			_inventory = new Inventory();
		}

		XmlNode disallowedNode = element.SelectSingleNode( "disallowed" );
		if ( disallowedNode != null ) {
			// Goes through SetDisallowedItems so that the hover icon matches the loaded filter.
			SetDisallowedItems( disallowedNode.InnerXml.Split(new char[]{'/'}) );
		}

		int iPriority;
		if ( XmlUtil.XmlNodeIntValue( element, "priority", out iPriority ) ) {
			_priority = (EInventoryPriority)iPriority;
		}

		ItemInventory.OnLoadGame( element.SelectSingleNode( "inv" ) );
	}
}
