/*
 * Holds a per-entity vehicle limit read from the "vehicle_limit" XML value, defaulting to 5 when
 * absent.
 */
using UnityEngine;
using System.Xml;

public class CVehicleBay : EntityComponent
{
	private int _vehicleLimit = 5;

	public CVehicleBay() : base() { }

	public int VehicleLimit
	{
		get { return _vehicleLimit; }
	}

	public override bool SetFromXml(XmlElement element)
	{
		if (!XmlUtil.XmlNodeIntValue(element, "vehicle_limit", out _vehicleLimit))
		{
			_vehicleLimit = 5;
		}

		return base.SetFromXml(element);
	}
}
