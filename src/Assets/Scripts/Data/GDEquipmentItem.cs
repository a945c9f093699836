using UnityEngine;

/// <summary>
/// Equipment that attaches to a target carrying a CEquipment component.
/// </summary>
public class GDEquipmentItem : GDItem 
{
    // A reference to the datum we are currently attached to
    protected GameData _target;
	protected string[] _allowedTargets;

	public GDEquipmentItem() : base()
	{

	}


    public override void OnLoaded()
    {
        base.OnLoaded();

		// "allowed_targets" : Which template names are viable to equip the equipment to.
		// This is kind of a hack because we couldn't add interface tags to PackableItems in a sensible way
		if(HasPropertyValue("allowed_targets"))
		{
			// Names are separated by '|' and compared with the target's Name.
			_allowedTargets = GetPropertyValue<string> ("allowed_targets").CleanXmlStr().Split('|');
        }
    }

	/// <summary>
	/// A target qualifies only if it has a CEquipment component, does not already hold or queue
	/// this item, and passes the name list.
	/// </summary>
	public virtual bool IsValidTarget(GameData target)
	{
        // No target means it can't be valid
        if (target == null)
        {
            return false;
        }

        // Fail if has already been installed or is scheduled to be installed
        CEquipment equipmentComp = target.FindComponent<CEquipment>();
		if (equipmentComp == null 
            || equipmentComp.HasInstalledEquipment(this) 
            || equipmentComp.IsEquipmentInInstallList(this)
            || !IsTargetAllowed(target))
		{
			return false;
		}
	
		return true;
	}

	private bool IsTargetAllowed(GameData target)
	{
		// With no name list, any target is accepted.
		if(_allowedTargets == null || _allowedTargets.Length == 0)
		{
			return true;
		}
        
		foreach (string disallowedTag in _allowedTargets)
		{
            if(target.Name == disallowedTag)
			{
				return true;
			}
		}
		return false;
	}

    public bool ValidTags(GameData target)
    {
        if (Tags != null && Tags.Length > 0)
        {
            // Precondition: when Tags is non-empty, the target must carry a CEquipment component,
            // because it is dereferenced directly.
            CEquipment equipmentComp = target.FindComponent<CEquipment>();
            // Fail if any of the equipment's tags are already installed
            foreach (var tag in Tags)
            {
                if (equipmentComp.HasEquipmentWithTag(tag))
                {
                    return false;
                }
            }
        }
        return true;
    }

    public virtual void OnEquipped(GameData target)
    {
        _target = target;
    }

    public virtual void OnUnEquipped()
    {
        _target = null;
    }
}
