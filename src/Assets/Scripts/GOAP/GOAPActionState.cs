using System.Collections;

/// <summary>
/// An action of a plan with the settings it runs with. Started once the agent is ready to perform it
/// (its YieldPerform routine runs from then on); disposed when it is done, aborted or dropped with its plan,
/// which releases what the action reserved and resets it.
/// </summary>
public class GOAPActionState
{
    private GDGOAPAction _action;
    private GOAPActionSettings _settings;
    private YieldRoutine _performRoutine;
    private bool _started;
    private bool _disposed;

    public GOAPActionState()
    {
        _action = null;
        _settings = null;
        _performRoutine = null;
        _started = false;
        _disposed = false;
    }

    public GDGOAPAction Action
    {
        get { return _action; }
        set { _action = value; }
    }

    public GOAPActionSettings Settings
    {
        get { return _settings; }
        set { _settings = value; }
    }

    public bool Started
    {
        get { return _started; }
    }

    public void Start()
    {
        // Start runs at most once. It never runs after Dispose or without an action.
        if (_started || _disposed || _action == null)
        {
            return;
        }

        // Marked first: the routine's first step runs at once and may already complete (and dispose) the action.
        _started = true;

        // Without UseYieldPerform, Start only marks the action started and makes no routine.
        if (_settings != null && _settings.UseYieldPerform)
        {
            IEnumerator perform = _action.YieldPerform(_settings);
            if (perform != null)
            {
                YieldRoutine routine = new YieldRoutine(perform);
                // Dispose may have run during YieldPerform or while the routine was made. It then
                // found no routine to cancel, so the routine is cancelled here instead of kept.
                if (_disposed)
                {
                    routine.Cancel();
                }
                else
                {
                    _performRoutine = routine;
                }
            }
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;

        // The routine is cancelled before ExitReset, so it takes no further steps with settings
        // that are being reset.
        if (_performRoutine != null)
        {
            _performRoutine.Cancel();
            _performRoutine = null;
        }

        if (_action != null && _settings != null)
        {
            _action.ExitReset(_settings);
        }
    }
}
