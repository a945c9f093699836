/*
 * Holds two robot service structures. The recharge station lights up and draws power while its
 * "charge" spot is occupied, switching its material, its particle emission and a power request. It
 * also exposes a recharge rate read from the entity's properties. The recycler, when given a robot
 * colonist, runs a door-open, grind-loop and door-close animation sequence. Once the loop starts,
 * a timed routine plays the robot's recycle clip, shows a particle effect, drops recycled items on
 * a walkable footprint cell, hides and destroys the robot, then stops the sequence.
 */
using System.Collections.Generic;
using UnityEngine;


public class ERobotRechargeStation : EStructure
{
    /// <summary>
    /// Defaults to 1 when the "recharge_rate" property is absent.
    /// </summary>
    float _rechargeRate;

    CInteractSpot _chargeSpot = null;

    UnityEngine.Material _idleMaterial;
    UnityEngine.Material _activeMaterial;
    UnityEngine.ParticleSystem _particles;

    PowerConsumptionRequest _powerRequest;
    int _powerNeeded = 0;

    public ERobotRechargeStation()
    {
    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        _idleMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<UnityEngine.Material>("Materials/Objects/ChargePad/mat_ChargePad_idle");
        _activeMaterial = Singleton<GameManager>.Instance.GameDataDB.GetResource<UnityEngine.Material>("Materials/Objects/ChargePad/mat_ChargePad_active");
        _powerNeeded = this.GetPropertyValue<int>("power_needed");
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
    }

    public override void OnCreated()
    {
        base.OnCreated();

        if(HasPropertyValue("recharge_rate"))
        {
            _rechargeRate = this.GetPropertyValue<float>("recharge_rate");
        }
        else
        {
            _rechargeRate = 1f;
        }

        _powerNeeded = this.GetPropertyValue<int>("power_needed");
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);

        _chargeSpot = GetInteractSpot("charge");
        _chargeSpot.CBOccupied += OnChargeSpotOccupied;
        _chargeSpot.CBUnccupied += OnChargeSpotUnoccupied;
    }

    public override bool UpdateVisuals()
    {
        if(base.UpdateVisuals() == false)
        {
            return false;
        }

        // The idle material is applied only once the structure counts as built; before that,
        // whatever base.UpdateVisuals set is kept.
        if (GenUtil.IsEntityBuilt(this))
        {
            _gameObject.SetMaterial(_idleMaterial);
        }

        // The particle system is found here, so UpdateParticles depends on UpdateVisuals having
        // run before any occupancy event.
        UnityEngine.GameObject particleObj = _gameObject.GameObject.transform.Find("ChargeParticles").gameObject;
        _particles = particleObj.GetComponent<UnityEngine.ParticleSystem>();
        UpdateParticles();

        return true;
    }

    public override void Destroy()
    {
        if (_chargeSpot != null)
        {
            _chargeSpot.CBOccupied -= OnChargeSpotOccupied;
            _chargeSpot.CBUnccupied -= OnChargeSpotUnoccupied;
            _chargeSpot = null;
            _particles = null;
        }
        base.Destroy();
    }

    void UpdateParticles()
    {
        // EmissionModule is a struct, but Unity's module accessors write through, so setting
        // enabled on this copy changes the particle system.
        if (_chargeSpot.Occupied)
        {
            UnityEngine.ParticleSystem.EmissionModule em = _particles.emission;
            em.enabled = true;
        }
        else
        {
            UnityEngine.ParticleSystem.EmissionModule em = _particles.emission;
            em.enabled = false;
        }
    }

    void OnChargeSpotOccupied(CInteractSpot spot, GameEntity entity)
    {
        _gameObject.SetMaterial(_activeMaterial);
        UpdateParticles();
        // Power is requested only while a robot occupies the spot, and the request is switched off
        // again when the spot is vacated.
        _powerRequest.Active = true;
    }

    void OnChargeSpotUnoccupied(CInteractSpot spot, GameEntity entity)
    {
        _gameObject.SetMaterial(_idleMaterial);
        UpdateParticles();
        _powerRequest.Active = false;
    }

    public float RechargeRate
    {
        get { return _rechargeRate; }
    }
}
public class ERobotRecycler : EStructure
{
    CAnimation _animation = null;
    AnimSequenceInLoopOut _animSequence;

    /// <summary>
    /// The robot being recycled; RecycleRobot sets it, and DeconstructRoutine clears it after
    /// destroying the robot.
    /// </summary>
    GDColonistRobot _activeRobot;
    YieldRoutine _deconstructRoutine;

    CAudioOneShot _idleAudio = null;
    CAudioOneShot _doorsAudio = null;


    static string ANIM_IDLE = "anim_idle";
    static string ANIM_DOOROPEN = "anim_DoorsOpen";
    static string ANIM_DOORCLOSE = "anim_DoorsClose";
    static string ANIM_GRINDERLOOP = "anim_GrindLoop";
    static string ANIM_ROBOT_RECYCLE = "Recycled";

    static string AUDIO_RUN_IDLE = "Audio/FX/sfx_loop_RRecycler_Running";
    static string AUDIO_DOORS_OPEN = "Audio/FX/sfx_RRecycler_DoorsOpen";

    PowerConsumptionRequest _powerRequest;
    int _powerNeeded = 0;

    public ERobotRecycler()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _powerNeeded = this.GetPropertyValue<int>("power_needed");
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
    }

    public override void OnCreated()
    {
        base.OnCreated();

        _animation = FindComponent<CAnimation>();
        _animSequence = new AnimSequenceInLoopOut(_animation);

        _powerNeeded = this.GetPropertyValue<int>("power_needed");
        _powerRequest = MF.Core.GM.PowerMgr.CreatePowerConsumptionRequest(this, _powerNeeded, false);
    }

    public void RecycleRobot(GDColonist r)
    {
        // Only robot colonists are accepted; any other colonist is ignored, with no animation,
        // audio or power.
        if (!(r is GDColonistRobot))
        {
            return;
        }

        _activeRobot = r as GDColonistRobot;

        _animSequence.Play(ANIM_DOOROPEN, ANIM_GRINDERLOOP, ANIM_DOORCLOSE);
        // Removing before adding keeps exactly one subscription per handler, even when
        // RecycleRobot runs more than once.
        _animSequence.CBSequenceComplete -= OnAnimSequenceComplete;
        _animSequence.CBLoopAnimationStarted -= OnLoopAnimStarted;
        _animSequence.CBSequenceComplete += OnAnimSequenceComplete;
        _animSequence.CBLoopAnimationStarted += OnLoopAnimStarted;

        _doorsAudio = AddComponent(new CAudioOneShot(AUDIO_DOORS_OPEN)) as CAudioOneShot;
        _doorsAudio.SetProperties(1f, false, true);

        _powerRequest.Active = true;
    }

    void OnLoopAnimStarted(AnimSequenceInLoopOut obj)
    {
        // Started Time To Recycle
        if (_idleAudio != null)
        {
            RemoveComponent(_idleAudio);
            _idleAudio = null;
        }

        // Any running loop left from an earlier run is removed first, so only one plays at a time.
        _idleAudio = AddComponent(new CAudioOneShot(AUDIO_RUN_IDLE)) as CAudioOneShot;
        _idleAudio.SetProperties(0.8f, true, false);
        // The routine starts when the grinder loop begins, not in RecycleRobot, so the door-open
        // clip has finished before the robot is processed.
        _deconstructRoutine = new YieldRoutine(DeconstructRoutine());
    }

    /// <summary>
    /// Timed steps: recycle clip and reparenting, wait 1 s, effect, wait 3 s, drop items and stop
    /// power, hide the robot, wait 0.5 s, then destroy it and clean up, about 4.5 s in all.
    /// </summary>
    System.Collections.IEnumerator DeconstructRoutine()
    {
        if (_activeRobot.ColonistEntity.Animation != null && _activeRobot.ColonistEntity.Animation.HasClip(ANIM_ROBOT_RECYCLE))
        {
            _activeRobot.ColonistEntity.Animation.Play(ANIM_ROBOT_RECYCLE);
            _activeRobot.ColonistEntity.NavAgent.PauseMovement();
            // Parenting to the deconstruct spot's point keeps the robot attached there while its
            // clip plays and its movement is paused.
            _activeRobot.ColonistEntity.GameObjectComp.GameObject.transform.SetParent(GetInteractSpot("deconstruct").PointGameObject.transform);
        }
        else
        {
            Debug.LogError(this + " :: Unable to play robot recycle animation. Animation not found.");
        }

        yield return new YTWaitForSeconds(1f);

        // Play deconstruct pfx
        GameObject pfxPoint = _gameObject.GetPoint("pfx", "deconstruct");
        GameEntity visEffect = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("pfx_robodeconstruct") as GameEntity;
        if (visEffect != null)
        {
            visEffect.UpdateVisuals();
            visEffect.SetPositionRotationScale(pfxPoint.transform.position, Quaternion.Euler(-90, 0, 0), Vector3.one);
        }

        // Wait time for visual effect (other than just play animation clip above) 
        yield return new YTWaitForSeconds(3f);

        // Find walkable cell
        Cell dumpCell = null;
        // Takes the first walkable footprint cell the dictionary yields; if there is none, no
        // items are dropped and an error is logged.
        foreach (KeyValuePair<Cell, EFootprintCellType> kvp in _footprintCells)
        {
            if (kvp.Value == EFootprintCellType.Walkable)
            {
                dumpCell = kvp.Key;
                break;
            }
        }

        // Add recycled items to walkable cell.
        if (dumpCell != null)
        {
            Inventory robotInv = _activeRobot.RecycledItems(0.5f);
            foreach(KeyValuePair<string, int> kvp in robotInv.Items)
            {
                MF.Core.GM.InventoryMgr.DropOnFloor(dumpCell, kvp.Key, kvp.Value);
            }
        }
        else
        {
            Debug.LogError(this + "Error Dumping Recycled Items On Walkable Cell. No Walkable Cell Found!");
        }

        _powerRequest.Active = false;

        // The robot is hidden now and destroyed half a second later, after the attribute effect
        // has been added.
        _activeRobot.ColonistEntity.Hide();
        _activeRobot.AddAttributeEffect("dmg_effect_recycler");

        // Destroy Robot
        yield return new YTWaitForSeconds(0.5f);
        if (_activeRobot != null)
        {
            _activeRobot.Destroy();
            _activeRobot = null;
        }

        // Cleanup
        if (_idleAudio != null)
        {
            RemoveComponent(_idleAudio);
            _idleAudio = null;
        }

        // The same door sound plays again as the routine ends.
        _doorsAudio = AddComponent(new CAudioOneShot(AUDIO_DOORS_OPEN)) as CAudioOneShot;
        _doorsAudio.SetProperties(1f, false, true);

        // The sequence is stopped only after the robot is gone, so the grind loop keeps playing
        // through the whole routine.
        _animSequence.Stop();
        _deconstructRoutine = null;
    }

    void OnAnimSequenceComplete(AnimSequenceInLoopOut obj)
    {
        // Once the sequence reports completion, the recycler returns to its idle clip.
        _animation.Play(ANIM_IDLE, 0.2f);
    }
}
