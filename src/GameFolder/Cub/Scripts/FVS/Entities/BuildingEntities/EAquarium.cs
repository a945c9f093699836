/*
 * Controls an aquarium structure's ambience: its lights, particle emitters and a looping bubble
 * sound are switched on or off together. The on state requires the structure to be built, Enabled
 * and supplied with its needed resources. UpdateVisuals, received messages, and enable and disable
 * events all go through UpdateOnOffState. Lights are found once in OnCreated, while particle
 * systems are collected again from the current game object on every visual rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

public class EAquarium : EStructure
{
    private CAudioOneShot _audioController;
    private List<CLightSource> _lightSources;
    private List<ParticleSystem> _particles;
	private string _audioPath = "Audio/FX/sfx_bubbles_loop";

    public EAquarium() : base() { }

    public override void OnCreated() {
        base.OnCreated();
        
        // Lights are put under manual control so that only this class's on/off state switches
        // them.
        _lightSources = FindComponents<CLightSource>();
        if (_lightSources != null) {
            foreach(CLightSource light in _lightSources) {
                light.ManualControl = true;
            }
        }
        // Starts empty so the on/off handlers can iterate it before UpdateVisuals has filled it.
        _particles = new List<ParticleSystem>();
    }

    public override bool UpdateVisuals() {
        if (!base.UpdateVisuals()) {
            return false;
        }

        // Cleared first so that repeated UpdateVisuals calls do not build up duplicate entries.
        _particles.Clear();
        _particles.AddRange(_gameObject.GameObject.GetComponentsInChildren<ParticleSystem>());

        // An unbuilt aquarium shows no particles.
        if (!GenUtil.IsEntityBuilt(this)) {
            foreach(ParticleSystem particleSys in _particles) {
                // EmissionModule is a struct view onto the particle system, so setting enabled on
                // this local copy still changes the system itself.
                ParticleSystem.EmissionModule thisEmChannel = particleSys.emission;
                thisEmChannel.enabled = false;
            }
        }

        UpdateOnOffState();

        return true;
    }

    public override void ReceiveMessage(Enums.EMessageType type) {
        base.ReceiveMessage(type);
        UpdateOnOffState();
    }

    public override void OnEnabled() {
        base.OnEnabled();
        UpdateOnOffState();
    }

    public override void OnDisabled() {
        base.OnDisabled();
        UpdateOnOffState();
    }

    private void UpdateOnOffState() {
        if (GenUtil.IsEntityBuilt(this) && Enabled && HasNeededResources()) {
            HandleOnState();
        } else {
            HandleOffState();
        }
    }

    private void HandleOnState() {
        // The sound component is created once per on period and removed in HandleOffState, so
        // repeated on calls do not stack loops.
        if (_audioController == null) {
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(0.25f, true, false);
        }

        foreach(CLightSource light in _lightSources) {
            light.TurnOn();
        }

        foreach(ParticleSystem particleSys in _particles) {
            ParticleSystem.EmissionModule thisEmChannel = particleSys.emission;
            thisEmChannel.enabled = true;
        }
    }

    private void HandleOffState() {
        // Removing the component and nulling the field lets the next on state create a fresh
        // sound.
        if (_audioController != null) {
            RemoveComponent(_audioController);
            _audioController = null;
        }

        foreach(CLightSource light in _lightSources) {
            light.TurnOff();
        }

        foreach(ParticleSystem particleSys in _particles) {
            ParticleSystem.EmissionModule thisEmChannel = particleSys.emission;
            thisEmChannel.enabled = false;
        }
    }
}
