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
		
		_collider = null;
	}
	
	private void OnEntityUpdatedVisuals(GameEntity obj)
	{
		if (_parent is GameEntity)
		{
			GameEntity entity = (GameEntity)_parent;
			GameObject graphicsObject = entity.GameObjectComp.GameObject;
			Bounds maxBounds = new Bounds(Vector3.zero, Vector3.zero);
			bool bFirst = false;
			
			// Do we have selectable box collider?
			MeshFilter[] meshFitlers = graphicsObject.GetComponentsInChildren<MeshFilter>();
			foreach (MeshFilter meshFilter in meshFitlers)
			{
				if (!bFirst)
				{
					maxBounds = meshFilter.sharedMesh.bounds;
					bFirst = true;
				}
				else
				{
					maxBounds.Encapsulate(meshFilter.sharedMesh.bounds);
				}
			}
			
			// Create Select Collider
			GameObject colliderObject = new GameObject("SelectCollider");
			colliderObject.transform.SetParent(graphicsObject.transform);
			colliderObject.transform.localPosition = Vector3.zero;
			colliderObject.transform.localRotation = Quaternion.identity;
			colliderObject.layer = 8;
			ColliderToEntity newComp = colliderObject.AddComponent(typeof(ColliderToEntity)) as ColliderToEntity;
			newComp.SetEntity(entity);
			
			// Resize box colliders to cover the mesh bounds
			_collider = colliderObject.GetComponent<BoxCollider>();
			if (_collider == null)
			{
				_collider = colliderObject.AddComponent<BoxCollider>();
			}
			
			_collider.center = maxBounds.center;
			_collider.size = maxBounds.size;
		}
	}
}
