/*
 * Describes one vehicle: its entity type, passenger count, water traversal and list visibility
 * come from data properties, and its stats come from a CAttributes component. OnCreated finds the
 * attribute and equipment components and seeds each attribute from the property of the same name.
 * The vehicle's world entity is spawned at most once and the reference is held until the entity
 * reports it was destroyed. Saving writes the custom name, the entity's state, its current action,
 * the attributes and the equipment. Loading respawns the entity outside the world, restores its
 * state and action, then loads components.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

public class GDVehicle : GameData
{
    private string _entityID;
    private string _customName;
    private CAttributes _attributes;
    private CEquipment _equipment;
    private int _numPassengers;
    private ESurfaceVehicle _vehicleEntity;
    private bool _traverseWater;
    public Action<GDVehicle, string> CBCustomNameChanged;
    /// <summary>
    /// Stays true unless the "show_in_vehicle_list" property sets it.
    /// </summary>
    private bool _showOnVehicleList = true;

    /// <summary>
    /// Element and attribute names used in the save XML by OnSaveGame and OnLoadGame.
    /// </summary>
    private const string SL_VEHICLESTARTID_ID = "vd";
    private const string SL_VEHICLE_ID = "id";
    private const string SL_VEHICLE_IID = "iid";
    private const string SL_VEHICLE_CUSTOMNAME_ID = "cn";
    private const string SL_CURRENTACTION_ID = "caction";

    public override string DisplayName
    {
        // A non-empty custom name replaces the data's own name.
        get { return string.IsNullOrEmpty(_customName) ? base.DisplayName : _customName; }
    }

    public override string TooltipText
    {
        get
        {
            // Bold name, the translated vehicle type label, then the description in grey italics.
            return string.Format("<b>{0}</b>\n{1}\n<color=#AAAAAA><i>{2}</i></color>", DisplayName, "uigen.objectype.vehicle".Translate(), Description);
        }
    }

    public override void OnLoaded()
    {
        base.OnLoaded();

        // Each property is copied only when present, so missing ones keep the field defaults.
        if (HasPropertyValue("entity_id"))
        {
            _entityID = GetPropertyValue<string>("entity_id");
        }

        if (HasPropertyValue("passengers"))
        {
            _numPassengers = GetPropertyValue<int>("passengers");
        }

        if (HasPropertyValue("traverse_water"))
        {
            _traverseWater = GetPropertyValue<bool>("traverse_water");
        }

        if (HasPropertyValue("show_in_vehicle_list"))
        {
            _showOnVehicleList = GetPropertyValue<bool>("show_in_vehicle_list");
        }
    }

    public override void OnCreated()
    {
        base.OnCreated();
        // Components are found before seeding, and the stat properties below all read _attributes.
        _attributes = FindComponent<CAttributes>();
        _equipment = FindComponent<CEquipment>();
        ApplyAttributeValues(_attributes.List);
    }

    /// <summary>
    /// Installed on each seeded attribute. Move speed is shown in mph, or in km/h under metric
    /// units, with no decimals. Example: current 1 with a 10-second hour gives 47.17, shown as "47"
    /// mph or, multiplied by 1.60934, as "76" kph. Every other attribute shows its raw current
    /// value.
    /// </summary>
    private string CurrentAttributeValueFormatter(GDAttribute attribute)
    {
        if (attribute.Name == "va_movespeed")
        {
            float displayValue = SpeedMph(attribute.Current);
            if (MF.Core.GM.GameMgr.MeasureUnitType == Enums.EMeasureUnit.Metric)
            {
                displayValue = displayValue * 1.60934f;
            }

            return string.Format("{0:N0} {1}", displayValue, (MF.Core.GM.GameMgr.MeasureUnitType == Enums.EMeasureUnit.Metric) ? "uigen.unit.kph".Translate() : "uigen.unit.mph".Translate());
        }

        return attribute.Current.ToString();
    }

    /// <summary>
    /// Only attributes with a matching property are touched. Max and current are both set to the
    /// property value, so the attribute starts full, and the change delta is reset after seeding.
    /// </summary>
    public void ApplyAttributeValues(Dictionary<string, GDAttribute> attributesList)
    {
        foreach (GDAttribute val in attributesList.Values)
        {
            if (HasPropertyValue(val.Name))
            {
                float propertyValue = GetPropertyValue<float>(val.Name);
                val.SetMaxValue(propertyValue);
                val.SetCurrentValue(propertyValue);
                val.SetCurrentValueFormat(CurrentAttributeValueFormatter);
                val.ResetChangeDelta();
                // Power store and health are the only attributes marked to use their max value.
                if (val.Name == "va_powerstore" || val.Name == "va_health")
                {
                    val.UseMaxValue = true;
                }
            }
        }
    }

    /// <summary>
    /// Linear in both the raw speed and the real-time length of a game hour. Example: 2 with a
    /// 5-second hour gives 4.7169814 × 2 × 5 ≈ 47.17.
    /// </summary>
    public float SpeedMph(float speedValue)
    {
        return 4.7169814f * speedValue * MF.Core.GM.TimeMgr.HourLengthInRealSeconds;
    }

    public override void Destroy()
    {
        base.Destroy();
        CBCustomNameChanged = null;
    }

    public string EntityID
    {
        get { return _entityID; }
    }

    /// <summary>
    /// Returns the existing entity if there is one, so repeated calls ignore the new position and
    /// instance id. A failed creation or cast returns null and subscribes to nothing.
    /// </summary>
    public ESurfaceVehicle SpawnVehicleEntity(Vector3 position, int instanceId = -1, bool addToWorld = true)
    {
        if (_vehicleEntity != null)
        {
            return _vehicleEntity;
        }

        _vehicleEntity = Singleton<GameManager>.Instance.GameDataDB.GetInstanceOf(EntityID, instanceId, addToWorld) as ESurfaceVehicle;
        if (_vehicleEntity != null)
        {
            _vehicleEntity.SetVehicleData(this);
            _vehicleEntity.UpdateVisuals();
            _vehicleEntity.Transform.Position = position;
            _vehicleEntity.GameObjectComp.SetTransform(_vehicleEntity.Transform);
            // Clearing the reference on destruction lets a later call spawn a new entity.
            _vehicleEntity.CBDestroyed += OnVehicleEntityDestroyed;
        }

        return _vehicleEntity;
    }

    private void OnVehicleEntityDestroyed(GameData data)
    {
        _vehicleEntity = null;
    }

    public ESurfaceVehicle VehicleEntity
    {
        get { return _vehicleEntity; }
    }

    public string CustomName
    {
        get { return _customName; }
        // Notifies subscribers on every assignment, even when the name is unchanged.
        set
        {
            _customName = value;
            if (CBCustomNameChanged != null)
            {
                CBCustomNameChanged(this, _customName);
            }
        }
    }

    public float Health
    {
        // Unlike the properties below, this one has no fallback when the attribute is absent.
        get { return _attributes.Get("va_health").Current; }
    }

    public float Speed
    {
        // Fallbacks when an attribute is absent: speed 0.5, scan time 1, and 0 for the others.
        get { return _attributes.Contains("va_movespeed") ? _attributes["va_movespeed"].Current : 0.5f; }
    }

    public float ScanTime
    {
        get { return _attributes.Contains("va_scantime") ? _attributes["va_scantime"].Current : 1f; }
    }

    public float VisionRange
    {
        get { return _attributes.Contains("va_visionrange") ? _attributes["va_visionrange"].Current : 0f; }
    }

    public float MineTime
    {
        get { return _attributes.Contains("va_minetime") ? _attributes["va_minetime"].Current : 0f; }
    }

    public float CargoCapacity
    {
        get { return _attributes.Contains("va_cargospace") ? _attributes["va_cargospace"].Current : 0f; }
    }

    public float PowerCurrent
    {
        get { return _attributes.Contains("va_powerstore") ? _attributes["va_powerstore"].Current : 0f; }
    }

    public float PowerMax
    {
        get { return _attributes.Contains("va_powerstore") ? _attributes["va_powerstore"].Max : 0f; }
    }

    public bool CanTraverseWater
    {
        get { return _traverseWater; }
    }

    public bool ShowInVehicleList
    {
        get { return _showOnVehicleList; }
    }

    /// <summary>
    /// Does nothing without a power store, and the subtraction is not clamped here.
    /// </summary>
    public void ConsumePower(float amt)
    {
        if (_attributes.Contains("va_powerstore"))
        {
            // beware rounding errors in tiny float value arithmetic
            _attributes["va_powerstore"].SetCurrentValue(_attributes["va_powerstore"].Current - amt);
        }
    }

    /// <summary>
    /// Stops at or above max; otherwise it adds the solar charge computed from PowerRecharge,
    /// without clamping here.
    /// </summary>
    public void RechargePower()
    {
        if (_attributes.Contains("va_powerstore"))
        {
            GDAttribute powerCurr = _attributes["va_powerstore"];
            if (powerCurr.Current >= powerCurr.Max)
            {
                return;
            }

            powerCurr.SetCurrentValue(powerCurr.Current + NumUtil.SolarChargeRange(PowerRecharge));
        }
    }

    public float PowerRecharge
    {
        get { return _attributes.Contains("va_powerrecharge") ? _attributes["va_powerrecharge"].Current : 0f; }
    }

    public int NumPassengers
    {
        get { return _numPassengers; }
    }

    public Dictionary<string, GDAttribute> Attributes
    {
        get { return _attributes.List; }
    }

    public CEquipment Equipment
    {
        get { return _equipment; }
    }

    #region SAVE/LOAD

    public override void OnSaveGame(XmlWriter writer)
    {
        base.OnSaveGame(writer);
        // The "vd" element carries the data name and instance id as attributes, with the custom
        // name and the remaining state as children.
        writer.WriteStartElement(SL_VEHICLESTARTID_ID);
        writer.WriteAttributeString(SL_VEHICLE_ID, _name);
        writer.WriteAttributeString(SL_VEHICLE_IID, InstanceID.ToString());
        writer.WriteElementString(SL_VEHICLE_CUSTOMNAME_ID, _customName);
        if (_vehicleEntity != null)
        {
            _vehicleEntity.OnSaveGame(writer);
            // The current action type name is written only for a spawned entity that has an
            // action.
            if (_vehicleEntity.CurrentAction != null)
            {
                writer.WriteElementString(SL_CURRENTACTION_ID, _vehicleEntity.CurrentAction.TypeName);
            }
        }

        _attributes.OnSaveGame(writer);
        CEquipment equipment = FindComponent<CEquipment>();
        if (equipment != null)
        {
            equipment.OnSaveGame(writer);
        }

        writer.WriteEndElement();
    }

    public override void OnLoadGame(XmlNode node)
    {
        base.OnLoadGame(node);
        XmlElement xSelf = node as XmlElement;

        // The custom name is read from its "cn" child.
        XElement vehicleCustomNameElement = node.SelectSingleNode(SL_VEHICLE_CUSTOMNAME_ID).ToXElement();
        _customName = vehicleCustomNameElement.Value;

        XmlNode vehicleElement = node.SelectSingleNode("pe");
        if (vehicleElement != null)
        {
            string typeName = vehicleElement.Attributes.GetNamedItem(SL_VEHICLE_ID).Value;
            int instanceId = int.Parse(vehicleElement.Attributes.GetNamedItem(SL_VEHICLE_IID).Value);
            // The entity is respawned with its saved instance id, kept out of the world and placed
            // at the origin; its own load data then restores its state.
            ESurfaceVehicle arrivedEntity = MF.Core.GM.PlanetMap.SpawnVehicle(this, Vector3.zero, instanceId, false);
            if (arrivedEntity != null)
            {
                arrivedEntity.OnLoadGame(vehicleElement);
                string actionName;
                // The action name is read from this vehicle's element, not from the entity's
                // element, and restored only when present.
                if (XmlUtil.XmlNodeStringValue(xSelf, SL_CURRENTACTION_ID, out actionName))
                {
                    arrivedEntity.SetLoadAction(actionName);
                }
            }
        }

        // Components load after the entity is restored.
        LoadComponents(node as System.Xml.XmlElement);
    }

    #endregion
}
