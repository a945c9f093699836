/*
 * Marks a spot on its parent entity where another entity can stand, read from XML as a cell
 * offset, a local position and an optional named point. Each time the parent's visuals update, the
 * named "interact" point is looked up and its world position is cached. When a point name is set,
 * Occupy snaps the occupant to that point and fires the occupied callback. RemoveOccupant clears
 * the spot only for the matching entity.
 */
using UnityEngine;
using System;
using System.Xml;

public class CInteractSpot : EntityComponent {
	private Vector2		_cellOffset;
	private Vector2		_localPosition;
	private GameEntity	_occupant;
	private GameObject	_pointGO;
	private Vector3		_worldPosition;
	private string		_pointName;
	private bool		_reserved;

	public Action<CInteractSpot, GameEntity> CBOccupied;
	public Action<CInteractSpot, GameEntity> CBUnccupied;

	public CInteractSpot() {
		_pointName = string.Empty;
		_reserved = false;
	}
	/// <summary>
	/// The occupant is cleared on attach. The visuals callback registered here is unregistered in
	/// OnRemovedFromEntity, so the two calls must stay paired.
	/// </summary>
	public override void OnAddedToEntity() {
		_occupant = null;

		ParentAsEntity.RegisterUpdateVisualsCallback( OnParentUpdateVisuals );
	}
	private void OnParentUpdateVisuals( GameEntity parent ) {
		_pointGO = parent.GameObjectComp.GetPoint( "interact", _pointName );
		if ( _pointGO != null ) {
			_worldPosition = _pointGO.transform.position;
		} else {
			Debug.LogError( this+" :: Error Finding Point: '"+_pointName+"'");
			// If the point is missing, the cached position becomes the invalid grid marker rather
			// than keeping a stale value.
			_worldPosition = ExtVector3.InvalidGridPos();
		}
	}
	public override void OnRemovedFromEntity( GameData OldParent ) {
		base.OnRemovedFromEntity( OldParent );

		_occupant = null;
		CBOccupied = null;
		CBUnccupied = null;

		if ( OldParent is GameEntity ) {
			((GameEntity)OldParent).UnregisterUpdateVisualsCallback( OnParentUpdateVisuals );
		}
	}

	public string PointName { get { return _pointName; } }
	public Vector2 CellOffset { get { return _cellOffset; } }
	public Vector2 LocalPosition { get { return _localPosition; } }
	/// <summary>
	/// An empty or unset point name, which is the constructor default, disables both the snapping
	/// and the occupied callback in Occupy.
	/// </summary>
	public bool UsePoint { get { return !string.IsNullOrEmpty( _pointName ); } }
	public bool Occupied { get { return ( _occupant != null ); } }
	public GameEntity Occupant { get { return _occupant; } }
	public bool Reserved { get { return _reserved; } set { _reserved = value; } }
	public void Occupy( GameEntity occupant ) {
		_occupant = occupant;
		// Taking the spot consumes any reservation on it.
		_reserved = false;

		if ( UsePoint ) {
			GameObject point = PointGameObject;
			_occupant.Transform.Position = PointGameObject.transform.position;
			_occupant.Transform.Rotation = PointGameObject.transform.rotation;
			_occupant.GameObjectComp.SetTransform( _occupant.Transform );

			if ( CBOccupied != null ) {
				CBOccupied( this, occupant );
			}
		}
	}
	public void RemoveOccupant( GameEntity occupant ) {
		// Only the current occupant can vacate the spot. A different entity is ignored, and no
		// callback fires.
		if ( _occupant == occupant ) {
			_occupant = null;
			if ( CBUnccupied != null ) {
				CBUnccupied( this, occupant );
			}
		}
	}
	public GameObject PointGameObject {
		get {
			if ( _pointGO != null ) return _pointGO;
			return null;
		}
	}
	public Vector3 PointPosition { get { return _worldPosition; } }
	/// <summary>
	/// Each child element is optional, and a missing one leaves the earlier value in place. A base
	/// failure returns before any field is read.
	/// </summary>
	public override bool SetFromXml( XmlElement element ) {
		if ( !base.SetFromXml( element ) ) {
			return false;
		}

		XmlElement cellOffsetNode = element.SelectSingleNode( "cell_offset" ) as XmlElement;
		if ( cellOffsetNode != null ) {
			_cellOffset = NumUtil.Vector2FromString( cellOffsetNode.InnerXml );
		}

		XmlElement positionNode = element.SelectSingleNode( "position" ) as XmlElement;
		if ( positionNode != null ) {
			_localPosition = NumUtil.Vector2FromString( positionNode.InnerXml );
		}

		XmlElement prefabNode = element.SelectSingleNode( "point_name" ) as XmlElement;
		if ( prefabNode != null ) {
			_pointName = prefabNode.InnerXml.Trim();
		}

		return true;
	}
}
