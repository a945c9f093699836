/*
 * Models one numeric attribute of a game entity, such as a colonist need. Raw min, max, current
 * and rate values are read from data properties, and attached effects are kept in a dictionary
 * keyed by effect name. Min, Max, Current and ChangeRate are computed lazily through CalcValue:
 * each target has a dirty flag, and the cached final value is rebuilt by folding Offset effects
 * onto the raw value only when that flag is set. Every mutation marks its target dirty and fires
 * CBValueChanged; this covers SetCurrentValue, SetMaxValue, SetChangeRate, adding or removing an
 * effect, and Direct effects in Update. OnCreated allocates the effect containers, so it must run
 * before any effect method, Update or Destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Represents a standard attribute of a game entity.  This includes
/// colonists and potentially buildings one day.
/// </summary>
public class GDAttribute : GameData
{
    // ATTRIBUTE INFORMATION
    private static String PROP_NEGATIVEVALUEISGOOD = "negativevalueisgood";
    /// <summary>
    /// Data property keys: OnCreated reads min, max, current, change rate and UI section, and
    /// OnLoaded reads the need flag and the action threshold.
    /// </summary>
    private static String PROP_MINVALUE = "min";
    private static String PROP_MAXVALUE = "max";
    private static String PRO_CURRENTVALUE = "current";
    private static String PROP_CHANGE_RATE = "change_rate";
    private static String PROP_SHOW_UI_SECTION = "show_ui_section";
    private static String PROP_ISNEED = "is_need";
    private static String PROP_ACTION_THRESHOLD = "action_threshold";

    /// <summary>
    /// Element and attribute names for the save-game XML. OnLoadGame selects effect elements by the
    /// literal name a_effect, so SL_VALUE_EFFECT_ELID and that XPath must stay in step.
    /// </summary>
    private static readonly String SL_VALUE_ATTRIBUTE_ELID = "attr";
    private static readonly String SL_VALUE_ATTRIBUTE_ID = "id";
    private static readonly String SL_VALUE_ATTRIBUTE_CURRENT_VALUE = "cv";
    private static readonly String SL_VALUE_EFFECT_ELID = "a_effect";
    private static readonly String SL_VALUE_EFFECT_ID = "id";
    private static readonly String SL_VALUE_STACK = "stack";
    private static readonly String SL_VALUE_EXPIRETIME = "expires";

    //
    // Fields
    //

    // attribute information
    private float _minRawValue  = 0.0f;
    /// <summary>
    /// Each target has a raw value that setters write directly and a final value that caches the
    /// raw value with Offset effects folded in.
    /// </summary>
    private float _minFinalValue = 0.0f;
    private float _maxRawValue = 100.0f;
    private float _maxFinalValue = 100.0f;

    private float _changeRateRawValue  = 0.0f;
    private float _changeRateFinalValue = 0.0f;

    private float _currentRawValue = 0.0f;
    private float _currentFinalValue = 0.0f;

    private bool _useTargetValue = false;
    private float _targetValue = 0.0f;    // not used yet
    /// <summary>
    /// Raw current value before the most recent SetCurrentValue or ResetChangeDelta; ChangeDelta
    /// subtracts it from the current raw value.
    /// </summary>
    private float _previousValue = 0.0f;

    // A negative currentValue may not be a bad thing, i.e. temp decreasing toward the freezing point but not past the melting point
    private bool _negativeValueIsGood = false;

    // Threshold percentage for taking action, e.g. action threshold of 25% would initiate eating when eating drops below 25%
    private float _actionThreshold = 1.0f;

    // ATTRIBUTE STATE INFORMATION
    private bool _minDirty = true;
    /// <summary>
    /// All four dirty flags start true, so the first read of Min, Max, Current or ChangeRate
    /// computes its cache rather than returning a field default.
    /// </summary>
    private bool _maxDirty = true;
    private bool _currentDirty = true;
    private bool _rateDirty = true;
    /// <summary>
    /// While set, ChangeRate reads zero and Update skips its rate step, but Direct effects and
    /// expiry still run.
    /// </summary>
    private bool _changeRatePaused = false;

    // ATTRIBUTE SETTINGS
    private bool _showUISectionInfo = false;
    private bool _isNeed = false;

    /// <summary>
    /// When set, OnSaveGame writes nothing for this attribute, not even the base data.
    /// </summary>
    private bool _ignoreSave = false;
    public bool SimpleTooltip{ get; set; }
    /// <summary>
    /// When set, current values are clamped to the range Min to Max; otherwise they are only
    /// floored at Min. The tooltip also shows the current value over Max.
    /// </summary>
    private bool _useMaxValue = false;
    private CAttributes _controller = null;

    // Effects
    private Dictionary<string, EffectItemData> _effectors = null;
    /// <summary>
    /// Collects expired effects during Update. Removing them inside that foreach would modify
    /// _effectors while enumerating it, which throws InvalidOperationException.
    /// </summary>
    private List<GDAttributeEffect> _removeList = null;

    // Display Stuff
    private Func<GDAttribute, string> _valueFormatter = null;

    //
	// Delegates
    //
	public Action<GDAttribute, GDAttributeEffect, Enums.EAttrEffectTarget, float> CBValueChanged;
    public Action<GDAttribute, GDAttributeEffect, float> CBEffectAdded;
    public Action<GDAttribute, GDAttributeEffect> CBEffectRemoved;

    // Thread Lock
    private object _threadSync = new object();


    //
    // Constructor
    //
    public GDAttribute()
        : base()
    {
        _changeRateRawValue = 0.0f;
        GenerateInstanceID = false;
    }


    //
    // Tooltips
    //
    public override string TooltipText {
        // Chooses one of three layouts. If the value moved since the last reset and the rate is
        // not paused, it shows current over Max plus the signed delta. Otherwise SimpleTooltip
        // shows only the current value, and the remaining case adds the Max only when UseMaxValue
        // is set.
        get {
            if(ChangeDelta != 0 && !_changeRatePaused) {
                return string.Format("<b>{0}</b>\n{1}\n<color=orange><b>{2:0.##}/{3}</b></color>\n{4} {5:+0.##;-0.##}/s",
                             DisplayName,
                             Description,
                             this.CurrentValueFormatStr,
                             this.Max,
                             "gdattribute.changerate.label".Translate(),
                             ChangeDelta);
            }
            else {
                if(SimpleTooltip) {
                    return string.Format("<b>{0}</b>\n{1}\n<color=orange><b>{2:0.##}</b></color>",
                                 DisplayName,
                                 Description,
                                 this.CurrentValueFormatStr);
                }
                else {
                    if(_useMaxValue) {
                        return string.Format("<b>{0}</b>\n{1}\n<color=orange><b>{2:0.##}/{3}</b></color>",
                                         DisplayName,
                                         Description,
                                         this.CurrentValueFormatStr,
                                         this.Max);
                    }
                    else {
                        return string.Format("<b>{0}</b>\n{1}\n<color=orange><b>{2:0.##}</b></color>",
                                         DisplayName,
                                         Description,
                                         this.CurrentValueFormatStr);
                    }
                }

            }

        }
    }


    //
    // Game Data Callbacks - called by GameDataDB
    //
    public override void OnLoaded() {
        base.OnLoaded();

        // A missing flag defaults to false, so positive effects count as good in
        // GDAttributeEffect.IsGoodEffect.
        if(this.HasPropertyValue(PROP_NEGATIVEVALUEISGOOD)) {
            _negativeValueIsGood = this.GetPropertyValue<bool>(PROP_NEGATIVEVALUEISGOOD);
        }
        else {
            _negativeValueIsGood = false;
        }
        _isNeed = (bool)this.GetPropertyValue<bool>(PROP_ISNEED);

        // A missing threshold defaults to 1.0, the whole of Max as a ratio.
        if(this.HasPropertyValue(PROP_ACTION_THRESHOLD)) {
            _actionThreshold = this.GetPropertyValue<float>(PROP_ACTION_THRESHOLD);
        }
        else {
            _actionThreshold = 1.0f;
        }
    }

    // Called when a new object is created
    public override void OnCreated() {
        base.OnCreated();

        // These containers exist only after OnCreated; HasEffect, AddEffect, Update, the save
        // methods and Destroy all dereference them.
        _effectors = new Dictionary<string, EffectItemData>();
        _removeList = new List<GDAttributeEffect>();
        _threadSync = new object(); // New object means no lock

        SimpleTooltip = false;
        // Grab min/max values
        _minRawValue = (float)this.GetPropertyValue<float>(PROP_MINVALUE);
        // Each final value is seeded from its raw value, but the dirty flags are not cleared here,
        // so the first read still refolds effects.
        _minFinalValue = _minRawValue;
        _maxRawValue = (float)this.GetPropertyValue<float>(PROP_MAXVALUE);
        _maxFinalValue = _maxRawValue;
        _currentRawValue = (float)this.GetPropertyValue<float>(PRO_CURRENTVALUE);
        _currentFinalValue = _currentRawValue;
        _changeRateRawValue = (float)this.GetPropertyValue<float>(PROP_CHANGE_RATE);
        _changeRateFinalValue = _changeRateRawValue;
        _showUISectionInfo = (bool)this.GetPropertyValue<bool>(PROP_SHOW_UI_SECTION);

        _changeRatePaused = false;
        _ignoreSave = false;
    }

    // Called when destroyed
    public override void Destroy() {
        base.Destroy();
        // Dropping the delegates stops any later notifications and releases the references this
        // attribute holds to its subscribers.
        CBValueChanged = null;
        CBEffectAdded = null;
        CBEffectRemoved = null;

        _effectors.Clear();
        _removeList.Clear();
    }

    //
    // Properties
    //
    public void SetAttributeController(CAttributes attributeController) {
        _controller = attributeController;
    }

    public CAttributes Controller => _controller;

    /// <summary>
    /// Null when no controller has been set through SetAttributeController.
    /// </summary>
    public GameData ParentData => _controller == null ? null : _controller.Parent;

    public bool HasEffect(String effectID) => _effectors.ContainsKey(effectID);

    public Dictionary<string, EffectItemData> Effectors => _effectors;

    /// <summary>
    /// Returns the stored absolute expiry time, not the time remaining. An effect added at 100
    /// seconds with Duration 30 returns 130. A permanent effect and an absent effect both return 0.
    /// </summary>
    public float EffectDuration(String effectId) {
        if(this.HasEffect(effectId)) {
            return _effectors[effectId].ExpireTime;
        }
        return 0.0f;
    }

    /// <summary>
    /// Looks the effect up by Name, the same key AddEffect stores it under.
    /// </summary>
    public float EffectDuration(GDAttributeEffect effect) => this.EffectDuration(effect.Name);

    // Min value can be effected by attribute effects
    public float Min => CalcValue( Enums.EAttrEffectTarget.Min );

    // Max value can be effected by attribute effects
    public float Max => CalcValue( Enums.EAttrEffectTarget.Max );

    /// <summary>
    /// A ratio rather than a percentage: Current 25 with Max 100 gives 0.25. Under float division a
    /// Max of zero gives an infinite or NaN result.
    /// </summary>
    public float CurrentPercent => Current / Max;

    /// <summary>
    /// Current value can be effected by attribute effects
    /// </summary>
    public float Current {
        get {
            lock (_threadSync) {
                // The cached current value is clamped only when it is recomputed. Flooring at Min
                // again here covers a Min that was raised later by an effect or by Update without
                // dirtying Current.
                return Mathf.Max(CalcValue(Enums.EAttrEffectTarget.Current), Min);
            }
        }
    }

    public bool NegativeValueIsGood => _negativeValueIsGood;

    public void SetCurrentValueFormat(Func<GDAttribute, String> formatFunction) {
        _valueFormatter = formatFunction;
    }

    public string CurrentValueFormatStr { 
        get {
            // Without a formatter set through SetCurrentValueFormat, the value is shown with at
            // most two decimals.
            if(_valueFormatter == null) {
                return string.Format("{0:0.##}", Current);
            }
            return _valueFormatter(this);
        }
    }

    /// <summary>
    /// The raw value excludes Offset effects. ChangeDelta, IncrementValue, DecrementValue and the
    /// save game use this value.
    /// </summary>
    public float CurrentRaw => _currentRawValue;

    // The rate of change per second.
    public float ChangeRateRaw => _changeRateRawValue;

    public bool ShowUISection => _showUISectionInfo;

    public bool IsNeed => _isNeed;
    
    public bool IgnoreSave {
        get => _ignoreSave;
        set => _ignoreSave = value;
    }
	
    public bool UseMaxValue {
        get => _useMaxValue;
        set => _useMaxValue = value;
    }

    //
    // Get the number of ailments_affecting this attribute.  There is a limit of 3 ailments per attribute.
    //
    public int NumAilments() {
        // Counts only entries whose effect is a GDAilment. AddEffect refuses another ailment once
        // this count reaches 3.
        return _effectors.Where(e => e.Value.Effect is GDAilment).Count();
    }

    //
    // The change rate raw value + those of the attribute effects
    //
    public float ChangeRate {
        get {
            // Returns zero without touching the rate cache, so resuming gives back the
            // effect-adjusted rate unchanged.
            if(_changeRatePaused) {
                return 0.0f;
            }
            return CalcValue( Enums.EAttrEffectTarget.Rate );
        }
    }

    public bool RequireFullfillmentAction {
        get {
            lock(_threadSync) {
                // True when the ratio is above the threshold. With threshold 0.25 and Max 100,
                // Current 30 gives 0.30, which is true, and Current 20 gives false. The default of
                // 1.0 is true only when Current exceeds Max.
                return this.CurrentPercent > _actionThreshold;
            }
        }
    }

    public float ActionThreshold => _actionThreshold;

    /// <summary>
    /// When SetCurrentValue moves the raw value from 50 to 47.5, the result is -2.5. After
    /// ResetChangeDelta it is 0 until the next change.
    /// </summary>
    public float ChangeDelta => _currentRawValue - _previousValue;

    //
    // Methods
    //
    public void SetCurrentValue(float value, GDAttributeEffect effect = null) {
        // The old raw value is captured before it is overwritten so that ChangeDelta reflects this
        // call. The bounds are the effect-adjusted Min and Max. Without UseMaxValue, Min 0 and
        // value -5 give 0. With UseMaxValue and Max 100, a value of 120 gives 100.
        _previousValue = _currentRawValue;
        if(_useMaxValue) {
            _currentRawValue = Mathf.Clamp(value, this.Min, this.Max);
        }
        else {
            _currentRawValue = Mathf.Max(value, Min);
        }
            
        // Dirtying Current makes the next read refold Offset effects onto the new raw value. The
        // callback receives the raw value, not the final one.
        this.SetDirty(Enums.EAttrEffectTarget.Current);
        if(CBValueChanged != null) {
            CBValueChanged(this, effect, Enums.EAttrEffectTarget.Current, _currentRawValue );
        }

    }

    // Resets the change delta so the tooltip won't show the change until there is a future change
    public void ResetChangeDelta() {
        _previousValue = _currentRawValue;
    }

    public void SetMaxValue(float value) {
        // Only the Max cache is invalidated; the current value is not re-clamped to the new Max
        // until Current is next dirtied.
        _maxRawValue = value;
        this.SetDirty(Enums.EAttrEffectTarget.Max);
        if(CBValueChanged != null) {
            CBValueChanged(this, null, Enums.EAttrEffectTarget.Max, _maxRawValue );
        }
    }

    public void SetChangeRate(float value) {
        // Sets only the base rate. ChangeRate still adds any Offset effects that target Rate.
        _changeRateRawValue = value;
        this.SetDirty(Enums.EAttrEffectTarget.Rate);
        if(CBValueChanged != null) {
            CBValueChanged(this, null, Enums.EAttrEffectTarget.Rate, _changeRateRawValue );
        }
    }

    public void IncrementValue(float value) {
        // Both increment and decrement work from the raw value rather than Current and go through
        // SetCurrentValue, so clamping, ChangeDelta and the callback all apply.
        float incrementValue = _currentRawValue + value;
        this.SetCurrentValue( incrementValue, null);
    }

    public void DecrementValue(float value) {
        float incrementValue = _currentRawValue - value;
        this.SetCurrentValue( incrementValue, null );
    }

    public void PauseChangeRate() {
        _changeRatePaused = true;
    }

    public void ResumeChangeRate() {
        _changeRatePaused = false;
    }

    //
    // Is Dirty public methods
    //
    private void SetDirty(Enums.EAttrEffectTarget target, bool dirty = true) {
        // Only the four listed targets have flags; any other target value leaves all of them
        // unchanged.
        switch(target) {
            case Enums.EAttrEffectTarget.Current:
                _currentDirty = dirty;
                break;
            case Enums.EAttrEffectTarget.Max:
                _maxDirty = dirty;
                break;
            case Enums.EAttrEffectTarget.Min:
                _minDirty = dirty;
                break;
            case Enums.EAttrEffectTarget.Rate:
                _rateDirty = dirty;
                break;
        }
    }

    private bool IsDirty(Enums.EAttrEffectTarget target) {
        // An unlisted target reports clean, so CalcValue returns GetFinalValue's default of 0 for
        // it.
        bool rtn = false;

        switch(target) {
            case Enums.EAttrEffectTarget.Current:
                rtn = _currentDirty;
                break;
            case Enums.EAttrEffectTarget.Max:
                rtn = _maxDirty;
                break;
            case Enums.EAttrEffectTarget.Min:
                rtn = _minDirty;
                break;
            case Enums.EAttrEffectTarget.Rate:
                rtn = _rateDirty;
                break;
        }

        return rtn;
    }

    private float GetRawValue(Enums.EAttrEffectTarget target) {
        float val = 0.0f;

        switch(target) {
            case Enums.EAttrEffectTarget.Current:
                val = _currentRawValue;
                break;
            case Enums.EAttrEffectTarget.Max:
                val =_maxRawValue;
                break;
            case Enums.EAttrEffectTarget.Min:
                val =_minRawValue;
                break;
            case Enums.EAttrEffectTarget.Rate:
                val = _changeRateRawValue;
                break;
        }

        return val;
    }

    private float GetFinalValue(Enums.EAttrEffectTarget target) {
        float val = 0.0f;

        switch(target) {
            case Enums.EAttrEffectTarget.Current:
                val = _currentFinalValue;
                break;
            case Enums.EAttrEffectTarget.Max:
                val = _maxFinalValue;
                break;
            case Enums.EAttrEffectTarget.Min:
                val = _minFinalValue;
                break;
            case Enums.EAttrEffectTarget.Rate:
                val = _changeRateFinalValue;
                break;
        }

        return val;
    }

    private void SetFinalValue(Enums.EAttrEffectTarget target, float fVal) {
        switch(target) {
            case Enums.EAttrEffectTarget.Current:
                // Current is clamped the same way as in SetCurrentValue. Reading Min and Max here
                // can recompute their own caches first.
                _currentFinalValue = _useMaxValue ? Mathf.Clamp(fVal, Min, Max) : Mathf.Max(fVal, Min);
                break;
            case Enums.EAttrEffectTarget.Max:
                _maxFinalValue = fVal;
                break;
            case Enums.EAttrEffectTarget.Min:
                _minFinalValue = fVal;
                break;
            case Enums.EAttrEffectTarget.Rate:
                _changeRateFinalValue = fVal;
                break;
        }
    }

    private float CalcValue(Enums.EAttrEffectTarget target) {
        // Lazy cache. After AddEffect dirties Max, the first Max read refolds effects and clears
        // the flag, and later reads return the stored value until the next change.
        if(this.IsDirty(target)) {
            SetFinalValue(target, CalcValue(target, GetRawValue(target)));
            this.SetDirty(target, false);
        }
        return GetFinalValue(target);
    }

    /// <summary>
    /// Folds only Offset effects whose Target matches; Direct effects are applied over time in
    /// Update instead. Multiply adds the effect's share of the raw base, so multipliers sum rather
    /// than compound. With base 100, an Add of 10 at stack 2 and a Multiply of 1.1 at stack 1, the
    /// result is 100 + 20 + 10 = 130. Two stacks of 1.1 give 120, not 121.
    /// </summary>
    private float CalcValue( Enums.EAttrEffectTarget target, float baseValue) {
        float rtnVal = baseValue;
        foreach(EffectItemData e in _effectors.Values) {
            if( e.Effect.Target != target || e.Effect.Type != Enums.EAttrEffectType.Offset) {
                continue;
            }
            switch(e.Effect.Mode) {
                case Enums.EAttrEffectMode.Add:
                    rtnVal += e.Effect.Value * e.StackSize;
                    break;
                case Enums.EAttrEffectMode.Multiply:
                    rtnVal += (baseValue*e.Effect.Value - baseValue) * e.StackSize;
                    break;
            }
        }

        return rtnVal;
    }

    public bool AddEffect(GDAttributeEffect effect ) {
        // An effect applies only to the attribute whose name matches its AttributeID; anything
        // else is refused without side effects.
        if(effect.AttributeID != _name) {
            return false;
        }

        // Only allow 3 ailments to affect the attribute
        if(effect is GDAilment && NumAilments() >= 3) {
            return false;
        }

        // Check the stack limit
        if(effect.StackLimit > 0 && this.HasEffect(effect.Name)) {
            // With StackLimit 3 and an existing StackSize of 3, the add is refused. A StackLimit
            // of zero or less skips this check, and an effect not yet present always passes it.
            if(_effectors[effect.Name].StackSize >= effect.StackLimit) {
                return false;
            }
        }

        // The expiry is absolute game time. If the clock reads 500 and Duration is 60, the effect
        // expires after 560. A Duration of zero or less stores 0, which Update treats as
        // permanent.
        if( effect.Duration > 0 ) {
            this.SetEffect(effect, (float)Singleton<GameManager>.Instance.TimeMgr.TotalTimeSeconds + effect.Duration );

        }
        else {
            this.SetEffect(effect, 0.0f );
        }
        return true;
    }

    /// <summary>
    /// LoadEffect skips AddEffect's attribute, ailment and stack checks. The saved count passed as
    /// stackLimit replaces the StackSize that SetEffect produced, so a reloaded effect keeps its
    /// saved stack rather than gaining one.
    /// </summary>
    private void LoadEffect(GDAttributeEffect Effect, int stackLimit, float ExpireTime) {
        this.SetEffect(Effect, ExpireTime);
        _effectors[Effect.Name].StackSize = stackLimit;
    }

    /// <summary>
    /// Re-adding an existing effect raises its stack by one and replaces its expiry, which
    /// refreshes the timer. A new effect starts at stack 1. Only the effect's own target is
    /// dirtied, and this happens before the callbacks so that handlers read updated values.
    /// </summary>
    private void SetEffect(GDAttributeEffect Effect, float ExpireTime) {
        if(this.HasEffect( Effect.Name )) {
            _effectors[Effect.Name].StackSize++;
            _effectors[Effect.Name].ExpireTime = ExpireTime;
        }
        else {
            _effectors.Add( Effect.Name, new EffectItemData(Effect, ExpireTime, 1) );
        }

        this.SetDirty(Effect.Target);
        if(CBEffectAdded != null) {
            CBEffectAdded(this, Effect, ExpireTime);
        }

        if(CBValueChanged != null) {
            CBValueChanged(this, Effect, Effect.Target, _minRawValue );
        }
    }

    /// <summary>
    /// Removes the whole entry at once, so every stack level goes together rather than one at a
    /// time.
    /// </summary>
    public void RemoveEffect(GDAttributeEffect effect) {
        if(this.HasEffect( effect.Name)) {
            _effectors.Remove(effect.Name);
            this.SetDirty(effect.Target);
            if(CBEffectRemoved != null) {
                CBEffectRemoved(this, effect);
            }
            if(CBValueChanged != null) {
                CBValueChanged(this, null, effect.Target, _minRawValue );
            }
        }
    }

    //
    // Called when the attribute should be updated.  For example,
    // updates the CurrentValue based upon the ChangRate.
    //
    public override void Update(float deltaTime) {
        // Elapsed time has to be > time before effects are actually applied
        // That means you can't have an attribute effect that can kill a colonist in less time
        // than 32 seconds.
        //
        // Prevents things like starvation being triggered instantly when the game is loaded for the first time
        // after a long time offline.
        //
		if(MF.Core.GM.TimeMgr.TimeSinceGameLoaded < 32.0f) {
			return;
		}
		
        // Direct effects change raw values in proportion to deltaTime: Value 2 at stack 3 with
        // deltaTime 0.5 adds 3. Current changes go through SetCurrentValue and are clamped. Min
        // and Max are written raw without any bound, and a Direct effect targeting Rate changes
        // nothing here.
        foreach(EffectItemData e in _effectors.Values) {
            if(e.Effect.Type == Enums.EAttrEffectType.Direct) {
                switch( e.Effect.Target ) {
                    case Enums.EAttrEffectTarget.Current:
                        this.SetCurrentValue(_currentRawValue + (e.Effect.Value * e.StackSize ) * deltaTime, e.Effect);
                        break;
                    case Enums.EAttrEffectTarget.Min:
                        _minRawValue = _minRawValue + (e.Effect.Value * e.StackSize ) * deltaTime;
                        this.SetDirty(Enums.EAttrEffectTarget.Min);
                        if(CBValueChanged != null) {
                            CBValueChanged( this, e.Effect, e.Effect.Target, _minRawValue );
                        }
                        break;
                    case Enums.EAttrEffectTarget.Max:
                        _maxRawValue = _maxRawValue + (e.Effect.Value * e.StackSize ) * deltaTime;
                        this.SetDirty(Enums.EAttrEffectTarget.Max);
                        if(CBValueChanged != null) {
                            CBValueChanged( this, e.Effect, e.Effect.Target, _maxRawValue );
                        }
                        break;
                }
            }
            // Check for expired timer
            if(e.ExpireTime > 0 && MF.Core.GM.TimeMgr.TotalTimeSeconds > e.ExpireTime) {
                // The comparison is strict, so an effect is collected on the first update after
                // its expiry time passes; an ExpireTime of 0 is never collected.
                _removeList.Add(e.Effect);
            }
        }
        // Removal waits until enumeration ends because RemoveEffect changes _effectors. Clearing
        // the list afterwards stops the same effects from being removed again on the next update.
        foreach(GDAttributeEffect e in _removeList) {
            this.RemoveEffect(e);
        }
        _removeList.Clear();

        // The rate step runs after expired effects are removed, so their Rate offsets no longer
        // count. A rate of -0.5 with deltaTime 2 lowers the raw value by 1.
        if(!_changeRatePaused  && this.ChangeRate != 0.0f) {
            this.SetCurrentValue(_currentRawValue + this.ChangeRate * deltaTime, null);
        }
    }

    //
    // Game Data Events
    //
    public override void OnSaveGame(System.Xml.XmlWriter writer) {
        if(_ignoreSave) {
            return;
        }
        base.OnSaveGame(writer);
        writer.WriteStartElement(SL_VALUE_ATTRIBUTE_ELID);
        writer.WriteAttributeString(SL_VALUE_ATTRIBUTE_ID, _name);
        // Saves the raw current value with at most two decimals. Offset effects are saved as
        // separate elements and refolded on load, so they are not baked into this value. The stack
        // is written only when above 1, and the expiry only when above 0, as absolute time with
        // one decimal.
        writer.WriteAttributeString(SL_VALUE_ATTRIBUTE_CURRENT_VALUE, CurrentRaw.ToString("0.##"));
        foreach(EffectItemData e in _effectors.Values) {
            writer.WriteStartElement(SL_VALUE_EFFECT_ELID);
            writer.WriteAttributeString(SL_VALUE_EFFECT_ID, e.Effect.Name);
            if(e.StackSize > 1) {
                writer.WriteAttributeString(SL_VALUE_STACK, e.StackSize.ToString());
            }
            if(e.ExpireTime > 0 ) {
                writer.WriteAttributeString(SL_VALUE_EXPIRETIME, e.ExpireTime.ToString("0.#") );
            }
            writer.WriteEndElement();
        }
        writer.WriteEndElement();
    }

    public override void OnLoadGame(System.Xml.XmlNode node) {
        // Each effect is loaded inside its own try block, so one bad entry is logged and skipped
        // while the rest still load. An effect name that cannot be found fails in LoadEffect and
        // is caught here.
        XmlNodeList effects = node.SelectNodes("descendant::a_effect");
        foreach (XmlNode n in  effects) {
            String name = String.Empty;
            try {
                name = n.Attributes.GetNamedItem(SL_VALUE_EFFECT_ID).Value;
                XmlNode expireNode = n.Attributes.GetNamedItem(SL_VALUE_EXPIRETIME);
                float expireTime = expireNode != null ? float.Parse( expireNode.Value ) : 0.0f;
                int stack = 1;
                XmlNode stackNode = n.Attributes.GetNamedItem(SL_VALUE_STACK);
                // A failed TryParse leaves stack at 0, so it is reset to 1. A missing stack
                // attribute keeps the default of 1.
                if(stackNode != null && !int.TryParse(stackNode.Value, out stack)) {
                    stack = 1;
                }
                GDAttributeEffect attributeEffect = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttributeEffect>(name, false);
                LoadEffect(attributeEffect, stack, expireTime);
            }
            catch(System.Exception e) {
                Debug.LogError(this + " :: Error loading Attribute Effect(" + name + ") from save game :: " + e);
            }
        }
        // The current value is restored after the effects, so SetCurrentValue clamps it against
        // Min and Max with the loaded effects already applied.
        XmlNode cvNode = node.Attributes.GetNamedItem(SL_VALUE_ATTRIBUTE_CURRENT_VALUE);
        if(cvNode != null) {
            float value = float.Parse( node.Attributes.GetNamedItem(SL_VALUE_ATTRIBUTE_CURRENT_VALUE).Value );
            this.SetCurrentValue( value, null );
        }
    }
}
