using UnityEngine;

/// <summary>
/// Satisfies "StayAlive" but requires "Relaxed", so a plan must first run an action that sets it,
/// such as GPActionRestfulSit. It completes on the first Perform.
/// </summary>
public class GPActionRelax : GDGOAPAction
{
    #region Constructors
    public GPActionRelax() : base() { }
    #endregion
    #region Base Methods
    /// <summary>
    /// Returns the parts of the world state that this action will affect
    /// if it is used in a plan
    /// </summary>
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);

        return base.GetEffects(goalState);
    }
    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        _preconditions.Set("Relaxed", true);
        return base.GeneratePreconditions(goalState);
    }
    public override void Perform(float deltaTime, GOAPActionSettings settings)
    {
        base.Perform(deltaTime, settings);
        ActionComplete();
    }
    #endregion
}
