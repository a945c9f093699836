
/// <summary>
/// Defines an attribute effect that also carries an initial damage amount and a treatment time,
/// both read from the properties when loading finishes. Tooltips pick a translation key by whether
/// damage is positive and whether an expiry time is given. When the effect is attached to an
/// attribute, the damage is applied once to the owning entity, and colonists take it through their
/// colonist data.
/// </summary>
public class GDAilment : GDAttributeEffect
{
    /// <summary>
    /// Zero unless initial_dmg is set; zero or less selects the damage-free tooltip keys.
    /// </summary>
    private float _initialDamage;
    /// <summary>
    /// Stays 1 when the data has no treatment_time property.
    /// </summary>
    private float _treatmentTime = 1f;

    public GDAilment()
    {

    }

    public override void OnLoaded()
    {
        // Base loading runs first; absent properties leave these field defaults untouched.
        base.OnLoaded();
        if(HasPropertyValue("treatment_time"))
        {
            _treatmentTime = GetPropertyValue<float>("treatment_time");
        }
        if(HasPropertyValue("initial_dmg"))
        {
            _initialDamage = GetPropertyValue<float>("initial_dmg");
        }
    }

    public float TreatmentTime
    {
        get
        {
            return _treatmentTime;
        }
    }

    public float InitialDamage
    {
        get
        {
            return _initialDamage;
        }
    }


    public override string TooltipText
    {
        get
        {
            // An effect with no target attribute shows an empty name instead of failing.
            string toStr = TargetAttribute != null ? TargetAttribute.DisplayName : string.Empty;
            if(_initialDamage > 0)
            {
                return "gdailment.damage.tt".Translate(DisplayName,toStr,TargetToString(),ValueString,_initialDamage);
            }
            return "gdailment.norm.tt".Translate(DisplayName, toStr, TargetToString(), ValueString);
        }
    }

    public override string TooltipString(float expireTime)
    {
        // expireTime is an absolute time on the TimeMgr clock; zero or less means no expiry is
        // known, so the plain tooltip is used.
        if(expireTime > 0)
        {
            string toStr = TargetAttribute != null ? TargetAttribute.DisplayName : string.Empty;
            // Remaining time is expiry minus the current total, e.g. 130 − 100 = 30 real seconds,
            // which is then converted into a game-time string.
            string fmt = GameManager.Instance.TimeMgr.RealSecondsToGameSecondsString(expireTime - GameManager.Instance.TimeMgr.TotalTimeSeconds);
            if(_initialDamage > 0)
            {
                return "gdailment.expiredam.tt".Translate(DisplayName, fmt, toStr, TargetToString(), ValueString, _initialDamage);
            }
            return "gdailment.expire.tt".Translate(DisplayName, fmt, toStr, TargetToString(), ValueString, _initialDamage);
        }
        return this.TooltipText;
    }

    public override void OnAddedToAttribute(GDAttribute attribute, GameEntity entity)
    {
        if(entity == null)
        {
            return;
        }
        // Colonists take damage through ColonistData and any other entity takes it directly; the
        // call happens even when the damage is zero.
        EColonist col = entity as EColonist;
        if(col != null)
        {
            col.ColonistData.TakeDamage(_initialDamage);
        }
        else
        {
            entity.TakeDamage(_initialDamage);
        }
    }
}
