/*
 * CAttributesColonist adds colonist needs on top of CAttributes. Each Update ticks every attribute
 * first. It then maps the "c_stress" and "c_hunger" percentages to discrete states and adds or
 * removes named attribute effects on the parent only when a state changes. Hunger also drives a
 * "hunger_nutrition" effect. That effect's value drifts back toward 1 on each update and is hidden
 * while it equals 1, and AddNutritionMultiplier pushes it away from 1. Decor effects follow the
 * DecorLevel of each cell the colonist enters, through a callback that is registered only when
 * "c_stress" exists. Each added effect spawns a positive or negative pop icon over the colonist.
 */
using UnityEngine;
using MF.Core;

public class CAttributesColonist : CAttributes {


    private enum EStressState { LowStress, ModerateStress, HighStress };
    /// <summary>
    /// NotSet is the first member, so the field starts as NotSet and the first
    /// SetHungerState(Normal) counts as a change and runs.
    /// </summary>
    private enum EHungerState { NotSet, Normal, Starving, Hungry };
    private enum EDecorState { HorribleDecor, PoorDecor, NeutralDecor, GoodDecor, GreatDecor };

    private EStressState _stressState;
    private EHungerState _hungerState;
    private EDecorState _decorState;

    private GDAttributeEffect _nutrition;
    /// <summary>
    /// The amount taken off per Update call, not per second, since deltaTime is never used here;
    /// AddNutritionMultiplier recomputes it.
    /// </summary>
    private float _nutritionDecay = 0.005f;
    /// <summary>
    /// Divisor that makes the offset set by AddNutritionMultiplier return to 1 over about 90
    /// updates.
    /// </summary>
    private float _nutritionDecayTimeSecs = 90f;

    /// <summary>
    /// Counts consecutive updates with hunger exactly at Max, capped at _starveTimeMax.
    /// </summary>
    private int _starveTimer;
    private int _starveTimeMax = 600;
    public CAttributesColonist() : base() { _updateFrequency = Enums.CUpdateFrequency.Low; }

    public override string SectionUIClass {
        get { return "UISectionColonistAttributes"; }
    }

    public override string SectionUIHeaderStrID {
        get { return "uisecheader.cattributes"; }
    }

    public override string SectionGuideTopicID {
        get { return "guidetopic_attributes"; }
    }

    public override void OnAddedToEntity() {
        base.OnAddedToEntity();
        if(_parent.IsTemplateObject)
            return;

        // Decor handling is registered only for colonists that have "c_stress", so colonists
        // without it never get decor effects.
        if (Contains("c_stress")) {
            GDColonist colonist = Parent as GDColonist;
            colonist.CBEnterCell += OnEnterCell;
        }

        if (Contains("c_hunger")) {
            _nutrition = MF.Core.GM.DB.FindDataByType<GDAttributeEffect>("hunger_nutrition", false);
            // Starts at 1, the neutral value that UpdateNutritionDecay drifts toward and
            // UpdateNutritionVisibility hides.
            _nutrition.Value = 1f;
            if(_parent.AddAttributeEffect(_nutrition) == false) {
                Debug.LogError(this + " :: Error Adding Nutrition Attribute Effect For: " + _parent.Name);
            }
        }

    }

    public override void OnRemovedFromEntity(GameData OldParent) {
        base.OnRemovedFromEntity(OldParent);

        GDColonist colonist = OldParent as GDColonist;
        // Removing a handler that was never added has no effect on a C# event, so this also holds
        // for colonists without "c_stress".
        colonist.CBEnterCell -= OnEnterCell;
    }

    public override void Update(float deltaTime) {


        base.Update(deltaTime);

        // Attributes are ticked before the thresholds are checked, so the states use this update's
        // values.
        foreach (GDAttribute attr in _attributes.Values) {
            attr.Update(deltaTime);
        }

        if (Contains("c_stress")) {
            // Above 0.75 is high, above 0.5 is moderate, and anything else is low; exactly 0.75
            // counts as moderate.
            if (_attributes["c_stress"].CurrentPercent > .75f) {
                    SetStressState(EStressState.HighStress);
            }
            else if (_attributes["c_stress"].CurrentPercent > .5) {
                    SetStressState(EStressState.ModerateStress);
            }
            else {
                    SetStressState(EStressState.LowStress);
            }
        }

        if(Contains("c_hunger")) {
            // Starving needs hunger above 0.99 and the timer at its cap, meaning 600 consecutive
            // updates at Max; at 599 such updates the state is still Hungry.
            if(_attributes["c_hunger"].CurrentPercent > .99f && _starveTimer == _starveTimeMax) {
                SetHungerState(EHungerState.Starving);
            }
            else if (_attributes["c_hunger"].CurrentPercent > .75) {
                SetHungerState(EHungerState.Hungry);
            }
            else {
                SetHungerState(EHungerState.Normal);
            }

            // Exact float equality, so any value below Max resets the timer to 0.
            if(_attributes["c_hunger"].Current == _attributes["c_hunger"].Max) {
                _starveTimer += 1;
                if(_starveTimer > _starveTimeMax) {
                    _starveTimer = _starveTimeMax;
                }
            }
            else {
                _starveTimer = 0;
            }

            UpdateNutritionDecay();
            UpdateNutritionVisibility();
        }
    }

    private void SetStressState(EStressState state) {
        // Acts only on a transition, so effects are not re-added on every update.
        if (state != _stressState) {
            _stressState = state;
            switch (_stressState) {
                case EStressState.LowStress:
                    _parent.RemoveAttributeEffect("high_stress");
                    _parent.RemoveAttributeEffect("moderate_stress");
                    break;
                case EStressState.ModerateStress:
                    _parent.AddAttributeEffect("moderate_stress");
                    _parent.RemoveAttributeEffect("high_stress");
                    break;
                case EStressState.HighStress:
                    _parent.AddAttributeEffect("high_stress");
                    _parent.RemoveAttributeEffect("moderate_stress");
                    break;
                default:
                    _parent.RemoveAttributeEffect("high_stress");
                    _parent.RemoveAttributeEffect("moderate_stress");
                    break;
            }
        }
    }

    private void SetHungerState(EHungerState state) {
        if (state != _hungerState) {
            _hungerState = state;
            switch (_hungerState) {
                case EHungerState.Normal:
                    _parent.RemoveAttributeEffect("hungry_starving");
                    _parent.RemoveAttributeEffect("hungry_normal");
                    break;
                case EHungerState.Hungry:
                    _parent.AddAttributeEffect("hungry_normal");
                    _parent.RemoveAttributeEffect("hungry_starving");
                    break;
                case EHungerState.Starving:
                    _parent.AddAttributeEffect("hungry_starving");
                    _parent.RemoveAttributeEffect("hungry_normal");
                    break;
            }
        }
    }

    private void UpdateNutritionDecay() {
        if (_nutrition == null)
            return;

        float nutr = 1f;

        // Moves the value toward 1 by _nutritionDecay and clamps it at 1. For example, with a
        // decay of 0.005, 1.2 becomes 1.195 and 0.998 becomes 1.0.
        if (_nutrition.Value > 1f) {
            nutr = _nutrition.Value - _nutritionDecay;
            if(nutr < 1f) {
                nutr = 1f;
            }
        } else {
            nutr = _nutrition.Value+ _nutritionDecay;
            if(nutr > 1f) {
                nutr = 1f;
            }
        }

        // When the value did not move, c_hunger's change rate is not re-set.
        if(nutr != _nutrition.Value) {
            _nutrition.Value = nutr;
            (Get("c_hunger")).SetChangeRate(Get("c_hunger").ChangeRateRaw);
        }
    }

    private void UpdateNutritionVisibility() {
        if(_nutrition == null) {
            return;
        }

        // Hidden exactly at the neutral value 1 and shown for any other value.
        if (_nutrition.Value == 1f) {
            _nutrition.Enabled = false;
        }
        else {
            _nutrition.Enabled = true;
        }
    }

    public void AddNutritionMultiplier(float nutritionMult){
        if(_nutrition == null)
            return;

        // For example, 0.25 gives a value of 0.75 and a decay of 0.25/90, about 0.00278 per
        // update, which returns to 1 after 90 updates. A negative multiplier goes above 1 and
        // decays downward.
        _nutrition.Value = 1f - nutritionMult;
        _nutritionDecay = nutritionMult / _nutritionDecayTimeSecs;
        UpdateNutritionVisibility();
    }

    private void OnEnterCell(GDColonist colonist, Cell cell) {
        if(_attributes == null)
            return;

        // The bands are: at least 0.75 great, at least 0.25 good, at least 0 neutral, at least
        // -0.75 poor, and below that horrible. For example, -0.5 gives PoorDecor.
        if (cell.DecorLevel >= 0.75f) {
            SetDecorState(EDecorState.GreatDecor);
        } else if (cell.DecorLevel >= 0.25f) {
            SetDecorState(EDecorState.GoodDecor); }
        else if (cell.DecorLevel >= 0.0f) {
            SetDecorState(EDecorState.NeutralDecor);}
        else if (cell.DecorLevel >= -0.75f ) {
            SetDecorState(EDecorState.PoorDecor); }
        else {
            SetDecorState(EDecorState.HorribleDecor);}
    }

    private void SetDecorState(EDecorState decorState) {
        if(_decorState == decorState)
            return;

        _decorState = decorState;
        // Each case adds at most one decor effect and removes the other three, so no more than one
        // decor effect is active at a time.
        switch (_decorState) {
            case EDecorState.GreatDecor:
                _parent.AddAttributeEffect("ae_great_decor");
                _parent.RemoveAttributeEffect("ae_good_decor");
                _parent.RemoveAttributeEffect("ae_poor_decor");
                _parent.RemoveAttributeEffect("ae_horrible_decor");
                break;
            case EDecorState.GoodDecor:
                _parent.RemoveAttributeEffect("ae_great_decor");
                _parent.AddAttributeEffect("ae_good_decor");
                _parent.RemoveAttributeEffect("ae_poor_decor");
                _parent.RemoveAttributeEffect("ae_horrible_decor");
                break;
            case EDecorState.NeutralDecor:
                _parent.RemoveAttributeEffect("ae_great_decor");
                _parent.RemoveAttributeEffect("ae_good_decor");
                _parent.RemoveAttributeEffect("ae_poor_decor");
                _parent.RemoveAttributeEffect("ae_horrible_decor");
                break;
            case EDecorState.PoorDecor:
                _parent.RemoveAttributeEffect("ae_great_decor");
                _parent.RemoveAttributeEffect("ae_good_decor");
                _parent.AddAttributeEffect("ae_poor_decor");
                _parent.RemoveAttributeEffect("ae_horrible_decor");
                break;
            case EDecorState.HorribleDecor:
                _parent.RemoveAttributeEffect("ae_great_decor");
                _parent.RemoveAttributeEffect("ae_good_decor");
                _parent.RemoveAttributeEffect("ae_poor_decor");
                _parent.AddAttributeEffect("ae_horrible_decor");
                break; 
        }
    }

    protected override void OnEffectAdded(GDAttribute attribute, GDAttributeEffect effect) {
        base.OnEffectAdded(attribute, effect);

        GDColonist col = _parent as GDColonist;

        // Icons appear only when the colonist has a ColonistEntity to show them on.
        if (col.ColonistEntity != null) {
            if (effect.IsGoodEffect) {
                MF.Core.GM.UIMgr.SpawnPopIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconAttrPositive"), col.ColonistEntity);
            }
            else {
                MF.Core.GM.UIMgr.SpawnPopIcon(MF.Core.GM.UIMgr.GetSprite("GenUI", "IconAttrNegative"), col.ColonistEntity);
            }
        }
    }
}
