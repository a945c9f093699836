using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plans the goals of the GOAP agents. Goals ask for a plan through RequestPlan and wait in a queue; a few are
/// planned each game frame. A plan is found by an A* search by action cost that works back from the goal's state:
/// an action is tried when its effects bring about the open condition being worked on, and its preconditions
/// become open conditions in turn, until every open condition holds in the agent's world state (its memory).
/// The goal gets the plan's tail node (OnGoalPlanComplete), whose parents give the actions in the order they are
/// performed, or OnGoalPlanFailed when there is no plan.
/// Every candidate is asked with the agent's blackboard as its node's actions left it. What the candidates not in
/// the plan reserved or stored is released by their own cleanup, and the blackboard is left as the plan's actions
/// left it.
/// </summary>
public class GOAPManager : IManager, IManagerUpdate
{
    // Plans made per frame, and nodes expanded per plan before giving up.
    private const int MAX_PLANS_PER_FRAME = 4;
    /// <summary>
    /// A limit on expansions per plan: a search that runs out reports no plan, even if a plan
    /// exists.
    /// </summary>
    private const int MAX_NODES_PER_PLAN = 1000;
    /// <summary>
    /// The pool starts with this many states. Instantiate makes new ones when it is empty, and
    /// Recycle adds them back, so the pool can grow past this.
    /// </summary>
    private const int STATE_POOL_SIZE = 512;

    private Queue<GDGOAPGoal> _goalQueue;
    /// <summary>
    /// Never reset between plans; it only orders nodes against each other within one search.
    /// </summary>
    private int _nodeOrder;

    // Cleans up candidates not in the plan: they hold no interact spot, which only PostPlanSetup reserves.
    private GOAPActionSettings _unplannedSettings;

    public GOAPManager()
    {
        // Warmup must run before any GOAPState is instantiated, including the one
        // _unplannedSettings makes below.
        GOAPState.Warmup(STATE_POOL_SIZE);
        _goalQueue = new Queue<GDGOAPGoal>();
        _nodeOrder = 0;
        _unplannedSettings = new GOAPActionSettings();
    }

    /// <summary>
    /// Number of goals waiting for a plan.
    /// </summary>
    public int GoalThreadQueueCount
    {
        get { return _goalQueue.Count; }
    }

    public void RequestPlan(GDGOAPGoal goal)
    {
        // A goal already waiting is not queued twice. Contains scans the whole queue.
        if (goal == null || _goalQueue.Contains(goal))
        {
            return;
        }

        _goalQueue.Enqueue(goal);
    }

    public void OnGameModeChange(GameMode mode)
    {
    }

    public void Reset()
    {
        // Waiting goals are dropped without OnGoalPlanFailed.
        _goalQueue.Clear();
    }

    public void Update(float deltaTime)
    {
        int planned = 0;
        // Skipped goals don't count toward the limit. For example, with 6 queued and the first 2
        // stale, 4 are planned and the queue empties.
        while (_goalQueue.Count > 0 && planned < MAX_PLANS_PER_FRAME)
        {
            GDGOAPGoal goal = _goalQueue.Dequeue();

            // A goal reset or destroyed while it waited no longer wants its plan.
            if (!goal.WaitingForPlan || goal.Agent == null || goal.Agent.Parent == null || goal.Agent.AllowableActions == null)
            {
                continue;
            }

            planned++;
            Plan(goal);
        }
    }

    public void UpdateRaw(float deltaTime)
    {
    }

    private void Plan(GDGOAPGoal goal)
    {
        CGOAPAgent agent = goal.Agent;
        GOAPState worldState = agent.Memory != null ? agent.Memory.State : null;
        // A copy, so the search iterates its own list even if the agent's list changes while
        // actions are asked.
        List<GDGOAPAction> actions = new List<GDGOAPAction>(agent.AllowableActions);

        List<GOAPPlanNode> nodes = new List<GOAPPlanNode>();
        List<KeyValuePair<GDGOAPAction, GOAPState>> askings = new List<KeyValuePair<GDGOAPAction, GOAPState>>();
        // The blackboard before any action is asked. It is restored when there is no plan.
        GOAPState rootBoard = GOAPState.Instantiate(agent.Blackboard);
        GOAPPlanNode tail = null;

        try
        {
            // Search writes to the agent's blackboard while asking actions. An exception is logged
            // and counts as no plan.
            tail = Search(goal.State, worldState, agent.Blackboard, rootBoard, actions, nodes, askings);
        }
        catch (Exception e)
        {
            Debug.LogError(this + " :: Error Planning Goal " + goal.Name + " For " + agent.Parent + ". Details: " + e);
            tail = null;
        }

        // Exceptions from the goal's callbacks are not caught: they leave Update after the
        // finally, and the remaining goals wait for the next frame.
        try
        {
            // Also runs when the search failed or threw, so every candidate that was asked is
            // cleaned up.
            ReleaseUnplanned(agent.Blackboard, rootBoard, tail, askings);

            if (tail != null)
            {
                goal.OnGoalPlanComplete(tail);
            }
            else
            {
                goal.OnGoalPlanFailed();
            }
        }
        finally
        {
            // States go back to the pool after the goal's callback. The goal may keep nodes, their
            // Parent, Action and ActionSettings, but not their OpenState or Board.
            foreach (GOAPPlanNode node in nodes)
            {
                node.OpenState.Recycle();
            }
            foreach (KeyValuePair<GDGOAPAction, GOAPState> asking in askings)
            {
                asking.Value.Recycle();
            }
            rootBoard.Recycle();
        }
    }

    // Each asking not in the plan is cleaned up as its action cleans up after itself, with the blackboard as the
    // asking left it. A planned action cleaned up so has its settings made again as its node left the blackboard.
    private void ReleaseUnplanned(GOAPState blackboard, GOAPState rootBoard, GOAPPlanNode tail, List<KeyValuePair<GDGOAPAction, GOAPState>> askings)
    {
        // Askings are matched to plan nodes by their board instance. The root's rootBoard is never
        // an asking's board.
        HashSet<GOAPState> planned = new HashSet<GOAPState>();
        for (GOAPPlanNode node = tail; node != null; node = node.Parent)
        {
            planned.Add(node.Board);
        }

        HashSet<GDGOAPAction> cleaned = new HashSet<GDGOAPAction>();
        foreach (KeyValuePair<GDGOAPAction, GOAPState> asking in askings)
        {
            if (!planned.Contains(asking.Value))
            {
                // Cleanup sees the blackboard as this asking left it.
                SetBoard(blackboard, asking.Value);
                asking.Key.ExitReset(_unplannedSettings);
                cleaned.Add(asking.Key);
            }
        }

        // An action may be asked at several nodes. When one of its askings was cleaned up, its
        // ExitReset may have undone the planned asking's setup, so that setup is redone with the
        // open state it was first asked with. This runs after every cleanup so no later ExitReset
        // undoes it. The root, having no action, is skipped.
        for (GOAPPlanNode node = tail; node != null && node.Parent != null; node = node.Parent)
        {
            if (cleaned.Contains(node.Action))
            {
                SetBoard(blackboard, node.Board);
                node.Action.GetSettings(node.Parent.OpenState);
            }
        }

        // The blackboard ends as the plan's actions left it, or as before planning when there is
        // no plan.
        SetBoard(blackboard, tail != null ? tail.Board : rootBoard);
    }

    private void SetBoard(GOAPState blackboard, GOAPState board)
    {
        blackboard.Clear();
        blackboard.AddFromState(board);
    }

    // A* from the goal's state back to the world state. Every node made is added to nodes.
    private GOAPPlanNode Search(GOAPState goalState, GOAPState worldState, GOAPState blackboard, GOAPState rootBoard, List<GDGOAPAction> actions, List<GOAPPlanNode> nodes, List<KeyValuePair<GDGOAPAction, GOAPState>> askings)
    {
        // Only goal conditions the world state lacks are opened. If the world state already has
        // all of them, the root itself is returned as a plan with no actions.
        GOAPState rootState = GOAPState.Instantiate();
        List<string> rootKeys = new List<string>();
        foreach (KeyValuePair<string, object> condition in goalState.Values)
        {
            AddOpenCondition(rootState, rootKeys, condition.Key, condition.Value, worldState);
        }

        GOAPPlanNode root = new GOAPPlanNode(null, null, null, 0f, rootState, rootKeys, _nodeOrder++, rootBoard);
        nodes.Add(root);

        List<GOAPPlanNode> frontier = new List<GOAPPlanNode>();
        frontier.Add(root);

        int expanded = 0;
        while (frontier.Count > 0)
        {
            GOAPPlanNode node = PopCheapest(frontier);
            // Checked when popped rather than when made, so a cheaper node made later is still
            // taken first.
            if (node.OpenKeys.Count == 0)
            {
                return node;
            }

            // The limit counts expansions, not nodes made: one expansion adds up to one child per
            // action. A complete node popped after the limit is still returned.
            if (expanded >= MAX_NODES_PER_PLAN)
            {
                break;
            }
            expanded++;

            Expand(node, worldState, blackboard, actions, frontier, nodes, askings);
        }

        return null;
    }

    // Children of node: one per action that brings about its last open condition (the one needed last before
    // node's action; an action's preconditions are worked back from the last listed, so they are brought about
    // in the order the action lists them).
    private void Expand(GOAPPlanNode node, GOAPState worldState, GOAPState blackboard, List<GDGOAPAction> actions, List<GOAPPlanNode> frontier, List<GOAPPlanNode> nodes, List<KeyValuePair<GDGOAPAction, GOAPState>> askings)
    {
        // Only the last open condition is expanded. The others stay open in every child.
        string key = node.OpenKeys[node.OpenKeys.Count - 1];
        object wanted = node.OpenState.Get(key);

        foreach (GDGOAPAction action in actions)
        {
            // An action is performed once per plan: it keeps one set of settings and reservations.
            if (action == null || node.UsesAction(action))
            {
                // UsesAction checks this node and all its ancestors.
                continue;
            }

            GOAPState effects = action.GetEffects(node.OpenState);
            object effectValue;
            if (effects == null || !effects.Values.TryGetValue(key, out effectValue) || !Equals(effectValue, wanted))
            {
                continue;
            }

            // Effects valued null or false never count as conflicts.
            if (node.OpenState.HasAnyConflict(effects))
            {
                continue;
            }

            // Copy before the action is asked anything else: it reuses its effect and precondition states.
            List<KeyValuePair<string, object>> effectList = new List<KeyValuePair<string, object>>(effects.Values);

            // Asked as this node's actions left the blackboard, not as the candidate asked before it left it.
            SetBoard(blackboard, node.Board);
            // Emptied first so this asking starts with no preconditions.
            action.Preconditions.Clear();
            GOAPState preconditions = action.GeneratePreconditions(node.OpenState);
            List<KeyValuePair<string, object>> preconditionList = preconditions != null
                ? new List<KeyValuePair<string, object>>(preconditions.Values)
                : new List<KeyValuePair<string, object>>();

            bool usable = action.CheckProceduralPreconditions(node.OpenState);
            // Recorded even for an unusable action: its asking may already have changed the
            // blackboard or reserved something, and ReleaseUnplanned cleans it up.
            GOAPState board = GOAPState.Instantiate(blackboard);
            askings.Add(new KeyValuePair<GDGOAPAction, GOAPState>(action, board));
            if (!usable)
            {
                continue;
            }

            GOAPState childState = GOAPState.Instantiate(node.OpenState);
            List<string> childKeys = new List<string>(node.OpenKeys);

            // What the action brings about is no longer open before it.
            foreach (KeyValuePair<string, object> effect in effectList)
            {
                // An effect closes a condition only when the values match. A non-matching key
                // stays open.
                if (childState.HasKey(effect.Key) && Equals(childState.Get(effect.Key), effect.Value))
                {
                    childState.RemoveKey(effect.Key);
                    childKeys.Remove(effect.Key);
                }
            }

            // A precondition asking for another value than a condition still open cannot hold for both.
            bool conflict = false;
            // For example, with a:true still open, a precondition a:false drops the child.
            foreach (KeyValuePair<string, object> precondition in preconditionList)
            {
                if (childState.HasKey(precondition.Key) && !Equals(childState.Get(precondition.Key), precondition.Value))
                {
                    conflict = true;
                    break;
                }
            }

            // The asking stays recorded in askings and is still cleaned up after planning.
            if (conflict)
            {
                childState.Recycle();
                continue;
            }

            // Preconditions are added in list order, so the last one is expanded first. For
            // example, preconditions A, B give keys [..., A, B].
            foreach (KeyValuePair<string, object> precondition in preconditionList)
            {
                AddOpenCondition(childState, childKeys, precondition.Key, precondition.Value, worldState);
            }

            // Asked while the blackboard holds what this asking stored.
            GOAPActionSettings settings = action.GetSettings(node.OpenState);
            float cost = node.TotalCost + action.GetBaseCost();

            GOAPPlanNode child = new GOAPPlanNode(node, action, settings, cost, childState, childKeys, _nodeOrder++, board);
            nodes.Add(child);
            frontier.Add(child);
        }
    }

    // Adds a condition to the open ones unless the world state already has it; it becomes the last worked on.
    private void AddOpenCondition(GOAPState state, List<string> keys, string key, object value, GOAPState worldState)
    {
        if (worldState != null)
        {
            object worldValue;
            if (worldState.Values.TryGetValue(key, out worldValue) && Equals(worldValue, value))
            {
                return;
            }
        }

        state.Set(key, value);
        // Remove then Add moves a key that is opened again to the end. No key is ever listed
        // twice.
        keys.Remove(key);
        keys.Add(key);
    }

    // The node with the lowest cost plus estimate (one action at least per open condition); ties go to the
    // node with fewer open conditions, then to the node made first.
    private GOAPPlanNode PopCheapest(List<GOAPPlanNode> frontier)
    {
        // A linear scan of the whole frontier on every pop.
        int best = 0;
        for (int i = 1; i < frontier.Count; i++)
        {
            if (IsCheaper(frontier[i], frontier[best]))
            {
                best = i;
            }
        }

        GOAPPlanNode node = frontier[best];
        frontier.RemoveAt(best);
        return node;
    }

    private bool IsCheaper(GOAPPlanNode a, GOAPPlanNode b)
    {
        // For example, cost 2.5 with 3 open conditions gives 5.5.
        float fa = a.TotalCost + a.OpenKeys.Count;
        float fb = b.TotalCost + b.OpenKeys.Count;
        if (fa != fb)
        {
            return fa < fb;
        }

        if (a.OpenKeys.Count != b.OpenKeys.Count)
        {
            return a.OpenKeys.Count < b.OpenKeys.Count;
        }

        return a.Order < b.Order;
    }
}
