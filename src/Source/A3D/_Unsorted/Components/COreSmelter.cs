/*
 * Switches the parent's material to an active version while someone occupies its "craft" interact
 * spot, and back to the normal material when the spot is freed. Both materials are loaded in
 * OnLoaded. The first parent visual update subscribes to the spot, and removal unsubscribes from
 * both the parent and the spot.
 */
using UnityEngine;

public class COreSmelter : EntityComponent {

    Material _normalMaterial;
    Material _activeMaterial;

    CInteractSpot _craftSpot;

    public COreSmelter() { }

    // State Initialization
    public override void OnLoaded() {
        base.OnLoaded();

        _normalMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/OreSmelter/mat_smelter");
        _activeMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<Material>("Materials/Objects/OreSmelter/mat_smelter_active");
    }

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();

        ParentAsEntity.RegisterUpdateVisualsCallback(OnParentUpdateVisuals);

    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        GameEntity parent = OldParent as GameEntity;
        if(parent != null) {
            parent.UnregisterUpdateVisualsCallback(OnParentUpdateVisuals);
        }
        if(_craftSpot != null) {
            _craftSpot.CBOccupied -= OnCraftSpotOccupied;
            _craftSpot.CBUnccupied -= OnCraftSpotUnOccupied;
        }
    }

    void OnParentUpdateVisuals(GameEntity e) {
        // The guard subscribes only once however many visual updates arrive.
        if(_craftSpot == null) {
            _craftSpot = e.GetInteractSpot("craft");
            _craftSpot.CBOccupied += OnCraftSpotOccupied;
            _craftSpot.CBUnccupied += OnCraftSpotUnOccupied;
        }
    }

    void OnCraftSpotOccupied(CInteractSpot spot, GameEntity e) {
        // This replaces the material on the parent's whole GameObjectComp.
        ParentAsEntity.GameObjectComp.SetMaterial(_activeMaterial);
    }

    void OnCraftSpotUnOccupied(CInteractSpot spot, GameEntity e) {
        ParentAsEntity.GameObjectComp.SetMaterial(_normalMaterial);
    }
}
