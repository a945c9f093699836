
/// <summary>
/// Bridges "StayAlive" to "DoWork": it needs the "DoWork" state that work actions such as drop-off
/// and trap gathering produce, is ruled out when the colonist's power is below its action
/// threshold, and finishes at once when run.
/// </summary>
public class GPActionFindWork : GDGOAPAction
{

    public GPActionFindWork()
    {
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        _preconditions.Set("DoWork", true);
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // Power is a problem!
        if (Agent.ParentColonist.ColonistData.Power != null && Agent.ParentColonist.ColonistData.Power.CurrentPercent < Agent.ParentColonist.ColonistData.Power.ActionThreshold)
        {
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    public override void Perform(float deltaTime, GOAPActionSettings settings)
    {
        // Nothing happens beyond the base Perform; the action completes on its first call.
        base.Perform(deltaTime, settings);
        ActionComplete();
    }
}
