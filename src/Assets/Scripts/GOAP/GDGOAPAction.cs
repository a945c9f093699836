/*
 * Defines one plannable GOAP action as game data: loaded properties set its cost and flags, and
 * its preconditions, effects and settings reach the planner through overridable hooks that
 * subclasses fill in. After planning, PostPlanSetup reserves the target entity and interaction
 * spot. PrePerformSetup then runs once per run to face the target, play an animation, attach a
 * prefab and audio, and occupy the spot, before Perform or YieldPerform does the work.
 * Reservations are CActionOwner components added to target entities and tracked in _ownedEntities,
 * so other agents can test them with CanReserve or RequestReservation. ExitReset undoes all of
 * this and clears the shared states, settings and callbacks, so the instance can be planned again.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GDGOAPAction : GameData
{
    private static string PROP_COST = "cost";
    private static string PROP_SHOW_ACTION_OWNER_INFO = "show_action_info";
    private static string PROP_INTERUPTIBLE = "interruptible";
    private static string PROP_CRITICAL_ACTION = "critical";
    private static string PROP_USE_ROOM_EFFICIENCY = "use_room_efficiency";

    private CGOAPAgent _agent;
    protected GOAPState _preconditions;
    protected GOAPState _effects;
    protected int _cost;
    protected GOAPActionSettings _settings;
    private bool _interruptible;
    private bool _criticalAction;
    private bool _useRoomEfficiency;

    /// <summary>
    /// Set by PrePerformSetup and cleared only by ActionCleanup, so the setup effects happen once
    /// per action run even if PrePerformSetup is called repeatedly.
    /// </summary>
    private bool _prePerformSetup;

    private CAudioOneShot _actionAudio;
    private CPrefabAttachment _actionAttachment;

    /// <summary>
    /// Entities this action has put a CActionOwner component on; ActionCleanup removes each of
    /// those components from its entity.
    /// </summary>
    private List<CActionOwner> _ownedEntities;

    private bool _showActionOwnerInfo;

    /// <summary>
    /// Triggers whose ActionID equals this action's _name, gathered once in OnCreated;
    /// GetRandomEffectTrigger picks from them.
    /// </summary>
    private List<GDActionAETrigger> _actionAttributeTriggers;

    /// <summary>
    /// ActionCleanup sets both callbacks to null, so listeners must subscribe again for each run.
    /// </summary>
    public Action<GDGOAPAction> CBActionCompleted = null;
    public Action<GDGOAPAction> CBAbortAction = null;
    
    public GDGOAPAction()
        : base()
    {
        GenerateInstanceID = false;
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        // Room efficiency is optional and defaults to false, while interruptible and critical are
        // read without a presence check.
        if (HasPropertyValue(PROP_USE_ROOM_EFFICIENCY))
        {
            _useRoomEfficiency = GetPropertyValue<bool>(PROP_USE_ROOM_EFFICIENCY);
        }
        else
        {
            _useRoomEfficiency = false;
        }

        _interruptible = GetPropertyValue<bool>(PROP_INTERUPTIBLE);
        _criticalAction = GetPropertyValue<bool>(PROP_CRITICAL_ACTION);
    }

    public override void OnCreated()
    {
        base.OnCreated();
        _preconditions = GOAPState.Instantiate();
        _effects = GOAPState.Instantiate();
        _settings = new GOAPActionSettings();
        _ownedEntities = new List<CActionOwner>();
        
        if (HasPropertyValue(PROP_COST))
        {
            _cost = GetPropertyValue<int>(PROP_COST);
        }
        else
        {
            // A missing cost property gives int.MaxValue, the highest base cost GetBaseCost can
            // return.
            _cost = int.MaxValue;
        }

        if (HasPropertyValue(PROP_SHOW_ACTION_OWNER_INFO))
        {
            _showActionOwnerInfo = GetPropertyValue<bool>(PROP_SHOW_ACTION_OWNER_INFO);
        }

        // Runs after the state objects exist, so subclass overrides of SetDefaultEffects can write
        // into _effects.
        SetDefaultEffects();
        LoadAttributeEffectTriggers();
    }

    private void LoadAttributeEffectTriggers()
    {

        _actionAttributeTriggers = new List<GDActionAETrigger>();
        List<GDActionAETrigger> actionTriggers = GameManager.Instance.GameDataDB.FindAllOfType<GDActionAETrigger>();
        // If the database returns null the trigger list stays empty, so GetRandomEffectTrigger
        // returns null.
        if (actionTriggers == null)
        {
            Debug.LogError(this + " :: Error Loading Attribute Effect Triggers. No Triggers Loaded.");
            return;
        }

        foreach (GDActionAETrigger actionTrigger in actionTriggers)
        {
            if (actionTrigger.ActionID == _name)
            {
                _actionAttributeTriggers.Add(actionTrigger);
            }
        }
    }

    public GDActionAETrigger GetRandomEffectTrigger()
    {
        if(_actionAttributeTriggers.Count == 0)
        {
            return null;
        }

        // The int overload of Random.Range excludes its maximum, so with 3 triggers the index is
        // 0, 1 or 2.
        int index = UnityEngine.Random.Range(0, _actionAttributeTriggers.Count);
        return _actionAttributeTriggers[index];
    }

    public virtual string ActionDescription()
    {
        return Description;
    }

    public virtual string ActionInfoEnrouteDesc
    {
        get
        {
            // Builds a localization key from ToString(), the action name and a fixed suffix, then
            // translates it; the performing variant below differs only in the suffix.
            string translateString = this.ToString() + "." + _name + ".ownerenroute";
            return translateString.Translate();
        }
    }

    public virtual string ActionInfoPerformingDesc
    {
        get
        {
            string translateString = this.ToString() + "." + _name + ".ownerperform";
            return translateString.Translate();
        }
    }
    
    public override string DisplayName
    {
        get
        {
            return base.DisplayName;
        }
    }

    public CGOAPAgent Agent { get { return _agent; } }

    public virtual int GetBaseCost()
    {
        return _cost;
    }

    public bool IsInterruptible
    {
        get { return _interruptible; }
    }

    public bool IsCriticalAction
    {
        get { return _criticalAction; }
    }
    
    public bool UseRoomEfficiency
    {
        get { return _useRoomEfficiency; }
    }

    public void SetAgent(CGOAPAgent agent)
    {
        _agent = agent;
    }

    public void OccupyInteractionSpot(GOAPActionSettings settings)
    {
        if (settings.InteractSpot != null && !settings.InteractSpot.Occupied)
        {
            // The agent's parent entity occupies the spot only when it is free; an occupied spot
            // is left as it is.
            settings.InteractSpot.Occupy(Agent.ParentAsEntity);
        }
    }

    public void UnoccupyInteractionSpot(GOAPActionSettings settings)
    {
        if (settings.InteractSpot != null && settings.InteractSpot.Occupied)
        {
            settings.InteractSpot.RemoveOccupant(Agent.ParentAsEntity);
            
            // After leaving the spot, the colonist is snapped to the settings' target position if
            // it is anywhere else.
            if (Agent.ParentColonist.Transform.Position != settings.TargetPosition)
            {
                // Force set position.
                Agent.ParentColonist.SetPosition(settings.TargetPosition, false);
            }
        }
    }

    /// <summary>
    /// Called by the goal for each planned action: claims the target entity through
    /// RequestReservation and flags the spot as reserved; ActionCleanup clears the Reserved flag
    /// again. The reservation result is ignored here.
    /// </summary>
    public virtual void PostPlanSetup(GOAPActionSettings settings)
    {
        if (settings.ReservedEntity != null)
        {
            RequestReservation(settings.ReservedEntity, settings.InteractSpot);
        }

        if (settings.InteractSpot != null)
        {
            settings.InteractSpot.Reserved = true;
        }
    }
    
    /// <summary>
    /// The base versions of GetSettings, GeneratePreconditions and GetEffects ignore goalState and
    /// return this instance's shared objects, which ActionCleanup clears or resets.
    /// </summary>
    public virtual GOAPActionSettings GetSettings(GOAPState goalState)
    {
        return _settings;
    }

    public virtual GOAPState GeneratePreconditions(GOAPState goalState)
    {
        return _preconditions;
    }

    public GOAPState Preconditions
    {
        get { return _preconditions; }
    }

    /// <summary>
    /// Checks the preconditions based upon the current GOAP data. 
    /// </summary>
    /// <returns>True/False if the preconditions have been met.</returns>
    public virtual bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // The base check only requires an agent; subclasses add their own conditions on top.
        if (_agent == null)
        {
            Debug.LogError(this + " :: Missing Agent. Unable to check procedural conditions");
            return false;
        }


        return true;
    }

    public virtual void SetDefaultEffects()
    {

    }

    public virtual GOAPState GetEffects(GOAPState goalState)
    {
        return _effects;
    }


    /// <summary>
    /// Performs the action, Yieldable method.
    /// </summary>
    public virtual void Perform(float deltaTime, GOAPActionSettings settings)
    {
    }

    /// <summary>
    /// Called when the agent has arrived at the target position.
    /// </summary>
    public virtual void OnMoveToTarget(GOAPActionSettings settings)
    {
    }

    public virtual IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        return null;
    }

    public void PrePerformSetup(GOAPActionSettings settings)
    {
        // Repeat calls before ActionCleanup return here, so components are not added twice.
        if (_prePerformSetup)
        {
            return;
        }

        if (settings.UseLookTarget)
        {
            // Look towards our target.
            Agent.ParentAsEntity.Transform.LookAt(settings.LookTarget);
            // Copies the rotated transform to the entity's game object so the turn shows in the
            // scene.
            Agent.ParentAsEntity.GameObjectComp.SetTransform(Agent.ParentAsEntity.Transform);
        }

        if (!string.IsNullOrEmpty(settings.AnimationID))
        {
            CAnimation animComp = Agent.Parent.FindComponent<CAnimation>();
            if (animComp != null)
            {
                // An animation ID the component lacks falls back to the Idle clip; with no
                // CAnimation component nothing plays.
                if (animComp.HasClip(settings.AnimationID))
                {
                    animComp.Play(settings.AnimationID, 0.2f, 1f);
                }
                else
                {
                    animComp.Play("Idle", 0.2f, 1f);
                }
            }
        }

        // An attachment needs both a point ID and an object ID; the component is kept so
        // ActionCleanup can remove it.
        if (!string.IsNullOrEmpty(settings.AttachPointID) && !string.IsNullOrEmpty(settings.AttachObjectID))
        {
            _actionAttachment = (CPrefabAttachment)Agent.ParentAsEntity.AddComponent(new CPrefabAttachment(settings.AttachPointID, settings.AttachObjectID), true);
        }

        if (!string.IsNullOrEmpty(settings.AudioID))
        {
            // The audio component is kept for removal in cleanup; the third SetProperties argument
            // is the negation of AudioLoop.
            _actionAudio = (CAudioOneShot)Agent.ParentAsEntity.AddComponent(new CAudioOneShot(settings.AudioID), true);
            _actionAudio.SetProperties(settings.AudioVolume, settings.AudioLoop, !settings.AudioLoop);
        }

        OccupyInteractionSpot(settings);

        _prePerformSetup = true;
    }

    /// <summary>
    /// Adds a CActionOwner for this action and agent to the entity unless _ownedEntities already
    /// holds one for the same entity, action name and agent, which avoids a second component for
    /// the same pairing.
    /// </summary>
    private void ReserveTargetEntity(GameEntity e, CInteractSpot spot)
    {
        
        // Has this action already been applied to the target entity?
        if (_ownedEntities.Count > 0)
        {
            foreach (CActionOwner owner in _ownedEntities)
            {
                if (owner.ParentAsEntity == e && owner.Action.Name == Name && owner.OwnerAgent == _agent)
                {
                    return;
                }
            }
        }

        CActionOwner actionOwner = e.AddComponent(new CActionOwner(this, _agent, spot, _showActionOwnerInfo), true) as CActionOwner;
        if (actionOwner != null)
        {
            _ownedEntities.Add(actionOwner);
        }
    }

    /// <summary>
    /// Walks the existing owners in order and returns on the first deciding one: the same action
    /// and agent on a compatible spot means the reservation is already held (true); the same action
    /// under another agent, or any owner holding the requested spot for another agent, refuses
    /// (false). If no owner decides, a new CActionOwner is added and the result is true. Example:
    /// another agent's owner for a different action on spot S blocks a request for S, but not a
    /// request for another spot or for no spot.
    /// </summary>
    public bool RequestReservation(GameEntity e, CInteractSpot spot)
    {
        if (e == null)
        {
            return false;
        }

        List<CActionOwner> ownerInfos = e.FindComponents<CActionOwner>();
        if (ownerInfos.Count > 0)
        {
            foreach (CActionOwner ownerInfo in ownerInfos)
            {
                if (ownerInfo.Action.Name == this.Name && ownerInfo.OwnerAgent == this._agent && IsValidSpotReservation(ownerInfo, spot))
                {
                    return true;
                }

                if (ownerInfo.Action.Name == this.Name && ownerInfo.OwnerAgent != this._agent)
                {
                    return false;
                }
                else if(!IsValidSpotReservation(ownerInfo, spot))
                {
                    return false;
                }
            }
        }

        ReserveTargetEntity(e, spot);
        return true;
    }

    /// <summary>
    /// True only while a live entity carries an owner with this action name and this agent.
    /// </summary>
    public bool HaveReservation(GameEntity e)
    {
        if (e == null || e.Destroyed)
        {
            return false;
        }

        List<CActionOwner> ownerInfos = e.FindComponents<CActionOwner>();
        foreach (CActionOwner ownerInfo in ownerInfos)
        {
            if (ownerInfo.Action.Name == this.Name && ownerInfo.OwnerAgent == this._agent)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A spot is refused only when it is the exact spot another agent's owner holds; a null spot or
    /// a spot held by this agent passes.
    /// </summary>
    private bool IsValidSpotReservation(CActionOwner ownerInfo, CInteractSpot spot)
    {
        // Target spot can be null if not required for action.
        if(spot == null)
        {
            return true;
        }

        // If the spot being checked is same as owner info's spot and owner info is not from us, must be false.
        if (spot == ownerInfo.InteractSpot && ownerInfo.OwnerAgent != _agent)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A null or destroyed entity reports true, the same as an occupied one; otherwise an owner of
    /// any kind counts.
    /// </summary>
    public bool TargetInUseByAnyone(GameEntity e)
    {
        if (e == null || e.Destroyed)
        {
            return true;
        }

        List<CActionOwner> ownerInfos = e.FindComponents<CActionOwner>();
        return (ownerInfos != null && ownerInfos.Count > 0);
    }

    /// <summary>
    /// True if any owner belongs to an action not named actionId; null or destroyed entities report
    /// false, unlike TargetInUseByAnyone.
    /// </summary>
    public bool TargetInUseExceptForAction(GameEntity e, string actionId)
    {
        if (e == null || e.Destroyed)
        {
            return false;
        }

        List<CActionOwner> ownerInfos = e.FindComponents<CActionOwner>();
        foreach (CActionOwner owner in ownerInfos)
        {
            if(owner.Action.Name == actionId)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null, not an empty list, for a missing or destroyed entity.
    /// </summary>
    public List<CActionOwner> ExistingOwnersFor(GameEntity e)
    {
        if(e == null || e.Destroyed)
        {
            return null;
        }

        return e.FindComponents<CActionOwner>();
    }

    /// <summary>
    /// Stricter than RequestReservation: every owner is checked, and any owner for
    /// action_RepairObject blocks regardless of agent. Another agent on the same action, or on the
    /// requested spot, also blocks; this agent's own owners for this action pass.
    /// </summary>
    public bool CanReserve(GameData gd, CInteractSpot interactSpot = null)
    {
        if(gd == null || gd.Destroyed)
        {
            return false;
        }

        List<CActionOwner> ownerInfos = gd.FindComponents<CActionOwner>();
        foreach(CActionOwner owner in ownerInfos)
        {
            if(owner.Action.Name == this.Name && owner.OwnerAgent != this._agent)
            {
                return false;
            }

            if(owner.Action.Name == "action_RepairObject")
            {
                return false;
            }

            if(!IsValidSpotReservation(owner, interactSpot))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An empty roster places no limit, while a roster with entries admits only colonists it lists.
    /// A non-empty roster needs _agent with a parent colonist.
    /// </summary>
    public bool RosterCheck(GameData gd)
    {
        if (gd == null || gd.Destroyed)
        {
            return false;
        }

        CColonistRoster roster = gd.FindComponent<CColonistRoster>();
        if (roster != null)
        {
            // Roster is active, but our colonist is not in it!
            if (roster.RosterList.Count > 0 && !roster.HasColonist(_agent.ParentColonist.ColonistData))
            {
                return false;
            }
        }

        return true;
    }

    public virtual void ActionComplete()
    {
        if (CBActionCompleted != null)
        {
            CBActionCompleted(this);
        }
    }

    public virtual void AbortAction()
    {
        if(CBAbortAction != null)
        {
            CBAbortAction(this);
        }
    }

    /// <summary>
    /// Undo order: owner components, attachment, audio, spot reservation, spot occupancy (which may
    /// move the colonist), then the shared states, settings and callbacks. Attachment and audio
    /// references are dropped even when the agent's entity is gone.
    /// </summary>
    protected virtual void ActionCleanup(GOAPActionSettings settings)
    {
        _prePerformSetup = false;

        foreach(CActionOwner owner in _ownedEntities)
        {
            if (owner.ParentAsEntity != null)
            {
                owner.ParentAsEntity.RemoveComponent(owner);
            }
        }
        _ownedEntities.Clear();

        if (_actionAttachment != null)
        {
            if (Agent != null && Agent.ParentAsEntity != null)
            {
                Agent.ParentAsEntity.RemoveComponent(_actionAttachment);
            }
            _actionAttachment = null;
        }

        if (_actionAudio != null)
        {
            if (Agent != null && Agent.ParentAsEntity != null)
            {
                Agent.ParentAsEntity.RemoveComponent(_actionAudio);
            }
            _actionAudio = null;
        }

        if(settings.InteractSpot != null)
        {
            settings.InteractSpot.Reserved = false;
        }
        UnoccupyInteractionSpot(settings);

        // Clearing _effects also removes what SetDefaultEffects wrote in OnCreated; nothing in
        // this method calls it again.
        _effects.Clear();
        _preconditions.Clear();
        _ownedEntities.Clear();
        _settings.Reset();
        CBActionCompleted = null;
        CBAbortAction = null;
    }

    /// <summary>
    /// Public entry point to the protected cleanup for callers outside subclasses.
    /// </summary>
    public void ExitReset(GOAPActionSettings settings)
    {
        ActionCleanup(settings);
    }
}
