/*
 * Equipment data for one vehicle slot: the slot type, per-name numeric bonuses and the build
 * materials, all read once on load.
 */
using System.Collections.Generic;
using System.Globalization;

public class GDVehicleEquipment : GameData
{
    private Enums.EVehicleSlotType _slotType;
    private Dictionary<string, float> _bonuses;
    private Inventory _buildMaterials;

    public override void OnLoaded()
    {
        base.OnLoaded();
        if (HasPropertyValue("slot"))
        {
            _slotType = GetPropertyValue<Enums.EVehicleSlotType>("slot");
        }

        _bonuses = new Dictionary<string, float>();
        // Bonuses are slash-separated "name:value" pairs. Example: "a:1.5/b:2" gives a = 1.5 and b
        // = 2. Pieces that do not split into exactly two parts are skipped.
        string[] bonusParts = GetPropertyValue<string>("bonus").CleanXmlStr().Split('/');
        foreach (string bonusAlloc in bonusParts)
        {
            string[] bonus = bonusAlloc.Split(':');
            if (bonus.Length == 2)
            {
                // Invariant culture makes '.' the decimal separator in every locale. A repeated
                // name throws from Dictionary.Add.
                _bonuses.Add(bonus[0], float.Parse(bonus[1], CultureInfo.InvariantCulture));
            }
        }

        _buildMaterials = GetPropertyValue<Inventory>("materials");
    }

    public override void OnCreated()
    {
        base.OnCreated();
    }

    public Enums.EVehicleSlotType SlotType
    {
        get { return _slotType; }
    }

    public Dictionary<string, float> Bonuses
    {
        get { return _bonuses; }
    }

    public Inventory BuildMaterials
    {
        get { return _buildMaterials; }
    }
}
