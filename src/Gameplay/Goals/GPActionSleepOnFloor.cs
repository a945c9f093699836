/*
 * Lets a tired colonist sleep where it stands when no bed is used. The action targets the
 * colonist's own cell with the sleep animation. It is offered only when the fatigue attribute asks
 * for fulfillment. While sleeping, hunger and fatigue changes pause, and fatigue is stepped down
 * once per second for the configured sleep time. Afterwards a "slept_floor" comfort effect is
 * added.
 */
using System.Collections;
using UnityEngine;
public class GPActionSleepOnFloor : GDGOAPAction
{
    private float _sleepTime;

    public GPActionSleepOnFloor() : base()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        // Sleep length is read from the "sleep_time" property, defaulting to 30 seconds when
        // absent.
        _sleepTime = HasPropertyValue("sleep_time") ? GetPropertyValue<float>("sleep_time") : 30f;
    }

    public override int GetBaseCost()
    {
        GDAttribute tiredness = Agent.ParentColonist.ColonistData.Fatigue;
        if (tiredness == null)
        {
            return base.GetBaseCost();
        }
        // the higher the tiredness, the less costly this is
        int modifier = Mathf.RoundToInt((float)_cost * (1f - (tiredness.Current / tiredness.Max)));
        return _cost + modifier;
    }

    public override GOAPActionSettings GetSettings(GOAPState goalState)
    {
        _settings.UseYieldPerform = true;
        _settings.AnimationID = "Sleep";
        _settings.AttachPointID = "head";
        _settings.AttachObjectID = "sleep_z";
        _settings.TargetPosition = Agent.ParentAsEntity.PrimaryCell.WorldPosition;
        _settings.RequireInRange = true;

        return base.GetSettings(goalState);
    }

    public override GOAPState GetEffects(GOAPState goalState)
    {
        _effects.Set("StayAlive", true);

        return base.GetEffects(goalState);
    }

    public override GOAPState GeneratePreconditions(GOAPState goalState)
    {
        _preconditions.Set("DropItems", true);
        return base.GeneratePreconditions(goalState);
    }

    public override bool CheckProceduralPreconditions(GOAPState goalState)
    {
        // The base checks run before the fatigue test, so a base rejection alone ends the check.
        if (!base.CheckProceduralPreconditions(goalState))
        {
            return false;
        }

        if (!Agent.ParentColonist.ColonistData.Fatigue.RequireFullfillmentAction)
        {
            return false;
        }

        return true;
    }

    public override IEnumerator YieldPerform(GOAPActionSettings settings)
    {
        Agent.ParentColonist.ColonistData.Fatigue.PauseChangeRate();
        Agent.ParentColonist.ColonistData.Hunger.PauseChangeRate();

        float currentEnergyLevel = Agent.ParentColonist.ColonistData.Fatigue.Current;
        // Each tick removes Max divided by the sleep time, so the full sleep removes one whole
        // Max. For example, Max 100 and the default 30 seconds removes about 3.33 per tick. The
        // end time is fixed against the time manager's clock, not a tick count.
        float amountChange = Agent.ParentColonist.ColonistData.Fatigue.Max / _sleepTime;
        float completedTime = GameManager.Instance.TimeMgr.TotalTimeSeconds + _sleepTime;
        while (GameManager.Instance.TimeMgr.TotalTimeSeconds < completedTime)
        {
            yield return new YTWaitForSeconds(1f);
            currentEnergyLevel -= amountChange;
            // The value is set from the local running total that started at the initial reading,
            // not decremented in place.
            Agent.ParentColonist.ColonistData.Fatigue.SetCurrentValue(currentEnergyLevel);
        }

        Agent.ParentColonist.ColonistData.Fatigue.ResumeChangeRate();
        Agent.ParentColonist.ColonistData.Hunger.ResumeChangeRate();

        // Comfort -Sleeping Places: Floor
        Agent.ParentColonist.ColonistData.AddAttributeEffect("slept_floor");

        ActionComplete();
    }
}
