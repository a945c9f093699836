using System;

/// <summary>
/// One entry per effect name on an attribute. ExpireTime is absolute in TotalTimeSeconds, with 0
/// meaning never expires. StackSize multiplies the effect's Value.
/// </summary>
public class EffectItemData {
    public GDAttributeEffect Effect;
    public float ExpireTime;
    public int StackSize;
    public EffectItemData(GDAttributeEffect effect, float expireTime, int stackSize) {
        Effect = effect;
        ExpireTime = expireTime;
        StackSize = stackSize;
    }
}

/// <summary>
/// Represents a game data for items like food, items, or buffs that effect a colonist attribute when applied.
/// </summary>
public class GDAttributeEffect : GameData
{
    //
    // Static Members
    //

    // Various properties from XML
    private static String PROP_TYPE = "type";
    private static String PROP_MODE = "mode";
    private static String PROP_STACK_LIMIT = "stack_limit";
    private static String PROP_TARGET_ID = "target";
    private static String PROP_DURATION = "time";
    private static String PROP_VALUE = "value";
    private static String PROP_ATTRIBUTE_ID = "attribute_id";
    private static String PROP_REQUIRED_GROUP = "required_group";

    //
    //Game Data Fields
    //

    // The type of effect, offset an attribute base value or set the attribute value to a specific value
    private Enums.EAttrEffectType _type;

    // Calculation mode, e.g. increment/decrement attribute value by percentage or value
    private Enums.EAttrEffectMode _mode;

    // Target the effect applies to
    private Enums.EAttrEffectTarget _target;

    // Limit how many of these effects can stack
    private int _stackLimit = 1;

    //
    // XML Fields
    //

    // The target value the min/max/current value/rate is effected by
    private float _value;

    // Base attribute name that this effect effects
    private String _attributeID;

    // The amount of time this effect is effective.  This is used for items that effect a colonist
    // for a limited amount of time
    private float _duration;

    // Required colonist group to meet to get this effect
    private String _requiredColonistGroup;

    // Cached target attribute
    private GDAttribute _targetAttribute = null;

    //
    // Game Data Overrides
    //
    public GDAttributeEffect()
        : base() {
        GenerateInstanceID = false;
    }

    // Create a new GDAttributeEffect from instantiated values
    public GDAttributeEffect(String nameId,
                             String attributeId,
                             Enums.EAttrEffectType type,
                             Enums.EAttrEffectMode mode,
                             Enums.EAttrEffectTarget targetType,
                             float value)
        : base() {
        // Stack limit keeps its default of 1, and duration stays 0, so the effect never expires.
        _name = nameId;
        _type = type;
        _mode = mode;
        _target = targetType;
        _attributeID = attributeId;
        _value = value;
    }

    //
    // Game Data Overrides
    //
    public override void OnLoaded() {
        base.OnLoaded();

        // Get the various properties
        _type = this.GetPropertyValue<Enums.EAttrEffectType>(PROP_TYPE);
        _mode = this.GetPropertyValue<Enums.EAttrEffectMode>(PROP_MODE);
        _target = this.GetPropertyValue<Enums.EAttrEffectTarget>(PROP_TARGET_ID);
        if(this.HasPropertyValue(PROP_STACK_LIMIT)) {
            _stackLimit = this.GetPropertyValue<int>(PROP_STACK_LIMIT);
        }
        else {
            // 1 allows a single instance. AddEffect treats 0 or less as unlimited.
            _stackLimit = 1;
        }
        _duration = this.GetPropertyValue<float>(PROP_DURATION);

        _value = this.GetPropertyValue<float>(PROP_VALUE);
        _attributeID = this.GetPropertyValue<String>(PROP_ATTRIBUTE_ID);
        _requiredColonistGroup = this.GetPropertyValue<String>(PROP_REQUIRED_GROUP);

    }



    //
    // Properties
    //

    // Effects can be offset or value
    // Value == overwrite value based upon the effect, e.g. break, incite, civil peace, etc.
    // Offset == offset base attribute based upon mode, effect mode
    public Enums.EAttrEffectType Type {
        get => _type;
        set => _type = value;
    }

    // Effects can be add (to offset), multiply (to offset), specify a value (value type effect), 
    // or specify a range from which to randomly determine an overwrite value (value type effect)
    public Enums.EAttrEffectMode Mode {
        get => _mode;
        set => _mode = value;
    }

    // Target attribute member an effect is applied to, e.g. value, min, max, rate of change
    public Enums.EAttrEffectTarget Target {
        get => _target;
        set => _target = value;
    }

    public int StackLimit {
        get => _stackLimit;
    }

    // Required colonist group or null
    public GDColonistGroup RequiredColonistGroup {
        get {
            // No colonist group required - ok
            if(String.IsNullOrEmpty(_requiredColonistGroup)) {
                return null;
            }
            // Looked up on every access, not cached like TargetAttribute.
            return Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDColonistGroup>(_requiredColonistGroup, false);
        }
    }

    public String AttributeID => _attributeID;

    public GDAttribute TargetAttribute {
        get {
            // Only a found attribute is cached. A failed lookup is retried on the next access.
            if(_targetAttribute == null) {
                _targetAttribute = MF.Core.GM.DB.FindDataByType<GDAttribute>(this.AttributeID, false);
            }

            return _targetAttribute;
        }
    }

    public float Value {
        get => _value;
        set => _value = value;
    }

    // Determine if this effect has a beneficial affect
    public bool IsGoodEffect {
        get {
            // The sign rule comes from the attribute found by AttributeID in the data database,
            // not from an attached instance.
            GDAttribute attribute = this.TargetAttribute;
            float effectValue = this.Value;

            // Subtract 1 from the multiplier, i.e. * 1.05 = +5
            if(this._mode == Enums.EAttrEffectMode.Multiply) {
                effectValue--;
            }

            // Flip the sign for good effects where a negative value is good
            if(attribute.NegativeValueIsGood) {
                return effectValue < 0.0f ? true : false;
            }
            return effectValue > 0.0f ? true : false;
        }
    }

    public String ValueString {
        get {
            if(this._mode == Enums.EAttrEffectMode.Multiply) {
                // Rounded to whole percent. For example, 1.25 gives "+25%" and 0.9 gives "-10%".
                float displayValue = (this.Value - 1.0f) * 100.0f;
                return string.Format("{0:+#;-#}%", displayValue);
            }
            return string.Format("{0:+0.##;-0.##}", this.Value);
        }
    }

    public override String TooltipText {
        get {
            return string.Format("{0}\n{1} {2}", this.DisplayName, this.TargetToString(), this.ValueString);
        }
    }

    public String TargetToString() => ("gdattributeeffect.target_" + Target.ToString().ToLower()).Translate();

    public virtual String TooltipString(float expireTime) {
        if(expireTime > 0.0f) {
            // expireTime is absolute, so the remaining time is expireTime minus the current total
            // time.
            String formattedDuration = Singleton<GameManager>.Instance.TimeMgr.RealSecondsToGameSecondsString(expireTime - (float)Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds);
            return "gdattributeeffect.tt".Translate(this.DisplayName, this.TargetToString(), this.ValueString, formattedDuration);
        }
        return this.TooltipText;
    }

    // Duration of this effect.
    public float Duration {
        get => _duration;
        set => _duration = value;
    }

    /// <summary>
    /// Empty hooks for subclasses.
    /// </summary>
    public virtual void OnAddedToAttribute(GDAttribute attribute, GameEntity entity) {

    }

    public virtual void OnRemovedToAttribute(GDAttribute attribute, GameEntity entity) {

    }
}
