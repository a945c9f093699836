/*
 * Animates a comm station around its sitscan interact spot. When the spot is occupied, an
 * in-loop-out sequence plays TurnOn, OnLoop and TurnOff. The screens, light and looping sound are
 * switched on only when the sequence raises its loop-started callback. When the spot is vacated,
 * they are switched off at once and the sequence is stopped. On sequence completion the station
 * plays OffLoop. UpdateVisuals finds the screen objects and sets the planet map as the middle
 * screen's emission map before resyncing. Destroy unhooks all four callbacks before the base
 * teardown.
 */
using UnityEngine;

public class ECommStation : EStructure
{
    private CInteractSpot _interactSpot;
    private CAnimation _animation;
	private AnimSequenceInLoopOut _animSequence;
	private CLightSource _light;
    private CAudioOneShot _audioController;
    private GameObject _leftScreen;
    private GameObject _rightScreen;
    private GameObject _midScreen;
    private string _audioPath = "Audio/FX/sfx_commstation_loop";

    public ECommStation() : base() { }

    public override void OnCreated() {
        base.OnCreated();

        // The spot's Occupied flag is the only input UpdateState reads; both occupancy callbacks
        // simply call UpdateState.
        _interactSpot = GetInteractSpot("sitscan");
        _interactSpot.CBOccupied += OnSpotOccupied;
        _interactSpot.CBUnccupied += OnSpotUnoccupied;

        _light = FindComponent<CLightSource>();
        // The light is under manual control, so only ShowScreens and HideScreens switch it.
        _light.ManualControl = true;

        _animation = AddComponent(new CAnimation("mesh_commstation")) as CAnimation;
        _animSequence = new AnimSequenceInLoopOut(_animation);
        // The screens are shown from the loop-started callback, not when playback begins.
        _animSequence.CBLoopAnimationStarted += OnAnimSequenceLoopStarted;
		_animSequence.CBSequenceComplete += OnAnimSequenceComplete;

        // This runs before UpdateVisuals has found the screens; the null checks in ShowScreens and
        // HideScreens cover that case.
        UpdateState();
    }    

    public override bool UpdateVisuals() {
        if (!base.UpdateVisuals()) {
            return false;
        }

        // Screens are found by hierarchy path. If any node on a path is renamed, Find returns null
        // and the .gameObject access throws.
        _leftScreen = _gameObject.GameObject.transform.Find("mesh_commstation/mesh_slider001/mesh_slider_arm001/mesh_monitor_frame001/screen_left").gameObject;
        _rightScreen = _gameObject.GameObject.transform.Find("mesh_commstation/mesh_slider002/mesh_slider_arm002/mesh_monitor_frame002/screen_right").gameObject;
        _midScreen = _gameObject.GameObject.transform.Find("mesh_commstation/mid_screen").gameObject;
        var midScreenMR = _midScreen.GetComponent<MeshRenderer>();
        // sharedMaterial is the material asset shared by every renderer that uses it, so the map
        // texture appears on all of them, not just on this station.
        midScreenMR.sharedMaterial.SetTexture("_EmissionMap",MF.Core.GM.PlanetMap.MapTexture);

        UpdateState();
        return true;
    }

    public override void Destroy() {
        if (_interactSpot != null) {
            _interactSpot.CBOccupied -= OnSpotOccupied;
            _interactSpot.CBUnccupied -= OnSpotUnoccupied;
            _interactSpot = null;
        }

        if (_animSequence != null) {
            _animSequence.CBLoopAnimationStarted -= OnAnimSequenceLoopStarted;
            _animSequence.CBSequenceComplete -= OnAnimSequenceComplete;
            _animSequence = null;
        }

        base.Destroy();
    }

    public override void ReceiveMessage(Enums.EMessageType type) {
        base.ReceiveMessage(type);
        UpdateState();
    }

    private void OnSpotUnoccupied(CInteractSpot arg1, GameEntity arg2) {
        UpdateState();
    }

    private void OnSpotOccupied(CInteractSpot arg1, GameEntity arg2) {
        UpdateState();
    }

    private void UpdateState() {
        if (_interactSpot == null) {
            return;
        }

        // When occupied, the full sequence plays; the screens come on later, through
        // OnAnimSequenceLoopStarted.
        if (_interactSpot.Occupied) {
            _animSequence.Play("TurnOn", "OnLoop", "TurnOff");
        } else {
            // When vacated, screens, light and sound go off immediately rather than after an off
            // animation.
            HideScreens();
            if (_animSequence != null) {
                _animSequence.Stop();
            }
        }
    }

    private void ShowScreens() {
        if (_leftScreen != null) {
            _leftScreen.SetActive(true);
        }
        if (_rightScreen != null) {
            _rightScreen.SetActive(true);
        }
        if (_midScreen != null) {
            _midScreen.SetActive(true);
        }

        _light.TurnOn();

        // Only one sound component exists at a time; HideScreens removes it and clears the field.
        if (_audioController == null) {
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(0.1f, true, false);
        }
    }

    private void HideScreens() {
        if (_leftScreen != null) {
            _leftScreen.SetActive(false);
        }
        if (_rightScreen != null) {
            _rightScreen.SetActive(false);
        }
        if (_midScreen != null) {
            _midScreen.SetActive(false);
        }

        _light.TurnOff();

        if (_audioController != null) {
            RemoveComponent(_audioController);
            _audioController = null;
        }
    }
	
	private void OnAnimSequenceComplete(AnimSequenceInLoopOut animSequence) {
        // Once the in-loop-out sequence reports completion, the model plays the OffLoop clip.
        _animation.Play("OffLoop", 0, 1f);
	}

	private void OnAnimSequenceLoopStarted(AnimSequenceInLoopOut obj) {
		ShowScreens();
	}
}
