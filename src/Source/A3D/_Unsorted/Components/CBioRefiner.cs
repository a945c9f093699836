/*
 * Shows the parent's "mesh_screen" child only while someone occupies the parent's "craft" interact
 * spot. Each parent visual update finds the screen again and hides it, and the first update also
 * subscribes to the spot's occupied and unoccupied events. Removal unsubscribes from both the
 * parent and the spot.
 */
using UnityEngine;

public class CBioRefiner : EntityComponent {
    GameObject _screenObject;

    CInteractSpot _craftSpot;


    public CBioRefiner() { }

    // State Initialization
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
        // The screen is looked up and hidden on every visual update, so it starts off until the
        // spot's occupied event turns it on.
        _screenObject = e.GameObjectComp.transform.Find("mesh_screen").gameObject;
        _screenObject.SetActive(false);

        // Subscribing only on the first update keeps repeated visual updates from stacking
        // duplicate handlers on the spot.
        if(_craftSpot == null) {
            _craftSpot = e.GetInteractSpot("craft");
            _craftSpot.CBOccupied += OnCraftSpotOccupied;
            _craftSpot.CBUnccupied += OnCraftSpotUnOccupied;
        }
    }

    void OnCraftSpotOccupied(CInteractSpot spot, GameEntity e) {
        if(_screenObject != null) {
            _screenObject.SetActive(true);
        }
    }

    void OnCraftSpotUnOccupied(CInteractSpot spot, GameEntity e) {
        if(_screenObject != null) {
            _screenObject.SetActive(false);
        }
    }
}
