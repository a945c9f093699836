using System.Xml;
using System.Collections.Generic;
using UnityEngine;

/** The Edible component is a linker to an edible data entity. A consumeable component modifies the game
 * entity it's attached to using the DBAttributeEffects defined in the list given. */
public class CItemEdible : EntityComponent
{
    /** How quickly this food replenishes a colonists satiation meter. */
    private float _satiationPercent;

    /** How well this item subtracts hunger from a colonist. */
    private float _nutritionPercent;

    /// AttributeEffects that this food applies to a colonist when consumed.
    private string[] _consumeEffects;

    public CItemEdible() {
    }

    /** Returns a value 0-1 of this food's quality by combining both satiation and
     * nutritional values. */
    public float FoodQuality {
        get {
            // The plain sum of both values, e.g. 0.3 satiation + 0.4 nutrition gives 0.7.
            return _satiationPercent + _nutritionPercent;
        }
    }

    public override void OnLoaded() {
        base.OnLoaded();

        // Copy values from databinded attributes.
        GDItem gameData = _parent as GDItem;
        // Reads from the parent GDItem when loaded, so the parent must be a GDItem. XML has no say
        // in these two values.
        _satiationPercent = gameData.GetValue(GLookup.ITEM_ID_VALUE_SATIATION);
        _nutritionPercent = gameData.GetValue(GLookup.ITEM_ID_VALUE_NUTRITION);
    }

    /** Getter for how quickly this food replenishes a colonists satiation meter. */
    public float SatiationPercent {
        get {
            return _satiationPercent;
        }
    }

    /** Getter for how well this item subtracts hunger from a colonist. */
    public float NutritionPercent {
        get {
            return _nutritionPercent;
        }
    }

    public void Consume(GameData targetData) {
        // With no consume_effects the method returns here, so neither nutrition nor food triggers
        // are applied.
        if(_consumeEffects == null) {
            return;
        }

        // Attempt to add attribute effects to the target.
        foreach(string effectID in _consumeEffects) {
            // Skips empty entries left by the split, e.g. "a//b" or a trailing slash.
            if(string.IsNullOrEmpty(effectID)) {
                continue;
            }

            targetData.AddAttributeEffect(effectID);
        }

        // Apply Nutrition to a colonist metabolism
        if(_nutritionPercent != 0 && targetData.Attributes != null) {
            GDColonist colonist = targetData as GDColonist;
            if(colonist != null) {
                CAttributesColonist cAttributes = colonist.Attributes as CAttributesColonist;
                if(cAttributes != null) {
                    cAttributes.AddNutritionMultiplier(_nutritionPercent);
                }
            }
        }

        HandleConsumeFoodTriggers(targetData);
    }

    private void HandleConsumeFoodTriggers(GameData targetData) {
        // Loop through all consume gameevents and find one available to trigger.
        List<GDConsumeFoodTrigger> trigger = MF.Core.GM.GameDataDB.FindAllOfType<GDConsumeFoodTrigger>();
        if(trigger == null || trigger.Count == 0) {
            return;
        }

        // Pick Random GDGameEvent
        int currentGEPlaying = Random.Range(0, trigger.Count);
        GDConsumeFoodTrigger gameEvent = trigger[currentGEPlaying];
        if(gameEvent != null)
        {
            // The food is stored on the shared trigger data just before the attempt.
            gameEvent.FoodItem = _parent as GDItem;
            gameEvent.TriggerAttempt(targetData);
        }
    }

    public override bool SetFromXml(XmlElement element) {
        if(!base.SetFromXml(element)) {
            return false;
        }

        string attEffects;
        if(XmlUtil.XmlNodeStringValue(element,"consume_effects", out attEffects)) {
            // A slash-separated list, e.g. "a/b" becomes ["a", "b"].
            _consumeEffects = ExtString.CleanXmlStr(attEffects).Split('/');
        }
        else {
            // Reset to null so a definition without the element carries no effects.
            _consumeEffects = null;
        }

        return true;
    }
}
