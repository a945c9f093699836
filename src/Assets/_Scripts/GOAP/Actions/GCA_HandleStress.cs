
/// <summary>
/// Offers "StayAlive" once the colonist's stress is at least 85 percent, chaining in whichever
/// action provides "HandleStress"; its own Perform completes immediately.
/// </summary>
public class GPActionHandleStress : GDGOAPAction
{
    public GPActionHandleStress()
    {
    }
    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);
        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        _preconditions.Set("HandleStress", true);
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // Stress is a problem!
        if (Agent.ParentColonist.ColonistData.Stress == null || Agent.ParentColonist.ColonistData.Stress.CurrentPercent < 0.85f)
        {
            // Colonists with no stress attribute, or with stress below 0.85, never take this
            // route.
            return false;
        }
        return base.CheckProceduralPreconditions(goalState);
    }

    public override void Perform(float deltaTime, GOAPActionSettings settings)
    {
        base.Perform(deltaTime, settings);
        ActionComplete();
    }
}
