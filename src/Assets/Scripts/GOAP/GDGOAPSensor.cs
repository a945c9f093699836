/// <summary>
/// Base class for a GOAP sensor bound to an agent: an optional profession property limits it to
/// colonists whose job role is active, and an optional timer gets its next due time from
/// SetNextUpdateTime as the game clock plus _updateInterval, which defaults to one second with the
/// timer off.
/// </summary>
public class GDGOAPSensor : GameData
{
    private CGOAPAgent _agent;
    protected bool _useUpdateTimer;
    protected float _updateInterval;
    private float _nextUpdateTime;
    private CJobRolesController JRC;
    public GDGOAPSensor()
        : base()
    {
        _useUpdateTimer = false;
        _nextUpdateTime = 0;
        _updateInterval = 1;
        GenerateInstanceID = false;
    }

    public override void OnCreated()
    {
        base.OnCreated();
    }

    public override void Destroy()
    {
        base.Destroy();
        _agent = null;
    }

    public CGOAPAgent Agent
    {
        get { return _agent; }
        set { _agent = value; }
    }

    public bool UseUpdateTimer { get { return _useUpdateTimer; } }

    public float NextUpdateTime { get { return _nextUpdateTime; } }

    public void SetNextUpdateTime()
    {
        _nextUpdateTime = GameManager.Instance.TimeMgr.TotalTimeSecondsRaw + _updateInterval;
    }

    public string ProfessionID
    {
        get
        {
            if (HasPropertyValue("profession"))
            {
                return GetPropertyValue<string>("profession");
            }
            return string.Empty;
        }
    }

    public bool ShouldRunForCurrentProfession()
    {
        // No profession property means the sensor runs for every agent.
        if (string.IsNullOrEmpty(ProfessionID))
        {
            return true;
        }

        // With a profession set, Agent must be assigned, since its ParentColonist is read here.
        if(Agent.ParentColonist == null)
        {
            return false;
        }

        // The job roles controller is looked up on the first call and cached in JRC for later
        // calls.
        JRC = JRC != null ? JRC : Agent.ParentColonist.ColonistData.JobRolesController;
        if (!JRC.IsJobRoleActive(ProfessionID))
        {
            return false;
        }

        return true;
    }
    
    public virtual void InitSensor()
    {

    }
}
