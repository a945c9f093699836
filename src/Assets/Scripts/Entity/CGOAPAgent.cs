using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Drives a colonist or vehicle through GOAP goals. Plans are requested while idle. Each planned
/// action is then moved to and performed, and the state is advanced by action and nav-agent
/// callbacks.
/// </summary>
public class CGOAPAgent : EntityComponent
{
	public enum EAgentState
	{
		Idle,
		Moving,
		PerformAction,
		Dead
	}

	private CGOAPMemory _memory;
	private EColonist _parentColonist;
	private GOAPState _blackboard;

	private string[] _defaultActionIds;
	private List<GDGOAPAction> _defaultActions;

	private List<GDGOAPAction> _allowedActions; // list with default actions added in when SetAllowableActions is called.
	private EAgentState _agentState;
	private GDGOAPGoal _goalBufferA;
	private GDGOAPGoal _goalBufferB;
	private GDGOAPGoal _currentGoal;
	private GDGOAPGoal _interruptGoal;

	private YieldRoutine _goalCheckRoutine;
	private GOAPActionState _currentAction;

	private float _goalCheckInterval;
	private float _nextGoalCheckTime;
	private float _nextActionPerformTime;
	private float _nextAttributeTriggerTime;
	private float _nextOnMoveUpdate;

	private CPrefabAttachment _heldItemAttachment;
	private CAnimation _animComp;

	private YieldRoutine _deadRoutine;
	private float _nextCriticalNeedCheckTime;

	public Action<CGOAPAgent, GDGOAPAction> CBActionChanged;
	public Action<CGOAPAgent, GDGOAPGoal> CBGoalUpdated;
	public Action<CGOAPAgent, EAgentState> CBStateChanged;

	public Action<GDGOAPAction, Enums.EActionSuccessResult> CBActionSuccessResult;

	/// <summary>
	/// Starts idle with realtime updates. The goal and the action lists are built in
	/// OnAddedToEntity.
	/// </summary>
	public CGOAPAgent() : base()
    {
		_updateFrequency = Enums.CUpdateFrequency.Realtime;
		_agentState = EAgentState.Idle;
		_nextActionPerformTime = 0;
		_heldItemAttachment = null;
    }

	/// <summary>
	/// CGOAPMemory must already be attached. Without it the sensors are never loaded, and idle
	/// planning skips the sensor refresh.
	/// </summary>
	public override void OnParentEntityCreated()
    {
        base.OnParentEntityCreated();
		
		_memory = _parent.FindComponent<CGOAPMemory>();

		if(_memory == null)
        {
			Debug.LogError($"{this} :: Missing CGOAPMemory Component. This should be connected in XML before CGOAPAgent defs.");
			return;
        }

		_memory.LoadSensors();
    }

    /// <summary>
    /// Each default action id gets a fresh instance bound to this agent. The goal is always
    /// "gl_stayalive", and its plan callbacks are what start the first action.
    /// </summary>
    public override void OnAddedToEntity()
    {
        base.OnAddedToEntity();

		_parentColonist = this.Parent as EColonist;

		_blackboard = GOAPState.Instantiate(null);

		_defaultActions = new List<GDGOAPAction>();
		if (_defaultActionIds != null)
		{
			foreach (string id in _defaultActionIds)
			{
				GDGOAPAction act = MF.Core.GM.DB.GetInstanceOf<GDGOAPAction>(id, -1);
				act.SetAgent(this);
				_defaultActions.Add(act);
			}
		}

		_allowedActions = new List<GDGOAPAction>();
		_allowedActions.AddRange(_defaultActions); // Need to add in default basic actions.
		
		_currentAction = null;

		_currentGoal = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf("gl_stayalive") as GDGOAPGoal;
		_currentGoal.CBGoalPlanComplete += OnGoalPlanCompleted;
		_currentGoal.CBGoalPlanningFailed += OnGoalPlanFailed;

		// A random interval of 0.1 to 0.5 seconds staggers planning requests between agents. For
		// example, 0.3 means at most one request every 0.3 seconds while idle.
		_goalCheckInterval = UnityEngine.Random.Range(0.1f, 0.5f);
		_nextGoalCheckTime = Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds + _goalCheckInterval;
	}

    /// <summary>
    /// The blackboard and goal are released and set to null, so Blackboard and CurrentGoal must not
    /// be used afterwards. Delegates are cleared so listeners are no longer invoked.
    /// </summary>
    public override void OnRemovedFromEntity(GameData OldParent)
    {
        base.OnRemovedFromEntity(OldParent);

		_blackboard.Recycle();
		_blackboard = null;

		_currentAction = null;
		_currentGoal.Destroy();
		_currentGoal = null;
		if(_allowedActions != null)
        {
			_allowedActions.Clear();
		}

		CBActionChanged = null;
		CBStateChanged = null;
		CBGoalUpdated = null;
		CBActionSuccessResult = null;
        
    }

    public CGOAPMemory Memory
    {
        get { return _memory; }
    }

	public List<GDGOAPAction> AllowableActions
    {
        get { return _allowedActions; }
    }

    public GOAPState Blackboard
    {
        get { return _blackboard; }
    }

    public Vector3 WorldPosition
    {
        get { return this.ParentAsEntity.Transform.Position; }
    }

    /// <summary>
    /// Colonists use their colonist data inventory and surface vehicles their own. Any other parent
    /// gets null.
    /// </summary>
    public CInventory Inventory
    {
        get
        {
			if (_parentColonist != null)
			{
				return _parentColonist.ColonistData.Inventory;
			}
			else if(this._parent is ESurfaceVehicle)
            {
				return ((ESurfaceVehicle)this._parent).Inventory;
            }
			return null;
        }
    }

	public EColonist ParentColonist
    {
        get { return _parentColonist; }
    }

	public CAnimation AnimComp
    {
        get
        {
            // Looked up on first use and cached.
            return _animComp == null ? _animComp = _parent.FindComponent<CAnimation>() : _animComp;
        }
    }

	public GOAPActionState CurrentAction
    {
        get { return _currentAction == null ? null : _currentAction; }
    }

	public GDGOAPGoal CurrentGoal
    {
        get { return _currentGoal; }
    }

	/// <summary>
	/// Listeners are notified even when the state does not change.
	/// </summary>
	public void SetState(EAgentState state)
	{
		_agentState = state;
		if (CBStateChanged != null)
		{
			CBStateChanged(this, _agentState);
		}
	}

	public EAgentState GetState()
    {
		return _agentState;
    }

	public void SetNextAttributeEffectTriggerTime(float time)
    {
		_nextAttributeTriggerTime = time;
    }

	/// <summary>
	/// The list is rebuilt as the defaults followed by the given actions, so defaults are never
	/// dropped and duplicates are kept. actions must not be null. If the running action's name is
	/// no longer listed, it is aborted but stays current until its abort callback clears it.
	/// </summary>
	public void SetAllowableActions(List<GDGOAPAction> actions)
	{
		if(_allowedActions == null)
        {
			_allowedActions = new List<GDGOAPAction>();
        }
		_allowedActions.Clear();
		
		_allowedActions.AddRange(_defaultActions); // add in default actions.
		_allowedActions.AddRange(actions);

		foreach(GDGOAPAction action in _allowedActions)
        {
			action.SetAgent(this);
        }

		if(_currentAction != null && _currentAction.Action != null)
		{
			// Check if the currently executing action is in the new available actions, if it is executing an action
			// we should abort it.
			if (_allowedActions.Count == 0 || !_allowedActions.Where(a => a.Name == _currentAction.Action.Name).Any())
			{
				Debug.Log(this + " :: SetAllowable Action. Current action not on updated action list. Aborting current action.");
				_currentAction.Action.AbortAction(); // abort the action, but wait for back calls before clearing it.
			}

		}
	}

	/// <summary>
	/// Attribute triggers run first because they read _currentAction, which GoalActionCleaup
	/// disposes. Unsubscribing stops the finished action from calling back into this agent.
	/// </summary>
	private void OnActionCompleted(GDGOAPAction action)
	{

		HandleActionAttributeEffectTriggers();
		action.CBAbortAction -= OnActionAborted;
		action.CBActionCompleted -= OnActionCompleted;

		// Successful completion of an action is reported to the colonist manager.
		if (this.ParentColonist != null)
        {
			Singleton<GameManager>.Instance.ColonistMgr.ColonistCompleteAction(this.ParentColonist.ColonistData, action);
        }

		// check if there are more goal actions needed
		if(_currentGoal.Actions != null && _currentGoal.Actions.Count == 0)
		{
			// if there are no more goal actions, the goal is complete. Finish the goal.
			_currentGoal.GoalCompleted();
			GoalActionCleaup();
			_blackboard.Clear();
			SetState(EAgentState.Idle);
		}
        else
		{
			GoalActionCleaup();
			SetupNextAction();
		}

		// Nav callbacks are removed on both branches, so a stale path failure cannot abort the
		// next action.
		ClearNavAgentCallBacks();
		
	}

	/// <summary>
	/// Triggers must run before GoalActionCleaup, as in OnActionCompleted. The blackboard is
	/// cleared so the next plan starts empty.
	/// </summary>
	private void OnActionAborted(GDGOAPAction action)
    {
		HandleActionAttributeEffectTriggers();
		_currentGoal.GoalActionFailed(action);
		GoalActionCleaup();
		_blackboard.Clear();
		action.CBAbortAction -= OnActionAborted;
		action.CBActionCompleted -= OnActionCompleted;

		ClearNavAgentCallBacks();
	}

	/// <summary>
	/// _currentAction must be non-null here.
	/// </summary>
	private void GoalActionCleaup()
    {
		_currentAction.Dispose();
		_currentAction = null;
    }

	// returns the amount of time to wait before the colonist can do work after the action starts.
	// calls into colonist data to get the value.
	public float ActionWorkTimeDelay(GDGOAPAction action)
    {
		// Requires a colonist parent.
		return this.ParentColonist.ColonistData.ActionWorkDelayTime(action);
    }

	/// <summary>
	/// Fires at most one random effect per call, and only after the time set by
	/// SetNextAttributeEffectTriggerTime has passed.
	/// </summary>
	private void HandleActionAttributeEffectTriggers()
    {
		if (Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds > _nextAttributeTriggerTime)
		{
			GDActionAETrigger trigger = _currentAction.Action.GetRandomEffectTrigger();
			if (trigger != null)
			{
				trigger.TriggerAttempt(this.ParentColonist);
			}
		}
    }

	/// <summary>
	/// Does nothing for non-colonist agents. Experience is capped by the colonist's profession cap.
	/// </summary>
	public void UpdateActionExperience(GDGOAPAction action, float multiplier = 1.0f)
    {
		EColonist colonist = this.ParentColonist;
		if (colonist != null && colonist.ColonistData != null)
		{
			int maxActionLevel = colonist.ColonistData.ProfessionCap;
			colonist.ColonistData.JobRolesController.ApplyActionPerformExperience(action.Name, maxActionLevel, multiplier);
		}
	}

	/// <summary>
	/// A critical fail adds "ae_criticalfailjob" before listeners see the result. Requires a
	/// colonist parent.
	/// </summary>
	public Enums.EActionSuccessResult ActionSuccessResult(GDGOAPAction action)
    {
		Enums.EActionSuccessResult result = ParentColonist.ColonistData.JobRolesController.ActionSuccessResult(action.Name);
		if (result == Enums.EActionSuccessResult.CriticalFail && this.ParentAsEntity != null && this.ParentAsEntity is EColonist)
        {
			(this.ParentAsEntity as EColonist).ColonistData.AddAttributeEffect("ae_criticalfailjob");
		}

		if (CBActionSuccessResult != null)
		{
			CBActionSuccessResult(action, result);
		}

		return result;
    }

	private void SetupNextAction()
    {

		// A null action state leaves the agent Idle with no current action. Callbacks are attached
		// before entering PerformAction, so completion or abort reaches this agent.
		_currentAction = _currentGoal.GetNextActionState();

		if (_currentAction == null)
		{
			Debug.Log("Error Setting Up Next Action.");
			SetState(EAgentState.Idle);
			return;
		}

		_currentAction.Action.CBActionCompleted += OnActionCompleted;
		_currentAction.Action.CBAbortAction += OnActionAborted;

		if (CBActionChanged != null)
		{
			CBActionChanged(this, _currentAction.Action);
		}

		SetState(EAgentState.PerformAction);
	}

	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);

		// Template objects and any mode other than GameWorld never run the state machine.
		if (this.ParentAsEntity != null && this.ParentAsEntity.IsTemplateObject)
		{
			return;
		}

		if (MF.Core.GM.GameMgr.Mode != GameMode.GameWorld)
		{
			return; // don't update the agents while loading game.
		}

		// Colonists outside a facility abort their current action every frame until the abort
		// callback clears it.
		if (ParentColonist != null && ParentColonist.ColonistData.IsInFacility == false)
		{
			// should cancel any current actions. should be the same as choose idle.
			if (_currentAction != null)
			{
				_currentAction.Action.AbortAction();
			}
			return;
		}


		switch (_agentState)
		{
			case EAgentState.Idle:
				{
					HandleIdleState(deltaTime);
					break;
				}
			case EAgentState.Moving:
				{
					HandleMovingState(deltaTime);
					break;
				}
			case EAgentState.PerformAction:
				{
					HandleYieldPerform(deltaTime);
					break;
				}
			case EAgentState.Dead:
				{
					HandleDeadState();
					break;
				}
		}
	}

	// choose an action if idle
	private void HandleIdleState(float deltaTime)
	{
		// A plan is requested only when none exists, none is pending and the interval has passed.
		// Sensors are refreshed first so planning sees current memory.
		if(!_currentGoal.HasPlan() && !_currentGoal.WaitingForPlan && _nextGoalCheckTime < Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds)
		{	    
			// Set the most up to date memory into our gameworld state before planning.
			if(_memory != null)
            {
				_memory.UpdateSensors();
            }

			_currentGoal.RequestPlan(this); // planning happens async

			_nextGoalCheckTime = Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds + _goalCheckInterval;
		}
	}

	private void OnGoalPlanCompleted(GDGOAPGoal goal)
    {
		// Only the current goal's plan starts an action.
		if(goal != _currentGoal)
        {
			return;
        }

		SetupNextAction();

		if(CBGoalUpdated != null)
        {
			CBGoalUpdated(this, _currentGoal);
        }
    }

	/// <summary>
	/// The agent stays Idle, so the next interval retries planning with a cleared blackboard.
	/// </summary>
	private void OnGoalPlanFailed(GDGOAPGoal goal)
    {
		if(goal != _currentGoal)
        {
			return;
        }

		// was not able to find an action plan for this goal, clear blackboard info.
		_blackboard.Clear();
    }

	private void ClearNavAgentCallBacks()
    {
		if (ParentColonist == null) { return; }
		ParentColonist.AIController.NavAgent.CBPathMoveComplete -= OnMoveComplete;
		ParentColonist.AIController.NavAgent.CBBuildPathError -= OnBuildPathError;
		ParentColonist.AIController.NavAgent.CBPathMoveFailed -= OnPathMoveFailed;
	}

	// check if the nav agent is still heading to the target position.
	// if it isn't, set a path
	private void HandleMovingState(float deltaTime)
    {
        if (_currentAction == null || _currentGoal == null)
        {
			SetState(EAgentState.Idle);
            return;
        }

		// Check if theres a critical need, if there is and the current action is interruptible, abort the current action.
		if(HasCriticalNeed())
        {
			_currentAction.Action.AbortAction();
			return;
        }

		// OnMoveToTarget runs every 1 to 1.5 seconds, not every frame.
		if(_nextOnMoveUpdate < Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds)
        {
			_currentAction.Action.OnMoveToTarget(this._currentAction.Settings);
			_nextOnMoveUpdate = Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds + UnityEngine.Random.Range(1.0f, 1.5f);
		}
		
		if(_currentAction == null)
        {
			return; // onmovetotarget could call abortaction().
        }

		CNavAgent navAgent = this.Parent.FindComponent<CNavAgent>();

		// A path is built only when the nav end position differs from the target, so a move
		// already under way is not restarted. Each handler removes itself when it fires.
		if (navAgent != null && navAgent.EndPosition != _currentAction.Settings.TargetPosition) // Path. Create a path if needed.
		{
			navAgent.BuildPath(_currentAction.Settings.TargetPosition, true);
			navAgent.CBPathMoveComplete += OnMoveComplete;
			navAgent.CBBuildPathError += OnBuildPathError;
			navAgent.CBPathMoveFailed += OnPathMoveFailed;
			SetState(EAgentState.Moving);
			return;
		}
    }

	private void HandleYieldPerform(float deltaTime)
    {
		if (_currentGoal == null || _currentAction == null)
		{
			SetState(EAgentState.Idle);
			return;
		}

		// Three abort checks run in order: action no longer allowed, job role no longer
		// assignable, and critical need. Each returns after aborting, and the abort callback
		// clears the action.
		if (AllowableActions.Contains(_currentAction.Action) == false)
        {
			// Something changed that caused the colonist to no longer be allowed to perform this currently performing action. Abort it.
			_currentAction.Action.AbortAction();
			return;
        }

		if(this.ParentColonist != null)
        {
			GDJobRole jr = ParentColonist.ColonistData.JobRolesController.GetJobRoleWithAction(_currentAction.Action.Name);
			if(jr != null)
            {
				bool canBeAssigned = jr.CanBeAssignedTo(this.ParentColonist);
				if(!canBeAssigned)
				{
					_currentAction.Action.AbortAction();
					return; // no longer can be assigned to this job, most likely you dropped or changed an item. should abort the action.
				}
            }

			if (HasCriticalNeed())
			{
				_currentAction.Action.AbortAction();
				return;
			}

		}
		

		// Actions without yield perform are ticked through HandlePerformState.
		if(!_currentAction.Settings.UseYieldPerform)
        {
			HandlePerformState(deltaTime);
			return;
        }

		// if we have an interaction spot, we need to continue to move towards and claim the target position until we have
		// authoritative control of the interaction position.
		if (_currentAction.Settings.InteractSpot == null || (_currentAction.Settings.InteractSpot != null && _currentAction.Settings.InteractSpot.Occupant != this._parent))
		{
			// ensure we don't bother building a path for sitting. or other non movement yield performers.
			if(_currentAction.Settings.RequireInRange && Vector3.Distance(this.ParentAsEntity.Transform.Position, _currentAction.Settings.TargetPosition) > 0.1f)
            {

				CNavAgent navAgent = this.Parent.FindComponent<CNavAgent>();
				if (navAgent != null && navAgent.EndPosition != _currentAction.Settings.TargetPosition) // Path. Create a path if needed.
				{
					navAgent.BuildPath(_currentAction.Settings.TargetPosition, true);
					navAgent.CBPathMoveComplete += OnMoveComplete;
					navAgent.CBBuildPathError += OnBuildPathError;
					navAgent.CBPathMoveFailed += OnPathMoveFailed;
					SetState(EAgentState.Moving);
					return;
				}
			}
		}

		// this will use a yield action as the modifier if specified.
		if(!_currentAction.Started)
        {
			// Target position is expected to be occupied here if performing this on an object specifically, go ahead and call prepostup to let the perform set up.
			_currentAction.Action.PrePerformSetup(_currentAction.Settings); 
			// Started stops setup from repeating on later frames.
			_currentAction.Start();
			// Using yield routines, so we don't need to manually call perform.
        }
    }

	/// <summary>
	/// Sets a new check time 2 to 4 seconds ahead whenever one is due, so it returns true at most
	/// once per window. Non-interruptible actions are never reported.
	/// </summary>
	private bool HasCriticalNeed()
    {
		if(_currentAction == null || _currentAction.Action == null || this.ParentColonist == null) { return false; }

		// check every seconds between 2.0f - 4.0f if there is a critical need.
		if(Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds > _nextCriticalNeedCheckTime)
        {
			_nextCriticalNeedCheckTime = Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds + UnityEngine.Random.Range(2.0f, 4.0f);

			// check if there is a critical need and the current action is interruptible.
			return (_currentAction.Action.IsInterruptible == true && this.ParentColonist.ColonistData.ShouldHandleCriticalNeed());
        }
		return false;
    }

	/// <summary>
	/// Unlike the yield path, a path built here adds no callbacks and does not change state.
	/// Performing resumes once the agent is in range.
	/// </summary>
	private void HandlePerformState(float deltaTime)
    {
		if(_currentGoal == null || _currentAction == null)
        {
			SetState(EAgentState.Idle);
			return;
        }

		if (_currentAction.Settings.InteractSpot == null || (_currentAction.Settings.InteractSpot != null && _currentAction.Settings.InteractSpot.Occupant != this._parent))
		{
			if(_currentAction.Settings.RequireInRange && Vector3.Distance(this.ParentAsEntity.Transform.Position, _currentAction.Settings.TargetPosition) > 0.1f)
            {
				CNavAgent navAgent = this.Parent.FindComponent<CNavAgent>();
				if (navAgent != null && navAgent.EndPosition != _currentAction.Settings.TargetPosition)
				{
					navAgent.BuildPath(_currentAction.Settings.TargetPosition, true);
					return;
				}
			}
		}

		// Perform runs on the first call and then after the timer drains. At 0.03 seconds per
		// frame it runs every fifth frame (0.15 seconds), yet always passes 0.1.
		if(_nextActionPerformTime <= 0.0f)
        {
			_nextActionPerformTime = 0.1f; // only perform calls every 0.1f seconds, basically when we don't have an interaction position claimed.
		}
		else
        {
			_nextActionPerformTime -= deltaTime;
			return;
        }

		// Target position is expected to be occupied here if performing this on an object specifically, go ahead and call prepostup to let the perform set up.
		_currentAction.Action.PrePerformSetup(_currentAction.Settings);
		_currentAction.Action.Perform(0.1f, _currentAction.Settings);
	}

	private void OnMoveComplete(CNavAgent navAgent)
	{
		// Only this handler is removed here. The failure handlers go in ClearNavAgentCallBacks
		// when the action ends.
		navAgent.CBPathMoveComplete -= OnMoveComplete;
		SetState(EAgentState.PerformAction);
	}

	/// <summary>
	/// Aborting ends the action through OnActionAborted.
	/// </summary>
	private void OnPathMoveFailed(CNavAgent navAgent)
    {
		navAgent.CBPathMoveFailed -= OnPathMoveFailed;
		if(_currentAction != null && _currentAction.Action != null)
        {
			_currentAction.Action.AbortAction();
        }
    }

	private void OnBuildPathError(CNavAgent navAgent)
    {
		navAgent.CBBuildPathError -= OnBuildPathError;
		if (_currentAction != null && _currentAction.Action != null)
		{
			_currentAction.Action.AbortAction();
		}
	}

	private void HandleDeadState()
    {
		// The routine is created once, so later Dead updates do nothing.
		if(_deadRoutine == null)
        {
			_deadRoutine = new YieldRoutine(DeadRoutine());
        }
    }


	// dead routine. Stop everything and wait for x seconds and then destroy the entity.
	private IEnumerator DeadRoutine()
    {

		// Sequence: abort, death animation, 10 second wait, then drop items and destroy.
		if (_currentAction != null && _currentAction.Action != null)
		{	
			_currentAction.Action.AbortAction(); // should stop any actions that is interacting with this agent.
		}

		// play death animation and wait for it to complete
		YTPlayAndWaitAnimation death = new YTPlayAndWaitAnimation(ParentAsEntity, "Death");
		yield return death;

		// wait for x seconds.
		YTWaitForSeconds wait = new YTWaitForSeconds(10.0f);
		yield return wait;

		// safety check if the parent has already been destroyed.
		if(this.Parent == null || this.Parent.Destroyed == true)
        {
			yield break;
        }

		// Drop any items hold on the object. Careful of inventory mods, this will drop any inventory mod to the floor. only drop item inventory.
		if (!this.Inventory.ItemInventory.Empty)
		{
			foreach (KeyValuePair<string, int> kvp in this.Inventory.ItemInventory.Items)
			{
				Singleton<GameManager>.Instance.InventoryMgr.DropOnFloor(ParentAsEntity.PrimaryCell, kvp.Key, kvp.Value);
			}
		}

		// Colonists are destroyed through their colonist data rather than the entity.
		if(this.Parent is EColonist)
        {
			EColonist c = this.Parent as EColonist;
			c.ColonistData.Destroy();
        }
		else
        {
			ParentAsEntity.Destroy(); // destroy this entity.
        }

		
	}

    public override bool SetFromXml(XmlElement element)
    {
        if(!base.SetFromXml(element))
        {
			return false;
        }

		// Ids are resolved into instances in OnAddedToEntity. A null result leaves the agent with
		// no default actions.
		_defaultActionIds = XmlUtil.XmlNodeArray_String(element, "default_actions");

        return true;
    }
}
