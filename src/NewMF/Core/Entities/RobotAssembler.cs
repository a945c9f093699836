/*
 * Drives the visuals and sound of a robot assembly structure from the events of its
 * CColonistAssembly component. When construction starts, the Assembly_Begin clip plays and a
 * template robot model is spawned on a mount point. The lasers, particles, light and looping audio
 * only switch on when that clip finishes, and then Assembly_Loop begins. Progress events write the
 * assembly percentage into the template's materials. Finishing or losing construction hides the
 * effects, removes the template and plays Assembly_End, which then returns to Idle. Every
 * animation end runs UpdateState again, so the visuals keep following the component's Constructing
 * flag.
 */
using System;
using UnityEngine;

public class ERobotAssembler : EStructure
{
    /// <summary>
    /// Created on demand by StartAudio and removed by StopAudio, so null means the loop is not
    /// playing.
    /// </summary>
    CAudioOneShot _audioController = null;
    CColonistAssembly _assemblyComp = null;
    CAnimation _animation = null;

    Transform _laserMount01;
    Transform _laserMount02;

    Transform _robotMount;

    GameObject _laser01;
    GameObject _laser02;
    GameObject _laserPrefab;
    CLightSource _lightSrc;

    /// <summary>
    /// Instance of the recipe's model template, parented under _robotMount; while it is non-null,
    /// SpawnRobotTemplate will not spawn another.
    /// </summary>
    GameObject _robotEntity;
    GameObject _constructionParticles;

    string _audioPath = "Audio/FX/sfx_RobotAssemblerLoop";

    public ERobotAssembler()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        _assemblyComp = FindComponent<CColonistAssembly>();
        _assemblyComp.CBConstructionStarted += OnConstructionStarted;
        _assemblyComp.CBConstructing += OnConstructionProgress;
        _assemblyComp.CBConstructionFinished += OnConstructionFinished;

        // A new CAnimation is added here rather than looked up, and its finish callback is what
        // moves Begin on to Loop and End on to Idle.
        _animation = AddComponent(new CAnimation()) as CAnimation;
        _animation.CBAnimFinished += OnAnimationFinished;

        _lightSrc = FindComponent<CLightSource>();
        // Manual control lets ShowLasers and HideLasers switch the light together with the lasers.
        _lightSrc.ManualControl = true;

        UpdateState();
    }

    public override bool UpdateVisuals()
    {
        if (base.UpdateVisuals() == false)
            return false;

        // Lasers are instantiated under the arm mounts before UpdateState, so ShowLasers and
        // HideLasers have objects to toggle.
        SetupLasers();
        UpdateState();

        return true;
    }
    
    public override void Destroy()
    {
        base.Destroy();

        _animation.CBAnimFinished -= OnAnimationFinished;

        if (_assemblyComp != null)
        {
            _assemblyComp.CBConstructionStarted -= OnConstructionStarted;
            _assemblyComp.CBConstructing -= OnConstructionProgress;
            _assemblyComp.CBConstructionFinished -= OnConstructionFinished;
        }
    
    }

    void SetupLasers()
    {
        _laserPrefab = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>("Misc/RobotAssemblyLaser");
        _laserMount01 = _gameObject.GameObject.transform.Find("Arm_L_BaseCover/Arm_L_Mid/Arm_L_Upper/Dummy001");
        _laserMount02 = _gameObject.GameObject.transform.Find("Arm_R_BaseCover/Arm_R_Mid/Arm_R_Upper/Dummy002");
        _laser01 = GameObject.Instantiate(_laserPrefab, _laserMount01, false);
        _laser02 = GameObject.Instantiate(_laserPrefab, _laserMount02, false);

        _constructionParticles = GameObjectComp.GameObject.transform.Find("ConstructionParticles").gameObject;
    }

    void UpdateState()
    {
        // The missing component is logged and skipped rather than thrown, so the structure simply
        // shows no assembly visuals.
        if(_assemblyComp == null)
        {
            Debug.LogError(this + " :: Error Updating State. Missing CColonistAssembly Component!");
            return;
        }

        if (Destroyed)
        {
            return;
        }

        // Effects are turned off while the building itself still has work left; StartConstruction
        // below can still run if the component reports Constructing.
        if (BuildInfo != null)
        {
            if (BuildInfo.IsDoneWork() == false)
            {
                StopConstruction();
            }
        }

        // Constructing is the single switch: true starts or keeps the sequence, and false removes
        // the lasers, audio and template.
        if (_assemblyComp.Constructing)
        {
            StartConstruction();
        }
        else
        {
            StopConstruction();
        }
    }

    void ShowLasers()
    {
        if(_laser01 != null)
        {
            _laser01.SetActive(true);
        }

        if(_laser02 != null)
        {
            _laser02.SetActive(true);
        }

        if(_constructionParticles != null)
        {
            _constructionParticles.SetActive(true);
        }

        if(_lightSrc != null)
        {
            _lightSrc.TurnOn();
        }
    }

    void HideLasers()
    {
        if (_laser01 != null)
        {
            _laser01.SetActive(false);
        }

        if (_laser02 != null)
        {
            _laser02.SetActive(false);
        }

        if (_constructionParticles != null)
        {
            _constructionParticles.SetActive(false);
        }

        if (_lightSrc != null)
        {
            _lightSrc.TurnOff();
        }
    }

    void StartAudio()
    {
        // The null check stops repeated Assembly_Begin finishes from stacking several looping
        // audio components.
        if(_audioController == null)
        {
            _audioController = AddComponent(new CAudioOneShot(_audioPath)) as CAudioOneShot;
            _audioController.SetProperties(0.5f, true, false);
        }
    }

    void StopAudio()
    {
        if(_audioController != null)
        {
            // Removing the component ends the loop, and clearing the field lets the next
            // StartAudio create a new one.
            RemoveComponent(_audioController);
            _audioController = null;
        }
    }

    void SpawnRobotTemplate()
    {
        // Each guard returns before _robotEntity is set, so a later UpdateState or construction
        // start can try to spawn again.
        if (_assemblyComp.Constructing == false)
        {
            return;
        }

        if(_robotEntity != null)
        {
            return;
        }
        
        // The template model comes from the active recipe, so the shape shown depends on what is
        // being assembled.
        string robotModelPath = _assemblyComp.ActiveRecipe.ModelTemplatePath;

        if (String.IsNullOrEmpty(robotModelPath))
        {
            Debug.LogError(this + " :: Error spawning robot template graphic. Model path is null or empty!");
            return;
        }

        if (_gameObject.GameObject == null)
        {
            return;
        }

        // Get the mount
        _robotMount = _gameObject.GameObject.transform.Find("points/interact_mountrobot");

        GameObject robotModelPrefab = Singleton<GameManager>.Instance.GameDataDB.GetResource<GameObject>(robotModelPath);
        if(robotModelPrefab == null)
        {
            Debug.LogError(this + " :: Error spawning robot template graphic. No prefab found at path: " + robotModelPath);
            return;
        }

        // Spawn robot model into scene
        _robotEntity = GameObject.Instantiate(robotModelPrefab, _robotMount);
        // Zeroing the local position and rotation seats the model exactly on the mount point.
        _robotEntity.transform.localPosition = Vector3.zero;
        _robotEntity.transform.localRotation = Quaternion.identity;
        // Shows the current progress at once, so a template spawned partway through a build does
        // not wait for the next progress event.
        UpdateRobotGameObjectPercent();
    }

    void DestroyRobotRemplate()
    {
        if(_robotEntity == null)
        {
            return;
        }

        GameObject.Destroy(_robotEntity);
        _robotEntity = null;
    }

    /// <summary>
    /// Writes ProgressPercent into the "_Progress" float of every renderer under the template;
    /// without an assembly component the value falls back to 0.
    /// </summary>
    void UpdateRobotGameObjectPercent()
    {
        if(_robotEntity == null)
        {
            return;
        }

        float progressPercent = 0f;
        if(_assemblyComp != null)
        {
            progressPercent = _assemblyComp.ProgressPercent;
        }

        Renderer[] renderers = _robotEntity.GetComponentsInChildren<Renderer>();
        foreach(Renderer r in renderers)
        {
            // Already instanced via call with gameObject.renderer.material
            r.material.SetFloat("_Progress", progressPercent);
        }

    }

    public CColonistAssembly AssemblyComponent
    {
        get { return _assemblyComp; }
    }

    void StartConstruction()
    {
        // Begin only starts from Idle, so repeated StartConstruction calls while Begin or Loop is
        // running do not restart the sequence.
        if (_animation.CurrentClip == "Idle")
        {
            _animation.Play("Assembly_Begin", 0.1f);
        }

        SpawnRobotTemplate();
    }

    /// <summary>
    /// destroyTemplate defaults to true; passing false hides effects and audio but keeps the
    /// template model.
    /// </summary>
    void StopConstruction(bool destroyTemplate = true)
    {
        HideLasers();
        StopAudio();
        if (destroyTemplate)
        {
            DestroyRobotRemplate();
        }

        // Any clip other than Idle, including a Begin still in progress, is cut to Assembly_End,
        // and the finish of that clip then plays Idle.
        if (_animation.CurrentClip != "Idle")
        {
            _animation.Play("Assembly_End", 0.1f);
        }
    }

    void OnConstructionStarted(CColonistAssembly obj)
    {
        StartConstruction();
    }

    void OnConstructionProgress(CColonistAssembly obj)
    {
        UpdateRobotGameObjectPercent();
    }

    void OnConstructionFinished(CColonistAssembly obj)
    {
        StopConstruction();
    }

    void OnAnimationFinished(CAnimation anim, string animID)
    {
        // Effects and audio wait until the opening animation completes; Assembly_Loop then plays
        // until StopConstruction ends it.
        if(animID == "Assembly_Begin")
        {
            ShowLasers();
            StartAudio();
            _animation.Play("Assembly_Loop", 0.2f, 0.2f);
        }

        if(animID == "Assembly_End")
        {
            _animation.Play("Idle", 0.01f, 1);
        }

        
        // Checking again after every clip applies any change to Constructing that happened while
        // the clip was playing.
        UpdateState();
    }

}
