/*
 * Holds an entity's position, rotation, scale and a separate position offset, and reports position
 * changes. Setting Position records the previous value, stores the distance moved as Velocity and
 * raises CBPositionChanged. Rotation, scale and offset are plain stores. Removing the component
 * drops all position listeners.
 */
using UnityEngine;

public class CTransform : EntityComponent
{	
	//################################################
	// INSTANCE VARIABLES
	//################################################
	//---------------------------------
	// NOT SAVED VARIABLES
	//---------------------------------
	private Vector3 _position;
	/// <summary>
	/// The offset is kept apart from _position and is not reset by the constructor or by
	/// OnInstanceCreated. SetPositionHeightOffset changes only its y.
	/// </summary>
	private Vector3 _offsetPosition;
	private Vector3 _prevPosition;
	private Quaternion _rotation;
	private Vector3 _scale;
	private float _velocity;
	
	// Event Callbacks
	public System.Action<CTransform, Vector3> CBPositionChanged = null;
	
	//################################################
	// INITIALIZATION
	//################################################
	public CTransform() : base()
	{	
		_position = Vector3.zero;
		_prevPosition = Vector3.zero;
		_rotation = Quaternion.identity;
		_scale = Vector3.one;
		_velocity = 0;
	}
	
	public override void OnInstanceCreated()
	{
		_position = Vector3.zero;
		_velocity = 0;
		_prevPosition = Vector3.zero;		
		_rotation = Quaternion.identity;
		_scale = Vector3.one;
	}

	public override void OnRemovedFromEntity(GameData OldParent)
	{
		base.OnRemovedFromEntity(OldParent);
		
		// Clear Events
		CBPositionChanged = null;
	}

	//################################################
	// UPDATE
	//################################################
	
	//################################################
	// IGAME DATA METHODS
	//################################################

	//################################################
	// METHODS
	//################################################
	public Vector3 Position
	{ 
		get { return _position; }
		set 
		{
			// Assigning an equal vector does nothing and fires no event, so Velocity keeps the
			// distance of the last real move.
			if (_position != value)
			{
				_prevPosition = _position;
				_position = value;
				// Velocity is the length of the last step, not a rate over time. For example, a
				// move from (0,0,0) to (3,4,0) gives 5 however much time passed.
				_velocity = (_prevPosition - _position).magnitude;
				
				if (CBPositionChanged != null)
				{
					CBPositionChanged(this, _position);
				}
			}
		}
	}
	
	public void SetPositionHeightOffset(float heightOffset)
	{
		_offsetPosition.y = heightOffset;
	}
	
	public Vector3 PositionOffset
	{
		get { return _offsetPosition; }
		set { _offsetPosition = value; }
	}
	
	public Quaternion Rotation 
	{ 
		get { return _rotation; }
		set { _rotation = value; }
	}
	
	public Vector3 Scale 
	{ 
		get { return _scale; }
		set { _scale = value; }
	}
	
	// Calculated
	public float Velocity
	{
		get { return _velocity; }
	}
	
	public void LookAt(Vector3 lookPos)
	{		
		Vector3 lookPosWithDelta = lookPos - _position;
		// Zeroing y keeps the facing a turn about the vertical axis. A target straight above,
		// below or at the current position leaves the rotation unchanged, because LookRotation
		// needs a non-zero direction.
		lookPosWithDelta.y = 0;
		if (lookPosWithDelta.magnitude > Mathf.Epsilon)
		{
			Rotation = Quaternion.LookRotation(lookPosWithDelta, Vector3.up);
		}
	}
	
	public void LookAt(Cell c)
	{
		if (c != null)
		{
			LookAt(c.WorldPosition);
		}
	}
}
