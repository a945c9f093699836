/*
 * Abstract base for timed game events. Loading reads the minimum days, trigger chance and reset
 * time, logging an error and falling back to zero chance or 24 hours when either of the last two
 * is missing. AbleToRun defers to the overridable RunValidation, which passes by default.
 * StartEvent and the protected FinishEvent each run the subclass hook first and then notify
 * listeners.
 */
using UnityEngine;

public abstract class GDGameEvent : GameData
{
    int _minRequiredDays;
    float _duration;
    float _triggerChance;
    /// <summary>
    /// The initial 24 is overwritten in OnLoaded either way.
    /// </summary>
    int _resetTimeHours = 24; // Default

    public System.Action<GDGameEvent> CBGameEventStarted;
    public System.Action<GDGameEvent> CBGameEventFinished;

    protected GDGameEvent() : base()
    {        
    }

    public override void OnLoaded()
    {
        base.OnLoaded();        
        if (HasPropertyValue("min_days"))
        {
            _minRequiredDays = GetPropertyValue<int>("min_days");
        }
        else
        {
            // An absent min_days means no day requirement.
            _minRequiredDays = 0;            
        }
        if (HasPropertyValue("trigger_chance_percent"))
        {
            _triggerChance = GetPropertyValue<float>("trigger_chance_percent");
        }
        else
        {
            Debug.LogError(this+" :: Error Loading trigger_chance_percent tag value. Trigger chance defaults to zero.");
            _triggerChance = 0f;
        }
        if (HasPropertyValue("reset_time_hours"))
        {
            _resetTimeHours = GetPropertyValue<int>("reset_time_hours");
        }
        else
        {
            Debug.LogError(this + " :: Error Loading reset_time tag value. reset_time chance defaults to 24 hours.");
            _resetTimeHours = 24;
        }
    }

    public override void OnCreated()
    {
        base.OnCreated();
    }

    public float TriggerChance => _triggerChance;
    public int ResetTimeHours => _resetTimeHours;
    public int MinDaysRequired => _minRequiredDays;

    public bool AbleToRun()
    {
        return RunValidation();
    }

    public virtual bool RunValidation()
    {
        return true;
    }

    public void StartEvent()
    {
        OnEventStarted();
        CBGameEventStarted?.Invoke(this);
    }

    /// <summary>
    /// Protected, so only the event itself can end it; CBGameEventFinished listeners are called
    /// after OnEventFinished.
    /// </summary>
    protected void FinishEvent()
    {
        OnEventFinished();
        CBGameEventFinished?.Invoke(this);
    }

    public virtual void OnEventStarted() { }
    public virtual void OnEventFinished() { }
}
