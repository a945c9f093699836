using UnityEngine;

/// <summary>
/// The settings an action runs with: where the agent goes and what it targets, reserves and looks at,
/// the animation, attachment and audio played while performing, and free data the action keeps for its run.
/// An action fills them in GetSettings while it is planned and resets them when it is cleaned up.
/// </summary>
public class GOAPActionSettings
{
    private GOAPState _data;

    /// <summary>
    /// Data is created before Reset runs, because Reset clears it.
    /// </summary>
    public GOAPActionSettings()
    {
        _data = GOAPState.Instantiate();
        Reset();
    }

    // Target of the action and where the agent has to be to perform it.
    public GameEntity TargetEntity { get; set; }
    public Vector3 TargetPosition { get; set; }
    public bool RequireInRange { get; set; }
    public CInteractSpot InteractSpot { get; set; }

    // Entity reserved for this agent once the plan is made.
    public GameEntity ReservedEntity { get; set; }

    // Turn towards LookTarget before performing.
    public Vector3 LookTarget { get; set; }
    public bool UseLookTarget { get; set; }

    // Animation played, object attached to an attach point and audio played while performing.
    public string AnimationID { get; set; }
    public string AttachObjectID { get; set; }
    public string AttachPointID { get; set; }
    public string AudioID { get; set; }
    public bool AudioLoop { get; set; }
    public float AudioVolume { get; set; }

    // Whether the agent runs to the target.
    public bool ShouldRun { get; set; }

    // Performed through the action's YieldPerform routine rather than repeated Perform calls.
    public bool UseYieldPerform { get; set; }

    // Free data of the action for this run.
    public GOAPState Data
    {
        get { return _data; }
    }

    public void Reset()
    {
        TargetEntity = null;
        // TargetPosition is reset to ExtVector3.InvalidGridPos() rather than to Vector3.zero.
        TargetPosition = ExtVector3.InvalidGridPos();
        RequireInRange = false;
        InteractSpot = null;
        ReservedEntity = null;
        LookTarget = Vector3.zero;
        UseLookTarget = false;
        AnimationID = string.Empty;
        AttachObjectID = string.Empty;
        AttachPointID = string.Empty;
        AudioID = string.Empty;
        AudioLoop = false;
        // Unlike the other fields, AudioVolume defaults to 1 and ShouldRun defaults to true.
        AudioVolume = 1.0f;
        ShouldRun = true;
        UseYieldPerform = false;
        // Data is emptied, not replaced, so the same GOAPState stays with these settings for their
        // whole life. Anyone holding Data sees it emptied.
        _data.Clear();
    }
}
