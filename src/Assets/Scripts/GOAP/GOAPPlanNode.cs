using System.Collections.Generic;

/// <summary>
/// A node of the GOAP planner's search. The planner works back from the goal: the root node holds the goal's
/// state and no action; each child adds the action that brings about one of its parent's open conditions, and
/// holds what is still open before that action (the parent's remaining conditions and the action's preconditions).
/// The plan's tail is the node with nothing left open: following Parent from it gives the actions in the order
/// they are performed, ending at the root.
/// </summary>
public class GOAPPlanNode
{
    private GOAPPlanNode _parent;
    private GDGOAPAction _action;
    private GOAPActionSettings _actionSettings;
    private float _totalCost;

    // Conditions still open before this node's action, and their keys in the order they are worked back.
    private GOAPState _openState;
    private List<string> _openKeys;
    private int _order;

    // The agent's blackboard as this node's actions left it when they were asked.
    private GOAPState _board;

    /// <summary>
    /// openState and board are pool states; the planner recycles them once planning ends.
    /// </summary>
    internal GOAPPlanNode(GOAPPlanNode parent, GDGOAPAction action, GOAPActionSettings actionSettings, float totalCost, GOAPState openState, List<string> openKeys, int order, GOAPState board)
    {
        _parent = parent;
        _action = action;
        _actionSettings = actionSettings;
        _totalCost = totalCost;
        _openState = openState;
        _openKeys = openKeys;
        _order = order;
        _board = board;
    }

    /// <summary>
    /// Null only for the root.
    /// </summary>
    public GOAPPlanNode Parent { get { return _parent; } }

    public GDGOAPAction Action { get { return _action; } }

    public GOAPActionSettings ActionSettings { get { return _actionSettings; } }

    // Cost of the actions from the root to this node.
    public float TotalCost { get { return _totalCost; } }

    /// <summary>
    /// Empty at the plan's tail.
    /// </summary>
    internal GOAPState OpenState { get { return _openState; } }

    internal List<string> OpenKeys { get { return _openKeys; } }

    // Order in which the node was made, for ties between nodes of equal cost.
    internal int Order { get { return _order; } }

    internal GOAPState Board { get { return _board; } }

    /// <summary>
    /// Compares this node and each ancestor up to the root. The root's action is null.
    /// </summary>
    internal bool UsesAction(GDGOAPAction action)
    {
        for (GOAPPlanNode node = this; node != null; node = node._parent)
        {
            if (node._action == action)
            {
                return true;
            }
        }
        return false;
    }
}
