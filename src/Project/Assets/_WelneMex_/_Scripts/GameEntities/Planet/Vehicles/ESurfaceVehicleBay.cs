/*
 * Makes a vehicle bay's interior light, particle emission and light flicker follow whether its
 * assembly component is constructing. All four assembly events lead to UpdateState, which also
 * runs once UpdateVisuals has found the light and particle systems. UpdateState needs both of
 * these, so UpdateVisuals must run before any event arrives. The flicker coroutine is created at
 * most once and is cancelled when construction stops or the entity is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ESurfaceVehicleBay : ESurfaceOutpost
{
    CVehicleAssembly _assemblyComp = null;
    Light _lightSrc = null;
    ParticleSystem[] _particleSystems = null;
    YieldRoutine _lightFlickerRoutine = null;

    // Settings
    float _baseIntensity = 3.0f;
    /// <summary>
    /// With a base of 3, each flicker target is picked from 2 to 5.
    /// </summary>
    float _maxLightIncrease = 2.0f;
    float _maxLightDecrease = 1.0f;
    /// <summary>
    /// Scaled by frame delta time to give the lerp factor for each step.
    /// </summary>
    float _flickerStrength = 10.0f;
    /// <summary>
    /// Seconds to wait between flicker steps.
    /// </summary>
    float _flickerFrequency = 0.01f;

    public ESurfaceVehicleBay() : base()
    {
    }

    public override void OnCreated()
    {
        base.OnCreated();

        // Assumed present: the event registrations below dereference it without a check.
        _assemblyComp = FindComponent<CVehicleAssembly>();

        // Register for callbacks
        _assemblyComp.CBMaterialsDelivered += OnConstructionStatusChanged;
        _assemblyComp.CBConstructionStarted += OnConstructionStatusChanged;
        _assemblyComp.CBConstructionStopped += OnConstructionStatusChanged;
        _assemblyComp.CBConstructionFinished += OnConstructionStatusChanged;
    }

    /// <summary>
    /// Every assembly event only re-syncs visuals to the Constructing flag, so one handler serves
    /// all four.
    /// </summary>
    void OnConstructionStatusChanged( CVehicleAssembly assembly )
    {
        UpdateState();
    }

    public override void Destroy()
    {
        base.Destroy();

        if (_assemblyComp != null)
        {
            // Remove our callbacks.
            _assemblyComp.CBMaterialsDelivered -= OnConstructionStatusChanged;
            _assemblyComp.CBConstructionStarted -= OnConstructionStatusChanged;
            _assemblyComp.CBConstructionStopped -= OnConstructionStatusChanged;
            _assemblyComp.CBConstructionFinished -= OnConstructionStatusChanged;
        }

        // Cancelling stops the coroutine from writing to the light after the entity is gone.
        if (_lightFlickerRoutine != null)
        {
            _lightFlickerRoutine.Cancel();
            _lightFlickerRoutine = null;
        }
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        // Get lights for assembly vfx.
        _lightSrc = _gameObject.GameObject.transform.Find("InteriorLight").GetComponent<Light>();

        // Get particles.
        _particleSystems = _gameObject.GameObject.transform.GetComponentsInChildren<ParticleSystem>();

        // Do a first update to set light status.
        UpdateState();

        return true;
    }

    void UpdateState()
    {
        // If the assembler is building, enable animated lighting settings.
        if (_assemblyComp.Constructing)
        {
            _lightSrc.enabled = true;
            foreach (ParticleSystem particles in _particleSystems)
            {
                // Emission is a module accessor that refers to its particle system, so setting
                // enabled on this local changes the system itself.
                var emitter = particles.emission;
                emitter.enabled = true;
            }

            // Start flicker routine.
            if (_lightFlickerRoutine == null)
                _lightFlickerRoutine = new YieldRoutine(UpdateLightFlicker());
        }
        else
        {
            // Turn off emitters.
            _lightSrc.enabled = false;
            foreach (ParticleSystem particles in _particleSystems)
            {
                var emitter = particles.emission;
                emitter.enabled = false;
            }

            // Nulling the field lets the next construction start create a fresh routine.
            if (_lightFlickerRoutine != null)
            {
                _lightFlickerRoutine.Cancel();
                _lightFlickerRoutine = null;
            }
        }
    }

    IEnumerator UpdateLightFlicker()
    {
        while (true)
        {
            // Moves part of the way toward a new random target on each step. For example, with
            // delta 0.02 the factor is 0.2, so an intensity of 3 moving toward 5 becomes 3.4.
            _lightSrc.intensity = Mathf.Lerp(_lightSrc.intensity, UnityEngine.Random.Range(_baseIntensity - _maxLightDecrease, _baseIntensity + _maxLightIncrease), _flickerStrength * MF.Core.GM.TimeMgr.DeltaTime);
            yield return new YTWaitForSeconds(_flickerFrequency);
        }
    }
}
