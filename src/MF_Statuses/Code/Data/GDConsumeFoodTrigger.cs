/*
 * Trigger that may give an attribute effect to whoever eats FoodItem, with a fixed percent chance
 * and optionally only for raw food. FoodItem must be set before TriggerAttempt is called, or the
 * attempt does nothing.
 */
using UnityEngine;

public class GDConsumeFoodTrigger : GDAttributeEffectTrigger
{

    public GDItem FoodItem;
    private float _triggerChancePercent;
    private string _attributeEffectID;
    private bool _rawFoodOnly;

    public GDConsumeFoodTrigger() : base()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        _triggerChancePercent = GetPropertyValue<float>("trigger_chance_percent");
        _attributeEffectID = GetPropertyValue<string>("effect_id");
        _rawFoodOnly = GetPropertyValue<bool>("raw_food_only");
    }


    public override bool TriggerAttempt(GameData target)
    {
        if (FoodItem is null)
        {
            return false;
        }

        // Raw food means a FoodQuality of zero or less.
        if (_rawFoodOnly && FoodItem.FoodQuality > 0f)
        {
            return false;
        }
        
        float rnd = UnityEngine.Random.value * 100f;

        if (rnd < _triggerChancePercent)
        {
            // we want the generic gamedata for this...
            if (target is EColonist)
            {
                // An EColonist is replaced by its colonist data, so the effect and any ailment
                // notice apply to that data.
                target = (target as EColonist).ColonistData;
            }

            if (target.AddAttributeEffect(_attributeEffectID))
            {
                GDAttributeEffect ae = Singleton<GameManager>.Instance.GameDataDB.FindDataByType<GDAttributeEffect>(_attributeEffectID, false);
                if (ae is GDAilment && target is GDColonist)
                {
                    GDColonist col = target as GDColonist;
                    if (col.ColonistEntity != null)
                    {
                        (target as GDColonist).ColonistEntity.PostAilmentNotice(ae.DisplayName, FoodItem.DisplayName);
                    }
                }
            }
        }

        // Returns true once FoodItem passes the checks, whether or not the roll succeeds or the
        // effect is added.
        return true;
    }
}
