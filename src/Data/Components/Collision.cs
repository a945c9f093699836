/*
 * Gives the parent entity's GameObject colliders that map hits back to the entity, rebuilt each
 * time the entity updates its visuals. If the model has a child named "Collider", its existing
 * colliders are tagged with the entity and given layers. Otherwise a new "Collider" child gets one
 * BoxCollider sized to the union of all mesh and skinned-mesh bounds. Blueprints go on the
 * raycast-ignoring layer, planets on layer 17 and other entities on layers derived from whether
 * they are walkable.
 */
using UnityEngine;


public class CCollision : EntityComponent
{
	private int _colliderLayer;
	private int _walkableLayer;
	private int _obstacleLayer;
	private int _ignoreRaycastLayer;
    private Bounds _colliderBounds;

	public CCollision()
	{
		// Unity layer indices; 2 is Unity's built-in Ignore Raycast layer.
		_colliderLayer = 8;
		_walkableLayer = 14;
		_obstacleLayer = 15;
		_ignoreRaycastLayer = 2;
	}

    public override void OnAddedToEntity()
    {
        _colliderBounds = new Bounds(Vector3.zero, Vector3.zero);

		GameEntity parentEntity = _parent as GameEntity;

		if (parentEntity == null)
		{
			return;
		}

        parentEntity.RegisterUpdateVisualsCallback(OnEntityUpdatedVisuals);
    }

    public override void OnRemovedFromEntity(GameData OldParent)
    {
		GameEntity parentEntity = _parent as GameEntity;

		if (parentEntity == null)
		{
			return;
		}

		parentEntity.UnregisterUpdateVisualsCallback(OnEntityUpdatedVisuals);
	}

	private void OnEntityUpdatedVisuals(GameEntity e)
	{
		if (_parent is GameEntity)
		{
			// - Check For Custom Collider
			if (SetupCustomCollider())
			{
				return;
			}
			
			GameObject g = ParentAsEntity.GameObjectComp.GameObject;

            // Reset so a rebuild does not keep bounds from an earlier call.
            _colliderBounds.center = Vector3.zero;
            _colliderBounds.size = Vector3.zero;

            bool boundsSet = false;
            MeshFilter[] meshFilters = g.GetComponentsInChildren<MeshFilter>();
			
			foreach (MeshFilter m in meshFilters)
			{
				// The first mesh seeds the bounds, because encapsulating into the zero-size reset
				// bounds would also pull in the origin.
				if (!boundsSet)
				{
					_colliderBounds = m.sharedMesh.bounds;
					boundsSet = true;
				}
                else
                {
				    _colliderBounds.Encapsulate(m.sharedMesh.bounds);
                }
			}

			SkinnedMeshRenderer[] skinnedMeshRender = g.GetComponentsInChildren<SkinnedMeshRenderer>();

			foreach (SkinnedMeshRenderer s in skinnedMeshRender)
			{
				if (!boundsSet)
				{
					_colliderBounds = s.sharedMesh.bounds;
					boundsSet = true;
				}
                else
				{
				    _colliderBounds.Encapsulate(s.sharedMesh.bounds);
                }
			}
				
			// With no meshes at all, the box stays zero-sized at the local origin.
			GameObject col = new GameObject("Collider");

			col.transform.SetParent(g.transform);
            col.transform.localPosition = Vector3.zero;
            col.transform.localRotation = Quaternion.identity;
            col.transform.localScale = Vector3.one;

			if (ParentAsEntity.IsBuildBlueprint)
			{
				col.layer = _ignoreRaycastLayer;
			}
			else
			{
				col.layer = _colliderLayer;
				
				if (_parent is PlanetEntity)
				{
					col.layer = 17;
				}
				else
				{
					col.layer |= (ParentAsEntity.Walkable) ? _walkableLayer : _obstacleLayer;
				}
			}

			// Links collider hits back to the owning entity.
			ColliderToEntity ce = col.AddComponent(typeof(ColliderToEntity)) as ColliderToEntity;
			ce.SetEntity(ParentAsEntity);
			
			BoxCollider r = col.AddComponent<BoxCollider>();
            r.center = _colliderBounds.center;
            r.size = _colliderBounds.size;
		}
	}

	/// <summary>
	/// Returns true when the model supplies its own "Collider" child. Every collider beneath it,
	/// nested ones included, then gets the entity link and the same layer rules as the generated
	/// box.
	/// </summary>
	private bool SetupCustomCollider()
	{
		Transform collider = ParentAsEntity.GameObjectComp.GameObject.transform.Find("Collider");

		if (collider == null)
		{
			return false;
		}

		GameObject customCollider = collider.gameObject;

		Collider[] ColliderChildren = customCollider.GetComponentsInChildren<Collider>();

		foreach (Collider cc in ColliderChildren)
		{
			ColliderToEntity ce = cc.gameObject.AddComponent(typeof(ColliderToEntity)) as ColliderToEntity;
			ce.SetEntity(ParentAsEntity);

			if (ParentAsEntity.IsBuildBlueprint)
			{
				cc.gameObject.layer = _ignoreRaycastLayer;
			}
			else
			{
				cc.gameObject.layer = _colliderLayer;
				
				if (_parent is PlanetEntity)
				{
					cc.gameObject.layer = 17;
				}
				else
				{
					cc.gameObject.layer |= (ParentAsEntity.Walkable) ? _walkableLayer : _obstacleLayer;
				}
			}
		}
		
		return true;
	}
}
