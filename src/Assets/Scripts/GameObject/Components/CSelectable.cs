/*
 * Keeps a box collider sized to the parent entity's meshes, so the entity has something to hit
 * when picking. When added to a game entity it registers for visual-update callbacks. Each
 * callback measures every child mesh in the graphics object's local space, replaces the previous
 * collider object with a new one under that graphics object, and points it back at the entity
 * through ColliderToEntity. Removal unregisters the callback and destroys the collider's object.
 */
using UnityEngine;

public class CSelectable : EntityComponent
{		
	//################################################
	// INSTANCE VARIABLES
	//################################################
	// Visual Representation
	private BoxCollider _collider;
	
	//################################################
	// CONSTRUCTORS
	//################################################
	public CSelectable()
	{
		_collider = null;
	}
	//################################################
	// OVERRIDE METHODS
	//################################################

	//################################################
	// PROPERTIES
	//################################################

	//################################################
	// ENTITY COMPONENT METHODS
	//################################################

	public override void OnAddedToEntity()
	{
		// Only game entities expose the visuals callback, so any other parent never gets a
		// collider.
		if (_parent is GameEntity)
		{
			GameEntity entity = (GameEntity)_parent;
			entity.RegisterUpdateVisualsCallback(OnEntityUpdatedVisuals);
		}
	}
	
	public override void OnRemovedFromEntity(GameData OldParent)
	{
		if (_parent is GameEntity)
		{
			GameEntity entity = (GameEntity)_parent;
			entity.UnregisterUpdateVisualsCallback(OnEntityUpdatedVisuals);
		}
		if (_collider != null)
		{
			GameObject.Destroy(_collider.gameObject);
		}
		
		_collider = null;
	}
	
	private void OnEntityUpdatedVisuals(GameEntity obj)
	{
		if (_parent is GameEntity)
		{
			GameEntity entity = (GameEntity)_parent;
			GameObject graphicsObject = entity.GameObjectComp.GameObject;
			Bounds maxBounds = new Bounds(Vector3.zero, Vector3.zero);
			// bFirst marks whether maxBounds has been seeded. The first mesh replaces the
			// zero-size starting bounds so the origin is not pulled into the box. With no meshes
			// at all, the collider ends up zero-sized at the graphics object's origin.
			bool bFirst = false;
			
			// Do we have selectable box collider?
			MeshFilter[] meshFitlers = graphicsObject.GetComponentsInChildren<MeshFilter>();
			foreach (MeshFilter meshFilter in meshFitlers)
			{
				if (!bFirst)
				{
					maxBounds = ToLocalBounds(meshFilter.sharedMesh.bounds, meshFilter.transform, graphicsObject.transform);
					bFirst = true;
				}
				else
				{
					maxBounds.Encapsulate(ToLocalBounds(meshFilter.sharedMesh.bounds, meshFilter.transform, graphicsObject.transform));
				}
			}
			
			// Create Select Collider
			if (_collider != null)
			{
				// Every visuals update rebuilds the collider object, so the old one is destroyed
				// first to keep just one selection collider per entity.
				GameObject.Destroy(_collider.gameObject);
				_collider = null;
			}
			GameObject colliderObject = new GameObject("SelectCollider");
			colliderObject.transform.SetParent(graphicsObject.transform);
			colliderObject.transform.localPosition = Vector3.zero;
			colliderObject.transform.localRotation = Quaternion.identity;
			colliderObject.layer = 8;
			ColliderToEntity newComp = colliderObject.AddComponent(typeof(ColliderToEntity)) as ColliderToEntity;
			newComp.SetEntity(entity);
			
			// Resize box colliders to cover the mesh bounds
			_collider = colliderObject.GetComponent<BoxCollider>();
			// The lookup reuses a BoxCollider in case adding ColliderToEntity already created one;
			// otherwise one is added here.
			if (_collider == null)
			{
				_collider = colliderObject.AddComponent<BoxCollider>();
			}
			
			_collider.center = maxBounds.center;
			_collider.size = maxBounds.size;
		}
	}

	/// <summary>
	/// Re-expresses a mesh's bounds in the 'to' transform's local space. It carries the centre and
	/// all eight corners from 'from' space to world space and then into 'to' space, and encloses
	/// them, so rotated or scaled child meshes stay covered. Bits 0, 1 and 2 of i pick the sign on
	/// x, y and z, so i = 5 (binary 101) gives the corner at +x, -y, +z.
	/// </summary>
	private static Bounds ToLocalBounds(Bounds b, Transform from, Transform to)
	{
		Bounds result = new Bounds(to.InverseTransformPoint(from.TransformPoint(b.center)), Vector3.zero);
		for (int i = 0; i < 8; i++)
		{
			Vector3 corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
			result.Encapsulate(to.InverseTransformPoint(from.TransformPoint(corner)));
		}
		return result;
	}
}
