/*
 * Drives the look of the aeroponics farm structure from its built and operational state. Materials
 * load in OnLoaded, and the light source and crop grower are found in OnCreated. Each visual
 * rebuild re-finds the two droplet particle systems and reapplies material and light, as does any
 * received message. A background routine replays the droplets every 60 to 90 seconds while the
 * farm runs with a crop, and Destroy cancels it.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class EAeroponicsFarm : EStructure
{
    private Material _idleMaterial;
    private Material _activeMaterial;

    private CLightSource _lightSrc;
    private ParticleSystem[] _waterMistparticles;
    private CCropGrower _cropGrower;

    private YieldRoutine _waterMistRoutine;

    public EAeroponicsFarm() : base()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _idleMaterial = GameManager.Instance.GameDataDB.GetResource<Material>("Materials/Objects/Aeroponics/mat_Aeroponics_idle");
        _activeMaterial = GameManager.Instance.GameDataDB.GetResource<Material>("Materials/Objects/Aeroponics/mat_Aeroponics_active");
    }

    public override void OnCreated()
    {
        base.OnCreated();

        _lightSrc = FindComponent<CLightSource>();
        _lightSrc.ManualControl = true;

        _cropGrower = FindComponent<CCropGrower>();

        _waterMistRoutine = new YieldRoutine(WaterMistRoutine(), false);
    }

    public override void Destroy()
    {
        base.Destroy();

        if (_waterMistRoutine != null)
        {
            // Nulling the fields after Cancel makes a second Destroy skip this block.
            _waterMistRoutine.Cancel();
            _waterMistRoutine = null;
            _waterMistparticles = null;
        }
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        // The array is kept across rebuilds, but its entries are reassigned each time so they
        // point at the current child objects.
        if (_waterMistparticles == null)
        {
            _waterMistparticles = new ParticleSystem[2];
        }

        // Requires children named Water Droplets_1 and Water Droplets_2; if either is missing,
        // Find returns null and reading gameObject throws.
        GameObject particles1 = _gameObject.GameObject.transform.Find("Water Droplets_1").gameObject;
        GameObject particles2 = _gameObject.GameObject.transform.Find("Water Droplets_2").gameObject;
        _waterMistparticles[0] = particles1.GetComponent<ParticleSystem>();
        _waterMistparticles[1] = particles2.GetComponent<ParticleSystem>();

        SetActiveVisuals();

        return true;
    }

    public void SetActiveVisuals()
    {
        // An unbuilt farm only has its light turned off; its material is left unchanged.
        if (!GenUtil.IsEntityBuilt(this))
        {
            if (_lightSrc != null)
            {
                _lightSrc.TurnOff();
            }
            return;
        }

        if (GenUtil.IsEntityOperational(this))
        {
            _gameObject.SetMaterial(_activeMaterial, true);

            if (_lightSrc != null)
            {
                _lightSrc.TurnOn();
            }
        }
        else
        {
            _gameObject.SetMaterial(_idleMaterial, true);

            if (_lightSrc != null)
            {
                _lightSrc.TurnOff();
            }
        }
    }

    IEnumerator WaterMistRoutine()
    {
        while (true)
        {
            // Each cycle first waits a random 60 to 90 seconds, so mist bursts are never closer
            // than 60 seconds apart.
            yield return new YTWaitForSeconds(UnityEngine.Random.Range(60.0f, 90.0f), false);

            // A farm that is off, has no current crop, or has no particle references yet skips
            // this cycle but keeps looping.
            if (!GenUtil.IsEntityOperational(this))
                continue;

            if (_cropGrower == null || _cropGrower.CurrentCrop == null)
                continue;

            if (_waterMistparticles == null)
                continue;

            foreach (var particleSys in _waterMistparticles)
            {
                // Clear before Play restarts each burst from empty instead of adding to particles
                // still alive.
                particleSys.Clear();
                particleSys.Play();
            }
        }
    }

    public override void ReceiveMessage(Enums.EMessageType type)
    {
        base.ReceiveMessage(type);

        SetActiveVisuals();
    }
}
