/*
 * Runs a branching story built from CStoryNode components. OnCreated reads the scope and picks the
 * node with id "root" as the start, and Start enters that node. Forward moves all go through
 * EnterNode, which follows redirects, links the new node back to the current one, runs the node's
 * OnEnterNode and its result handlers, then raises CBEnterNode. MakeChoice, PerformAction and
 * PerformActionChoice choose the next node. A choice with no target, or with the end marker,
 * closes the story: it records visit facts, resumes a paused game clock, raises a callback and
 * destroys the story. Callers set Source and ActionTargets, which result handlers read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MF.Core;

public class GDStory : GameData
{

    /// <summary>
    /// Node id that marks the start node; OnCreated checks every node, so if several share this id
    /// the last one found becomes the start.
    /// </summary>
    private const string ROOT_NODE_ID = "root";
    /// <summary>
    /// Choice target that finishes the story, which adds a completion fact as well as the visit
    /// fact; it is compared after ToLower, so "--END" also matches.
    /// </summary>
    private const string CHOICE_END_STORY = "--end";
    private List<CStoryNode> _nodes;
    private CStoryNode _startNode;
    /// <summary>
    /// Null before Start and after the story closes. MakeChoice, GoBack, PerformAction and
    /// PerformActionChoice require it to be set.
    /// </summary>
    private CStoryNode _currNode;
    private Enums.EStoryType _scope;
    private object _source;
    private List<GameData> _actionTargets;
    /// <summary>
    /// Performer of the latest PerformAction, read by result handlers on the node entered next;
    /// MakeChoice clears it.
    /// </summary>
    private GameData _prevActionTarget;
    private Inventory _targetInventory;

    public GDStory()
    {

    }

    public Action<GDStory, CStoryNode> CBEnterNode;
    public Action<GDStory> CBEnterTextLine;
    public Action<GDStory> CBStoryExited;  // User Chose the last choice
    public Action<GDStory> CBStoryFinished; // User reached the last node


    public override void OnCreated()
    {
        base.OnCreated();
        // Stories with no scope property default to World.
        if (this.HasPropertyValue("scope"))
        {
            _scope = this.GetPropertyValue<Enums.EStoryType>("scope");
        }
        else
        {
            _scope = Enums.EStoryType.World;
        }

        // OnLoaded rebuilds this list too, but only OnCreated finds the start node.
        _nodes = this.FindComponents<CStoryNode>();

        foreach (CStoryNode n in _nodes)
        {
            if (n.NodeId == ROOT_NODE_ID)
            {
                _startNode = n;
            }

        }

        // With no root node, Start returns false and the story cannot begin.
        if (_startNode == null)
        {
            Debug.LogError(this.ToString() + " :: Start Story Element Not Defined!");
        }

    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        _nodes = this.FindComponents<CStoryNode>();
    }

    /// <summary>
    /// Clearing the callbacks stops this story from calling listeners again or holding references
    /// to them.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();
        CBEnterNode = null;
        CBEnterTextLine = null;
        CBStoryExited = null;
        CBStoryFinished = null;
    }

    /// <summary>
    /// Begin the story
    /// </summary>

    public bool Start()
    {
        if (_startNode == null)
        {
            return false;
        }

        EnterNode(_startNode.NodeId);
        return true;
    }

    /// <summary>
    /// Return List of StoryNode GameData Items
    /// </summary>
    public List<CStoryNode> Nodes
    {
        get { return _nodes; }
    }


    /// <summary>
    /// Given a node Id return the GDStoryNode from the Story Nodes
    /// or null if nonexistent
    /// </summary>

    public CStoryNode FindNode(string nodeId)
    {
        // Linear search; with duplicate ids the first match wins, as in the private FindStoryNode.
        foreach (CStoryNode n in _nodes)
        {
            if (n.NodeId == nodeId)
            {
                return n;
            }

        }

        return null;
    }


    public void SetActionTargets(List<GameData> targets)
    {
        _actionTargets = targets;

        // A null or empty list is still stored; result handlers that target "all" or "random_one"
        // then do nothing.
        if (_actionTargets == null || _actionTargets.Count <= 0)
        {
            Debug.LogError(this.ToString() + " :: Action Targets Set To 0 or null");
        }
    }

    public object Source
    {
        get { return _source; }
    }

    public void SetSource(object sourceObject)
    {
        // A null source is rejected and the previous source is kept.
        if (sourceObject == null)
        {
            Debug.LogError(this.ToString() + " :: Error Setting Source Object. Source Object Is Null!");
            return;
        }
        _source = sourceObject;
    }

    public List<GameData> ActionTargets
    {
        get { return _actionTargets; }
    }

    public GameData PreviousActionTarget
    {
        get { return _prevActionTarget; }
    }

    public Enums.EStoryType Scope
    {
        get { return _scope; }
    }

    public void ContineToNextLine()
    {
        // Moves through the current node's text lines and notifies listeners; does nothing once
        // the story has closed.
        if (this.Current == null) return;

        this.Current.GoToNextTextLine();

        if (CBEnterTextLine != null) CBEnterTextLine(this);
    }


    public bool HasMoreTextLines()
    {
        if (this.Current == null) return false;

        return this.Current.HasMoreTextLines;
    }

    public bool MakeChoice(int idx)
    {
        StoryChoice c = _currNode.Choices[idx];

        // A null choice, or one with no target, exits without completing: only the visit fact is
        // incremented and CBStoryExited fires instead of CBStoryFinished.
        if (c == null || String.IsNullOrEmpty(c.ToNodeId))
        {
            if (c == null)
            {
                Debug.LogError(string.Format("{0}({1}) :: Error Making Choice. Choice at index '{2}' not found",
                this.ToString(), this._name, idx));
            }

            _currNode = null;

            // The key is the visit-count prefix, a dot, then the story name; for a story named
            // "wreck" it ends in ".wreck".
            string factKey = GLookup.FACTID_PREFIX_STORYVISITCOUNT + "." + this._name;
            GameManager.Instance.GameFacts.AddOrIncrement(factKey);

            // Only a paused clock goes back to its previous speed; a running game keeps its speed.
            if (GameManager.Instance.TimeMgr.GameSpeedMode == EGameSpeedMode.Paused)
            {
                GameManager.Instance.TimeMgr.SetToPreviousSpeedMode();
            }

            if (CBStoryExited != null) CBStoryExited.Invoke(this);
            // Destroy runs after the callback, so listeners still receive the exit before the
            // callbacks are cleared.
            this.Destroy();
            return false;
        }

        // This path increments both the visit fact and the completion fact, then fires
        // CBStoryFinished.
        if (c.ToNodeId.ToLower().Equals(CHOICE_END_STORY))
        {
            _currNode = null;

            string factKey = GLookup.FACTID_PREFIX_STORYVISITCOUNT + "." + this._name;
            GameManager.Instance.GameFacts.AddOrIncrement(factKey);
            factKey = GLookup.FACTID_PREFIX_STORYCOMPLETECOUNT + "." + this._name;
            GameManager.Instance.GameFacts.AddOrIncrement(factKey);

            if (GameManager.Instance.TimeMgr.GameSpeedMode == EGameSpeedMode.Paused)
            {
                GameManager.Instance.TimeMgr.SetToPreviousSpeedMode();
            }

            if (CBStoryFinished != null) CBStoryFinished(this);

            this.Destroy();
            return false;
        }



        // If the target id is not found, EnterNode logs it and the current node stays unchanged;
        // this method still returns true.
        EnterNode(c.ToNodeId);
        // Cleared after entering, so result handlers on the chosen node still see the performer
        // from an earlier action.
        _prevActionTarget = null;


        return true;
    }

    /// <summary>
    /// Re-enters the previous node with OnEnterNode and CBEnterNode, but does not run its result
    /// handlers or overwrite its PreviousNode, so repeated calls walk back along the recorded
    /// chain.
    /// </summary>
    public void GoBack()
    {
        if (_currNode.PreviousNode != null)
        {
            _currNode = _currNode.PreviousNode;
            _currNode.OnEnterNode(this);
            if (CBEnterNode != null) CBEnterNode(this, _currNode);
        }
    }


    public bool PerformAction(GameData actionPerformer)
    {

        StoryAction.ActionSuccessChances chances = this.Current.Action.GetChanceValues(actionPerformer);
        float rand = UnityEngine.Random.value;

        // Set before the outcome node is entered, so that node's result handlers can target the
        // performer.
        _prevActionTarget = actionPerformer;

        // The total is compared with a roll from 0 to 1: a total of 0.7 succeeds when the roll is
        // below 0.7, and any total above 1 always succeeds.
        if (chances.TotalChancePercent > rand)
        {
            EnterNode(this.Current.Action.SuccessNodeId);
            return true;

        }
        EnterNode(this.Current.Action.FailNodeId);
        return false;
    }


    public void PerformActionChoice(string Id)
    {

        // Each action choice with a matching Id enters its result node, so duplicate ids enter
        // several nodes in turn; no match does nothing.
        foreach (StoryActionChoice ac in _currNode.ActionChoices)
        {
            if (ac.Id == Id)
            {
                EnterNode(ac.ResultNodeId(this));
            }
        }

    }

    private void EnterNode(string nodeId)
    {
        // First, Find the node
        CStoryNode newNode = FindStoryNode(nodeId);

        if (newNode == null)
        {
            Debug.LogError("Error entering target story node: " + nodeId);
            return;
        }

        // Check to see if this node is a redirect node
        // If it is return a different node Id return immediately go there
        string redirectNodeId = newNode.RedirectToNodeId();
        // Redirects recurse until a node returns an empty id; the skipped nodes never become
        // current and their results never run.
        if (!String.IsNullOrEmpty(redirectNodeId))
        {
            EnterNode(redirectNodeId);
            return;
        }
        //Otherwise, set the new node and run OnEnterNode and Results on the node
        newNode.PreviousNode = _currNode;

        // PreviousNode is overwritten on every entry, so a revisited node links back to wherever
        // it was last reached from; on the first Start it is null.
        _currNode = newNode;
        _currNode.OnEnterNode(this);

        // Results run after OnEnterNode and before CBEnterNode, so listeners see their outcomes,
        // such as loot or effects.
        if (_currNode.Results != null)
        {
            foreach (BaseStoryResultHandler rh in _currNode.Results)
            {
                rh.ProcessResult();
            }
        }



        if (CBEnterNode != null) CBEnterNode(this, _currNode);

    }

    /// <summary>
    /// Same first-match linear search as FindNode.
    /// </summary>
    private CStoryNode FindStoryNode(string nodeId)
    {

        foreach (CStoryNode n in _nodes)
        {
            if (n.NodeId == nodeId)
            {
                return n;
            }
        }
        return null;
    }

    public CStoryNode Current
    {
        get { return _currNode; }
    }

    /// <summary>
    /// What is the highest base risk% for the story
    /// </summary>
    public float BaseActionRisk()
    {
        // Takes the largest base risk of any action choice and the largest failure chance (1 minus
        // BaseSuccessChance) of any auto action; a choice at 0.2 and an action with 0.65 success
        // give 0.35. Returns 0 when there are no nodes.
        float worstRisk = 0.0f;
        foreach (CStoryNode node in _nodes)
        {
            // By Choice
            foreach (StoryActionChoice ac in node.ActionChoices)
            {
                float r = ac.BaseRiskPercent();
                if (r > worstRisk) worstRisk = r;
            }

            // Auto
            if (node.Action != null)
            {
                StoryAction.ActionSuccessChances chances = node.Action.GetChanceValues(null);
                float f = 1.0f - chances.BaseSuccessChance;
                if (f > worstRisk) worstRisk = f;
            }
        }
        return worstRisk;
    }

}
