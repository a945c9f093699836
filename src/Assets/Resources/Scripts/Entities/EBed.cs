/// <summary>
/// A bed colonists sleep in: how fast it takes fatigue away per second ('energy_refill_rate'), how good it is
/// ('sleep_quality'), and the attribute effect a sleeper gets on waking ('sleep_effect', optional).
/// </summary>
public class EBed : EStructure
{
    private const string PROP_ENERGY_REFILL_RATE = "energy_refill_rate";
    private const string PROP_SLEEP_QUALITY = "sleep_quality";
    private const string PROP_SLEEP_EFFECT = "sleep_effect";

    private float _energyRefillRate;
    private float _sleepQuality;
    private string _sleepEffectId;

    public EBed() : base()
    {
        _energyRefillRate = 1f;
        _sleepQuality = 0f;
        _sleepEffectId = null;
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _energyRefillRate = HasPropertyValue(PROP_ENERGY_REFILL_RATE) ? GetPropertyValue<float>(PROP_ENERGY_REFILL_RATE) : 1f;
        _sleepQuality = HasPropertyValue(PROP_SLEEP_QUALITY) ? GetPropertyValue<float>(PROP_SLEEP_QUALITY) : 0f;
        _sleepEffectId = HasPropertyValue(PROP_SLEEP_EFFECT) ? GetPropertyValue<string>(PROP_SLEEP_EFFECT) : null;
        if (string.IsNullOrEmpty(_sleepEffectId))
        {
            _sleepEffectId = null;
        }
    }

    /// <summary>
    /// Fatigue taken away per second of sleep.
    /// </summary>
    public float EnergyRefillRate
    {
        get { return _energyRefillRate; }
    }

    public float SleepQuality
    {
        get { return _sleepQuality; }
    }

    /// <summary>
    /// The attribute effect given on waking, or null.
    /// </summary>
    public string SleepEffectId
    {
        get { return _sleepEffectId; }
    }
}
