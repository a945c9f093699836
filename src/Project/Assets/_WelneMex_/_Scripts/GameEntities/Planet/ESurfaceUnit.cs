using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// Surface unit moved by an AI controller on the planet surface graph. Speed, move control and
/// allowed GOAP actions come from entity properties.
/// </summary>
public class ESurfaceUnit : PlanetEntity
{
    bool _moveControl = false;
    CAIController _aiController = null;
    /// <summary>
    /// 1 when move_speed is absent; vehicles overwrite it from their data.
    /// </summary>
    protected float _moveSpeed = 1.0f;

    public ESurfaceUnit() : base()
    {

    }

    public override void OnCreated()
    {
        base.OnCreated();

        // Setup Nav Agent
        _aiController = AddComponent(new CAIController(), true) as CAIController;

        // Set up our graph index.
        _aiController.NavAgent.GraphIndex = GLookup.AI_GRAPHINDEX_PLANETSURFACE;

        // Initialize our AI controller settings:

        // Move Speed
        if (HasPropertyValue("move_speed"))
            _moveSpeed = GetPropertyValue<float>("move_speed");

        // Move Control
        if (HasPropertyValue("move_control"))
            _moveControl = GetPropertyValue<bool>("move_control");

        // Initialize valid actions array for our GOAP system.
        InitAllowableActions();
    }

    private void InitAllowableActions()
    {
        // Initialize allowable actions list for our agent:
        List<GDGOAPAction> allowableActions = new List<GDGOAPAction>();

        // A missing or empty property leaves the agent with an empty action list.
        var actionsStr = GetPropertyValue<string>("allow_actions");
        if (!string.IsNullOrEmpty(actionsStr))
        {
            // Remove all whitespace. We might be absent of whitespace due to XML RemoveWS flag, but not likely as true whitespace might cause an issue in the buffs.
            actionsStr = Regex.Replace(actionsStr, @"\s+", string.Empty);

            // Resolve GDEs here. Config should be delimited by forward slash.
            string[] actionArr = actionsStr.Split('/');
            // E.g. " move / mine " becomes "move/mine", then ["move", "mine"].
            foreach (string actionID in actionArr)
            {
                GDGOAPAction action = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(actionID) as GDGOAPAction;
                // IDs that do not resolve to a GDGOAPAction are dropped without notice.
                if (action != null)
                {
                    allowableActions.Add(action);
                }
            }
        }

        // Set our actions array for our agent.
        _aiController.GOAPAgent.SetAllowableActions(allowableActions);
    }

    /// <summary>
    /// Move control 
    /// </summary>
    public bool MoveControl
    {
        get { return _moveControl; }
    }

    public float MoveSpeed
    {
        get { return _moveSpeed; }
    }

    public CNavAgent NavAgent
    {
        get { return _aiController.NavAgent; }
    }

    /// <summary>
    /// Get the AI Controller system.
    /// </summary>
    public CAIController AIController
    {
        get { return _aiController; }
    }

    public void SetTargetLocation(Vector3 targetPosition)
    {
        _aiController.NavAgent.BuildPath(targetPosition, true);
    }
}
