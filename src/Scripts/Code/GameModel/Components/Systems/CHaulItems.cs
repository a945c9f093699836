/*
 * Tracks a delivery of items into a target CInventory and splits the outstanding amount among
 * several haulers. HaulTo sets the target and the full item list. ItemRequest gives each hauler a
 * share and records it in _reservedItems, so ItemsAvailableToHaul leaves it out for the next
 * caller. When a hauler finishes, ItemHaulRequestComplete subtracts what it brought and frees its
 * reservation, while RemoveHaulRequest frees one without any delivery. Once nothing is left, the
 * component raises its completion callback and removes itself from its entity.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class CHaulItems : EntityComponent {
	public enum EHaulType {
		HaulTo,
		HaulFrom
	}
	private EHaulType						_haulType;
	private CInventory						_targetInventory;
	private Inventory						_itemsToHaul;
	private bool							_allowPartialDelivery;
	/// <summary>
	/// One reservation per hauler; ItemRequest never adds a second entry for a hauler that already
	/// holds one.
	/// </summary>
	private Dictionary<GameEntity, Inventory>	_reservedItems;

	// Events
	public Action<CHaulItems> CBHaulRemainingAmountChanged;
	public Action<CHaulItems> CBHaulComplete;

	/// <summary>
	/// The custom section UI is only used while debugging is on; otherwise the base class value is
	/// kept.
	/// </summary>
	public override string SectionUIClass {
		get {
			if( MF.Core.GM.DebugMgr.DebugOn ) {
				return "UISectionHaulItems";
			} else {
				return base.SectionUIClass;
			}
		}
	}
	public override bool ShowSectionBeforeConstruction { get { return true; } }
	public override string SectionUIHeaderStrID { get { return ExtString.Translate( "uisecheader.haulitems" ); } }

	public override void OnAddedToEntity() {
		base.OnAddedToEntity();

		_reservedItems = new Dictionary<GameEntity, Inventory>();
	}
	public override void OnRemovedFromEntity( GameData OldParent ) {
		base.OnRemovedFromEntity( OldParent );

		_reservedItems = null;
		_targetInventory = null;
		_itemsToHaul = null;

		CBHaulComplete = null;
		CBHaulRemainingAmountChanged = null;
	}
	public void HaulTo( CInventory targetInventory, Inventory itemsToMove ) {
		// A missing target or an empty list leaves nothing to do, so the component logs and
		// removes itself rather than stay attached without data.
		if ( targetInventory == null || itemsToMove == null || itemsToMove.Empty) {
			Debug.LogError( this+" :: Error Setting Haul To Data. Invalid target or no items to haul.");
			_parent.RemoveComponent( this );
			return;
		}
		_haulType = EHaulType.HaulTo;
		_targetInventory = targetInventory;
		_itemsToHaul = itemsToMove;
	}

	public bool AllowPartialDelivery {
		get { return _allowPartialDelivery; }
		set { _allowPartialDelivery = value; }
	}
	public CInventory TargetInventory {
		get { return _targetInventory; }
		set { _targetInventory = value; }
	}
	public EHaulType HaulType { get { return _haulType; } }
	public Dictionary<GameEntity, Inventory> ReservedItems { get { return _reservedItems; } }
	/// <summary>
	/// Returns the items this hauler should fetch and reserves them under its key. Returns null
	/// when nothing is available, when the world lacks the items, or when the hauler already holds
	/// a reservation.
	/// </summary>
	public Inventory ItemRequest( GameEntity Hauler, int availableSpace ) {
		Inventory itemList = ItemsAvailableToHaul();
		if (itemList.Empty) {
			Debug.Log( this+" :: No Items To Haul for "+_parent.DisplayName);
			return null;
		}
		if (MF.Core.GM.InventoryMgr.HasAnyInWorld(itemList) == false) {
			// no items to haul
			return null;
		}
		if ( _allowPartialDelivery == false ) {
			// Without partial delivery, every remaining item must exist in the world, not just
			// some of them.
			if (MF.Core.GM.InventoryMgr.ItemsExistInWorld(itemList) == false) {
				// can't haul all items and we don't allow partial, so return nothing
				return null;
			}
		}
		int maxRequestAmount = availableSpace;
		// Counted before the partial-delivery trim below, so the one-pass test compares space with
		// the untrimmed total.
		int remainingAmount = itemList.TotalNumItems;
		if ( remainingAmount <= 0 ) {
			// nothing to haul
			return null;
		}

		if ( _allowPartialDelivery == true ) {
			// Available Item List has everything this haul still wants
			// We're allowing partial delivery so let's trim the list down to items we only have enough of
			itemList = MF.Core.GM.InventoryMgr.TrimUnavailableItems( itemList );
			if ( itemList.Empty ) {
				Debug.Log( this+" :: No Items To Haul for "+_parent.DisplayName);
				return null;
			}
		}
		// Example: 20 free slots, 14 items wanted and no reservation for this hauler means the
		// whole list is reserved in one pass.
		if ( maxRequestAmount >= remainingAmount && !_reservedItems.ContainsKey( Hauler ) ) {
			// No Items Reserved so just reserve all outstanding requests
			_reservedItems.Add( Hauler, itemList );
			return itemList;
		}

		// We have items relevant or there's not enough to haul in one pass, so divide the request
		Inventory inv = new Inventory();
		foreach( KeyValuePair<string, int> itemID in itemList.Items ) {
			int remainingAvail = maxRequestAmount - inv.TotalNumItems;
			if ( remainingAvail <= 0 ) break;
			int qtyToRequest = Mathf.Min( itemID.Value, remainingAvail );
			inv.IncrementItem( itemID.Key, qtyToRequest );
		}
		if ( _reservedItems.ContainsKey( Hauler ) == false ) {
			// we don't have an outstanding hauler request
			_reservedItems.Add( Hauler, inv );
			return inv;
		}
		// we already have an outstanding request
		return null;
	}
	public void RemoveHaulRequest( GameEntity hauler ) {
		// Does nothing once the parent is gone or destroyed, or after removal has nulled the
		// dictionary.
		if ( _parent == null || _parent.Destroyed || _reservedItems == null  ) return;

		if ( _reservedItems.ContainsKey( hauler ) ) {
			_reservedItems.Remove( hauler );
		}
	}
	public void ItemHaulRequestComplete( GameEntity Hauler, Inventory itemInventory ) {
		// The delivered amount leaves the outstanding list, and the hauler's reservation is freed
		// before listeners are told.
		_itemsToHaul = _itemsToHaul - itemInventory;
		_reservedItems.Remove( Hauler );

		if ( CBHaulRemainingAmountChanged != null ) {
			CBHaulRemainingAmountChanged( this );
		}
		// Both callbacks run before RemoveComponent, so listeners hear of completion while the
		// component still has its parent.
		if ( _itemsToHaul.Empty ) {
			// Haul Complete
			if ( CBHaulComplete != null ) {
				CBHaulComplete( this );
			}
			// remove ourselves from the entity
			_parent.RemoveComponent( this );
		}
	}
	public Inventory ItemsToHaul { get { return _itemsToHaul; } }
	/// <summary>
	/// Subtracts every hauler's reservation from a clone, so _itemsToHaul keeps the full
	/// outstanding amount. Returns an empty inventory when the component is unattached or no haul
	/// is set.
	/// </summary>
	public Inventory ItemsAvailableToHaul() {
		if ( _parent == null || _itemsToHaul == null ) {
			return new Inventory();
		}

		Inventory available = _itemsToHaul.Clone();
		foreach ( Inventory inv in _reservedItems.Values ) {
			available -= inv;
		}

		return available;
	}
	public override void OnSaveGame( XmlWriter writer ) {
		base.OnSaveGame( writer );
		WriteSaveStartElement( writer );

		// Only the remaining items are written; reservations, the target and the partial-delivery
		// flag are not.
		_itemsToHaul.OnSaveGame( writer );

		writer.WriteEndElement();
	}
	public override void OnLoadGame( XmlNode node ) {
		base.OnLoadGame( node );

		XmlElement element = node as XmlElement;

		XmlNode invNode = node.SelectSingleNode( "inv" );
		if ( invNode != null ) {
			_itemsToHaul = new Inventory();
			_itemsToHaul.OnLoadGame( invNode );
		} else {
			Debug.LogError( this+" :: Error Loading Inventory");
		}

		// The target is re-resolved as the parent's own CInventory and the haul type reset to
		// HaulTo, since neither is stored.
		_targetInventory = _parent.FindComponent<CInventory>();
		_haulType = EHaulType.HaulTo;
	}
}
