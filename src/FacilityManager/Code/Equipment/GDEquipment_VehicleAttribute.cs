/*
 * Equipment item for vehicles that applies a GDAttributeEffect, named by its attribute_effect
 * property, while equipped. IsValidTarget requires a GDVehicle with a CAttributes component
 * holding the attribute the effect modifies. OnEquipped adds the effect by ID, and OnUnEquipped
 * removes it before the base unequip. Description renders the size of the effect into localized
 * text.
 */
using UnityEngine;
using static MF.Core.GM;

public class GDEquipment_VehicleAttribute : GDEquipmentItem
{
    private GDAttributeEffect _effect;
    private string _attributeEffectID = string.Empty;

    public override string Description
 {
        get
        {
            if (AttributeEffect == null)
            {
                return base.Description;
            }

            string key = this.ToString() + "." + this._name + ".desc";
            if (AttributeEffect.Mode == Enums.EAttrEffectMode.Multiply)
            {
            // For example, a multiplier of 0.75 becomes -25 and 2.0 becomes +100; zero change
            // prints as +0.
            string percentEffectAmt = (Mathf.RoundToInt((AttributeEffect.Value - 1f) * 100f)).ToString("+0;-#");
                return ExtString.Translate(key, percentEffectAmt.ToString());
            }
            else if (AttributeEffect.Mode == Enums.EAttrEffectMode.Add)
            {
                return ExtString.Translate(key, AttributeEffect.Value.ToString("+0;-#"));
            }

            return string.Empty;
        }
    }

    public GDEquipment_VehicleAttribute() : base()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        _attributeEffectID = GetPropertyValue<string>("attribute_effect");
    }

    private GDAttributeEffect AttributeEffect
    {
        get
        {
            if (_effect == null)
            {
                // Cached after the first lookup that returns a non-null effect.
                _effect = DB.FindDataByType<GDAttributeEffect>(_attributeEffectID, false);
            }

            return _effect;
        }
    }

    public override bool IsValidTarget(GameData target)
    {
        if (!(target is GDVehicle))
        {
            return false;
        }

        CAttributes targetAttributes = target.FindComponent<CAttributes>();

        if (targetAttributes == null)
        {
            return false;
        }

        // make sure target has the  attribute
        if (AttributeEffect == null)
        {
            return false;
        }

        // Rejects vehicles whose attributes lack the one the effect targets.
        if (targetAttributes.Get(AttributeEffect.AttributeID) == null)
        {
            return false;
        }

        return base.IsValidTarget(target);
    }

    public override void OnEquipped(GameData target)
    {
        base.OnEquipped(target);

        _target.AddAttributeEffect(_attributeEffectID);
    }

    public override void OnUnEquipped()
    {
        _target.RemoveAttributeEffect(_attributeEffectID);
        base.OnUnEquipped();
    }

}
