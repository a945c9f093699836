/*
 * Plain settable record: custom name, vehicle type id, equipment per slot and upgrade ids.
 */
using System.Collections.Generic;

public class GDVehicleTemplate : GameData
{
    public string CustomName { get; set; }
    public string VehicleTypeID { get; set; }
    public Dictionary<Enums.EVehicleSlotType, string> Equipment { get; set; }
    public string[] UpgradeIDs { get; set; }
}
