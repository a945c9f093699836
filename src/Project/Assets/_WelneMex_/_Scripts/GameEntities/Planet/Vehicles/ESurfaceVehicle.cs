using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Surface unit driven by its CVehicleAction components. Relays their start, progress and stop to
/// the CB callbacks and plays each action's in/loop/out animation.
/// </summary>
public class ESurfaceVehicle : ESurfaceUnit, IOnGameLoadComplete
{
    public System.Action<ESurfaceVehicle, CVehicleAction> CBVehicleActionStarted;           // Callback for vehicle starting an action.
    public System.Action<ESurfaceVehicle, CVehicleAction> CBVehicleActionStopped;           // Callback for vehicle stoping an action.
    public System.Action<ESurfaceVehicle, CVehicleAction, float> CBVehicleActionProgress;   // Callback for vehicle action progress updates.

    GDVehicle _vehicleData = null;                      // Cached ref to the vehicle GDE.
    CVehicleAction _currentAction = null;               // Cached ref to current action the vehicle is doing. Null if nothing.
    string _loadAction = null;                          // The action to execute after loading is complete.
    CInventory _inventory = null;
    protected CAnimation _animation;
    AnimSequenceInLoopOut _actionAnimSequence = null;

    static string ANIM_IDLE = "anim_vehcle_idle";

    public ESurfaceVehicle() : base()
    {
        _updateFrequency = Enums.CUpdateFrequency.Low;
        _allowEnableDisable = false;
    }

    public override void Destroy()
    {
        base.Destroy();

        _vehicleData = null;
        CBVehicleActionStarted = null;
        CBVehicleActionStopped = null;
    }

    public override string DisplayName
    {
        // Requires SetVehicleData to have run first.
        get { return _vehicleData.DisplayName; }
    }

    public GDVehicle VehicleData
    {
        get { return _vehicleData; }
    }

    public CVehicleAction CurrentAction
    {
        get { return _currentAction; }
    }

    public CInventory Inventory
    {
        get { return _inventory; }
    }

    public override void OnCreated()
    {
        base.OnCreated();

        _inventory = FindComponent<CInventory>();
        if (_inventory != null)
        {
            // Allow over capacity by default.
            _inventory.AllowOverCapacity = true;
        }

        _animation = FindComponent<CAnimation>();
        if (_animation != null)
        {
            // The sequence exists only when a CAnimation is present; every later use checks for
            // null.
            _actionAnimSequence = new AnimSequenceInLoopOut(_animation);
            _actionAnimSequence.CBSequenceComplete += OnActionAnimSequenceComplete;
            _animation.Play(ANIM_IDLE, 0.0f, 1.0f);
        }

        // Subscribe to actions' callbacks.
        foreach ( EntityComponent comp in Components )
        {
            // Only action components present at creation are hooked; ones added later raise no
            // vehicle callbacks.
            if ( comp is CVehicleAction)
            {
                // Subscribe to callbacks.
                ((CVehicleAction)comp).CBActionStarted += OnActionStarted;
                ((CVehicleAction)comp).CBActionProgressChanged += OnActionProgressChanged;
                ((CVehicleAction)comp).CBActionCompleted += OnActionCompleted;
            }
        }
    }

    public void SetLoadAction( string loadAction )
    {
        _loadAction = loadAction;
    }

    void OnActionAnimSequenceComplete(AnimSequenceInLoopOut animSequence)
    {
        if (_animation != null)
        {
            _animation.Play(ANIM_IDLE, 0.0f, 1.0f);
        }
    }

    /// <summary>
    /// Start an action of a given type for this vehicle. Type is the fullname of the type such as GameWorld.CVehicle_GoToLocation. The current action,
    /// if any, is stopped first.
    /// </summary>
    /// <param name="actionTypeId"></param>
    public void StartAction(string actionTypeId )
    {
        // Interupt/cancel current action if we have it.
        if (CurrentAction != null)
            CurrentAction.StopAction();

        // Find the action with the given type and kick it off.
        List<CVehicleAction> actions = FindComponents<CVehicleAction>();
        // Compares the full type name, e.g. "GameWorld.CVehicle_GoToLocation". Every match is
        // started, and an unknown ID starts nothing.
        foreach (CVehicleAction action in actions)
        {
            if (action.GetType().ToString() == actionTypeId)
            {
                action.StartAction();
            }
        }
    }

    public void TriggerAnimationSequence( string inAnimName, string loopAnimName, string outAnimName )
    {
        if (_actionAnimSequence != null)
        {
            _actionAnimSequence.Play(inAnimName, loopAnimName, outAnimName);
        }
    }

    public void StopAnimationSequence()
    {
        if (_actionAnimSequence != null)
        {
            _actionAnimSequence.Stop();
        }
    }

    void OnActionStarted( CVehicleAction action )
    {
        if (action == null)
            return;

        // Pause and resume handlers are attached per action and detached on completion, so only
        // the current action drives the animation.
        _currentAction = action;
        _currentAction.CBActionPaused += OnActionPaused;
        _currentAction.CBActionResumed += OnActionResumed;

        if (_actionAnimSequence != null)
        {
            _actionAnimSequence.Play(_currentAction.ActionAnimNameIn, _currentAction.ActionAnimNameLoop, _currentAction.ActionAnimNameOut);
        }

        if (CBVehicleActionStarted != null)
            CBVehicleActionStarted(this, _currentAction);
    }

    void OnActionPaused( CVehicleAction action )
    {
        if (_currentAction == null)
            return;

        // Only actions flagged StopAnimSequenceOnPause stop the animation when paused.
        if (_actionAnimSequence != null && _currentAction.StopAnimSequenceOnPause)
        {
            _actionAnimSequence.Stop();
        }
    }

    void OnActionResumed( CVehicleAction action )
    {
        if (_currentAction == null)
            return;

        if (_actionAnimSequence != null && _currentAction.StopAnimSequenceOnPause)
        {
            // Resuming replays the whole sequence from the in clip.
            _actionAnimSequence.Play(_currentAction.ActionAnimNameIn, _currentAction.ActionAnimNameLoop, _currentAction.ActionAnimNameOut);
        }
    }

    void OnActionProgressChanged(CVehicleAction action, float progress )
    {
        if (CBVehicleActionProgress != null)
            CBVehicleActionProgress(this, action, progress);
    }

    void OnActionCompleted(CVehicleAction action)
    {
        // Unsubscribe if current
        if (_currentAction != null)
        {
            _currentAction.CBActionPaused -= OnActionPaused;
            _currentAction.CBActionResumed -= OnActionResumed;
        }
        
        // Cleared before listeners are notified, so they see CurrentAction as null.
        _currentAction = null;

        if (_actionAnimSequence != null)
        {
            _actionAnimSequence.Stop();
        }

        if (CBVehicleActionStopped != null)
            CBVehicleActionStopped(this, action);
    }

    // Called when this vehicle is initiated after being placed in the world.
    public void SetVehicleData(GDVehicle vehicleData)
    {
        // Must run before DisplayName, UpdateVisuals or OnActiveTileChanged, which read
        // _vehicleData without a null check.
        _vehicleData = vehicleData;

        // Set move speed here since it is a property of the GDE
        _moveSpeed = _vehicleData.Speed;
        // Mathf.RoundToInt rounds halves to even: 2.6 gives 3, 2.5 gives 2.
        _visionRange = Mathf.RoundToInt( _vehicleData.VisionRange );

        if (_inventory != null)
        {
            _inventory.MaxItems = Mathf.RoundToInt(_vehicleData.CargoCapacity);
        }

        // If we have passengers, create the component to track them.
        if (_vehicleData.NumPassengers > 0)
        {
            // Created only for vehicles with seats; ESurfacePOI.StartStory expects it on the
            // visiting vehicle.
            CVehiclePassengers passengersComp = AddComponent(new CVehiclePassengers(), true) as CVehiclePassengers;
        }
    }

    public override bool UpdateVisuals()
    {
        if (!base.UpdateVisuals())
            return false;

        // Set path settings for us:
        NavAgent.Seeker.traversableTags = 1 << 2;           // Walkable
        // Walkable alone is 1 << 2 = 4; water-capable vehicles also get 1 << 3, making 12. The
        // mask is rebuilt on every visual update.
        if (_vehicleData.CanTraverseWater)
        {
            NavAgent.Seeker.traversableTags |= 1 << 3;      // Water
        }

        return true;
    }

    /// <summary>
    /// Update recharge rate.
    /// </summary>
    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);

        // Update electric recharge for vehicle.
        if (VehicleData != null)
        {
            // Recharge runs on every update while vehicle data is set.
            _vehicleData.RechargePower();
        }
    }

    public override void OnActiveTileChanged()
    {
        base.OnActiveTileChanged();

        // Adjust move speed depending on biome.
        if (_activeTile == null || _activeTile.Biome == null)
        {
            _moveSpeed = _vehicleData.Speed;
            return;
        }

        // E.g. speed 4 on a biome with multiplier 0.5 gives 2. Without a tile or biome the base
        // speed applies.
        _moveSpeed = _vehicleData.Speed * _activeTile.Biome.SpeedMultiplier;
    }

    public void OnSaveGameLoadComplete()
    {
        // Start any action if given.
        if ( !string.IsNullOrEmpty(_loadAction) )
        {
            // Runs the action recorded by SetLoadAction once loading has finished; null or empty
            // starts nothing.
            StartAction(_loadAction);
        }
    }

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
    }
}
