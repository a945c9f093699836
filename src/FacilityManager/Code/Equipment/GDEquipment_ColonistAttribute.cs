/*
 * Equipment item that applies a GDAttributeEffect, named by its attribute_effect property, to a
 * colonist while equipped. OnLoaded reads that ID and the target_group name. IsValidTarget accepts
 * only colonists in that group whose attributes include the attribute the effect modifies.
 * OnEquipped adds the effect, and OnUnEquipped removes it before the base unequip runs.
 * Description fills localized text with the size of the effect.
 */
using UnityEngine;
using static MF.Core.GM;

public class GDEquipment_ColonistAttribute : GDEquipmentItem
{
    /// <summary>
    /// Cached by the AttributeEffect property after the first successful lookup; a failed lookup is
    /// tried again on the next access.
    /// </summary>
    private GDAttributeEffect _effect;

    private string _attributeEffectID = string.Empty;
    private string _groupID = string.Empty;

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
            // Multiply values are shown as a percent change. For example, 1.25 gives 25, formatted
            // as +25, and 0.8 gives -20. A value of exactly 1 prints as +0.
            string percentEffectAmt = (Mathf.RoundToInt((AttributeEffect.Value - 1f) * 100f)).ToString("+0;-#");
                return ExtString.Translate(key, percentEffectAmt.ToString());
            }
            else if (AttributeEffect.Mode == Enums.EAttrEffectMode.Add)
            {
                // Add values are formatted directly with the same sign pattern, so 3 becomes +3;
                // any other mode gets an empty description.
                return ExtString.Translate(key, AttributeEffect.Value.ToString("+0;-#"));
            }

            return string.Empty;
        }
    }

    public GDEquipment_ColonistAttribute() : base()
    {

    }

    public override void OnLoaded()
    {
        base.OnLoaded();
        _attributeEffectID = GetPropertyValue<string>("attribute_effect");
        _groupID = GetPropertyValue<string>("target_group");
    }

    private GDAttributeEffect AttributeEffect
    {
        get
        {
            if (_effect == null)
            {
                _effect = DB.FindDataByType<GDAttributeEffect>(_attributeEffectID, false);
            }

            return _effect;
        }
    }

    public override bool IsValidTarget(GameData target)
    {
        if (!(target is GDColonist))
        {
            return false;
        }

        GDColonist col = target as GDColonist;

        // The colonist's group name must match target_group exactly.
        if (col.Group.Name != _groupID)
        {
            return false;
        }

        if (col.Attributes == null)
        {
            return false;
        }

        // make sure target has the  attribute
        GDAttributeEffect ae = DB.FindDataByType<GDAttributeEffect>(_attributeEffectID, false);
        if (ae == null)
        {
            return false;
        }

        // The colonist must already have the attribute that the effect modifies.
        if (col.Attributes.Get(ae.AttributeID) == null)
        {
            return false;
        }

        return base.IsValidTarget(target);
    }

    public override void OnEquipped(GameData target)
    {
        base.OnEquipped(target);

        // A failed add is logged, except while the world is loading.
        if (!_target.AddAttributeEffect(_attributeEffectID))
        {
            if (GameMgr.Mode != GameMode.LoadingWorld)
            {
                Debug.LogError(this + " :: Error Adding Attribute Effect: " + _attributeEffectID);
            }
        }
    }

    public override void OnUnEquipped()
    {
        _target.RemoveAttributeEffect(_attributeEffectID);
        base.OnUnEquipped();
    }

}
