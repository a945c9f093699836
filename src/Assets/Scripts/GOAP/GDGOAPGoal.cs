/*
 * Holds a goal's desired state and the queue of planned actions that reach it. RequestPlan lets
 * the goal precompute, then queues it with the planner service; the answer comes back through
 * OnGoalPlanComplete, which turns the plan node chain into action states, or through
 * OnGoalPlanFailed. The agent then pulls actions one at a time with GetNextActionState and reports
 * GoalCompleted or GoalActionFailed. Each failure or completion path calls Reset, which disposes
 * the current and queued action states and clears the plan flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GDGOAPGoal : GameData
{
    private GOAPState _goalState;
    private GOAPState _activeData;
    protected int _priority;
    private CGOAPAgent _agent;
    private Queue<GOAPActionState> _goalActions;
    private GOAPActionState _currentAction;
    private bool _hasPlan;
    private bool _waitingForPlan;
    /// <summary>
    /// Starts at float.MaxValue and is rewritten only by OnGoalPlanComplete, so it keeps the last
    /// plan's total after Reset.
    /// </summary>
    private float _planCost = float.MaxValue;
    private string _planStr = string.Empty;

    public Action<GDGOAPGoal> CBGoalComplete = null;
    public Action<GDGOAPGoal> CBGoalPlanningFailed = null;
    public Action<GDGOAPGoal, GDGOAPAction> CBGoalActionFailed = null;
    public Action<GDGOAPGoal> CBGoalPlanComplete = null;

    public GDGOAPGoal()
        : base()
    {
        GenerateInstanceID = false;
        _priority = 0;
    }

    public override void OnCreated()
    {
        base.OnCreated();

        if (HasPropertyValue("priority"))
        {
            _priority = GetPropertyValue<int>("priority");
        }
        else
        {
            _priority = 0;
        }

        _goalState = GOAPState.Instantiate();
        _activeData = GOAPState.Instantiate();
        _goalActions = new Queue<GOAPActionState>();
    }

    public override void Destroy()
    {
        base.Destroy();

        Reset();

        CBGoalComplete = null;
        CBGoalPlanningFailed = null;
        CBGoalActionFailed = null;
        CBGoalPlanComplete = null;
    }
    
    public CGOAPAgent Agent
    {
        get { return _agent; }
        set { _agent = value; }
    }

    public int Priority { get { return _priority; } }

    public GOAPState State { get { return _goalState; } }

    public GOAPState ActiveData { get { return _activeData; } }

    public Queue<GOAPActionState> Actions { get { return _goalActions; } }
    public GOAPActionState CurrentAction { get { return _currentAction; } }
    public bool HasPlan()
    {
        return _hasPlan;
    }
    public bool WaitingForPlan { get { return _waitingForPlan; } }
    public float PlanCost { get { return _planCost; } }

    public void RequestPlan(CGOAPAgent agent)
    {
        _agent = agent;
        // With no allowable actions nothing is requested and WaitingForPlan keeps its previous
        // value.
        if(_agent.AllowableActions == null || _agent.AllowableActions.Count == 0)
        {
            return;
        }

        _waitingForPlan = true;
        // Precalculate runs after _agent is set and before the request, so overrides can use the
        // agent.
        Precalculate();
        GameManager.Instance.GOAPMgr.RequestPlan(this);
    }

    public void OnGoalPlanFailed()
    {
        if(CBGoalPlanningFailed != null)
        {
            CBGoalPlanningFailed(this);
        }

        Reset();
    }

    public List<GDGOAPAction> OnGoalPlanComplete(GOAPPlanNode planTail)
    {
        if(planTail == null)
        {
            if(Application.isEditor)
            {
                Debug.LogWarning("No Plan Found For Goal:" + Name);
            }
            
            if(CBGoalPlanningFailed != null)
            {
                CBGoalPlanningFailed(this);
            }

            Reset();
            return null;
        }

        _goalActions.Clear();
        _planCost = 0;
        List<GDGOAPAction> requiredActions = new List<GDGOAPAction>();
        // Walks from planTail through Parent links and stops at the node with no parent, so that
        // root adds no action or cost. Actions are enqueued in walk order and their TotalCost
        // values summed: nodes with TotalCost 2, 3 and 4 give a _planCost of 9.
        GOAPPlanNode node = planTail;
        while (node.Parent != null)
        {
            _planCost += node.TotalCost;
            GOAPActionState actorState = new GOAPActionState();
            actorState.Action = node.Action;
            actorState.Settings = node.ActionSettings;
            // Each action reserves its target here, as soon as the plan exists and before any
            // action runs.
            actorState.Action.PostPlanSetup(actorState.Settings);
            _goalActions.Enqueue(actorState);
            requiredActions.Add(actorState.Action);
            node = node.Parent;
        }

        // A tail that is already the root yields an empty queue, which is handled as no plan.
        if(_goalActions.Count == 0)
        { 
            Debug.Log("Goal Planned With No Actions.");
            Reset();
            return null;
        }

        _waitingForPlan = false;
        _hasPlan = true;
        UpdatePlanString();

        if (CBGoalPlanComplete != null)
        {
            CBGoalPlanComplete(this);
        }

        return requiredActions;
    }

    public void Reset()
    {
        _hasPlan = false;
        _waitingForPlan = false;
        if (_currentAction != null)
        {
            _currentAction.Dispose();
        }

        // Draining through GetNextActionState disposes every queued state and leaves
        // _currentAction null.
        GOAPActionState state = GetNextActionState();
        while (state != null)
        {
            state.Dispose();
            state = GetNextActionState();
        }

        // Runs after the queue is drained, so the plan string becomes empty.
        UpdatePlanString();
        _goalActions.Clear();
    }

    /// <summary>
    /// Replaces the queue with the caller's instance, leaving plan cost and plan string untouched.
    /// </summary>
    public void SetPlanActions(Queue<GOAPActionState> actions)
    {
        _goalActions = actions;
        _hasPlan = true;
        _waitingForPlan = false;
    }

    public GOAPActionState GetNextActionState()
    {
        if (_goalActions == null || _goalActions.Count == 0)
        {
            _currentAction = null;
        }
        else
        {
            _currentAction = _goalActions.Dequeue();
        }

        return _currentAction;
    }
    
    public virtual void InitGoal()
    {
        if(Agent == null)
        {
            Debug.Log(this + " :: Missing CGOAPAgent!");
            return;
        }

    }

    public virtual void Precalculate()
    {
        // This should be inherited if the goal needed to calculate anything before planning. 
        // Goal is guaranteed to already be registered with an agent.
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
    }

    public virtual void GoalActionFailed(GDGOAPAction action)
    {
        if(CBGoalActionFailed != null)
        {
            CBGoalActionFailed(this, action);
        }
        Reset();
    }

    public virtual void GoalCompleted()
    {
        if(CBGoalComplete != null)
        {
            CBGoalComplete(this);
        }
        Reset();
    }

    private void UpdatePlanString()
    {
        int index = 0;
        _planStr = string.Empty;
        // Lists actions from the back of the queue to the front, joined by arrows: a queue of A,
        // B, C gives "C -> B -> A". Comparing index + 1 with the count leaves the arrow off after
        // the last name.
        foreach(var value in _goalActions.Reverse())
        {
            _planStr += value.Action.Name;
            if(index + 1 != _goalActions.Count)
            {
                _planStr += " -> ";
            }
            index++;
        }
    }

    public override string ToString()
    {
        return _planStr;
    }
}
