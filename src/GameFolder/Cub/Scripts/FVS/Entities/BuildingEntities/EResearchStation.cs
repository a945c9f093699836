/*
 * Reflects whether someone is at a research station's research interact spot. Occupied means a
 * looping typing sound and a visible Screen child; vacant means no sound and a hidden screen.
 * Occupancy callbacks switch the state directly, while OnCreated and UpdateVisuals resync it from
 * the spot's Occupied flag. Destroy unhooks both callbacks before the base teardown.
 */
using UnityEngine;

public class EResearchStation : EStructure {

    private CAudioOneShot _audioController;
    private CInteractSpot _researchSpot;
    private GameObject _screenObject;
    private string _audioPath = "Audio/FX/sfx_keybooardtype_loop";

    public EResearchStation() : base() { }

    public override void OnCreated() {
        base.OnCreated();

        _researchSpot = GetInteractSpot("research");
        _researchSpot.CBOccupied += OnResearchSpotOccupied;
        _researchSpot.CBUnccupied += OnResearchSpotUnoccupied;

        // This runs before UpdateVisuals has found the screen; the null check in the handlers
        // leaves the screen for the later resync.
        UpdateState();
    }

    public override void Destroy() {
        if (_researchSpot != null) {
            _researchSpot.CBOccupied -= OnResearchSpotOccupied;
            _researchSpot.CBUnccupied -= OnResearchSpotUnoccupied;
            _researchSpot = null;
        }

        base.Destroy();
    }

    public override bool UpdateVisuals() {
        if (!base.UpdateVisuals()) {
            return false;
        }

        // The screen is found by name, and its visibility is reapplied by the UpdateState call
        // right after.
        _screenObject = _gameObject.transform.Find("Screen").gameObject;

        UpdateState();

        return true;
    }

    private void UpdateState() {
        // Without a spot there is nothing to reflect, so the current look is kept.
        if (_researchSpot == null) {
            return;
        }

        if (_researchSpot.Occupied) {
            HandleOnState();
        } else {
            HandleOffState();
        }
    }

    private void OnResearchSpotOccupied(CInteractSpot spot, GameEntity entity) {
        HandleOnState();
    }
    private void OnResearchSpotUnoccupied(CInteractSpot spot, GameEntity entity) {
        HandleOffState();
    }


    private void HandleOnState() {
        // The sound is created once; HandleOffState removes it and clears the field so the next
        // occupancy makes a new one.
        if (_audioController == null) {
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(0.2f, true, false);
        }

        if (_screenObject != null) {
            _screenObject.SetActive(true);
        }
    }

    private void HandleOffState() {
        if (_audioController != null) {
            RemoveComponent(_audioController);
            _audioController = null;
        }

        if (_screenObject != null) {
            _screenObject.SetActive(false);
        }
    }
}
